using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Platform.Logging;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Computes gold earned while the player was away from elapsed server time, the current enemy's
/// health and gold, damage per tick and a tier cap and bonus keyed by the premium vault level. The
/// result is held in PendingPassiveGold until Collect is called.
/// </summary>
public class PassiveSimulator : Singleton<PassiveSimulator>
{
	private const string SUBSYSTEM = "PassiveSimulator";
	private const int PASSIVE_SIMULATION_TIER_DATA_TID = 1773241752; // HACK Match the GUID in client assets
	/// <summary>
	/// Absences shorter than this yield no gold and leave the last collect time unchanged, so short
	/// gaps keep adding up until the threshold is reached.
	/// </summary>
	private const double MIN_SECONDS_CHANGE_TO_PROCESS = 03.0 * 60.0; // 3 minutes

	// determines the time passed since the player was last in Idle Play and then simulates gold based on current game state
	public delegate void PassiveGoldCalculatedEvent( bool a_succeeded );

	private bool updatingServerTime = false;
	/// <summary>
	/// FAILED's UTC value is used as a sentinel meaning no server time has arrived yet; the retry
	/// loop and the failure check both compare against it.
	/// </summary>
	private System.DateTime m_serverTime = (Platform.Login.ServerTimeArgs.FAILED).UTC; // Current server time as of when the PassiveGoldCalculation started

	[System.Serializable]
	public class SimulationPersistData
	{
		[PropertyFlags( PropertyFlags.PF_SAVE )]
		public System.DateTime m_lastCollectTime = new System.DateTime();
	}

	public BigInteger PendingPassiveGold
	{
		get;
		private set;
	}

	public float SimulateTime // currently only public for debugging
	{
		get;
		private set;
	} = 0.0f;

	private SimulationPersistData PersistData
	{
		get;
		set;
	}

	private PassiveSimulationTierData TierData
	{
		get;
		set;
	}

	public bool IsFull // for use with GUI in calculating full if simulateTime is at max simulationTime
	{
		get
		{
			// Both sides are truncated to whole seconds, so a fractional difference left by the
			// clamp still counts as full.
			return (int) this.GetMaxSimulationSeconds() == ( int ) this.SimulateTime;
		}
	}

	public float SimulateTimePercent
	{
		get
		{
			// Divides by zero when the max is zero, for example with no DPT or no tier, which
			// gives NaN or infinity instead of a percentage.
			return ( int ) this.SimulateTime / ( float ) (( int ) this.GetMaxSimulationSeconds());
		}
	}

	private void LoadFromPersistence()
	{
		Logger.LogStatus( SUBSYSTEM, "LoadFromPersistence" );

		// When nothing is saved, the defaults from InitPersistData stay in place, so PersistData
		// is never null past this point.
		SimulationPersistData data = Singleton<PersistenceManager>.Instance().GetObject<SimulationPersistData>( null, true );
		if ( data != null )
		{
			this.PersistData = data;
		}

		Logger.LogStatus( SUBSYSTEM, "LoadFromPersistence " + this.PersistData.m_lastCollectTime.ToString() );
	}

	public void WriteToPersistence()
	{
		Logger.LogStatus( SUBSYSTEM, "WriteToPersistence" );

		if ( this.PersistData == null )
		{
			this.InitPersistData();
		}
		Singleton<PersistenceManager>.Instance().SaveObject<SimulationPersistData>( this.PersistData, null );
	}

	private void OnCreateInstance()
	{
		// InitPersistData has to run before LoadFromPersistence, because the load only replaces
		// PersistData when saved data exists and the log line after it reads PersistData.
		this.InitPersistData();
		this.GetTierData();
		this.LoadFromPersistence();
		this.PendingPassiveGold = BigInteger.CreateWithValueZero;
	}

	private void InitPersistData()
	{
		// MinValue marks a save that has never collected; CalculatePassiveGold detects it and
		// restarts the clock at the current server time rather than crediting the whole span since
		// year one.
		this.SetLastCollectTime( System.DateTime.MinValue ); // Default old persist data.
	}

