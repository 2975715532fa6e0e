using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Platform.Utility;

/// <summary>
/// Drives the bonus critter. One main critter is tracked in m_prizeObject and is respawned on a
/// random timer. Extra critters from SpawnPrizeWon are kept in m_wonPrizes, and each one expires on
/// its own LosePrizeTime.
/// </summary>
public class PrizeProgression : MonoBehaviour
{
	[SerializeField] private LootTableAsset m_prizeDroppedItemLootTable = null;
	[SerializeField] private LootTableAsset m_prizeCritterDropLootTable = null;
	[SerializeField] private LootTableAsset m_adNotAvailableLootTable = null;
	[SerializeField] private LootTableAsset m_jackpotLootTable = null;
	[SerializeField] private bool m_eventsEnabled = false;
	[SerializeField] private int m_firstLevelToAppear;
	[SerializeField] private float m_minTimeToRemain;
	[SerializeField] private float m_maxTimeToRemain;
	[SerializeField] private float m_speed;
	[SerializeField] private float m_turnSpeed;
	[SerializeField] private float m_killTime;
	[SerializeField] private GameObject m_prizePrefab = null;
	[SerializeField] private Vector3 m_prizePositionLeft;
	[SerializeField] private Vector3 m_prizePositionRight;
	[SerializeField] private Vector3 m_prizeRotationLeft;
	[SerializeField] private Vector3 m_prizeRotationRight;
	[SerializeField] private Vector3 m_leftToRightStartControlPoint;
	[SerializeField] private Vector3 m_leftToRightEndControlPoint;
	[SerializeField] private Vector3 m_rightToLeftStartControlPoint;
	[SerializeField] private Vector3 m_rightToLeftEndControlPoint;
	[SerializeField] private Vector3 m_fullScreenOffset;
	private System.Random m_random = new System.Random();
	private GameObject m_prizeObject = null;
	private PrizeBehavior m_prizeBehavior = null;
	private List<PrizeBehavior> m_wonPrizes = new List<PrizeBehavior>();
	private bool m_spawnPrizeInvoked = false;
	private LootTableAsset m_lootTableToUse = null;
	private Coroutine m_spawnPrizeCR = null;
	private Coroutine m_losePrizeCR = null;
	public float Speed { get { return m_speed; } }
	public float TurnSpeed { get { return m_turnSpeed; } }
	public Vector3 PrizePositionLeft { get { return m_prizePositionLeft; } }
	public Vector3 PrizePositionRight { get { return m_prizePositionRight; } }
	public Vector3 PrizeRotationLeft { get { return m_prizeRotationLeft; } }
	public Vector3 PrizeRotationRight { get { return m_prizeRotationRight; } }
	public Vector3 LeftToRightStartControlPoint { get { return m_leftToRightStartControlPoint; } }
	public Vector3 LeftToRightEndControlPoint { get { return m_leftToRightEndControlPoint; } }
	public Vector3 RightToLeftStartControlPoint { get { return m_rightToLeftStartControlPoint; } }
	public Vector3 RightToLeftEndControlPoint { get { return m_rightToLeftEndControlPoint; } }
	public Vector3 FullScreenOffset { get { return m_fullScreenOffset; } }
	public bool InputEnabled
	{
		get { return m_prizeBehavior != null ? m_prizeBehavior.InputEnabled : false; }
		set { if (m_prizeBehavior != null) m_prizeBehavior.InputEnabled = value; }
	}

	public bool CanSpawnPrize
	{
		get
		{
			if (Game.instance == null || Game.instance.StateMachine == null || Game.instance.Combat == null)
				return false;

			if (!Game.instance.StateMachine.IsInState(Game.Keys.RUNNING) ||
				Game.instance.Combat.TimeGateActive ||
				GlobalStats.CurrentLevel < m_firstLevelToAppear)
				return false;

			return true;
		}
	}

	public void LoadFromPersistence()
	{
		if (Game.instance != null && Game.instance.Combat != null)
		{
			// Removing the handler before adding it keeps repeated loads from subscribing twice.
			Game.instance.Combat.OnTimeGateFinished -= OnTimeGateFinished;
			Game.instance.Combat.OnTimeGateFinished += OnTimeGateFinished;
		}

		m_lootTableToUse = m_prizeCritterDropLootTable;
		DecideNextPrizeTime();
	}

