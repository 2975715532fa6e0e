/*
 * Shows or hides the character icons of every unsaved planet on the homeworld map, leaving saved
 * planets untouched.
 */
using System;
using UnityEngine;
using ClickerEffects;

[Serializable]
public class ResTutorialHideMysteryIcons : ClickerResult {
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)] bool m_hideIcons = true;
	
	public override Result Clone()
	{
		ResTutorialHideMysteryIcons result = new ResTutorialHideMysteryIcons();
		result.m_hideIcons = m_hideIcons;
		return result;
	}
	
	public override bool RunResult(EventParticipant a_participant)
    {
        // The map instance is read without a null check, so it must exist before this runs.
        for (int i = 0; i < HomeworldMapUI.Instance.Planets.Count; i++)
        {
            PlanetUI planet = HomeworldMapUI.Instance.Planets[i];
            if (!planet.IsSaved && planet.CharacterUI != null)
            {
                planet.CharacterUI.gameObject.SetActive(!m_hideIcons);
            }
        }
        return true;
    }
}
