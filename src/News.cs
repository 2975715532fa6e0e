using System;
using UnityEngine;

/// <summary>
/// The daily news page. Its address comes from the client config ("DailyNewsURL"); the day a player last viewed it
/// is kept per contact id in PlayerPrefs, so the news is fresh again each new (UTC) day.
/// </summary>
public static class News
{
	private const string KEY_PREFIX = "DailyNews_";
	private const string DATE_FORMAT = "yyyy-MM-dd";

	public static string GetNewsURL()
	{
		return ClientConfig.Instance().Get<string>("DailyNewsURL", null);
	}

	/// <summary>
	/// True unless the news was viewed today.
	/// </summary>
	public static bool IsNewsFresh(string a_cid)
	{
		return PlayerPrefs.GetString(KEY_PREFIX + a_cid, string.Empty) != Today;
	}

	public static void SaveViewed(string a_cid)
	{
		PlayerPrefs.SetString(KEY_PREFIX + a_cid, Today);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Forgets that the news was viewed, so it is fresh again.
	/// </summary>
	/// <returns>False if nothing was kept for this contact id.</returns>
	public static bool Delete(string a_cid)
	{
		if (!PlayerPrefs.HasKey(KEY_PREFIX + a_cid))
		{
			return false;
		}

		PlayerPrefs.DeleteKey(KEY_PREFIX + a_cid);
		PlayerPrefs.Save();
		return true;
	}

	private static string Today
	{
		get { return DateTime.UtcNow.ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture); }
	}
}
