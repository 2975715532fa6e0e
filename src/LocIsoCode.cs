using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One locale the game can run in, named three ways: the .NET culture name ("en-US"), the
/// game's own ISO code sent to its servers ("en_US") and the bare language code ("en").
/// </summary>
public class LocIsoCode
{
	public const char CULTURE_SEPARATOR = '-';
	public const string LIST_SEPARATOR = ",";

	public static readonly LocIsoCode English = new LocIsoCode("en-US");

	public string DotNetIsoCode { get; private set; }
	public string KIIsoCode { get; private set; }
	public string LanguageCode { get; private set; }

	private LocIsoCode(string a_dotNetIsoCode)
	{
		DotNetIsoCode = a_dotNetIsoCode;
		KIIsoCode = a_dotNetIsoCode.Replace(CULTURE_SEPARATOR, '_');
		int sep = a_dotNetIsoCode.IndexOf(CULTURE_SEPARATOR);
		LanguageCode = (sep < 0) ? a_dotNetIsoCode : a_dotNetIsoCode.Substring(0, sep);
	}

	/// <summary>
	/// Null for an empty code.
	/// </summary>
	public static LocIsoCode FromDotNetIsoCode(string a_dotNetIsoCode)
	{
		if (string.IsNullOrEmpty(a_dotNetIsoCode) || string.IsNullOrEmpty(a_dotNetIsoCode.Trim()))
		{
			return null;
		}
		a_dotNetIsoCode = a_dotNetIsoCode.Trim();
		return (a_dotNetIsoCode == English.DotNetIsoCode) ? English : new LocIsoCode(a_dotNetIsoCode);
	}

	/// <summary>
	/// Parses a list such as "en-US,fr-FR"; empty entries are skipped.
	/// </summary>
	public static LocIsoCode[] FromDotNetIsoCodeList(string a_list)
	{
		List<LocIsoCode> list = new List<LocIsoCode>();
		foreach (string code in (a_list ?? string.Empty).Split(new string[] { LIST_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
		{
			LocIsoCode entry = FromDotNetIsoCode(code);
			if (entry != null)
			{
				list.Add(entry);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// The specific culture of the device language, found by the language's English name; the
	/// default when no culture carries that name.
	/// </summary>
	public static LocIsoCode FromUnitySystemLanguage(SystemLanguage a_language, LocIsoCode a_default)
	{
		string languageName = a_language.ToString();
		foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
		{
			if (culture.EnglishName == languageName && !string.IsNullOrEmpty(culture.Name))
			{
				if (culture.Name == English.LanguageCode)
				{
					return English;
				}
				string specific = CultureInfo.CreateSpecificCulture(culture.Name).Name;
				return FromDotNetIsoCode(string.IsNullOrEmpty(specific) ? culture.Name : specific);
			}
		}
		return a_default;
	}

	public override string ToString()
	{
		return DotNetIsoCode;
	}
}
