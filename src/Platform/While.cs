using System;
using System.Collections;

namespace Platform
{
	/// <summary>
	/// Waits for coroutines: "yield return While.True(condition)" resumes the coroutine once the
	/// condition no longer holds. The condition is asked at once, then once a frame.
	/// </summary>
	public static class While
	{
		public static IEnumerator True(Func<bool> a_condition)
		{
			while (a_condition())
			{
				yield return null;
			}
		}
	}
}
