/*
 * Holds the scores that fall inside one star bracket and reorders them in place by name, rank,
 * stars or level. The rank and star sorts chain tie-breakers: rank ties go to stars, and star ties
 * go to level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EverLeaderboardBucket
{
	public EverLeaderboardBucket()
	{
		Scores = new List<EverLeaderboardScore>();
	}

	public EverLeaderboardBucket( EverLeaderboardBrackets.Bracket a_bracket )
	{
		Bracket = a_bracket;
		Scores = new List<EverLeaderboardScore>();
	}

	public EverLeaderboardBrackets.Bracket	Bracket			{ get; private set; }
	public List<EverLeaderboardScore> 		Scores			{ get; private set; }

	public void ClearScores()
	{
		Scores.Clear();
	}

	public void AddScore( EverLeaderboardScore a_score )
	{
		Scores.Add( a_score );
	}

	public void SortByName(bool a_aToZ = true)
	{
		Scores.Sort ( ( EverLeaderboardScore a_left, EverLeaderboardScore a_right ) => 
			{
				// Users with no handle have an empty name, so they sort before any named user from
				// A to Z.
				return a_aToZ ? a_left.UserName.CompareTo(a_right.UserName) : a_right.UserName.CompareTo(a_left.UserName);
			} );
	}

	/// <summary>
	/// Ties on rank are broken by stars in the opposite direction. So SortByRank(false) lists rank
	/// 1 first and, among equal ranks, puts more stars and then higher level first.
	/// </summary>
	public void SortByRank(bool a_highToLow = true)
	{
		Scores.Sort ( ( EverLeaderboardScore a_left, EverLeaderboardScore a_right ) => 
			{ 
				if (a_highToLow)
				{
					return a_right.Rank.CompareTo(a_left.Rank) == 0 ? SortByStars( !a_highToLow, a_left, a_right ) : a_right.Rank.CompareTo(a_left.Rank);
				}
				else
				{
					return a_left.Rank.CompareTo(a_right.Rank) == 0 ? SortByStars( !a_highToLow, a_left, a_right ) : a_left.Rank.CompareTo(a_right.Rank);
				}
			} );
	}

	public void SortByStars(bool a_highToLow = true)
	{
		Scores.Sort ( ( EverLeaderboardScore a_left, EverLeaderboardScore a_right ) => 
			{
				return SortByStars(a_highToLow, a_left, a_right);
			} );
	}

	private int SortByStars(bool a_highToLow, EverLeaderboardScore a_left, EverLeaderboardScore a_right )
	{
		if (a_highToLow)
		{
			return a_right.Stars.CompareTo(a_left.Stars) == 0 ? SortByLevel( a_highToLow, a_left, a_right ) : a_right.Stars.CompareTo(a_left.Stars);
		}
		else
		{
			return a_left.Stars.CompareTo(a_right.Stars) == 0 ? SortByLevel( a_highToLow, a_left, a_right ) : a_left.Stars.CompareTo(a_right.Stars);
		}
	}

	private int SortByLevel(bool a_highToLow, EverLeaderboardScore a_left, EverLeaderboardScore a_right )
	{
		if (a_highToLow)
		{
			return a_right.HighestLevel.CompareTo(a_left.HighestLevel);
		}
		else
		{
			return a_left.HighestLevel.CompareTo(a_right.HighestLevel);
		}
	}

	public override string ToString()
	{
		// Lists the bracket's display name, then one indented line per score in the current list
		// order.
		string result = Bracket.DisplayData.Name + "\n";

		foreach (EverLeaderboardScore score in Scores)
		{
			result += "    " + score + "\n";
		}

		return result;
	}
}
