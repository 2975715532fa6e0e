namespace Instruction
{
	/// <summary>
	/// How a popup's close conditions combine: all must hold, or any one.
	/// </summary>
	public enum Operator
	{
		ROP_AND,
		ROP_OR,
		And = ROP_AND
	}
}
