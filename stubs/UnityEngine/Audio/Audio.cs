// Stand-in for the Unity engine: audio components. No sound is played; they keep what the game sets.
namespace UnityEngine
{
	/// <summary>A clip of the stand-in holds no samples, so its length is 0 seconds.</summary>
	public partial class AudioClip : Object
	{
		public float length { get { return 0f; } }
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1f;
	}

	public partial class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}
