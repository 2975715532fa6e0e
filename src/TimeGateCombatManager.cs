/*
 * Tracks one time gate session. Start stores the instance, marks it in session, and sets the
 * battle counter to 1 and the enemy maximum health from its formula. OnEnemyKilled advances the
 * counter while the session is active, and Stop records the kills and clears the session. Progress
 * is counted as the gate's earlier kills plus the current battle, and it drives both the enemy
 * scale and whether fighting may continue. The battle counter and maximum health are kept in
 * GlobalStats, so every reader of those stats sees this session's values.
 */
using UnityEngine;

public class TimeGateCombatManager
{

	public TimeGateCombatManager() {}

    public TimeGateInstance TimeGate { get; private set; }

    public bool TimeGateActive { get; private set; }

    public float TimeGateExtendTimeBy { get; set; }

    public long CurrentBattle => (long)GlobalStats.TimeGateCurrentBattle;

    public BigInteger CurrentEnemyMaxHealth => (BigInteger)GlobalStats.TimeGateEnemyHealthMax;

    /// <summary>
    /// This throws when TimeGate is null, so it should be read only between Start and Stop.
    /// </summary>
    public float TotalTimeGateTime => TimeGate.Template.SessionTimeLimitSeconds + TimeGateExtendTimeBy;

    public float CurrentScalePercent {
        get {
            float kills;
            // Progress is mapped linearly from MinEnemyScale up to 1. With min 0.5, 3 earlier
            // kills, battle 2 and 10 kills needed, 5/10 gives 0.75. With no gate, or no positive
            // target, it uses the midpoint, 0.5.
            if (TimeGate != null && TimeGate.TotalKillsNeeded > 0) {
                var currentKills = (TimeGate.TotalKillsAcquired + CurrentBattle);
                kills = currentKills / (float)TimeGate.TotalKillsNeeded;
            }
            else {
                kills = 0.5f;
            }
            var max = 1f;
            var min = Platform.Utility.MonoSingleton<TimeGateManager>.Instance.MinEnemyScale;

            var scale = kills * (max - min);
            var currentScale = min + scale;
            return currentScale;
        }
    }

    public EncounterAsset.Mob TimeGateEnemyData => TimeGate.EnemyMobData;

    public bool CanContinueFighting {
        get {
            if (TimeGate == null) {
                return false;
            }
            var currentKills = (TimeGate.TotalKillsAcquired + CurrentBattle);
            // Fighting stops only once the count goes past the target, so a count equal to the
            // target still allows a fight.
            if (currentKills > TimeGate.TotalKillsNeeded) {
                return false;
            }
            return true;
        }
    }

    public void Start(TimeGateInstance a_timeGateInstance) {
        TimeGate = a_timeGateInstance;
        TimeGate.IsInSession = true;
        TimeGateActive = true;
        // Battles are numbered from 1, so the first fight counts as battle 1.
        GlobalStats.TimeGateCurrentBattle.Set(1);
        GlobalStats.TimeGateEnemyHealthMax.Set(GlobalStats.TimeGateEnemyHealthMaxFormula.Value);
    }

    public void Stop() {
        TimeGateActive = false;
        // Stop needs a prior Start, because this line reads TimeGate.
        TimeGate.IsInSession = false;
        // The current battle was not won, so the kills are one less than the battle number.
        // Stopping on battle 4 records 3.
        TimeGate.KillsInLastSession = (int)CurrentBattle - 1;
        GlobalStats.TimeGateCurrentBattle.Set(0);
        TimeGate = null;
    }

    public void OnEnemyKilled() {
        // Kills made outside a session are ignored.
        if (!TimeGateActive) {
            return;
        }
        GlobalStats.TimeGateCurrentBattle.Add(1);
    }

}
