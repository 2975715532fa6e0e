/*
 * Holds the state of one enemy encounter: its position, type and subtype, spawn data, scene
 * object, visual and simulation. Kill, Vanish and Cleanup each take the enemy out of the scene,
 * and the first of them to run clears EnemyObject and Visual so that later calls do nothing. Kill
 * is the only one that updates lifetime stats, hands out rewards and raises the death and tutorial
 * events. Attack and damage calls are sent to the visual only while the scene object is set.
 */
using UnityEngine;

public class FightData
{
	public enum TypeEnum
	{
		UNDEFINED,
		STANDARD,
		MAIN_BOSS,
		MINI_BOSS,
		TIME_DEVOURER,
        TIME_GATE,
	}

	public enum SubTypeEnum
	{
		DEFAULT,
		SILVER,
        GOLD,
		TIMESCAR,
	}

	public FightData()
	{
	}

	public CombatPosition Position { get; set; }
	public TypeEnum Type { get; set; }
	public SubTypeEnum SubType { get; set; }
	public EncounterAsset.Mob MobData { get; set; }
	public GameObject EnemyObject { get; set; }
	public EnemyVisual Visual { get; set; }
	public Simulation.Enemy Sim { get; set; }
	public long LevelOverride { get; set; }
	public float ScaleAdditive { get; set; }
	public bool WasModified { get; set; }

	/// <summary>
	/// TIME_GATE is not a boss type, so time gate enemies skip the boss-only victory and key logic
	/// in Kill.
	/// </summary>
	public static bool IsBoss(FightData.TypeEnum a_type)
	{
		return a_type == FightData.TypeEnum.MAIN_BOSS || a_type == FightData.TypeEnum.MINI_BOSS || a_type == FightData.TypeEnum.TIME_DEVOURER;
	}

	public bool Boss { get { return IsBoss(Type); } }
	public bool MainBoss { get { return Type == TypeEnum.MAIN_BOSS; } }
	public bool MiniBoss { get { return Type == TypeEnum.MINI_BOSS; } }
	public bool TimeDevourer { get { return Type == TypeEnum.TIME_DEVOURER; } }
    public bool TimeGate { get { return Type == TypeEnum.TIME_GATE; } }

    public bool Silver { get { return SubType == SubTypeEnum.SILVER; } }
    public bool Golden { get { return SubType == SubTypeEnum.GOLD; } }
    public bool Timescar { get { return SubType == SubTypeEnum.TIMESCAR; } }

    /// <summary>
    /// True for timescar, silver or golden enemies, or when CombatHelpers reports this position's
    /// level as the highest-level playthrough.
    /// </summary>
    public bool SaveFight()
	{
        bool stopSave = CombatHelpers.IsHighestLevelPlaythrough(Position.Level);
		return
			Timescar || Silver || Golden || 
			stopSave;
	}

	/// <summary>
	/// Checks EnemyObject but then calls Visual, so the two are expected to be set and cleared
	/// together, as Kill, Vanish and Cleanup do.
	/// </summary>
	public void OnAttacked(BigInteger a_dmg, BigInteger a_attack, BigInteger a_crit, BigInteger a_directDamage, BigInteger a_petDamage)
	{
		if (EnemyObject != null)
        {
            Visual.OnAttacked(a_dmg, a_attack, a_crit, a_directDamage, a_petDamage);
        }
	}

	public void PerformAttack()
	{
		if (EnemyObject != null)
        {
            Visual.OnAttack();
        }
	}

