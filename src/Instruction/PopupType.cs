namespace Instruction
{
	/// <summary>
	/// The kind of window an instruction step opens.
	/// </summary>
	public enum PopupType
	{
		Dialog,
		Sprite,
		Result
	}
}
