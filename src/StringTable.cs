using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The game's strings in the current locale. Each section is one text file under Resources,
/// Strings/Section.en-US.txt for en-US, in the form StringTableUtility writes: a "### Section ###"
/// line, then one "[key|hash|time] text" line per string ("[key] text" is enough), where lines
/// that start with neither continue the text above. Sections load at first use and are dropped
/// when the locale changes. A missing string reads as its key.
/// </summary>
public class StringTable
{
	private const string SUBSYSTEM = "StringTable";
	private const string STRING_DIRECTORY = "Strings";

	private readonly Dictionary<string, Dictionary<string, string>> m_sections = new Dictionary<string, Dictionary<string, string>>();
	private LocIsoCode m_locale;

	public string GetString(STKey a_key)
	{
		Dictionary<string, string> section = LoadSection(a_key.Section);
		string text;
		if (section.TryGetValue(a_key.Key, out text))
		{
			return text;
		}
		Logger.LogWarning(SUBSYSTEM, "No string for " + a_key + " in " + m_locale);
		return a_key.Key;
	}

	public string GetStringWithFormat(STKey a_key, L10N.MadlibBlock a_madlibs)
	{
		string text = GetString(a_key);
		return (a_madlibs != null) ? a_madlibs.Format(text) : text;
	}

	/// <summary>
	/// False when the section has no strings in the current locale.
	/// </summary>
	public bool PreloadSection(string a_section)
	{
		return LoadSection(a_section).Count > 0;
	}

	private Dictionary<string, string> LoadSection(string a_section)
	{
		LocIsoCode locale = (Singleton<KILocale>.HasInstance ? Singleton<KILocale>.Instance().LocIsoCode : null) ?? LocIsoCode.English;
		if (locale != m_locale)
		{
			m_sections.Clear();
			m_locale = locale;
		}

		a_section = a_section ?? string.Empty;
		Dictionary<string, string> section;
		if (!m_sections.TryGetValue(a_section, out section))
		{
			string path = STRING_DIRECTORY + "/" + a_section + "." + locale.DotNetIsoCode;
			TextAsset file = Resources.Load(path) as TextAsset;
			if (file == null)
			{
				Logger.LogWarning(SUBSYSTEM, "No string table at " + path);
			}
			else
			{
				Parse(file.text, a_section);
			}
			section = GetOrAddSection(a_section);
		}
		return section;
	}

	private void Parse(string a_text, string a_section)
	{
		Dictionary<string, string> section = GetOrAddSection(a_section);
		string key = null;
		using (StringReader reader = new StringReader(a_text))
		{
			for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
			{
				string trimmed = line.Trim();
				int close = trimmed.IndexOf(StringTableUtility.END_DELIM);
				if (trimmed.StartsWith("###") && trimmed.EndsWith("###"))
				{
					section = GetOrAddSection(trimmed.Trim('#', ' '));
					key = null;
				}
				else if (trimmed.Length > 0 && trimmed[0] == StringTableUtility.START_DELIM && close > 0)
				{
					key = trimmed.Substring(1, close - 1).Split(StringTableUtility.SEPARATOR)[0].Trim();
					string text = line.Substring(line.IndexOf(StringTableUtility.END_DELIM) + 1);
					section[key] = text.StartsWith(" ") ? text.Substring(1) : text;
				}
				else if (key != null && trimmed.Length > 0)
				{
					section[key] += "\n" + line;
				}
			}
		}
	}

	private Dictionary<string, string> GetOrAddSection(string a_section)
	{
		Dictionary<string, string> section;
		if (!m_sections.TryGetValue(a_section, out section))
		{
			section = new Dictionary<string, string>();
			m_sections[a_section] = section;
		}
		return section;
	}
}
