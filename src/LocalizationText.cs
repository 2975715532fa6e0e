using System;
using UnityEngine;

/// <summary>
/// An inspector field naming one string of the string table by section and key. Text is looked
/// up in the current locale each time it is read; with no key it is empty.
/// </summary>
[Serializable]
public class LocalizationText
{
	public const char SECTION_KEY_SEP = ':';

	[SerializeField]
	private string m_section = string.Empty;
	[SerializeField]
	private string m_key = string.Empty;

	public LocalizationText()
	{
	}

	public LocalizationText(string a_section, string a_key)
	{
		m_section = a_section ?? string.Empty;
		m_key = a_key ?? string.Empty;
	}

	public string Section
	{
		get { return m_section ?? string.Empty; }
	}

	public string Key
	{
		get { return m_key ?? string.Empty; }
	}

	/// <summary>
	/// Section and key in one string, e.g. "Global:OK".
	/// </summary>
	public string SectionKey
	{
		get { return new STKey(Section, Key).ToString(); }
	}

	public string Text
	{
		get { return string.IsNullOrEmpty(Key) ? string.Empty : Singleton<StringTable>.Instance().GetString(new STKey(Section, Key)); }
	}

	/// <summary>
	/// Loads the string's section now rather than at the first read.
	/// </summary>
	public void GenerateText()
	{
		Singleton<StringTable>.Instance().PreloadSection(Section);
	}

	public string GetStringWithFormat(L10N.MadlibBlock a_madlibs)
	{
		return (a_madlibs != null) ? a_madlibs.Format(Text) : Text;
	}
}
