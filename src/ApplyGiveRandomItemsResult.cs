/*
 * Rolls a loot table a configured number of times, spawning each roll as a reward. When double
 * prizes are allowed, each iteration may add an extra roll if the game grants one. The roll count
 * is also exposed as the VALUE display entry.
 */
using Platform;
using Platform.Logging;
using Accounting;

class ApplyGiveRandomItemsResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_numObjectsToSpawn;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LootTableAsset m_ItemTable;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_allowDoublePrize;

    public ApplyGiveRandomItemsResult() : base()
    {
        //empty
    }

    public override Result Clone()
    {
        ApplyGiveRandomItemsResult res = new ApplyGiveRandomItemsResult();
        res.m_numObjectsToSpawn = m_numObjectsToSpawn;
        res.m_ItemTable = m_ItemTable;
        res.m_allowDoublePrize = m_allowDoublePrize;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // Zero is logged and skipped. A negative count skips the loop without a log.
        if (m_numObjectsToSpawn == 0)
        {
            Logger.LogError("ApplyGiveRandomItemsResult", "Number of resources to spawn is 0, skipping resource spawn.");
            return true;
        }

        for (int i = 0; i < m_numObjectsToSpawn; i++)
        {
            InventoryManager.SpawnLoot(m_ItemTable, false, null, new PurchaseInfo(Ledger.Reason.Reward));
            // The bonus is checked on each iteration, so 3 rolls with double prizes allowed give
            // between 3 and 6 spawns.
            if (m_allowDoublePrize && Game.instance.DoublePrizeBonus())
            {
                InventoryManager.SpawnLoot(m_ItemTable, false, null, new PurchaseInfo(Ledger.Reason.Reward));
            }
        }

        return true;
    }

    public override void GetDisplayInfo(EventParticipant a_participant, ref System.Collections.Generic.List<DisplayInfo> a_inOutList)
    {
        // Shows the configured roll count, not the number of spawns after double prizes.
        a_inOutList.Add(new MadlibDisplayInfo("VALUE", m_numObjectsToSpawn.ToString()));
    }
}
