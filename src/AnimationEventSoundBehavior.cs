/*
 * Maps animation event names to audio actions. When TriggerAudioEvent gets a name, the matching
 * entry plays its sound groups, fades out the groups it lists to stop, and fires named
 * AudioManager triggers. Entries are authored in the serialized m_eventSounds list. Awake moves
 * them into a dictionary keyed by lowercase name and preloads their specific sounds, so lookups
 * are case-insensitive and only work after Awake.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Serialization;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

[AddComponentMenu("Audio/Animation Event Sound Behavior")]
public class AnimationEventSoundBehavior : MonoBehaviour
{
	[Serializable]
	public class StopSoundInfo
	{
		public float m_fadeTimeInSecs = 1f;

		[FormerlySerializedAs("m_soundGroup")]
		public GenericSoundGroup m_group = new GenericSoundGroup();
	}

	[Serializable]
	public class EventSound
	{
		public string m_eventName = string.Empty;

		public List<SpecificSoundGroup> m_soundsToPlay = new List<SpecificSoundGroup>();

		public List<GlobalSoundGroup> m_globalSoundsToPlay = new List<GlobalSoundGroup>();

		public List<StopSoundInfo> m_soundsToStop = new List<StopSoundInfo>();

		public List<string> m_audioTriggers = new List<string>();

		/// <summary>
		/// Preloads only the specific sound groups; global groups are not preloaded here.
		/// </summary>
		public void Start()
		{
			foreach (SpecificSoundGroup item in m_soundsToPlay)
			{
				item.Preload();
			}
		}
	}

	[SerializeField]
	private bool m_logAudioEvents;

	[SerializeField]
	private List<EventSound> m_eventSounds = new List<EventSound>();

	/// <summary>
	/// Filled by Awake with lowercase event names as keys. Once the serialized list is cleared,
	/// this is the only source for lookups.
	/// </summary>
	private Dictionary<string, EventSound> m_eventSoundsDict = new Dictionary<string, EventSound>();

	protected List<EventSound> EventSounds
	{
		get
		{
			return m_eventSounds;
		}
		set
		{
			m_eventSounds = value;
		}
	}

	protected bool LogAudioEvents
	{
		get
		{
			return m_logAudioEvents;
		}
		set
		{
			m_logAudioEvents = value;
		}
	}

	protected Dictionary<string, EventSound> EventSoundsDictionary
	{
		get
		{
			return m_eventSoundsDict;
		}
		set
		{
			m_eventSoundsDict = value;
		}
	}

	/// <summary>
	/// Static, so it silences playback on every instance at once; MuteSounds silences just this
	/// one.
	/// </summary>
	public static bool DisablePlayingSounds
	{
		get;
		set;
	}

	public bool MuteSounds
	{
		get;
		set;
	}

	public void Awake()
	{
		for (int i = 0; i < m_eventSounds.Count; i++)
		{
			string key = m_eventSounds[i].m_eventName.ToLower();
			// Names are compared case-insensitively. On a duplicate the first entry wins, and
			// later ones are skipped without being preloaded.
			if (m_eventSoundsDict.ContainsKey(key))
			{
				Logger.LogWarning("AUDIO", "AnimationEventSoundBehavior Object '" + base.gameObject.name + "' contains a duplicate event sound entry: " + m_eventSounds[i].m_eventName);
				continue;
			}
			m_eventSoundsDict.Add(key, m_eventSounds[i]);
			m_eventSounds[i].Start();
		}
		// After this the serialized list, and so EventSounds, is empty; only the dictionary holds
		// the entries.
		m_eventSounds.Clear();
	}

	/// <summary>
	/// Calls to this method are removed at compile time unless VERBOSE_LOGGING is defined.
	/// </summary>
	[Conditional("VERBOSE_LOGGING")]
	protected void LogSoundEvent(string a_eventName, string a_params)
	{
		string parentName = (base.transform == null || base.transform.parent == null) ? "NONE" : base.transform.parent.name;
		string message = string.Format("EventName: {0}, Time: {1}, Obj: {2}, ParentObj: {3}, Params: {4}", a_eventName, Time.time, base.name, parentName, a_params);
	}

	public void TriggerAudioEvent(string a_eventName)
	{
		EventSound eventSound;
		if (m_eventSoundsDict.TryGetValue(a_eventName.ToLower(), out eventSound))
		{
			// Muting only blocks new playback; the stops and audio triggers below still run.
			if (!DisablePlayingSounds && !MuteSounds)
			{
				for (int i = 0; i < eventSound.m_soundsToPlay.Count; i++)
				{
					eventSound.m_soundsToPlay[i].Play(this);
				}
				for (int j = 0; j < eventSound.m_globalSoundsToPlay.Count; j++)
				{
					eventSound.m_globalSoundsToPlay[j].Play(this);
				}
			}
			for (int k = 0; k < eventSound.m_soundsToStop.Count; k++)
			{
				eventSound.m_soundsToStop[k].m_group.Stop(this, eventSound.m_soundsToStop[k].m_fadeTimeInSecs);
			}
			for (int l = 0; l < eventSound.m_audioTriggers.Count; l++)
			{
				MonoSingleton<AudioManager>.Instance.FireEvent(eventSound.m_audioTriggers[l]);
			}
		}
		else
		{
			Logger.LogWarning("AUDIO", "AnimationEventSoundBehavior Object '" + base.gameObject.name + "' does not contain an entry for sound event: " + a_eventName);
		}
	}
}
