namespace Instruction
{
	/// <summary>
	/// The gesture a sprite instruction popup animates.
	/// </summary>
	public enum PopupSprites
	{
		Default,
		Tap,
		TapAndHold,
		Drag,
		Invisible
	}
}
