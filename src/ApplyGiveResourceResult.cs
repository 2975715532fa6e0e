/*
 * Gives gems, gold, essence or skill points as a reward. The amount starts at the configured
 * count, is replaced by a named global big-integer stat when one exists, and may be multiplied by
 * the game's effect modifiers floored to a whole number. GetValue computes the same amount for
 * display, but passes false to the modifier query where RunResult passes true. The amount is then
 * either spawned as resource objects or added directly through the client.
 */
using UnityEngine;
using Platform;
using Accounting;

class ApplyGiveResourceResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public InventoryManager.ResourceType m_resourceType;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_statBigIntFormulaName;
    /// <summary>
    /// Serves both as the default amount and as the object count passed when spawning.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_numObjectsToSpawn;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_checkEffectModifiers;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_spawnResource;

    public ApplyGiveResourceResult() : base()
    {
        //empty
    }

    public override Result Clone()
    {
        ApplyGiveResourceResult res = new ApplyGiveResourceResult();
        res.m_resourceType = m_resourceType;
        res.m_statBigIntFormulaName = m_statBigIntFormulaName;
        res.m_numObjectsToSpawn = m_numObjectsToSpawn;
        res.m_checkEffectModifiers = m_checkEffectModifiers;
        res.m_spawnResource = m_spawnResource;
        return res;
    }

    public override string GetValue()
    {
        BigInteger amountToAdd = m_numObjectsToSpawn;

        if (!string.IsNullOrEmpty(m_statBigIntFormulaName))
        {
            // An unknown stat name leaves the configured count in place.
            Stat<BigInteger> s = GlobalStats.GetStat<BigInteger>(m_statBigIntFormulaName);
            if (s != null)
            {
                amountToAdd = s.Value;
            }
        }

        if (m_checkEffectModifiers)
        {
            amountToAdd *= (BigInteger)Mathf.FloorToInt(Game.instance.QueryEffectModifiers(false));
        }

        return amountToAdd.IntValue().ToString();
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        BigInteger amountToAdd = m_numObjectsToSpawn;

        if (!string.IsNullOrEmpty(m_statBigIntFormulaName))
        {
            Stat<BigInteger> s = GlobalStats.GetStat<BigInteger>(m_statBigIntFormulaName);
            if (s != null)
            {
                amountToAdd = s.Value;
            }
        }

        if (m_checkEffectModifiers)
        {
            // Flooring drops the fraction: modifiers of 1.44 keep the amount unchanged, 2.5
            // doubles it, and anything below 1 gives zero.
            amountToAdd *= (BigInteger)Mathf.FloorToInt(Game.instance.QueryEffectModifiers(true));
        }

        if (m_spawnResource)
        {
            // Spawning receives both the computed amount and the configured object count, which
            // differ once a stat or modifier has changed the amount.
            InventoryManager.SpawnResource(m_resourceType, amountToAdd, m_numObjectsToSpawn);
        }
        else
        {
            AddResource(m_resourceType, amountToAdd);
        }

        return true;
    }

    public void AddResource(InventoryManager.ResourceType a_type, BigInteger a_amount)
    {
        // Resource types without a case here are ignored. Gems, essence and skill points carry
        // reward purchase info; gold does not.
        switch (a_type)
        {
            case InventoryManager.ResourceType.GEMS:
                GameClient.Instance.AddGems(a_amount, GameClient.CreatePurchaseInfo(
                    Ledger.Reason.Reward, string.Empty, GameClient.GameItemType.NONE, 0));
                break;
            case InventoryManager.ResourceType.GOLD:
                GameClient.Instance.AddGold(a_amount);
                break;
            case InventoryManager.ResourceType.ESSENCE:
                GameClient.Instance.AddEssence(a_amount, GameClient.CreatePurchaseInfo(
                    Ledger.Reason.Reward, string.Empty, GameClient.GameItemType.NONE, 0));
                break;
            case InventoryManager.ResourceType.SKILLPOINTS:
                GameClient.Instance.AddSkillPoints(a_amount, GameClient.CreatePurchaseInfo(
                    Ledger.Reason.Reward, "AddResource", GameClient.GameItemType.HERO_SKILL_TEMPLATE, 0));
                break;
        }
    }

    public override void GetDisplayInfo(EventParticipant a_participant, ref System.Collections.Generic.List<DisplayInfo> a_inOutList)
    {
        // Displays the configured count, not the stat-based or modified amount that is actually
        // given.
        a_inOutList.Add(new MadlibDisplayInfo("VALUE", m_numObjectsToSpawn.ToString()));
    }
}
