// Stand-in for the Unity engine: EngineLoop, the player loop (not in Unity's API). The host calls RunFrame once a frame.
namespace UnityEngine
{
	public static partial class EngineLoop
	{
		/// <summary>Runs one frame: Time advances by deltaTime, then Start, Update, coroutines, LateUpdate, end of frame, destroys.</summary>
		public static void RunFrame(float deltaTime) { }

		/// <summary>Sends OnApplicationQuit to every behaviour; the host stops calling RunFrame once IsQuitting.</summary>
		public static void Quit() { IsQuitting = true; }

		public static bool IsQuitting { get; private set; }
	}
}
