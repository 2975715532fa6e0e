/// <summary>
/// Names one string of the string table: the section (one file per locale) and the key in it.
/// </summary>
public struct STKey
{
	public readonly string Section;
	public readonly string Key;

	public STKey(string a_section, string a_key)
	{
		Section = a_section ?? string.Empty;
		Key = a_key ?? string.Empty;
	}

	public bool IsEmpty
	{
		get { return string.IsNullOrEmpty(Key); }
	}

	public override string ToString()
	{
		return Section + LocalizationText.SECTION_KEY_SEP + Key;
	}
}
