using System.Collections.Generic;

/// <summary>
/// One group of application settings, read from its resource by Load. Each implementer also has a
/// static Prefix; ApplicationSettings finds a value by "Prefix.Key".
/// </summary>
public interface IAppSettings
{
	void Load();

	/// <summary>
	/// Adds this group's values to a_dict under their full "Prefix.Key" names.
	/// </summary>
	void PopulateDictionary(Dictionary<string, string> a_dict);

	string GroupName { get; }

	bool IsValid { get; }

	/// <summary>
	/// The value for a key without the prefix; string.Empty for an unknown key.
	/// </summary>
	string this[string a_key] { get; }
}
