/*
 * Holds the star brackets as a Unity asset loaded from Resources, sorted highest MinStars first,
 * and maps a star count to the highest bracket it reaches.
 */
using System;
using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

[Serializable]
public class EverLeaderboardBrackets : ScriptableObject
{
	[Serializable]
	public class Bracket
	{
		[SerializeField]
		int						m_minStars;

		[SerializeField]
		CommonDisplayData		m_displayData;

		public long				MinStars					{ get { return m_minStars; } }
		public CommonDisplayData DisplayData				{ get { return m_displayData; } }
	}

	public const string			SUBSYTEM = "Brackets";
	public const string			FILE_NAME = "EverLeaderboardBrackets";

	[SerializeField]
	private List<Bracket>		m_brackets = new List<Bracket>();

	public static EverLeaderboardBrackets Load()
	{
		EverLeaderboardBrackets brackets = Resources.Load<EverLeaderboardBrackets>(FILE_NAME);
		// A missing asset is logged and replaced by an empty instance, so callers get zero
		// brackets instead of null.
		if (brackets == null )
		{
			Platform.Logging.Logger.LogError( SUBSYTEM, "Failed to load EverLeaderboardBrackets" );
			brackets = ScriptableObject.CreateInstance< EverLeaderboardBrackets >();
		}

		brackets.Sort();

		if (brackets.m_brackets == null)
		{
			brackets.m_brackets = new List<Bracket>();
		}

		return brackets;
	}

	public List<Bracket>		All					{ get { return m_brackets; } }

	public Bracket Get( int a_index )
	{
		if ( a_index >= m_brackets.Count )
		{
			return null;
		}

		return m_brackets[a_index];
	}

	/// <summary>
	/// Relies on the descending sort: the first bracket whose minimum the stars meet is the highest
	/// one reached. With minimums 100, 50 and 0, 75 stars gives index 1; stars below every minimum
	/// give -1.
	/// </summary>
	public int IndexFromStars( long a_stars )
	{
		for (int i = 0; i < m_brackets.Count; i++)
		{
			Bracket bracket = m_brackets[i];
			if (bracket.MinStars <= a_stars)
			{
				return i;
			}
		}

		return -1;
	}

	public Bracket GetFromStars( int a_stars )
	{
		foreach (Bracket bracket in m_brackets)
		{
			if (bracket.MinStars <= a_stars)
			{
				return bracket;
			}
		}

		return null;
	}

	private void Sort()
	{
		m_brackets.Sort( (Bracket a_left, Bracket a_right) => 
			{ 
				return a_right.MinStars.CompareTo(a_left.MinStars);
			});
	}
}
