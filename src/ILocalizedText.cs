using UnityEngine;

/// <summary>
/// A text component whose string comes from the string table.
/// </summary>
public interface ILocalizedText
{
	GameObject GameObject { get; }
	LocalizationText LocalizationText { get; set; }
	bool ForceUpper { get; set; }
	bool ForceLower { get; set; }
	L10N.MadlibBlock MadLibs { get; set; }
	void RefreshText();
}
