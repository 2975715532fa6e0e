using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The project's own settings, the group the other "proj.*" groups sit under, read from the
/// "BaseSettings" resource with one "Key=Value" a line (ITunesID: the app's id in Apple's store).
/// Without the resource every key is empty.
/// </summary>
public class BaseSettings : IAppSettings
{
	public const string ITUNES_ID = "ITunesID";

	public static string Prefix { get { return "proj"; } }

	private Dictionary<string, string> m_values = new Dictionary<string, string>();

	public void Load()
	{
		LoadKeyValues("BaseSettings", m_values);
	}

	/// <summary>
	/// Fills a_values from the text resource's "Key=Value" lines; a missing resource leaves it empty.
	/// </summary>
	public static void LoadKeyValues(string a_resource, Dictionary<string, string> a_values)
	{
		a_values.Clear();
		TextAsset data = Resources.Load<TextAsset>(a_resource);
		if (data == null)
		{
			return;
		}

		using (StreamReader reader = new StreamReader(new MemoryStream(data.bytes)))
		{
			while (!reader.EndOfStream)
			{
				string[] parts = reader.ReadLine().Split(new char[] { '=' }, 2);
				if (parts.Length == 2)
				{
					a_values[parts[0].Trim()] = parts[1].Trim();
				}
			}
		}
	}

	public void PopulateDictionary(Dictionary<string, string> a_dict)
	{
		foreach (KeyValuePair<string, string> entry in m_values)
		{
			a_dict[Prefix + "." + entry.Key] = entry.Value;
		}
	}

	public string GroupName { get { return "Project"; } }

	public bool IsValid { get { return !string.IsNullOrEmpty(this[ITUNES_ID]); } }

	public string this[string a_key]
	{
		get
		{
			string value;
			return m_values.TryGetValue(a_key, out value) ? value : string.Empty;
		}
	}
}
