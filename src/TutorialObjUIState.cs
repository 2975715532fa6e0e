/// <summary>
/// How a UI element looks while the tutorial keeps it disabled.
/// </summary>
public enum TutorialObjUIState
{
	Hidden,
	Locked
}
