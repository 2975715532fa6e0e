/*
 * Plays a looping ambient sound from this object while it is enabled, and one-off sounds picked
 * from a list on a randomized timer, all through the shared AudioManager. OnEnable starts the
 * ambient sound and schedules the first one-off. Update plays a one-off once Time.time reaches
 * m_nextSoundTime, then schedules the next. OnDisable stops the last one-off and the ambient
 * sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform;
using Platform.Utility;

public class AmbientSoundEmitter : MonoBehaviour
{
	private const float c_minimumDelayRange = 2f;

	public SpecificSoundGroup m_ambientSound;

	[Tooltip("Volume for the random one off sounds.")]
	[Range(0f, 1f)]
	public float m_oneOffSoundVolume = 1f;

	[Tooltip("Minimum number of seconds between ambient sounds.")]
	[Range(0f, 20f)]
	public float m_minimumRepeatDelay = 2f;

	[Range(5f, 30f)]
	[Tooltip("Maximum number of seconds between ambient sounds.")]
	public float m_maximumRepeatDelay = 10f;

	public List<SpecificSoundGroup> m_oneOffSounds = new List<SpecificSoundGroup>();

	[Range(0f, 1f)]
	[Tooltip("Volume for the ambient sound.")]
	public float m_ambientVolume = 1f;

	private float m_nextSoundTime;

	/// <summary>
	/// Index into m_oneOffSounds of the most recent one-off. Whenever the list has two or more
	/// entries, Update picks a next index that differs from this one.
	/// </summary>
	private int m_lastSoundIndex;

	public void OnEnable()
	{
		m_nextSoundTime = GetNextSoundTime();
		if (m_ambientSound != null)
		{
			MonoSingleton<AudioManager>.Instance.Play(base.gameObject, m_ambientSound.GroupName, m_ambientSound.BankID, m_ambientVolume);
		}
	}

	public void Update()
	{
		if (!(m_nextSoundTime > Time.time) && m_oneOffSounds != null && m_oneOffSounds.Count != 0)
		{
			switch (m_oneOffSounds.Count)
			{
			case 1:
				m_lastSoundIndex = 0;
				break;
			case 2:
				// With two sounds this alternates, and since the index starts at 0 the order is 1,
				// 0, 1 and so on.
				m_lastSoundIndex = (m_lastSoundIndex + 1) % 2;
				break;
			default:
			{
				int soundIndex;
				// Rerolls until the pick differs from the last one, so with three or more sounds
				// the same one never plays twice in a row.
				do
				{
					soundIndex = UnityEngine.Random.Range(0, m_oneOffSounds.Count);
				}
				while (soundIndex == m_lastSoundIndex);
				m_lastSoundIndex = soundIndex;
				break;
			}
			}
			if (m_oneOffSounds[m_lastSoundIndex] != null)
			{
				MonoSingleton<AudioManager>.Instance.Play(base.gameObject, m_oneOffSounds[m_lastSoundIndex].GroupName, m_oneOffSounds[m_lastSoundIndex].BankID, m_oneOffSoundVolume);
			}
			m_nextSoundTime = GetNextSoundTime();
		}
	}

	public void OnDisable()
	{
		if (MonoSingleton<AudioManager>.Instance == null)
		{
			return;
		}
		if (m_lastSoundIndex < m_oneOffSounds.Count && m_oneOffSounds[m_lastSoundIndex] != null)
		{
			MonoSingleton<AudioManager>.Instance.Stop(base.gameObject, m_oneOffSounds[m_lastSoundIndex].GroupName, 1f);
		}
		if (m_ambientSound != null)
		{
			MonoSingleton<AudioManager>.Instance.Stop(base.gameObject, m_ambientSound.GroupName, 0.5f);
		}
	}

	private float GetNextSoundTime()
	{
		// The random span is max(maximum - minimum, c_minimumDelayRange). With min 2 and max 10
		// the delay is 2 to 10 seconds, but with min 2 and max 3 it is 2 to 4, which goes past the
		// maximum.
		return Time.time + m_minimumRepeatDelay + UnityEngine.Random.Range(0f, Math.Max(m_maximumRepeatDelay - m_minimumRepeatDelay, c_minimumDelayRange));
	}

	/// <summary>
	/// Clamps into 0..1 and changes only the one-off volume, not the ambient volume.
	/// </summary>
	public void SetVoume(float a_volume)
	{
		m_oneOffSoundVolume = Math.Min(Math.Max(a_volume, 0f), 1f);
	}

	public void SetMinimumDelay(float a_delay)
	{
		m_minimumRepeatDelay = Math.Max(a_delay, 0f);
	}

	public void SetMaximumDelay(float a_delay)
	{
		m_maximumRepeatDelay = Math.Max(a_delay, 0f);
	}
}
