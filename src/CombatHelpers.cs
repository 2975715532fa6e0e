/*
 * Static level and fight arithmetic over the client constants and global stats. Levels are grouped
 * into worlds of FightsPerLevel levels, and boss levels are picked by modulus. Each boss level
 * holds one fight, while every other level holds the fights-per-level count less the active enemy
 * reduction.
 */
using Platform;
using Platform.Logging;
using Platform.Utility;
using System;
using System.Linq;

public static class CombatHelpers
{
	public static long NumberOfFightsPerLevel
	{
		get
		{
			// this can get called before anything else is initialized.
			// if that happens, return 0 instead of throwing an exception.
			if( MonoSingleton<GameClient>.Instance == null )
			{
				return 0;
			} 

			if( Game.instance == null || Game.instance.Combat == null )
			{
				return MonoSingleton<GameClient>.Instance.ClientConstants.FightsPerLevel;
			}

			// The reduction is capped at 5: with 10 fights per level and a reduction of 7, an
			// error is logged and 10 - 5 = 5 is returned.
			if( Game.instance.Combat.ActiveEnemyReduction > 5 )
			{
				Logger.LogError( "CH", string.Format( "Attempted to reduce enemies beyond maximum ({0})!", GlobalStats.EnemyReductionTalent.Get() ) );
			}
			return MonoSingleton<GameClient>.Instance.ClientConstants.FightsPerLevel - MathUtility.Min(Game.instance.Combat.ActiveEnemyReduction, 5);
		}
	}

	public static bool IsCurrentLevelHighest()
	{
		return IsHighestLevel(GlobalStats.CurrentLevel);
	}

	public static bool IsHighestLevel(long a_level)
	{
		return a_level >= GlobalStats.HighestLevel;
	}

	public static bool IsHighestLevelPlaythrough(long a_level)
	{
		return a_level >= GlobalStats.HighestLevelPlaythrough;
	}

	public static long FightsInCurrentLevel()
	{
		return FightsInLevel( GlobalStats.CurrentLevel );
	}

	public static long FightsInLevel( long a_level )
	{
		// The level > 0 test keeps level 0, whose remainder against BossLevel is 0, from counting
		// as a boss level.
		if( a_level > 0 && IsBossLevel( a_level ) )
		{
			// Boss levels always have one fight.
			return 1;
		}
		else
		{
			return NumberOfFightsPerLevel;
		}
	}

	public static bool IsCurrentLevelBoss()
	{
		return IsBossLevel( GlobalStats.CurrentLevel );
	}

	public static bool IsBossLevel( long a_level )
	{
		return IsMiniBossLevel( a_level ) || IsMainBossLevel( a_level );
	}

	public static bool IsMiniBossLevel(long a_level)
	{
		return (a_level % MonoSingleton<GameClient>.Instance.ClientConstants.FightsPerLevel == MonoSingleton<GameClient>.Instance.ClientConstants.MiniBossLevel);
	}

	public static bool IsMainBossLevel(long a_level)
	{
		return (a_level % MonoSingleton<GameClient>.Instance.ClientConstants.BossLevel == 0);
	}

	public static long LevelToWorld( long a_level )
	{
		return ( a_level - 1 ) / MonoSingleton<GameClient>.Instance.ClientConstants.FightsPerLevel;
	}

	/// <summary>
	/// Offsets into the world by the level's position in it: with 10 levels per world, level 13
	/// sits at index 2, so the fights of levels 1 and 2 are added to a_fight.
	/// </summary>
	public static long WorldFightNumber( long a_level, long a_fight )
	{
		long levelInWorld = ( a_level - 1 ) % MonoSingleton<GameClient>.Instance.ClientConstants.FightsPerLevel;
		long fightsThisWorld = a_fight;
		for( long i = 0; i < levelInWorld; ++i )
		{
			fightsThisWorld += FightsInLevel( ( i + 1 ) );
		}

		return fightsThisWorld;
	}

	public static long FightsInWorld(long a_world)
	{
		return ( 8 * NumberOfFightsPerLevel ) + 2;
	}

	public static long WorldStartLevel(long a_world)
	{
		return ((a_world) * MonoSingleton<GameClient>.Instance.ClientConstants.FightsPerLevel) + 1;
	}

	public static bool IsTimeDevourerLevel()
	{
		return IsTimeDevourerLevel(GlobalStats.CurrentLevel);
	}

	public static bool IsTimeDevourerLevel(long a_level)
	{
		return a_level >= GlobalStats.TimeDevourerSpawnLevel.Value;
	}

	/// <summary>
	/// Returns the multiple of 5 below the highest level, stepping back a full 5 when the level
	/// already is one, and never less than 1: 23 gives 20, 25 gives 20, and 3 gives 1.
	/// </summary>
	public static long GetEarlyTimeDevourerLevel()
	{
		long highestLevel = GlobalStats.HighestLevel.Value;
		long targetLevel = highestLevel;

		if (targetLevel % 5 == 0)
		{
			targetLevel -= 5;
		}
		else
		{
			targetLevel = (highestLevel / 5) * 5;
		}
		targetLevel = Math.Max(1, targetLevel);
		return targetLevel;
	}
}
