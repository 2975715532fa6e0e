/*
 * Grants one of every item listed in a loot table, each recorded as a reward. Items are either
 * spawned into the world or added straight to the inventory.
 */
using Platform;
using Accounting;

class ApplyGiveEachItemResult : ClickerEffects.ClickerResult {
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LootTableAsset m_ItemTable;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_spawnItems = false;

    public ApplyGiveEachItemResult() : base() {
        //empty
    }

    public override Result Clone() {
        ApplyGiveEachItemResult res = new ApplyGiveEachItemResult();
        res.m_ItemTable = m_ItemTable;
        res.m_spawnItems = m_spawnItems;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant) {
        // This is the one result here that returns false. A missing table, client, client
        // constants or game stops it before any item is given.
        if(m_ItemTable == null || !GameClient.HasInstance || !GameClient.Instance.ClientConstants || Game.instance == null)
        {
            return false;
        }

        // Entries are walked in order, one item per entry, so an item listed twice is given twice.
        foreach(LootEntry l in m_ItemTable.LootEntries)
        {
            if (m_spawnItems)
            {
                InventoryManager.SpawnItem(l.ItemTID, false, null, new PurchaseInfo(Ledger.Reason.Reward));
            }
            else
            {
                InventoryManager.AddItem(l.ItemTID, 1, true, new PurchaseInfo(Ledger.Reason.Reward));
            }
        }

        return true;
    }
}
