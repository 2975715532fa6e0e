using UnityEngine;
using System;
using Platform.Logging;


/// <summary>
/// Calls an event by it's source. 
/// </summary>
[Serializable]
public class AudioEventSelector
{
	public const string SUBSYSTEM = "AudioEventSelector";
	
        public string m_eventName;

        public void Invoke()
        {

            // The event name is passed through unchecked to the AudioManager singleton.
            Platform.Utility.MonoSingleton<AudioManager>.Instance.FireEvent(m_eventName);
        }
}
