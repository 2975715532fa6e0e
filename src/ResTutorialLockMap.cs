/*
 * Locks or unlocks scrolling of the homeworld map by toggling its scroll rect.
 */
using System;
using ClickerEffects;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ResTutorialLockMap : ClickerResult
{
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)] bool m_lockMap = true;
	
	public override Result Clone()
	{
		ResTutorialLockMap result = new ResTutorialLockMap();
		result.m_lockMap = m_lockMap;
		return result;
	}
	
	public override bool RunResult(EventParticipant a_participant)
    {
		if (HomeworldMapUI.Instance != null)
		{
            // m_lockMap means locked, so enabled takes its negation; with no map instance nothing
            // changes.
            HomeworldMapUI.Instance.ScrollRect.enabled = !m_lockMap;
		}
		return true;
	}
}
