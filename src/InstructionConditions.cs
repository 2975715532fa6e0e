/*
 * Serializable popup conditions, each reading live game state such as heroes, currencies, global
 * stats, inventory, combat or the game state machine. Most override CanConditionStart to return
 * IsSatisfied, so one test both gates the start and marks completion. Three take a baseline or
 * reset a flag in Start and are satisfied only by progress made after it. One of these subscribes
 * to combat wins and unsubscribes on the first win.
 */
using UnityEngine;
using System;
using Instruction;
using Platform;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class NumberOfAwakenedHeroesCondition : PopupCondition
{
    public int m_numberOfHeroes = 0;

    public override bool CanConditionStart()
    {
        // A missing client or hero map blocks the start until hero data exists.
        if (!GameClient.Instance || GameClient.Instance.HeroDataInstances == null)
        {
            return false;
        }

        // With m_numberOfHeroes at 2 and three awakened heroes, 3 is not below 2, so the start
        // passes.
        int awakenedHeroCount = 0;
        foreach (HeroInstance instance in GameClient.Instance.HeroDataInstances.Values)
        {
            if (instance.IsAwakened)
            {
                awakenedHeroCount++;
            }
        }

        if (awakenedHeroCount < m_numberOfHeroes)
        {
            return false;
        }

        return true;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class LifetimeAwakenedHerosIsLessThanCondition : PopupCondition
{
    /// <summary>
    /// This is an exclusive upper bound. With a value of 3, the start is allowed only while
    /// lifetime awakenings are 0, 1 or 2.
    /// </summary>
    public int m_numberOfAwakendHerosIsLessThan = 0;

    public override bool CanConditionStart()
    {
        // The hero map is required even though only the lifetime stat is compared below.
        if (!GameClient.Instance || GameClient.Instance.HeroDataInstances == null)
        {
            return false;
        }

        if(GlobalStats.LifetimeAwakenedHeros.Value.IntValue() >= m_numberOfAwakendHerosIsLessThan)
        {
            return false;
        }
        return true;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class GoldAmountCondition : PopupCondition
{
    public long m_amount = 0;

    public override bool CanConditionStart()
    {
        // Gold is tested through its bool conversion before CurrentGold is read, so a missing gold
        // object blocks the start.
        if (!GameClient.Instance || !GameClient.Instance.Gold)
        {
            return false;
        }

        // This is an inclusive minimum: with m_amount 100, exactly 100 gold passes.
        if(GameClient.Instance.CurrentGold < m_amount)
        {
            return false;
        }
        return true;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class GemsAmountCondition : PopupCondition
{
    public long m_amount = 0;

    public override bool CanConditionStart()
    {
        if (!GameClient.Instance || !GameClient.Instance.Gems)
        {
            return false;
        }

        // This is the same inclusive minimum as gold, but the value comes from Get() converted to
        // a long. The essence and skill point conditions below follow the same pattern.
        if (GameClient.Instance.Gems.Get().LongValue() < m_amount)
        {
            return false;
        }
        return true;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EssenceAmountCondition : PopupCondition
{
    public long m_amount = 0;

    public override bool CanConditionStart()
    {
        if (!GameClient.Instance || !GameClient.Instance.Essence)
        {
            return false;
        }

        if (GameClient.Instance.Essence.Get().LongValue() < m_amount)
        {
            return false;
        }
        return true;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class SkillPointAmountCondition : PopupCondition
{
    public long m_amount = 0;

    public override bool CanConditionStart()
    {
        if (!GameClient.Instance || !GameClient.Instance.SkillPoints)
        {
            return false;
        }

        if (GameClient.Instance.SkillPoints.Get().LongValue() < m_amount)
        {
            return false;
        }
        return true;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerPlayerAttack : PopupCondition
{
    /// <summary>
    /// The baseline of lifetime clicks is set in Start, which must run before IsSatisfied is
    /// meaningful.
    /// </summary>
    protected BigInteger startval;
    protected BigInteger currentval;

    public override void Start()
    {
        startval = new BigInteger(GlobalStats.LifetimeClicks.Value);
    }

    public override bool IsSatisfied()
    {
        // With a baseline of 10, this becomes true once lifetime clicks reach 11.
        return startval < GlobalStats.LifetimeClicks.Value;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerCurrentEnemyIsDefeated : PopupCondition
{
    /// <summary>
    /// The flag is set by Victory and reset in Start, so each start waits for a new win.
    /// </summary>
    private bool m_victory;

    public override void Start()
    {
        m_victory = false;
        // Victory unsubscribes itself, so only the first normal-fight win after Start is recorded.
        Game.instance.Combat.OnWinNormalFight += Victory;
    }

    public override bool IsSatisfied()
    {
        return m_victory;
    }

    private void Victory()
    {
        m_victory = true;
        Game.instance.Combat.OnWinNormalFight -= Victory;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerPlayerUsesAPower : PopupCondition
{
    private BigInteger m_val;

    public override void Start()
    {
        // This snapshot of lifetime ability castings means the condition is satisfied after one
        // more casting is counted.
        m_val = GlobalStats.LifetimeHeroAbilityCastings.Stat.Value;
    }
    public override bool IsSatisfied()
    {
        return m_val < GlobalStats.LifetimeHeroAbilityCastings.Stat.Value;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerCurrentLevel : PopupCondition
{
    public long m_level = 0;
    /// <summary>
    /// This is an exact match, so it turns false again once the player moves past m_level.
    /// </summary>
    public override bool IsSatisfied()
    {
        return m_level == GlobalStats.CurrentLevel.Value;
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerLevelRequirement : PopupCondition
{
    public long m_level = 0;

    public override bool IsSatisfied()
    {
        // This is an inclusive minimum on the current level: with m_level 5, levels 5 and above
        // pass.
        return (GlobalStats.CurrentLevel.Value >= m_level);
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerLevelEqualRequirement : PopupCondition
{
    public long m_level = 0;

    public override bool IsSatisfied()
    {
        return (GlobalStats.CurrentLevel.Value == m_level);
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerHighestLevelEqualRequirement : PopupCondition
{
    public long m_level = 0;

    public override bool IsSatisfied()
    {
        // The level used here is the highest level reached, not the current one.
        return (GlobalStats.HighestLevel.Value == m_level);
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerProgressRequirement : PopupCondition
{
    public long m_highestLevel = 0;
    public int m_newGameCount = 0;

    public override bool IsSatisfied()
    {
        // Both thresholds must hold. With 50 and 1, it needs a highest level of at least 50 and at
        // least one new game.
        return ((GlobalStats.HighestLevel.Value >= m_highestLevel) && (GlobalStats.NewGameCount >= m_newGameCount));
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerCurrentEnemyHealthPercentageIsLessThan : PopupCondition
{
    public double m_threasholdvalue;

    public override bool IsSatisfied()
    {
        // Without an active fight or its simulated enemy, there is no health to compare, so the
        // result is false.
        if (EverClickerTutorialManager.Instance.CurrentFight == null || EverClickerTutorialManager.Instance.CurrentFight.Sim == null)
        {
            return false;
        }
        // This is an inclusive upper bound compared directly with the enemy's HealthPercent.
        return EverClickerTutorialManager.Instance.CurrentFight.Sim.HealthPercent <= m_threasholdvalue;
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerRequiredGameState : PopupCondition
{
    public Game.Keys m_RequiredGameState;

    public override bool IsSatisfied()
    {
        // The state looked up by key must be the current state, so this holds only while that
        // state is active.
        return (Game.instance.StateMachine.Get(m_RequiredGameState) == Game.instance.StateMachine.GetCurrentState());
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class HasCollectedAUpgradeSpell : PopupCondition
{
    public override bool IsSatisfied()
    {
        // This holds once the Upgrade tab has any collected spell. The Quest and Relic conditions
        // do the same with their tabs.
        return (InventoryManager.GetCollectedSpells(SpellTab.Upgrade).Count > 0);
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class HasCollectedAHeroQuestSpell : PopupCondition
{
    public override bool IsSatisfied()
    {
        return (InventoryManager.GetCollectedSpells(SpellTab.Quest).Count > 0);
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverClickerBoostCustomCondition : PopupCondition
{
    public int m_UnlockLevel;
    public float m_EnemyHealthPercentage;
    public int m_BoostCount;

    public override bool IsSatisfied()
    {
        // The enemy is null when no fight is active, which makes the health branch false.
        Simulation.Enemy CurrentEnemy = EverClickerTutorialManager.Instance.CurrentFight == null ? null : EverClickerTutorialManager.Instance.CurrentFight.Sim;
        // Either branch is enough. With m_BoostCount at 1 and one boost collected, the condition
        // passes even outside a fight. Otherwise it needs the unlock level plus enemy health at or
        // below the threshold.
        return (InventoryManager.GetCollectedBoosts().Count >= m_BoostCount ||
               ((GlobalStats.CurrentLevel.Value >= m_UnlockLevel) &&
               CurrentEnemy != null && 
               CurrentEnemy.HealthPercent <= m_EnemyHealthPercentage));
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class HasCollectedAWeaponUpradeSpell : PopupCondition
{
    public override bool IsSatisfied()
    {
        return (InventoryManager.GetCollectedSpells(SpellTab.Relic).Count > 0); 
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverClickerCurrentNewGameCount : PopupCondition
{
    public int m_TargetNewGameCount;
    public override bool IsSatisfied()
    {
        // This is an exact match, so it holds only during the target new game count.
        return GlobalStats.NewGameCount == m_TargetNewGameCount;
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class HeroTalentNotPurchasedCondition : PopupCondition
{
    public string m_heroName;

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }

    public override bool IsSatisfied()
    {
        // A hero that is not found by name gives false. A found hero passes only while its talent
        // index is 0.
        HeroInstance hero = GameClient.Instance.GetHeroInstanceByName(m_heroName);
        if(hero != null && hero.CurrentTalentIndex == 0)
        {
            return true;
        }

        return false;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ItemCountCondition : PopupCondition
{
    [SerializeField][TemplateIDField(typeof(ItemAsset), "Item", "Item", new Type[] { })]
    public int m_itemTID;
    public int m_count = 1;

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }

    public override bool IsSatisfied()
    {
        // A null template ID never satisfies the condition.
        if (m_itemTID != tid.NULL)
        {
            int count = InventoryManager.GetQuantity(m_itemTID);
            // The quantity must equal m_count exactly: with m_count 1, holding two items fails.
            if (count == m_count)
            {
                return true;
            }
        }

        return false;
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class EverclickerCurrentDefeatedCountEqualRequirement : PopupCondition
{
    public long m_defeatedCount = 0;

    public override bool IsSatisfied()
    {
        // This is an exact match on the current defeated count.
        return GlobalStats.CurrentDefeatedCount.Value == m_defeatedCount;
    }
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class MyTimeGateActiveCondition : PopupCondition
{
    public override bool IsSatisfied()
    {
        // HasInstance is checked first, so a missing time gate manager reads as false.
        return TimeGateManager.HasInstance && TimeGateManager.Instance.HasMyTimeGate;
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class HasTemporaryPetCondition : PopupCondition
{
    [SerializeField][TemplateIDField(typeof(PetAsset), "Pet", "Pet", new Type[] { })]
    public int m_pet;

    public override bool IsSatisfied()
    {
        // The pet template ID is checked for temporary ownership only.
        return PetManager.Instance.IsPetTemporarilyOwned(m_pet);
    }
    
    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class MinimumProgressRequirement : PopupCondition
{
    public long m_stars = 0;
    public long m_level = 0;

    public override bool IsSatisfied()
    {
        // Stars decide first, and the playthrough level only breaks a tie. With 3 stars and level
        // 10, four stars pass at any level and three stars need level 10 or above.
        return (GlobalStats.TotalStars > m_stars || (GlobalStats.TotalStars == m_stars && GlobalStats.HighestLevelPlaythrough >= m_level));
    }

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }
}
