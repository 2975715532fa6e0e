/*
 * Runs combat against one current enemy. Run turns elapsed ticks into DPS damage plus click, crit,
 * direct and pet damage, applies it to CurrentEnemy, and reports through the OnEnemyAttack and
 * OnEnemyDeath callbacks and client events. DPS damage is also gathered across Run calls and
 * reported in per-second batches by DisplayDPS. GetEnemyForLevel builds Enemy values from
 * GlobalStats for any level. SetEnemy must supply an enemy before Run does anything, since Run's
 * loop stops whenever CurrentEnemy is null.
 */
using System;
using Platform.Utility;

public class Simulation
{
    public delegate void EnemyAttackCallback( Enemy e, BigInteger dmg, BigInteger attack, BigInteger crit, BigInteger directDamage, BigInteger petDamage );
    public delegate void EnemyDeathCallback( Enemy e );

    public Enemy CurrentEnemy { get; private set; }

    public EnemyAttackCallback OnEnemyAttack { get; set; }
    public EnemyDeathCallback OnEnemyDeath { get; set; }

    private System.Random rand = new System.Random();

    public bool UseDPSOverride { get; set; }
    public BigInteger DPSOverride { get; set; }

    /// <summary>
    /// Health and gold for one fight; curHealth starts equal to maxHealth, and only ApplyDamage and
    /// SetHealth change it.
    /// </summary>
    public class Enemy
    {
        public BigInteger maxHealth;
        public BigInteger curHealth;
        public BigInteger gold;

        public Enemy(long l, BigInteger health, BigInteger gold)
        {
            this.maxHealth = health;
            this.curHealth = this.maxHealth;
            this.gold = gold;
        }

        public double HealthPercent
        {
            get
            {
                return BigInteger.ComputePercent( curHealth, maxHealth, 100000L );
            }
        }

        /// <summary>
        /// Clamps health at zero instead of letting it go negative, and returns true while the
        /// enemy survives; e.g. curHealth 30 hit for 50 becomes 0 and returns false.
        /// </summary>
        public bool ApplyDamage( BigInteger dmg )
        {
            if ( dmg >= curHealth )
            {
                curHealth = BigInteger.CreateWithValueZero;
            }
            else
            {
                curHealth -= dmg;
            }
            return !curHealth.IsZero();
        }

        /// <summary>
        /// Keeps the same health fraction across a change of maximum: an enemy at 50 of 100 given a
        /// new max of 200 ends at 100. The percent must be read before maxHealth is replaced.
        /// </summary>
        public void SetHealth( BigInteger a_newMaxHealth )
        {
            double percent = HealthPercent;
            maxHealth = a_newMaxHealth;
            curHealth = BigInteger.GetPercent( maxHealth, percent );
        }

        public void SetGold( BigInteger a_gold )
        {
            gold = a_gold;
        }
    }

    /// <summary>
    /// DPS damage not yet reported and the ticks it covers; both carry over between Run calls until
    /// DisplayDPS reports and clears them.
    /// </summary>
    private BigInteger m_dpsDisplayAccum = BigInteger.CreateWithValueZero;
    private long m_dpsDisplayTicks = 0L;

    public void Cleanup()
    {
        OnEnemyAttack = null;
        OnEnemyDeath = null;
        CurrentEnemy = null;
    }

    public double Rand()
    {
        return rand.NextDouble();
    }

    /// <summary>
    /// elapsedTicks is processed in chunks of at most 100 ticks. Click and pet damage are applied
    /// once, with the first chunk.
    /// </summary>
    public void Run( long elapsedTicks, long attacks, long crits, BigInteger a_directDamage, BigInteger a_petDamage )
    {
        // 100 ticks = 100ms
        long ticks = (elapsedTicks > 100) ? 100 : elapsedTicks;

        // Each chunk's deltaTime is its ticks divided by TicksPerSecond, so the DPS formula, or
        // DPSOverride when UseDPSOverride is set, is scaled to the seconds that chunk covers.
        float secondsPerTick = 1.0f / GlobalStats.TicksPerSecond.Value;
        while ( ticks > 0 && CurrentEnemy != null )
        {
            float deltaTime = ticks * secondsPerTick;
            BigInteger dpsDamage = BigInteger.Multiply( UseDPSOverride ? DPSOverride : ( BigInteger ) GlobalStats.DPTFormula, deltaTime, BigInteger.RoundingModeType.RoundNearest );
            BigInteger attackDamage = (BigInteger) ( attacks) * GlobalStats.DPAttack.Value;
            BigInteger critDamage = (BigInteger) ( crits ) * GlobalStats.DPCrit.Value;
            BigInteger totalClickDamage = attackDamage + critDamage + a_directDamage;
            BigInteger total = dpsDamage + totalClickDamage + a_petDamage;

            m_dpsDisplayTicks += ticks;
            m_dpsDisplayAccum += dpsDamage;

            if ( total > 0 )
            {
                // The attack callback and click event fire only when some click or pet damage is
                // present; damage from DPS alone is reported separately through DisplayDPS.
                if ( attacks > 0 || crits > 0 || a_directDamage > 0 || a_petDamage > 0 )
                {
                    OnEnemyAttack( CurrentEnemy, totalClickDamage, attackDamage, critDamage, a_directDamage, a_petDamage );
                    // Send out ON_CLICK_DAMAGE_APPLIED for Golden Vein traits and achievments.
                    EventParticipant attackEvent = new EventParticipant();
                    attackEvent.AddData( new BigIntegerData() { m_bigInteger = totalClickDamage } );
                    MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent( ClickerEvents.EVENT_ON_CLICK_DAMAGE_APPLIED, attackEvent );
                }

                attacks = 0;
                crits = 0;
                a_directDamage = BigInteger.CreateWithValueZero;
                a_petDamage = BigInteger.CreateWithValueZero;

                // If the hit kills, DisplayDPS runs before OnEnemyDeath because it only reports
                // while CurrentEnemy is still set. Clearing CurrentEnemy then ends the loop, so
                // any ticks left in elapsedTicks are dropped.
                bool enemyAlive = CurrentEnemy.ApplyDamage( total );
                if ( !enemyAlive )
                {
                    DisplayDPS();
                    OnEnemyDeath( CurrentEnemy );
                    CurrentEnemy = null;
                }
            }

            elapsedTicks -= ticks;
            // e.g. elapsedTicks 250 runs chunks of 100, 100 and 50.
            ticks = ( elapsedTicks > 100 ) ? 100 : elapsedTicks;
        }

        // Reports the gathered DPS once at least a second's worth of ticks has built up, counting
        // ticks from earlier calls.
        if ( m_dpsDisplayTicks >= GlobalStats.TicksPerSecond )
        {
            DisplayDPS();
        }
    }

