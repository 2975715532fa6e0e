/*
 * Tracks a place in the game's progression as a level and fight, and keeps a parallel world,
 * fight-within-world and running fight count in step with it. Set derives the world fields from
 * the level through CombatHelpers, while Advance moves the level and world counters separately and
 * adjusts the running count by the same delta. Changing the fight clears the per-fight spawn
 * flags. Equality uses level and fight, but hashing and the ordering operators use only the
 * running count.
 */
using UnityEngine;

/**
 * Expresses a level and fight pair a the current position for bookkeeping of game progress.
 */
public class CombatPosition
{
    /// <summary>
    /// Starts at level 1, fight 0. Because m_fight begins at -1, this Set always changes Fight, so
    /// the spawn flags start cleared.
    /// </summary>
    public CombatPosition()
    {
        Set(1, 0);
    }
    
    public CombatPosition(long a_level, long a_fight)
    {
        Set(a_level, a_fight);
    }
    
    public CombatPosition(CombatPosition a_clone)
    {
        Level = a_clone.Level;
        Fight = a_clone.Fight;
        World = a_clone.World;
        WorldFight = a_clone.WorldFight;
        FightsInWorld = a_clone.FightsInWorld;
        AbsoluteFightNumber = a_clone.AbsoluteFightNumber;
        
        // The flags are copied after Fight on purpose: assigning a different Fight clears them, so
        // copying them earlier would lose the source's values.
        GoldEnemyDidSpawn = a_clone.GoldEnemyDidSpawn;
        SilverEnemyDidSpawn = a_clone.SilverEnemyDidSpawn;
        ItemDidSpawn = a_clone.ItemDidSpawn;
    }
    
    /// <summary>
    /// Keeps level 1 but forces WorldFight and AbsoluteFightNumber to 0, overriding whatever Set
    /// derived for fight 0.
    /// </summary>
    public static CombatPosition InitTutorialPosition()
    {
        var position = new CombatPosition();
        position.Fight = 0;
        position.WorldFight = 0;
        position.AbsoluteFightNumber = 0;
        
        return position;
    }
    
    public CombatPosition Clone()
    {
        return new CombatPosition(this);
    }
    
    /// <summary>
    /// Returns a moved copy and leaves this instance as it was, so callers can look ahead without
    /// changing the current position.
    /// </summary>
    public CombatPosition CloneAndAdvance(long a_advanceCount)
    {
        var clone = new CombatPosition(this);
        clone.Advance(a_advanceCount);
        return clone;
    }
    
    /// <summary>
    /// Out-of-range input is logged and clamped rather than rejected: the level is raised to 1, and
    /// the fight is held to the range 0 through FightsInLevel - 1.
    /// </summary>
    public void Set(long a_level, long a_fight)
    {
        if (a_level <= 0)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Level " + a_level + " should be 1 or higher. Settng to 1.");
            Level = 1;
        }
        else
        {
            Level = a_level;
        }
        
