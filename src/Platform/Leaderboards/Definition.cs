/*
 * Plain settable container for a leaderboard's ID, sort order and category list, with no
 * validation.
 */
namespace Platform.Leaderboards
{
	using System.Collections.Generic;
	using UnityEngine;

	public class Definition
	{
		public Definition()
		{
		}

		public string ID { get; set; }
		public Leaderboard.SortOrder SortOrder { get; set; }

		public List<string> Categories { get; set; }
	}
}