    // Display damage done with DPS as a per-second time value.
    // This method is a little weird because m_dpsDisplayAccum is generally DPS * m_dpsDisplayTicks / TicksPerSecond
    // We check to see if the damage is greater than the DPS one more time incase the player's DPS increased mid-second
    // If DPS increased mid second, we're capping the current tick to the DPS
    // We could proportionally decrease both "actual" value and displayValue, but that would be confusing to the player when showing floating combat text, since the test value wouldn't match
    private void DisplayDPS()
    {
        if ( m_dpsDisplayAccum > (BigInteger) GlobalStats.DPS )
        {
            m_dpsDisplayAccum = (BigInteger) GlobalStats.DPS;
        }

        if ( m_dpsDisplayAccum > 0 && CurrentEnemy != null )
        {
            OnEnemyAttack( CurrentEnemy, m_dpsDisplayAccum, 0, 0, BigInteger.CreateWithValueZero, BigInteger.CreateWithValueZero );
            // Send out ON_PASSIVE_DAMAGE_APPLIED for Tap Mastery traits and achievments.
            EventParticipant damageEvent = new EventParticipant();
            damageEvent.AddData( new BigIntegerData() { m_bigInteger = m_dpsDisplayAccum } );
            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent( ClickerEvents.EVENT_ON_PASSIVE_DAMAGE_APPLIED, damageEvent );
        }

        m_dpsDisplayTicks = 0L;
        m_dpsDisplayAccum = BigInteger.CreateWithValueZero;
    }

    public Simulation.Enemy GetEnemyForLevel( long a_level, FightData.TypeEnum a_type, FightData.SubTypeEnum a_subType )
    {
        // Levels of zero or below return null before CurrentLevel is touched.
        if ( a_level <= 0 )
        {
            return null;
        }

        // CurrentLevel is switched to the requested level so the health and gold stats read below
        // are those of that level. It is put back at the end, so callers see no lasting change.
        long realLevel = ( long ) GlobalStats.CurrentLevel;
        if ( realLevel != a_level )
        {
            GlobalStats.CurrentLevel.Set( a_level );
        }

        // UNDEFINED is resolved from the level: boss levels become MAIN_BOSS, all others STANDARD.
        if ( a_type == FightData.TypeEnum.UNDEFINED )
        {
            if ( CombatHelpers.IsBossLevel( a_level ) )
            {
                a_type = FightData.TypeEnum.MAIN_BOSS;
            }
            else
            {
                a_type = FightData.TypeEnum.STANDARD;
            }
        }

        Enemy returnEnemy;
        // Type is checked before subtype, so a boss or time gate with the GOLD subtype still gets
        // boss or time-gate stats.
        if ( FightData.IsBoss( a_type ) )
        {
            returnEnemy = new Enemy( GlobalStats.CurrentLevel, GlobalStats.BossHealthMax, GlobalStats.BossGoldDropAmount );
        }
        else if ( a_type == FightData.TypeEnum.TIME_GATE )
        {
            // Time gates take their health from the combat manager's time-gate state when it
            // exists, and otherwise log an error and fall back to the GlobalStats time-gate
            // maximum.
            BigInteger currentEnemyMaxHealth;
            if ( Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.TimeGates != null )
            {
                currentEnemyMaxHealth = Game.instance.Combat.TimeGates.CurrentEnemyMaxHealth;
            }
            else
            {
                Platform.Logging.Logger.LogError( "Simulation", "GetEnemyForLevel - Unable to get TimeGateHealth from CombatManager!" );
                currentEnemyMaxHealth = GlobalStats.TimeGateEnemyHealthMax;
            }

            returnEnemy = new Enemy( GlobalStats.CurrentLevel, currentEnemyMaxHealth, GlobalStats.TimeGateEnemyGoldDropAmount );
        }
        else if ( a_subType == FightData.SubTypeEnum.GOLD )
        {
            returnEnemy = new Enemy( GlobalStats.CurrentLevel, GlobalStats.GoldenEnemyHealthMax, GlobalStats.GoldenEnemyGoldDropAmount );
        }
        else
        {
            returnEnemy = new Enemy( GlobalStats.CurrentLevel, GlobalStats.EnemyHealthMax, GlobalStats.GoldDropAmount );
        }

        if ( realLevel != a_level )
        {
            GlobalStats.CurrentLevel.Set( realLevel );
        }
        return returnEnemy;
    }

    public void SetEnemy( Enemy a_enemy )
    {
        CurrentEnemy = a_enemy;
    }
}