	public void SetLastCollectTime( System.DateTime a_lastCollectTime )
	{
		Logger.LogStatus( SUBSYSTEM, "SetLastCollectTime " + a_lastCollectTime.ToString() );

		if ( this.PersistData == null )
		{
			this.PersistData = new SimulationPersistData();
		}

		this.PersistData.m_lastCollectTime = a_lastCollectTime;
	}

	public void CalculatePassiveGoldAsync( PassiveGoldCalculatedEvent a_event = null )
	{
		Runnable.Run( CalculatePassiveGoldCR( a_event ), "CalculatePassiveGoldCR" );
	}

	private void OnServerTime( Platform.Login.ServerTimeArgs a_serverTime )
	{
		this.updatingServerTime = false;
		this.m_serverTime = a_serverTime.UTC;
	}

	private IEnumerator CalculatePassiveGoldCR( PassiveGoldCalculatedEvent a_event = null )
	{
		// Update Server Time.
		this.m_serverTime = ( Platform.Login.ServerTimeArgs.FAILED ).UTC;
		this.updatingServerTime = true;
		// Makes up to six requests and stops as soon as one returns a time other than the FAILED
		// sentinel. Each pass waits for the callback to clear updatingServerTime.
		for ( int tryCount = 0; this.m_serverTime == (Platform.Login.ServerTimeArgs.FAILED).UTC && tryCount <= 5; ++tryCount )
		{
			this.updatingServerTime = true;
			Platform.Login.AuthV1.LoginClient.Instance().RequestServerTime( OnServerTime );
			while ( this.updatingServerTime )
			{
				yield return null;
			}
		}

		// At this point we have server time, or have failed to retrieve it.
		if ( this.m_serverTime == (Platform.Login.ServerTimeArgs.FAILED).UTC )
		{
			if ( a_event != null )
			{
				a_event( false );
			}
			yield break;
		}

		// Zero means the simulated span is measured from the last collect time to the server time
		// just fetched.
		bool succeeded = this.CalculatePassiveGold( 0 );
		if ( a_event != null )
		{
			a_event( succeeded );
		}
	}