	public void KillPrizes()
	{
		// Each leftover critter is marked as failed and returned to the pool after m_killTime, so
		// its despawn can play out first.
		if (!m_wonPrizes.IsNullOrEmpty())
		{
			foreach (PrizeBehavior pb in m_wonPrizes)
			{
				pb.FailedToCollect();
				GameClient.Instance.PoolManager.ReturnObjectDelayed(pb.gameObject, m_killTime);
			}
		}
		m_wonPrizes.Clear();

		if (m_prizeBehavior != null)
			m_prizeBehavior.FailedToCollect();
		if (m_prizeObject != null)
			GameClient.Instance.PoolManager.ReturnObjectDelayed(m_prizeObject, m_killTime);
		
		m_prizeObject = null;
		m_prizeBehavior = null;
	}

	public void GetPrize(PrizeBehavior a_prizeBehavior)
	{
		// get position of the prize
		Vector3 target_vfx_pos = default(Vector3);
		// The position of the tapped critter is preferred, and the main critter is the fallback.
		// If both are null, the VFX spawns at the origin.
		if (a_prizeBehavior != null)
			target_vfx_pos = a_prizeBehavior.transform.position;
		else if (m_prizeBehavior != null)
			target_vfx_pos = m_prizeBehavior.transform.position;

		// get a loot to give
		var loot = InventoryManager.GetLoot(m_lootTableToUse);

		// remove the prizeBehavior or killed it
		if (m_prizeObject != null && m_prizeBehavior != null && m_prizeBehavior == a_prizeBehavior)
		{
			m_prizeBehavior.Collect();
			GameClient.Instance.PoolManager.ReturnObjectDelayed(m_prizeObject, m_killTime);
			m_prizeObject = null;
			m_prizeBehavior = null;

			DecideNextPrizeTime();
		}
		else if (a_prizeBehavior != null)
		{
			m_wonPrizes.Remove(a_prizeBehavior);

			a_prizeBehavior.Collect();
			GameClient.Instance.PoolManager.ReturnObjectDelayed(a_prizeBehavior.gameObject, m_killTime);
		}

		// Give the player the item
		if (loot is PrizeTypeAsset)
		{
			PrizeTypeAsset prize = (PrizeTypeAsset)loot;
			switch (prize.Type)
			{
			case PrizeTypeAsset.PrizeType.PrizeEvent	: GiveEvent(target_vfx_pos); break;
			case PrizeTypeAsset.PrizeType.Gold			: GiveGold(target_vfx_pos); break;
			case PrizeTypeAsset.PrizeType.Gems 			: GiveGems(target_vfx_pos); break;
			case PrizeTypeAsset.PrizeType.Essence		: GiveEssence(target_vfx_pos); break;
			case PrizeTypeAsset.PrizeType.Loot			:
			{
				// if its jackpot, read the item property otherwise use default_setting to get item from
				LootTableAsset item_table = m_prizeDroppedItemLootTable;
				if (!item_table)
					item_table = Game.instance.ItemProgression;

				InventoryManager.SpawnLoot(item_table, false,
					target_vfx_pos,
					new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward)
					{
						gameDetails = "Prize critter"
					});
				break;
			}
			}
		}
		else
		{
			InventoryManager.SpawnItem(loot, false,
				target_vfx_pos,
				new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Reward) { gameDetails = "Prize critter" });
		}
	}

	public ItemAsset GetAdNotAvailableLoot()
	{
		return InventoryManager.GetLoot(m_adNotAvailableLootTable);
	}

	void OnLevelChange(EventParticipant a_participant, ClickerEvents a_event)
	{
		LevelEventData level_data = a_participant.GetDataByType<LevelEventData>();

		// Unlock prizes after level [firstLevelToAppear in inspector] is beaten
		if (level_data.CurrentLevel >= m_firstLevelToAppear)
		{
			DecideNextPrizeTime();
		}
	}

	void OnTimeGateFinished(TimeGateInstance a_timeGate)
	{
		DecideNextPrizeTime();
	}
	
	void Start()
	{
		if (GameClient.Instance.ClientEventManager)
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnLevelChange);
	}

	void OnDestroy()
	{
		if (GameClient.HasInstance && GameClient.Instance.ClientEventManager)
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnLevelChange);
	}

	void DecideNextPrizeTime()
	{
		// This guard keeps only one SpawnPrize countdown pending. Level changes, time-gate ends
		// and failed spawns all call this method, so without it timers would stack up.
		if (m_spawnPrizeInvoked)
			return;

		// Example: with min 30 and max 90, range is 60 and the next time falls in [30, 90). The
		// Max with 1 keeps the delay at least one second even when min is zero or negative.
		double range = ((double)GlobalStats.PrizeSpawnMaxTime - (double)GlobalStats.PrizeSpawnMinTime);
		double random = m_random.NextDouble() * range;
		float next_prize_time = Mathf.Max((float)((double)GlobalStats.PrizeSpawnMinTime + random), 1.0f);

		Platform.Logging.Logger.LogStatus("PrizeProgression", string.Format("DecideNextPrizeTime - NextTime[{0}] MinTime[{1}] MaxTime[{2}]",
			next_prize_time, GlobalStats.PrizeSpawnMinTime.Value, GlobalStats.PrizeSpawnMaxTime.Value));

		// The critter table is restored here because a jackpot may have swapped m_lootTableToUse.
		m_lootTableToUse = m_prizeCritterDropLootTable;
		m_spawnPrizeCR = StartCoroutine(SpawnPrize(next_prize_time));
		m_spawnPrizeInvoked = true;
	}

	public void SpawnPrizeWon(bool a_forceSpawn = false)
	{
		// if for some reasons the current object still exist, just exit
		if (m_prizeObject != null)
			return;

		// dont check CanSpawnPrize if the spawn is forced
		if (!a_forceSpawn && !CanSpawnPrize)
			return;

		// Check if player has enable the vibration upon prize appear, then vibrate
		if (GameClient.Instance != null && GameClient.Instance.GetSavedVibrationSetting())
		{
			OS.VibrateDevice();
		}

		// spawns the prize
		double lose_prize_time_range = (m_maxTimeToRemain - m_minTimeToRemain);
		// The stay time lies between m_minTimeToRemain and m_maxTimeToRemain. For example, min 5
		// and max 15 give a value in [5, 15).
		double random = m_random.NextDouble() * lose_prize_time_range + m_minTimeToRemain;

		GameObject spawned_prize = GameClient.Instance.PoolManager.RequestObject(m_prizePrefab, gameObject.transform);
		PrizeBehavior prize_behavior = spawned_prize.GetComponent<PrizeBehavior>();
		if (prize_behavior != null)
		{
			// The last argument is an absolute expiry time on the timeSinceLevelLoad clock, which
			// LoseWonPrize compares against.
			prize_behavior.Initialize(this, (float)m_random.NextDouble(), m_random.Next(2) == 1, Time.timeSinceLevelLoad + (float)random);
		}

		// Start the countdown, it will lost the prize of set time remaining expired
		// spawns only 1 critter only (set at level X to have no two critters simultaneously)
		if (m_wonPrizes.Count == 0)
		{
			StartCoroutine(LoseWonPrize((float)random));
		}

		m_wonPrizes.Add(prize_behavior);
	}

	// Coroutinue used to spawn the prize
	IEnumerator LoseWonPrize(float a_timer)
	{
		// Wait the set amount of time remain before killing the spawned prize
		yield return new WaitForSeconds(a_timer);

		// if the list is empty, just exit the coroutine
		if (m_wonPrizes.Count == 0)
			yield break;

		// check the time remaining and add the expired to the index_to_remove list
		List<int> index_to_remove = new List<int>();
		// Indices are collected first so that removing items does not shift the loop.
		for (int i = 0; i < m_wonPrizes.Count; i++)
		{
			if (m_wonPrizes[i].LosePrizeTime <= Time.timeSinceLevelLoad)
				index_to_remove.Add(i);
		}

		// using the index list, remove the index from last to first in order to clean up
		for (int i = index_to_remove.Count-1; i >= 0; i--)
		{
			int index = index_to_remove[i];
			PrizeBehavior pb = m_wonPrizes[index];
			pb.FailedToCollect();
			GameClient.Instance.PoolManager.ReturnObjectDelayed(pb.gameObject, m_killTime);

			m_wonPrizes.RemoveAt(index);
		}

		// if list still has some prize if some error happens with the list (add/remove occur before the coroutine reach null timer.
		// We get the prize with the lower time remaining and restart the coroutine with the remaining time remaining of this prize
		if (m_wonPrizes.Count > 0)
		{
			// This reschedules for the first survivor's expiry. A negative wait completes on the
			// next frame.
			StartCoroutine(LoseWonPrize(m_wonPrizes[0].LosePrizeTime - Time.timeSinceLevelLoad));
		}
	}

	// Called from CSR
	public void CSRSpawnPrize(float a_timer, bool a_forceSpawn)
	{
		// Stopping a pending SpawnPrize coroutine leaves m_spawnPrizeInvoked set. It is cleared
		// only when a SpawnPrize reaches its wait's end.
		StopCurrentPrize();

		m_lootTableToUse = m_prizeCritterDropLootTable;
		m_spawnPrizeCR = StartCoroutine(SpawnPrize(a_timer, true));
	}

	// We force spawn and we give jackpot as loot type
	public void SpawnPrizeJackpot()
	{
		StopCurrentPrize();

		m_lootTableToUse = m_jackpotLootTable;
		m_spawnPrizeCR = StartCoroutine(SpawnPrize(0.0f, true));
	}

	private void StopCurrentPrize()
	{
		if (m_spawnPrizeCR != null)
			StopCoroutine(m_spawnPrizeCR);
		if (m_losePrizeCR != null)
			StopCoroutine(m_losePrizeCR);
	}

	// called to spawn the prize, false by default for a_forceSpawn
	IEnumerator SpawnPrize(float a_timer, bool a_forceSpawn = false)
	{
		// Wait until the wait time is done
		yield return new WaitForSeconds(a_timer);

		// The flag is cleared before the checks below, so the DecideNextPrizeTime call on a failed
		// spawn can schedule again.
		m_spawnPrizeInvoked = false;

		// Check if there is still a penging prize (ie system cancel/start)
		// maybe used when invoke conditions allow that
		if (m_prizeObject != null)
		{
			// A critter still on screen is despawned first. The extra wait lets its kill time pass
			// before the new one appears.
			DespawnPrize();
			// Wait until the despawn process is near to end
			yield return new WaitForSeconds(m_killTime);
		}
		
		// if prize can't be spawned
		if (!a_forceSpawn && !CanSpawnPrize)
		{
			DecideNextPrizeTime();
			yield break;
		}

		// Check if player has enable that vibrate when prize appear, do a 2time vibration delta-ed by 200ms
		StartCoroutine(DoDeviceVibration());
		
		// spawns the prize
		double lose_prize_time_range = (m_maxTimeToRemain - m_minTimeToRemain);
		double random = m_random.NextDouble() * lose_prize_time_range + m_minTimeToRemain;

		m_prizeObject = GameClient.Instance.PoolManager.RequestObject(m_prizePrefab, gameObject.transform);
		m_prizeBehavior = m_prizeObject.GetComponent<PrizeBehavior>();
		if (m_prizeBehavior != null)
		{
			// The last argument is 0, so this main critter's lifetime is enforced by LosePrize
			// rather than by a LosePrizeTime check.
			m_prizeBehavior.Initialize(this, (float)m_random.NextDouble(), m_random.Next(2) == 1, 0.0f);
		}
		
		// Starting the losePrize coroutine, when finished, the despawn prize will be invoked
		// Wont be invoked if the player has pop the prize before time elapsed
		m_losePrizeCR = StartCoroutine(LosePrize((float)random));
		// The coroutine handle is cleared so StopCurrentPrize does not stop a finished coroutine.
		m_spawnPrizeCR = null;
	}

	IEnumerator DoDeviceVibration()
	{
		if (GameClient.Instance == null)
			yield break;

		if (!GameClient.Instance.GetSavedVibrationSetting())
			yield break;

		OS.VibrateDevice();
		yield return new WaitForSeconds(200.0f * 0.001f);
		OS.VibrateDevice();
	}

	IEnumerator LosePrize(float a_timer)
	{
		// Wait the set amount of time remain before killing the spawned prize
		yield return new WaitForSeconds(a_timer);

		// If the critter was already collected or despawned, nothing is done here. Collection
		// schedules the next spawn itself.
		if (m_prizeObject == null)
			yield break;

		DespawnPrize();
		DecideNextPrizeTime();

		m_losePrizeCR = null;
	}

	// Destroy delayed the prize and kill the behavior
	void DespawnPrize()
	{
		if (m_prizeBehavior != null)
			m_prizeBehavior.FailedToCollect();

		// The pool return is delayed by m_killTime so the failure animation can finish.
		GameClient.Instance.PoolManager.ReturnObjectDelayed(m_prizeObject, m_killTime);
		
		m_prizeObject = null;
		m_prizeBehavior = null;
	}

	// showing a popup and spawning essence reward
	void GiveEssence(Vector3 a_position)
	{
		BigInteger essence_to_give = GlobalStats.PrizeEssenceDropAmount.Value;
		// make sure that there is no zero or lower value, if soo, provide a default value.
		if (essence_to_give <= new BigInteger(0))
		{
			Platform.Logging.Logger.LogError("PrizeProgression", string.Format("GiveEssence - Amount[{0}] to give in PrizeEssence is not valid", essence_to_give));
			essence_to_give = new BigInteger(1);
		}

		InventoryManager.SpawnEssence(essence_to_give, 1, a_position);
		ItemBannerManager.Instance.ShowEssence(essence_to_give);
	}

	// showing a popup and spawning gems reward
	void GiveGems(Vector3 a_position)
	{
		long gems_to_give = GlobalStats.PrizeGemDropAmount.Value;
		// make sure that there is no zero or lower value, if soo, provide a default value.
		if (gems_to_give <= 0)
		{
			Platform.Logging.Logger.LogError("PrizeProgression", string.Format("GiveGems - Amount[{0}] to give in PrizeGem is not valid", gems_to_give));
			gems_to_give = 1;
		}

		InventoryManager.SpawnGems(gems_to_give, 1, a_position, null);
		ItemBannerManager.Instance.ShowGems(gems_to_give);
	}

	// showing a popup and spawning gold reward
	void GiveGold(Vector3 a_position)
	{
		BigInteger gold_to_give = GlobalStats.PrizeGoldDropAmount.Value;
		// make sure that there is no zero or lower value, if soo, provide a default value.
		if (gold_to_give <= new BigInteger(0))
		{
			Platform.Logging.Logger.LogError("PrizeProgression", string.Format("GiveGold - Amount[{0}] to give in PrizeGold is not valid", gold_to_give));
			gold_to_give = new BigInteger(1);
		}

		InventoryManager.SpawnGold(gold_to_give, 1, a_position);
		ItemBannerManager.Instance.ShowGold(gold_to_give);
	}

	public bool CanGiveEvent(string a_eventType)
	{
		// Events are given only when enabled, not on a boss level, when no prize event is already
		// running, and when a MarketingManager exists.
		bool canGive = m_eventsEnabled && !CombatHelpers.IsCurrentLevelBoss() && !PrizeEventControl.IsEventActive && MonoSingleton<MarketingManager>.Instance;

		// check for rewarded videos
		if (canGive && !string.IsNullOrEmpty(a_eventType))
		{
			canGive = MonoSingleton<MarketingManager>.Instance.CanShowClientRewardedVideoAd(a_eventType);
		}

		return canGive;
	}

	private void GiveEvent(Vector3 a_position)
	{
		// A second event is not created while one is active, even though the prize was rolled.
		if(!PrizeEventControl.IsEventActive)
		{
			PrizeEventControl.CreatePrizeEvent(a_position);
		}
	}
}
