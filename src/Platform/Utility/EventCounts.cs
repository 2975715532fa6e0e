using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Platform.Utility
{
	/// <summary>
	/// How often each monetization event has fired for a player, kept per contact id in PlayerPrefs
	/// so the count survives restarts.
	/// </summary>
	public static class EventCounts
	{
		private const string KEY_PREFIX = "EventCounts_";

		public static int GetCount(string a_cid, string a_eventName)
		{
			int count;
			return Load(a_cid).TryGetValue(a_eventName, out count) ? count : 0;
		}

		public static bool SetCount(string a_cid, string a_eventName, int a_count)
		{
			Dictionary<string, int> counts = Load(a_cid);
			counts[a_eventName] = a_count;
			PlayerPrefs.SetString(KEY_PREFIX + a_cid, JsonConvert.SerializeObject(counts));
			PlayerPrefs.Save();
			return true;
		}

		/// <summary>
		/// Counts this firing and returns the new count.
		/// </summary>
		public static int IncrementCount(string a_cid, string a_eventName)
		{
			int count = GetCount(a_cid, a_eventName) + 1;
			SetCount(a_cid, a_eventName, count);
			return count;
		}

		public static bool ResetAll(string a_cid)
		{
			PlayerPrefs.DeleteKey(KEY_PREFIX + a_cid);
			PlayerPrefs.Save();
			return true;
		}

		private static Dictionary<string, int> Load(string a_cid)
		{
			string json = PlayerPrefs.GetString(KEY_PREFIX + a_cid, string.Empty);
			return string.IsNullOrEmpty(json) ? new Dictionary<string, int>() : JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
		}
	}
}
