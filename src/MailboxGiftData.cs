using System;
using System.Collections.Generic;
using Platform.Utility;
using Platform.Logging;

/// <summary>
/// Persisted through the save property flag.
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class MailboxGiftData
{
	#region Data Members

	/// <summary>
	/// Gift Type of the mail
	/// </summary>
	public Gift m_giftType;

	/// <summary>
	/// Number of attached gifts (if any) to the mail
	/// </summary>
	public int m_giftCount;

	/// <summary>
	/// Gift ID, in the case of an Item, this is the itemID intead of a TID
	/// </summary>
	public string m_id = null;

	/// <summary>
	/// Quantity of items, etc, to give to the user upon collection
	/// </summary>
	public int m_amount = 0;


	/// <summary>
	/// List of gifts
	/// </summary>
	public List<GiftData> m_gifts;

	#endregion Data Members

	/// <summary>
	/// Gift Type Accessor
	/// </summary>
	/// <returns>gift type requested</returns>
	public Gift GetGiftType()
	{
		return m_giftType;
	}


	/// <summary>
	/// Set the ID of the gift.
	/// </summary>
	/// <param name="a_id">ID of the gift</param>
	public void SetID( string a_id )
	{
		// A null or empty id leaves m_id unchanged, which is null by default.
		if (string.IsNullOrEmpty(a_id))
		{
			return;
		}

		// An id without the prefix is logged with a warning, given the prefix and then stored.
		if (!a_id.StartsWith("TID:"))
		{
			Logger.LogWarning("MailboxGift", string.Format("mail gift {0} does not have a TID: prefix for {1}. Adding prefix now", m_giftType, a_id));
			a_id = a_id.Insert(0, "TID:");
		}

		m_id = a_id;
	}
}

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class GiftData
{
	public string sku;
	public int quantity;
}