	public void Kill()
    {
		if (EnemyObject != null)
		{
            // The visual is kept in a local and both fields are cleared before OnDeath runs, so
            // nothing that runs in the meantime can start a second Kill.
            var visual = Visual;
            EnemyObject = null;
            Visual = null;
            
            visual.OnDeath(true);
            
            // The victory animation plays only for bosses beaten on the current highest level and
            // only while the hero's visual is active. The time devourer also turns the hero to
            // face the camera.
            if (Boss && CombatHelpers.IsCurrentLevelHighest() && Game.instance.CurrentHero != null && Game.instance.CurrentHero.HeroVisualActive)
            {
                Game.instance.CurrentHero.VisualInstance.PlayVictoryAnimation(true);
                
                if (TimeDevourer)
				{
					Game.instance.CurrentHero.LookAtCamera();
				}
			}

            if (Boss && CombatHelpers.IsCurrentLevelHighest() && Game.instance.CurrentPet != null && Game.instance.CurrentPet.PetVisualActive)
            {
                Game.instance.CurrentPet.VisualInstance.PlayVictoryAnimation(true);
            }

			GlobalStats.LifetimeDefeatedEnemies.Add(1);
			if (Golden) { GlobalStats.LifetimeDefeatedGoldenEnemies.Add(1); }
            if (Silver) { GlobalStats.LifetimeDefeatedSilverEnemies.Add(1); }
            if (TimeDevourer) { GlobalStats.LifetimeDefeatedTimeDevourEnemies.Add(1); }
            if (Timescar) { GlobalStats.LifetimeDefeatedTimeScarEnemies.Add(1); }
            if (Boss) { GlobalStats.LifetimeDefeatedBossEnemies.Add(1); }

            // Time devourers never drop gold. For other enemies the second argument is 25 when the
            // enemy is golden and 5 otherwise.
            if (!TimeDevourer && Sim.gold > 0)
            {
                Game.instance.SpawnEnemyGold(100, Golden ? 25 : 5);
            }

			if (Timescar)
			{
				InventoryManager.SpawnEssence(GlobalStats.TimescarBossEssenceDrop, 1);
                GlobalStats.NotTimescarBossLevel.Set(GlobalStats.CurrentLevel);
			}

			// Silver enemies skip the normal item chance. Instead they drop
			// SilverEnemyItemDropBuff loot items, and each item can be doubled by
			// DoublePrizeBonus.
			if (!TimeDevourer && !Silver)
			{
				Game.instance.ItemChanceKill();
			}

			if (Silver)
			{
                for (int i = 0; i < GlobalStats.SilverEnemyItemDropBuff; i++)
                {
                    InventoryManager.SpawnLoot(Game.instance.ItemProgression, false, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward));
                    if (Game.instance.DoublePrizeBonus())
                    {
                        {
                            InventoryManager.SpawnLoot(Game.instance.ItemProgression, false, null, new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward));
                        }
                    }
                }
			}

            if (Boss && !TimeDevourer && CombatHelpers.IsCurrentLevelHighest() && TimeGateManager.Instance.CanDropTimeGateKey)
            {
                // Both stage rules apply only while NewGameCount is 0 or less. After that the drop
                // depends on the roll alone.
                bool forceRollThisStage = GlobalStats.NewGameCount <= 0 && GlobalStats.CurrentLevel == TimeGateManager.Instance.ForceKeyDropStage;
                bool preventDropBeforeThisStage = GlobalStats.NewGameCount <= 0 && GlobalStats.CurrentLevel < TimeGateManager.Instance.KeyDropDontAllowBeforeLevel;

                if (!preventDropBeforeThisStage)
                {
                    if (forceRollThisStage || TimeGateManager.Instance.RollTimeGateKeyDrop())
                    {
                        World enemyWorld = null;
                        bool isMiniboss = this.MiniBoss;
                        if (Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.Planet != null && Game.instance.Combat.Planet.CurrentWorld != null)
                        {
                            enemyWorld = Game.instance.Combat.Planet.CurrentWorld;
                        }

                        if (enemyWorld == null)
                        {
                            Platform.Logging.Logger.LogError("FightData", "Unable to get TimeGate Enemy World!");
                        }

                        // The key is still spawned when the world lookup fails, with a null world,
                        // after the error is logged.
                        InventoryManager.SpawnTimeGateKey(enemyWorld, isMiniboss);
                    }
                }
            }

            if (this.TimeGate)
            {
                // Gem drops for time gate enemies need a TimeGateManager instance. Without one
                // they are skipped silently.
                if (TimeGateManager.HasInstance)
                {
                    if (TimeGateManager.Instance.RollEnemyGemDrop())
                    {
                        InventoryManager.SpawnGems(TimeGateManager.Instance.GetEnemyGemDropAmount());
                    }
                }
            }

            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_DEATH, new EventParticipant());
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_DEFEAT_MONSTER);
        }
	}

	public BigInteger GetGoldValue()
	{
        BigInteger goldValue = new BigInteger(Sim.gold);
        return goldValue;
	}

    /// <summary>
    /// Removes the enemy like Kill but passes false to OnDeath and gives no rewards, stats or
    /// events.
    /// </summary>
    public void Vanish()
    {
        if (EnemyObject != null)
        {
            var visual = Visual;
            EnemyObject = null;
            Visual = null;
            
            visual.OnDeath(false);
        }
    }
    
	/// <summary>
	/// Destroys the scene object directly without calling OnDeath.
	/// </summary>
	public void Cleanup()
	{
		if (EnemyObject != null)
		{
			Object.Destroy(EnemyObject);
			EnemyObject = null;
			Visual = null;
		}
	}

	/// <summary>
	/// Setting the same subtype again is a no-op and leaves WasModified unchanged. Otherwise the
	/// visual is refreshed if one exists.
	/// </summary>
	public void SetSubType(FightData.SubTypeEnum a_newSubType)
	{
		if (SubType == a_newSubType)
		{
			return;
		}

		SubType = a_newSubType;
		WasModified = true;
		if (Visual != null)
        {
            Visual.UpdateVisual();
        }
	}

	public override string ToString()
	{
		return string.Format("FightData - Type[{0}] SubType[{1}] Position[{2}] EnemyObj[{3}]", Type, SubType, Position, EnemyObject);
	}
}
