/*
 * Wraps one platform score entry, and packs or unpacks the single long that stores both a star
 * count and a highest level.
 */
using Platform.Leaderboards;
using Platform.Login;
using Platform.Login.AuthV1;
using System;
using UnityEngine;

public class EverLeaderboardScore
{
	/// <summary>
	/// 2^31: the star count fills the upper part of the long and the level the lower 31 bits, so
	/// the level must stay below 2^31 to decode. Stars 3 and level 17 give 3*2147483648+17 =
	/// 6442450961, which decodes back to 3 and 17.
	/// </summary>
	private const long		MAX_SCORE = 0x80000000;

	public EverLeaderboardScore()
	{
	}

	public EverLeaderboardScore( UnityEngine.SocialPlatforms.IScore a_score, int a_bracketIndex )
	{
		ScoreData score = a_score as ScoreData;
		// Entries that are not ScoreData leave every field at its default, so UserName reads as
		// empty.
		if (score == null)
		{
			return;
		}

		Stars = StarsFromScore( a_score );
		HighestLevel = LevelFromScore( a_score );
		Rank = score.rank;
		PostDate = score.date; 
		BracketIndex = a_bracketIndex;

		KIWrapUser = (KIWrapUser)score.user;
	}

	public KIWrapUser			KIWrapUser						{ get; set; }
	public PlayerHandle			PlayerHandle					{ get { return KIWrapUser == null ? null : KIWrapUser.playerHandle; } }
	public string 				UserName 						{ get { return PlayerHandle == null ? string.Empty : PlayerHandle.userName; } }
	public long 				Stars 							{ get; private set; }
	public long 				HighestLevel					{ get; private set; }
	public int 					Rank							{ get; private set; }
	public DateTime				PostDate						{ get; private set; }
	public int					BracketIndex					{ get; private set; }

	public override string ToString()
	{
		return string.Format( "{{{0}, {1}, {2}, {3}}}", UserName, Stars, HighestLevel, PostDate );
	}

	public static long ConvertToScore( long a_stars, long a_highestLevel )
	{
		return a_stars * MAX_SCORE + a_highestLevel;
	}

	public static long StarsFromScore( long a_score )
	{
		return a_score / MAX_SCORE;
	}

	public static long LevelFromScore( long a_score )
	{
		return a_score % MAX_SCORE;
	}

	public static long StarsFromScore( UnityEngine.SocialPlatforms.IScore a_score )
	{
		return StarsFromScore( a_score.value );
	}

	public static long LevelFromScore( UnityEngine.SocialPlatforms.IScore a_score )
	{
		return LevelFromScore( a_score.value );
	}
}
