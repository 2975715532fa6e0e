/*
 * Wraps a float with an optional reference string, both flagged for saving, and converts
 * implicitly to and from float so it can stand in for a plain number.
 */
using System;
using UnityEngine;

[Serializable]
public class DataPointRef {

	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_Data;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
	public String m_Reference;

	public DataPointRef() {
		this.m_Data = 0;
	}

	/// <summary>
	/// Null or empty text gives 0; other text goes through float.Parse with the current culture and
	/// throws if it is not a number.
	/// </summary>
	public DataPointRef(String a_Data) {
		if (!String.IsNullOrEmpty(a_Data)) {
			m_Data = float.Parse(a_Data);
		} else {
			m_Data = 0;
		}
	}

	public DataPointRef(float a_Data) {
		m_Data = a_Data;
	}

	public DataPointRef(float a_Data, String a_Reference) {
		m_Data = a_Data;
		m_Reference = a_Reference;
	}

	public String GetReference() {
		return m_Reference;
	}

	public void SetReference(String a_sReference) {
		m_Reference = a_sReference;
	}

	public void SetData(float a_fData) {
		m_Data = a_fData;
	}

	public override string ToString() {
		return m_Data.ToString();
	}

	public static implicit operator float(DataPointRef a_Data) {
		// A null instance converts to 0 instead of throwing.
		if (a_Data == null) {
			return 0;
		}

		return a_Data.m_Data;
	}

	public static implicit operator DataPointRef(float a_Data) {
		return new DataPointRef(a_Data);
	}
}
