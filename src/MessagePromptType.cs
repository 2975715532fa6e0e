/// <summary>
/// The prompts the patching screen can show while it gets the game ready.
/// </summary>
public enum MessagePromptType
{
	REACHABILITY_NONE,
	REACHABILITY_MOBILE_FULL
}
