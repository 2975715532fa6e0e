using System.Collections.Generic;

/// <summary>
/// AppsFlyer keys, read from the "AppsFlyer" resource with one "Key=Value" a line (Sandbox,
/// SDKKey). Without the resource every key is empty.
/// </summary>
public class AppsFlyerSettings : IAppSettings
{
	public static string Prefix { get { return "proj.AppsFlyer"; } }

	private Dictionary<string, string> m_values = new Dictionary<string, string>();

	public void Load()
	{
		BaseSettings.LoadKeyValues("AppsFlyer", m_values);
	}

	public void PopulateDictionary(Dictionary<string, string> a_dict)
	{
		foreach (KeyValuePair<string, string> entry in m_values)
		{
			a_dict[Prefix + "." + entry.Key] = entry.Value;
		}
	}

	public string GroupName { get { return "AppsFlyer"; } }

	public bool IsValid { get { return !string.IsNullOrEmpty(this["SDKKey"]); } }

	public string this[string a_key]
	{
		get
		{
			string value;
			return m_values.TryGetValue(a_key, out value) ? value : string.Empty;
		}
	}
}
