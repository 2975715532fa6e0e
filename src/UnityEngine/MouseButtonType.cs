/*
 * Mouse buttons numbered implicitly as Left 0, Right 1 and Middle 2.
 */
namespace UnityEngine
{
	public enum MouseButtonType
	{
		Left,
		Right,
		Middle
	}
}
