/*
 * Grants and takes back amounts of a named currency as a store item. Name selects the currency
 * from Exchange; CreateProduct adds the quantity and Refund subtracts it, each with a PurchaseInfo
 * carrying item type, ID and transaction reference.
 */
using System;
using System.Reflection;
using Accounting;
using static Accounting.Ledger;
using static Factory;
using Newtonsoft.Json;

namespace Store
{
	
/// \brief Factory creator class used to create a store item
public class CurrencyCreator : Creator
{
	public CurrencyCreator() : base()
	{
		// Whenever OnNameSet is raised, ID and ItemType are recomputed from Name.
		OnNameSet += OnAfterDeserialize;
		Name = string.Empty;
	}

	public override ValidateStatus Validate()
	{
		return ValidateStatus.OK;
	}
	
	[JsonIgnore]
	/// Ability to refund a purchase
	public override bool CanRefund { get { return true; } }
	
	[JsonIgnore]
	private uint m_id;
	[JsonIgnore]
	/// \brief Unique ID
	public override uint ID { get { return m_id; } }
	
	/// \brief Refunds a \p Creator with the provided parameters
	public override void Refund(int a_quantity, string a_transRefNum, Reason a_reason = Reason.Refund)
	{
		Currency currency = Exchange.GetCurrency(Name);
		PurchaseInfo info = new PurchaseInfo(a_reason);
		info.itemType = ItemType;
		info.quantity = a_quantity;
		info.templateId = ID;
		info.transactionReferenceNumber = a_transRefNum;
		currency.Subtract(a_quantity, info);
	}
	
	[JsonIgnore]
	/// Our item's type
	public string Type { get { return Name; } }
	
	public override void OnAfterDeserialize()
	{
		// ID is a DJB hash of Name, so equal names give equal IDs.
		m_id = HashAlgorithms.DJBHash(Name);
		BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance;
		// ItemType's constructor is non-public, hence the reflection call.
		ItemType = (ItemType)Activator.CreateInstance(typeof(ItemType), flags, null, new object[] {Name, PurchaseType.Resource}, null);
	}
	
	/// \brief Create this catalog item
	public override object CreateProduct(StoreCreateParams a_params) 
	{ 
		// Slot 0 of the custom fields gives the reference and slot 1 the reason, falling back to
		// an empty string and Reason.Unknown.
		string transRefNum = GetTransRefNumFromParameters(a_params.CustomFields);	
		Reason reason = GetReasonFromParameters(a_params.CustomFields);	
		Currency currency = Exchange.GetCurrency(Name);
		PurchaseInfo info = new PurchaseInfo(reason);
		info.itemType = ItemType;
		info.quantity = a_params.Quantity;
		info.templateId = ID;
		info.transactionReferenceNumber = transRefNum;
		currency.Add(a_params.Quantity, info);
		return currency;
	}
}
}
