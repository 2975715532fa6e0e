// Stands in for Master Audio's ButtonClicker (DarkTonic.MasterAudio): the component that sounds a 2D button's
// clicks. The game only adds it and turns it on or off; with the MasterAudio stand-in it plays nothing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class ButtonClicker : MonoBehaviour
	{
	}
}
