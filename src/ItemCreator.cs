/*
 * Sells a single inventory item identified by a template ID. Only m_itemTID is serialized, and
 * Init resolves the ItemAsset lazily through InventoryManager and keeps it, so GetDisplayData and
 * CreateProduct both call Init first. CreateProduct adds the requested quantity with ledger info
 * and returns the asset.
 */
using Newtonsoft.Json;
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

[JsonObject]
public class ItemCreator : EverStoreCreator
{
    private const string SUBSYSTEM = "ItemCreator";

    [JsonProperty]
    public uint m_itemTID;

    [JsonIgnore]
    public ItemAsset m_item;

    [JsonIgnore]
    public override bool CanRefund { get { return false; } }

    [JsonIgnore]
    public override uint ID { get { return m_itemTID; } }

    public override List<CommonDisplayData> GetDisplayData(object a_created = null)
    {
        Init();

        List<CommonDisplayData> dataList = new List<CommonDisplayData>();
        if (m_item != null)
        {
            dataList.Add(new CommonDisplayData(m_item));
        }
        return dataList;
    }

    public override object CreateProduct(StoreCreateParams a_params)
    {
        Init();

        if (a_params.Quantity <= 0)
        {
            Logger.LogError(SUBSYSTEM, "Quantity == 0");
            return null;
        }

        if (m_item == null)
        {
            Logger.LogError(SUBSYSTEM, "m_item is null");
            return null;
        }

        Accounting.Ledger.Reason reason = Accounting.Ledger.Reason.Purchase;
        string transRefNum = GetTransRefNumFromParameters(a_params.CustomFields);

        // If no transac ref num, use reward. Should never get to this point if no transac id
        if (string.IsNullOrEmpty(transRefNum))
        {
            reason = Accounting.Ledger.Reason.Reward;
        }

        // Add an item
        InventoryManager.AddItem(m_item, a_params.Quantity, true, new Accounting.PurchaseInfo(reason)
        {
            gameDetails = "Item purchase",
            transactionReferenceNumber = transRefNum,
            templateId = m_itemTID,
        });
        return m_item;
    }

    public override Factory.ValidateStatus Validate()
    {
        return Factory.ValidateStatus.OK;
    }

    protected void Init()
    {
        // Once found, the asset is kept; a failed lookup leaves it null, so the lookup is retried
        // on every call.
        if (m_item != null) { return; }
        m_item = InventoryManager.FindItemByTID(((int)m_itemTID));
    }
}
