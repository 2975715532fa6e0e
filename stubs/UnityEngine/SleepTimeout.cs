// Stand-in for the Unity engine: SleepTimeout, the values of Screen.sleepTimeout; inert as on a desktop player, which never dims.
namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}
}
