// Stands in for Master Audio's FootstepSounds (DarkTonic.MasterAudio): the component that sounds a walker's
// steps. The game only adds it; with the MasterAudio stand-in it plays nothing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class FootstepSounds : MonoBehaviour
	{
	}
}
