/*
 * Grants an amount of an in-house currency as a store product and describes it for display. The
 * currency is looked up by the inherited Name through the EverCurrencyManager singleton on each
 * call. CreateProduct adds the requested quantity with ledger info and returns a CreateResult,
 * which GetDisplayData accepts so the display shows what was actually granted.
 */
using Accounting;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[JsonObject]
public class EverCurrencyCreator : EverStoreCreator
{
	/// <summary>
	/// Returned by CreateProduct and accepted by GetDisplayData, so the display shows the granted
	/// quantity instead of m_quantity.
	/// </summary>
	public class CreateResult
	{
		public EverCurrencyType m_currency;

		public int m_quantity;
	}

	public uint m_id;

	/// <summary>
	/// Read only by the display fallback in GetDisplayData; CreateProduct grants a_params.Quantity
	/// instead.
	/// </summary>
	public int m_quantity = 1;

	[JsonIgnore]
	public override bool CanRefund
	{
		get
		{
			return false;
		}
	}

	[JsonIgnore]
	public override uint ID
	{
		get
		{
			return m_id;
		}
	}

	public override List<CommonDisplayData> GetDisplayData(object a_created = null)
	{
		List<CommonDisplayData> list = new List<CommonDisplayData>();
		CreateResult createResult = a_created as CreateResult;
		if (createResult != null)
		{
			CommonDisplayData commonDisplayData = new CommonDisplayData(createResult.m_currency.m_displayData);
			commonDisplayData.m_quantity = createResult.m_quantity;
			list.Add(commonDisplayData);
		}
		else
		{
			EverCurrencyType currency = Singleton<EverCurrencyManager>.Instance().GetCurrency(Name);
			if (currency != null)
			{
				CommonDisplayData commonDisplayData = new CommonDisplayData(currency.m_displayData);
				commonDisplayData.m_quantity = m_quantity;
				list.Add(commonDisplayData);
			}
		}
		return list;
	}

	public override object CreateProduct(StoreCreateParams a_params)
	{
		if (a_params.Quantity <= 0)
		{
			return null;
		}
		EverCurrencyType currency = Singleton<EverCurrencyManager>.Instance().GetCurrency(Name);
		if (currency == null)
		{
			return null;
		}
		Ledger.Reason reason = Ledger.Reason.Purchase;
		string transRefNumFromParameters = GetTransRefNumFromParameters(a_params.CustomFields);
		// An empty or missing reference number records the grant as a reward rather than a
		// purchase.
		if (string.IsNullOrEmpty(transRefNumFromParameters))
		{
			reason = Ledger.Reason.Reward;
		}
		BigInteger amount = new BigInteger(a_params.Quantity);
		PurchaseInfo purchaseInfo = new PurchaseInfo(reason);
		purchaseInfo.transactionReferenceNumber = transRefNumFromParameters;
		// If the currency rejects the addition, null is returned and no CreateResult is built.
		if (!currency.Add(amount, purchaseInfo))
		{
			return null;
		}
		CreateResult createResult = new CreateResult();
		createResult.m_currency = currency;
		createResult.m_quantity = a_params.Quantity;
		return createResult;
	}

	public override Factory.ValidateStatus Validate()
	{
		return Factory.ValidateStatus.OK;
	}

	private void SetCurrency(string a_currencyID)
	{
		Name = a_currencyID;
		// ID returns m_id, so the ID follows the hash of the new Name; the display keys are set
		// only when the currency exists.
		m_id = HashAlgorithms.DJBHash(Name);
		EverCurrencyType currency = Singleton<EverCurrencyManager>.Instance().GetCurrency(a_currencyID);
		if (currency != null)
		{
			ItemName = currency.m_displayData.NameKey.SectionKey;
			ItemDesc = currency.m_displayData.DescriptionKey.SectionKey;
		}
	}

	public override void SetQuantity(int p)
	{
		m_quantity = p;
	}
}
