/*
 * Holds three identifier strings in static fields backed by the PlayerPrefs keys "CID", "PID" and
 * "SupportID". Getters load from PlayerPrefs lazily, and setters write through only when the value
 * actually changes.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

using Platform.Logging;

public static class LoginIDs
{
	static string sm_contactID;
	static string sm_profileID;
	static string sm_supportID;

    #region "Properties"

    public static string CID
	{ 
		get { return Load("CID", ref sm_contactID); }
		set { Save("CID", value, ref sm_contactID); }
	}

	public static string PID
	{
		get { return Load("PID", ref sm_profileID); }
		set { Save("PID", value, ref sm_profileID); }
	}

	public static string SupportID
	{ 
		get { return Load("SupportID", ref sm_supportID); }
		set { Save("SupportID", value, ref sm_supportID); }
	}

	public static void GetAll(out string a_cid, out string a_pid, out string a_supportID)
	{
		a_cid = CID;
		a_pid = PID;
		a_supportID = SupportID;
	}

	public static void SetAll(string a_cid, string a_pid, string a_supportID)
	{
		CID = a_cid;
		PID = a_pid;
		SupportID = a_supportID;
	}

	/// <summary>
	/// The JSON keys differ from the pref keys, and a missing or empty value leaves the stored ID
	/// unchanged, so a partial object updates only the fields it carries.
	/// </summary>
	public static void SetAll(JObject a_json)
	{
		if (a_json != null)
		{
			string value = a_json.Value<string>("cid");
			if (!string.IsNullOrEmpty(value))
			{
				CID = value;
			}

			value = a_json.Value<string>("profileId");
			if (!string.IsNullOrEmpty(value))
			{
				PID = value;
			}

			value = a_json.Value<string>("supportId");
			if (!string.IsNullOrEmpty(value))
			{
				SupportID = value;
			}
		}
	}
	#endregion

	#region "Private Methods"
	/// <summary>
	/// An empty cached value is read again from PlayerPrefs on each access, so a key that was never
	/// saved keeps triggering a lookup.
	/// </summary>
	static string Load(string a_pref, ref string a_id)
	{
		if (string.IsNullOrEmpty(a_id))
		{
			a_id = PlayerPrefs.GetString(a_pref);
		}

		return a_id;
	}

	/// <summary>
	/// Skipping unchanged values avoids a PlayerPrefs.Save disk write on repeated sets.
	/// </summary>
	static void Save(string a_pref, string a_value, ref string a_id)
	{
		if (a_id != a_value)
		{
			a_id = a_value;

			PlayerPrefs.SetString(a_pref, a_id);
			PlayerPrefs.Save();
		}
	}

	#endregion

}
