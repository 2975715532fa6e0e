using System;

using GUID = System.Guid;

namespace ZenvaTor
{
	/// <summary>
	/// Structure that defines a reference to a time gate.
	/// </summary>
	public class TimeGateRef
	{
		#region Public Fields
		// The guid for the definition of the time gate
		public GUID		m_timeGateDataID;

		// The handle ID of the entity that owns the time gate
		public string	m_ownerHandleID;
		#endregion

		/// <summary>
		/// Answers whether or not two time gate references are the same.
		/// </summary>
		/// <param name="a_object">Other time gate reference</param>
		/// <returns>True if the two references are the same, false otherwise.</returns>
		public override bool Equals(object a_object)
		{
			// Any object that is not a TimeGateRef, or is null, compares unequal.
			TimeGateRef tgRef = a_object as TimeGateRef;
			if (tgRef == null)
			{
				return false;
			}

			// Throws NullReferenceException when this instance's m_ownerHandleID is null. Both the
			// ID and the owner must match for equality.
			return m_timeGateDataID.Equals(tgRef.m_timeGateDataID) && m_ownerHandleID.Equals(tgRef.m_ownerHandleID);
		}

		/// <summary>
		/// Gets the hash code for this structure
		/// </summary>
		public override int GetHashCode()
		{
			// Built from the same two fields as Equals, so equal refs always get equal hashes.
			return (m_timeGateDataID + m_ownerHandleID).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("TimeGateRef - GUID[{0}] Owner[{1}]", m_timeGateDataID, m_ownerHandleID);
		}
	}
}