        // This reads the Level assigned just above, so the fight is clamped against the corrected
        // level.
        var fightsInLevel = FightsInLevel;
        if (a_fight < 0)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Fight " + a_fight + " should be 0 or higher. Setting to 0.");
            Fight = 0;
        }
        else if (a_fight >= fightsInLevel)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Fight " + a_fight + " should be less than " + fightsInLevel + ". Setting to " + (fightsInLevel - 1));
            Fight = fightsInLevel - 1;
        }
        else
        {
            Fight = a_fight;
        }
        
        World = CombatHelpers.LevelToWorld(Level);
        
        WorldFight = CombatHelpers.WorldFightNumber(Level, Fight);
        FightsInWorld = CombatHelpers.FightsInWorld(World);
        
        // The running count is WorldFight plus the fights in every earlier world. For example,
        // World 2 with WorldFight 3, where worlds 0 and 1 hold 50 and 60 fights, gives 3 + 50 + 60
        // = 113.
        AbsoluteFightNumber = WorldFight;
        for (long i = 0; i < World; i++)
        {
            AbsoluteFightNumber += CombatHelpers.FightsInWorld(i);
        }
    }
    
    /// <summary>
    /// Level/fight and world/world-fight are stepped by separate loops rather than derived again
    /// through Set, so the two stay consistent only if CombatHelpers' level and world fight counts
    /// agree.
    /// </summary>
    public void Advance(long a_deltaFights)
    {
        if (a_deltaFights == 0)
        {
            return;
        }
        
        if (a_deltaFights > 0)
        {
            AdvanceFights(a_deltaFights);
            AdvanceWorldFights(a_deltaFights);
            AbsoluteFightNumber += a_deltaFights;
        }
        else
        {
            var numberToBacktrack = -a_deltaFights;
            BacktrackFights(numberToBacktrack);
            BacktrackWorldFights(numberToBacktrack);
            // Backtracking past the first fight clamps the running count at 0, just as the level
            // and world loops stop at their first fight.
            if (numberToBacktrack > AbsoluteFightNumber)
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "Attempted to underflow AbsoluteFightNumber to " + (AbsoluteFightNumber - numberToBacktrack));
                AbsoluteFightNumber = 0;
            }
            else
            {
                AbsoluteFightNumber -= numberToBacktrack;
            }
        }
    }
    
    /// <summary>
    /// Works on copies passed by reference, so another position can be moved forward without
    /// mutating it. It consumes the delta one level boundary at a time and looks up each new
    /// level's fight count as it goes.
    /// </summary>
    private static void AdvanceFights(ref long a_level, ref long a_fight, long a_fightsInLevel, long a_delta)
    {
        while (a_delta > 0)
        {
            var newFight = a_fight + a_delta;
            if (newFight < a_fightsInLevel)
            {
                a_fight = newFight;
                a_delta = 0;
            }
            else
            {
                a_level++;
                a_delta -= (a_fightsInLevel - a_fight);
                a_fight = 0;
                
                a_fightsInLevel = CombatHelpers.FightsInLevel(a_level);
            }
        }
    }
    
    /// <summary>
    /// True when the other position, moved forward by a_levelOffset fights (not levels), lands on
    /// this level and fight. A null argument gives false.
    /// </summary>
    public bool Equals(CombatPosition a_combatPosition, uint a_levelOffset)
    {
        if (a_combatPosition == null)
        {
            return false;
        }
        
        long level = a_combatPosition.Level;
        long fight = a_combatPosition.Fight;
        AdvanceFights(ref level, ref fight, a_combatPosition.FightsInLevel, a_levelOffset);
        
        return Level == level && Fight == fight;
    }

    public override string ToString()
    {
        return "Level {" + Level + ", " + Fight + "} World {" + World + ", " + WorldFight + "}";
    }

    /// <summary>
    /// Compares only Level and Fight, so the world fields, the running count and the spawn flags
    /// play no part.
    /// </summary>
    public override bool Equals(object a_obj)
    {
        var combat = a_obj as CombatPosition;
        if (combat == null)
        {
            return false;
        }
        
        return Level == combat.Level && Fight == combat.Fight;
    }

    /// <summary>
    /// The long running count is cast to int, so very large values are truncated.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)AbsoluteFightNumber;
    }
    
    public static string SUBSYSTEM = "CombatPos";

	public long Level { get; private set; }
    private long m_fight = -1;
	/// <summary>
	/// The spawn flags are cleared only when the value actually changes; assigning the same fight
	/// keeps them.
	/// </summary>
	public long Fight { get { return m_fight; } private set
    {
        if (value != m_fight)
        {
            m_fight = value;
            GoldEnemyDidSpawn = false;
            SilverEnemyDidSpawn = false;
            ItemDidSpawn = false;
        }
    }}
    public long FightsInLevel { get { return CombatHelpers.FightsInLevel(Level); } }
    public long World { get; private set; }
    public long WorldFight { get; private set; }
    public long FightsInWorld { get; private set; }

    /// <summary>
    /// Orders positions across all worlds and is the value the &lt;, &lt;=, &gt; and &gt;=
    /// operators compare.
    /// </summary>
    public long AbsoluteFightNumber { get; private set; }

    public bool GoldEnemyDidSpawn { get; set; }
    public bool SilverEnemyDidSpawn { get; set; }
    public bool ItemDidSpawn { get; set; }

    public bool Boss { get { return CombatHelpers.IsBossLevel(Level); } }
    public bool MiniBoss { get { return CombatHelpers.IsMiniBossLevel(Level); } }
    public bool MainBoss { get { return CombatHelpers.IsMainBossLevel(Level); } }
    public bool TimeDevourer { get { return CombatHelpers.IsTimeDevourerLevel(Level); } }

    /// <summary>
    /// Example: with 10 fights per level, level 3 fight 8 advanced by 5 gives newFight 13, which is
    /// not below 10. The level becomes 4 and the delta drops by 2 to 3. Fight 0 then becomes fight
    /// 3 on the next pass.
    /// </summary>
    private void AdvanceFights(long a_delta)
    {
        var fightsInLevel = FightsInLevel;

        while (a_delta > 0)
        {
            var newFight = Fight + a_delta;
            if (newFight < fightsInLevel)
            {
                Fight = newFight;
                a_delta = 0;
            }
            else
            {
                Level++;
                a_delta -= (fightsInLevel - Fight);
                Fight = 0;

                fightsInLevel = FightsInLevel;
            }
        }
    }

    /// <summary>
    /// Mirrors AdvanceFights for the world counters. The fight count is looked up again each time
    /// the world increases.
    /// </summary>
    private void AdvanceWorldFights(long a_delta)
    {
        while (a_delta > 0)
        {
            var newFight = WorldFight + a_delta;
            if (newFight < FightsInWorld)
            {
                WorldFight = newFight;
                a_delta = 0;
            }
            else
            {
                World++;
                a_delta -= (FightsInWorld - WorldFight);
                WorldFight = 0;
                
                FightsInWorld = CombatHelpers.FightsInWorld(World);
            }
        }
    }

    /// <summary>
    /// Moving into the previous level uses Fight + 1 steps and lands on that level's last fight.
    /// For example, level 5 fight 2 with delta 4 goes to level 4 and delta 1, then from fight 9
    /// (for a 10-fight level) down to fight 8. At level 1 the fight is clamped to 0 and the rest of
    /// the delta is dropped.
    /// </summary>
    private void BacktrackFights(long a_delta)
    {
        while (a_delta > 0)
        {
            if (a_delta > Fight)
            {
                if (Level == 1)
                {
                    Platform.Logging.Logger.LogError(SUBSYSTEM, "Level underflowed by " + a_delta + " fight" + (a_delta != 1 ? "s" : string.Empty));
                    Fight = 0;
                    break;
                }
                
                a_delta -= (Fight + 1);
                Level--;
                var fightsInLevel = FightsInLevel;
                Fight = fightsInLevel - 1;
            }
            else
            {
                Fight -= a_delta;
                a_delta = 0;
            }
        }
    }

    /// <summary>
    /// Same as BacktrackFights for worlds, except the floor is world 0 rather than 1.
    /// </summary>
    private void BacktrackWorldFights(long a_delta)
    {
        while (a_delta > 0)
        {
            if (a_delta > WorldFight)
            {
                if (World == 0)
                {
                    Platform.Logging.Logger.LogError(SUBSYSTEM, "World underflowed by " + a_delta + " fight" + (a_delta != 1 ? "s" : string.Empty));
                    WorldFight = 0;
                    break;
                }
                
                a_delta -= (WorldFight + 1);
                World--;
                
                FightsInWorld = CombatHelpers.FightsInWorld(World);
                WorldFight = FightsInWorld - 1;
            }
            else
            {
                WorldFight -= a_delta;
                a_delta = 0;
            }
        }
    }
    
    /// <summary>
    /// A reference check runs first, so two nulls compare equal without calling Equals. If exactly
    /// one side is null the result is false.
    /// </summary>
    public static bool operator ==(CombatPosition a_left, CombatPosition a_right)
    {
        if (System.Object.ReferenceEquals(a_left, a_right))
        {
            return true;
        }

        if (System.Object.ReferenceEquals(a_left, null) || System.Object.ReferenceEquals(a_right, null))
        {
            if (System.Object.ReferenceEquals(a_left, null) && System.Object.ReferenceEquals(a_right, null))
            {
                return true;
            }

            return false;
        }

        return a_left.Equals(a_right);
    }

    public static bool operator !=(CombatPosition a_left, CombatPosition a_right)
    {
        if (System.Object.ReferenceEquals(a_left, a_right))
        {
            return false;
        }

        if (System.Object.ReferenceEquals(a_left, null) || System.Object.ReferenceEquals(a_right, null))
        {
            if (System.Object.ReferenceEquals(a_left, null) && System.Object.ReferenceEquals(a_right, null))
            {
                return false;
            }

            return true;
        }

        return !a_left.Equals(a_right);
    }

    /// <summary>
    /// Compares only the running count and reads both operands directly.
    /// </summary>
    public static bool operator <(CombatPosition a_left, CombatPosition a_rigth)
    {
        return a_left.AbsoluteFightNumber < a_rigth.AbsoluteFightNumber;
    }

    public static bool operator <=(CombatPosition a_left, CombatPosition a_rigth)
    {
        return a_left.AbsoluteFightNumber <= a_rigth.AbsoluteFightNumber;
    }

    public static bool operator >(CombatPosition a_left, CombatPosition a_rigth)
    {
        return a_left.AbsoluteFightNumber > a_rigth.AbsoluteFightNumber;
    }

    public static bool operator >=(CombatPosition a_left, CombatPosition a_rigth)
    {
        return a_left.AbsoluteFightNumber >= a_rigth.AbsoluteFightNumber;
    }
}
