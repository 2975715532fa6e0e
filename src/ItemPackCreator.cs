/*
 * Sells a randomized item pack: each unit purchased rolls the pack and grants every rolled item.
 * The pack is a component that Init instantiates lazily from m_itemPackTID, and CreateProduct
 * destroys it afterwards, so each purchase works on a fresh instance. CreateProduct returns the
 * rolled item TIDs and raises an item-pack event carrying the resolved items and hero.
 * GetDisplayData can turn that returned list back into item display entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;

[JsonObject]
public class ItemPackCreator : EverStoreCreator
{
    private const string SUBSYSTEM = "ItemPackCreator";

    public uint m_itemPackTID;

    [JsonIgnore]
    public ItemPackBase m_itemPack;

    [JsonIgnore]
    public override bool CanRefund { get { return false; } }

    [JsonIgnore]
    public override uint ID { get { return m_itemPackTID; } }

    public override List<CommonDisplayData> GetDisplayData(object a_created = null)
    {
        Init();

        List<CommonDisplayData> dataList = new List<CommonDisplayData>();

        // a_created may be the List<int> returned by CreateProduct or an already resolved
        // List<ItemAsset>; either is shown item by item, and anything else falls back to the
        // pack's own display data.
        List<ItemAsset> dropList = a_created as List<ItemAsset>;
        List<int> createdTIDs = a_created as List<int>;
        if (dropList == null && createdTIDs != null)
        {
            dropList = ConvertTIDListToItemAssetList(createdTIDs);
        }
        if (dropList != null)
        {
            foreach (ItemAsset item in dropList)
            {
                dataList.Add(new CommonDisplayData(item));
            }
        }
        else if (m_itemPack != null)
        {
            var commonDisplayDataObject = m_itemPack.GetComponent<CommonDisplayDataBehavior>();
            if (commonDisplayDataObject != null)
            {
                dataList.Add(commonDisplayDataObject.m_displayData);
            }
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

        if (m_itemPack == null)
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
        List<int> dropList = new List<int>();
        List<HeroTemplateAsset> heroAssetList = new List<HeroTemplateAsset>();

        // Add each item to inventory
        for (int heroNumber = 0; heroNumber < a_params.Quantity; heroNumber++)
        {
            // Each roll yields item TIDs, each added with quantity 1, so a TID appearing twice in
            // a roll is granted twice; for Quantity 3 there are three rolls and dropList holds all
            // their TIDs in order.
            var newDropList = m_itemPack.Roll();
            dropList.AddRange(newDropList);
            foreach (var itemTID in newDropList)
            {
                InventoryManager.AddItem(itemTID, 1, true, new Accounting.PurchaseInfo(reason)
                {
                    gameDetails = "Item pack purchase",
                    transactionReferenceNumber = transRefNum,
                    templateId = m_itemPackTID,
                });
            }

            // If the item pack is a chest of a specific hero, save it so we can potentially talk after
            // opening
            var heroAsset = m_itemPack.GetHeroTemplate();
            // Heroes are collected without duplicates across all rolls, so the event can tell a
            // single-hero pack from a mixed one.
            if (heroAsset != null && heroAssetList.Contains(heroAsset) == false)
            {
                heroAssetList.Add(heroAsset);
            }
        }

        // Throw event with the drops along with the chest
        EventParticipant eventParticipant = new EventParticipant();
        var itemPackCreateData = new ItemPackCreateData();
        // TIDs that InventoryManager cannot resolve are left out of the event's item list but stay
        // in the returned list.
        itemPackCreateData.m_itemPackResult = ConvertTIDListToItemAssetList(dropList);
        // A hero is passed only when exactly one distinct hero was seen: three rolls all tied to
        // the same hero give that hero, while two different heroes, or none, give null.
        itemPackCreateData.m_hero = (heroAssetList.Count == 1) ? heroAssetList[0] : null;
        eventParticipant.AddData(itemPackCreateData);
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ITEM_PACK_CREATE, eventParticipant);

        // Destroy the component so another purchase will reload it
        GameObject.Destroy(m_itemPack.gameObject);
        m_itemPack = null;
        return dropList;
    }

    public List<ItemAsset> ConvertTIDListToItemAssetList(List<int> a_itemTIDs)
    {
        List<ItemAsset> itemAssets = new List<ItemAsset>();
        // A null or empty input yields an empty list, never null.
        if (!Enumerable_Extension.IsNullOrEmpty(a_itemTIDs))
        {
            foreach (var itemTID in a_itemTIDs)
            {
                var itemAsset = InventoryManager.FindItemByTID(itemTID);
                if (itemAsset != null)
                {
                    itemAssets.Add(itemAsset);
                }
            }
        }
        return itemAssets;
    }

    public override Factory.ValidateStatus Validate()
    {
        return Factory.ValidateStatus.OK;
    }

    private void Init()
    {
        if (m_itemPack != null) { return; }

        // tid.NULL leaves the pack null, so display data is empty and CreateProduct logs and
        // returns null.
        m_itemPack = (m_itemPackTID != tid.NULL)
            ? AssetFactory.Instance().InstantiateComponent<ItemPackBase>((int)m_itemPackTID)
            : null; // Means we were loaded via JSON

    }
}
