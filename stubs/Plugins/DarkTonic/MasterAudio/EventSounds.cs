// Stands in for Master Audio's EventSounds (DarkTonic.MasterAudio): sounds a game object plays on custom events,
// and its button-click sounds; it plays them through the MasterAudio stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	[Serializable]
	public class AudioEvent
	{
		public string soundType;
		public float volume = 1f;
	}

	[Serializable]
	public class AudioEventGroup
	{
		public string customEventName;
		public List<AudioEvent> SoundEvents = new List<AudioEvent>();
	}

	public class EventSounds : MonoBehaviour
	{
		public bool disableSounds;
		public AudioEventGroup unityButtonClickedSound = new AudioEventGroup();
		public List<AudioEventGroup> userDefinedSounds = new List<AudioEventGroup>();

		private void Awake()
		{
			MasterAudio.AddReceiver(this);
		}

		private void OnDestroy()
		{
			MasterAudio.RemoveReceiver(this);
		}

		public void ReceiveEvent(string a_customEventName, Vector3 a_origin)
		{
			if (disableSounds)
				return;

			foreach (AudioEventGroup group in userDefinedSounds)
			{
				if (group.customEventName != a_customEventName)
					continue;

				foreach (AudioEvent sound in group.SoundEvents)
					MasterAudio.PlaySound3DFollowTransformAndForget(sound.soundType, transform, sound.volume);
			}
		}
	}
}