	/// <summary>
	/// A positive a_forTimeInSeconds simulates exactly that span with no minimum and no cap. Zero
	/// or a negative value measures the span from the last collect time. Returns false without
	/// changing state further when there is nothing to award. PendingPassiveGold is reset on every
	/// call, not accumulated.
	/// </summary>
	public bool CalculatePassiveGold( int a_forTimeInSeconds )
	{
		Logger.LogStatus( SUBSYSTEM, "CalculatePassiveGold" );
		PendingPassiveGold = BigInteger.CreateWithValueZero;
		this.SimulateTime = 0.0f;

		if ( !Platform.Utility.MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce )
		{
			Logger.LogStatus( SUBSYSTEM, "waiting for PelletixServerTime to query server" );
			return false;
		}

		if ( a_forTimeInSeconds > 0 )
		{
			// The coroutine path does not set m_serverTime here, so direct calls with an explicit
			// span take it from PelletixServerTime.
			m_serverTime = Platform.Utility.MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
		}

		// set the last collect time to now if we have never collected gold before
		if ( this.PersistData.m_lastCollectTime == System.DateTime.MinValue ) // Default old persist data.
		{
			Logger.LogStatus( SUBSYSTEM, "no gold has ever been collected yet. setting to server time." );
			// A first collect starts the clock here. The elapsed time then comes out near zero, so
			// the minimum-time check below returns false.
			this.SetLastCollectTime( m_serverTime );
			this.WriteToPersistence();
		}

		// check if we need a calculation or just return
		HeroInstance hero = Game.instance.CurrentHero;
		if ( hero == null || !hero.IsAwakened )
		{
			Logger.LogStatus( SUBSYSTEM, "No heros are awakened" );
			return false;
		}

		if ( GlobalStats.DPTFormula.Get() <= 0 )
		{
			Logger.LogStatus( SUBSYSTEM, "DPTFormula is <= 0" );
			return false;
		}

		Simulation.Enemy enemy = Game.instance.Combat.GetEnemyForLevel( GlobalStats.CurrentLevel );
		if ( enemy == null )
		{
			Logger.LogStatus( SUBSYSTEM, "no enemy for level " + GlobalStats.CurrentLevel );
			return false;
		}

		// work out how long to simulate for
		if ( a_forTimeInSeconds <= 0 )
		{
			Logger.LogStatus( SUBSYSTEM, $"Current Times {m_serverTime}, {this.PersistData.m_lastCollectTime} " );
			System.TimeSpan timePassed = m_serverTime - this.PersistData.m_lastCollectTime;
			double secondsPassed = timePassed.TotalSeconds;
			if ( secondsPassed < MIN_SECONDS_CHANGE_TO_PROCESS )
			{
				Logger.LogStatus( SUBSYSTEM, $"Not enough time passed {secondsPassed}, {MIN_SECONDS_CHANGE_TO_PROCESS}" );
				return false;
			}

			this.SimulateTime = ( float ) secondsPassed;
			float maxSimulationSeconds = this.GetMaxSimulationSeconds();
			Logger.LogStatus( SUBSYSTEM, $"total seconds passed = {secondsPassed}, maxSimTime = {maxSimulationSeconds}" );
			// Caps offline time at the tier maximum. When there is no tier data the cap is zero
			// and the check below returns.
			this.SimulateTime = Mathf.Clamp( this.SimulateTime, 0.0f, maxSimulationSeconds );
			if ( this.SimulateTime <= 0.0f )
			{
				Logger.LogStatus( SUBSYSTEM, "SimulateTime is zero. so returning" );
				return false;
			}
		}
		else
		{
			Logger.LogStatus( SUBSYSTEM, $"told to simulate for {a_forTimeInSeconds}secs" );
			this.SimulateTime = a_forTimeInSeconds;
		}

		bool wasIdle = Game.instance.IsIdle;
		if ( wasIdle )
		{
			// Both the idle reset and the active-play event happen before the gold math. Several
			// early returns below skip the matching passive-play event sent at the end.
			Game.instance.IdleTimeReset = 0;
			// set ourselves to a passive state while we process the offline time if we were on the active screen
			MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent( ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY );
		}

		// Calculate passive gold
		float mobDelay = ( GlobalStats.CurrentLevel % 5 == 0 ) ? Game.instance.m_bossSpawnDelay : Game.instance.m_spawnDelay;
		Logger.LogStatus( SUBSYSTEM, $"Enemy.maxHealth = {enemy.maxHealth.ToDisplayString()}, DPTFormula = {GlobalStats.DPTFormula.Get().ToDisplayString()} mobDelay = {mobDelay}" );
		// ComputePercent appears to give health / DPT, which is seconds to kill when DPT is damage
		// per second. For example, 5000 health at 1000 DPT plus a 2 second spawn delay gives 7
		// seconds per kill.
		double timePerKill = BigInteger.ComputePercent( enemy.maxHealth, GlobalStats.DPTFormula.Get(), 100000L ) + mobDelay;
		if ( timePerKill <= 0.0 )
		{
			Logger.LogStatus( SUBSYSTEM, "timePerKill is <= 0 so returning." );
			return false;
		}

		// Truncates to whole kills: 600 seconds at 7 seconds per kill gives 85 kills, and the
		// leftover time is lost.
		BigInteger totalKills = ( long ) ( (SimulateTime) / timePerKill );
		if ( totalKills <= 0 )
		{
			Logger.LogStatus( SUBSYSTEM, "totalKills is <= 0. so returning" );
			return false;
		}

		float tierBonus = this.GetTierGoldCollectionBonus();
		Logger.LogStatus( SUBSYSTEM, $"Params to calculate gold timePerKill = {timePerKill}, SimulateTime = {SimulateTime}, Enemy.gold = {enemy.gold.ToDisplayString()} totalKills = {totalKills}, collectionBonus = {tierBonus}" );
		BigInteger passiveGoldEarned = totalKills * enemy.gold;

		// BEGIN IdleBonuses. This logic could be put somewhere else if needed
		// Apply the gold collection tier multiplier
		if ( tierBonus <= 0.0f )
		{
			PendingPassiveGold += passiveGoldEarned;
		}
		else
		{
			// The bonus is added on top of the base. With 1000 gold and a 0.25 bonus the result is
			// 1000 + 250 = 1250, and any fractional part rounds up.
			PendingPassiveGold += passiveGoldEarned + ( ( new BigFloat(passiveGoldEarned) ) * (BigFloat) tierBonus).ToBigInteger(BigInteger.RoundingModeType.RoundUp);
		}
		// END IdleBonuses

		Logger.LogStatus( SUBSYSTEM, "PassiveGold calculation complete calculated passive gold = " + PendingPassiveGold.ToDisplayString() );

		if ( wasIdle ) // notify the engine that we are now Passive
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent( ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY );
		}
		
		return true;
	}

	public float GetMaxSimulationSeconds()
	{
		// return 0 if the player does not have DPT is more than 0
		if ( GlobalStats.DPTFormula.Get() == 0 )
		{
			return 0.0f;
		}

		// return the max seconds from the PassiveSimulationTier data		
		PassiveSimulationTierData dataTemplate = this.GetTierData();
		if ( dataTemplate == null )
		{
			return 0.0f;
		}

		PassiveSimulationTierData.SimulationTier currentTier = dataTemplate.FindSimulationTier( (int)GlobalStats.PremiumTreasureVaultLevel.Get() );
		if ( currentTier == null )
		{
			return 0.0f;
		}

		return currentTier.MaxSimulationSeconds;
	}

	public float GetTierGoldCollectionBonus()
	{
		// return the bonus from the PassiveSimulationTier data		
		PassiveSimulationTierData dataTemplate = this.GetTierData();
		if ( dataTemplate == null )
		{
			return 0.0f;
		}

		PassiveSimulationTierData.SimulationTier currentTier = dataTemplate.FindSimulationTier( (int)GlobalStats.PremiumTreasureVaultLevel.Get() );
		if ( currentTier == null )
		{
			return 0.0f;
		}

		return currentTier.GoldCollectionBonus;
	}

	private PassiveSimulationTierData GetTierData()
	{
		if ( TierData == null )
		{
			// Loaded once and cached. A null result is retried on every later call.
			TierData = MonoSingleton<AssetCacher>.Instance.CacheAsset<PassiveSimulationTierData>( PASSIVE_SIMULATION_TIER_DATA_TID, 1, AssetCacher.FlushMethod.Remove );
		}

		return TierData;
	}

	// Needs to be called when the player accepts the pending gold
	public void Collect( BigInteger a_gold )
	{
		Logger.LogStatus( SUBSYSTEM, "Collect" );

		// Resets the clock to the current server time at collection, so the next calculation
		// counts only from here, whatever gold is passed in.
		this.SetLastCollectTime( Platform.Utility.MonoSingleton<PelletixServerTime>.Instance.GetServerTime() );
		this.WriteToPersistence();

		if ( a_gold > 0 )
		{
			Logger.LogStatus( SUBSYSTEM, "Welcome Back adding " + a_gold + " gold to the player" );
			MonoSingleton<GameClient>.Instance.AddGold( a_gold, false );
		}

		PendingPassiveGold = BigInteger.CreateWithValueZero;
	}

	public PassiveSimulationTierData.SimulationTier FindSimulationTier( int a_vaultLevel )
	{
		PassiveSimulationTierData dataTemplate = this.GetTierData();
		if ( dataTemplate == null ) { return null; }

		return dataTemplate.FindSimulationTier( a_vaultLevel );
	}

	public void GamePaused()
	{
		Logger.LogStatus( SUBSYSTEM, "GamePaused" );

		// Without a valid server time, neither the collect time nor the save is updated while
		// paused.
		if ( !Platform.Utility.MonoSingleton<PelletixServerTime>.HasInstance ||
			 !Platform.Utility.MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce )
		{
			Logger.LogStatus( SUBSYSTEM, "waiting for PelletixServerTime to query time" );
			return;
		}

		// If there's no pending collect, update our Passive Simulation Last Collect Time
		if ( PendingPassiveGold.IsZero() )
		{
			Logger.LogStatus( SUBSYSTEM, "No pending gold updating lastCollectTime" );
			SetLastCollectTime( Platform.Utility.MonoSingleton<PelletixServerTime>.Instance.GetServerTime() );
		}
		WriteToPersistence();
	}
}
