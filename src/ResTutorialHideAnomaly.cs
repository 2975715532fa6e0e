/*
 * Hides or shows blocked and saved-trail effects on homeworld map planets. Each flag means hide,
 * so RunResult passes its negation to the enable calls. Without a map instance it changes nothing,
 * and it returns true either way.
 */
using System;
using ClickerEffects;
using UnityEngine;
using Platform;
using Platform.Utility;

[Serializable]
public class ResTutorialHideAnomaly : ClickerResult
{
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)] bool m_hideSavedPlanetTrailFX;
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)] bool m_hideLastSavedPlanetTrailFX;
	
	/// <summary>
	/// Defaults to true, so the blocked effect is hidden unless a saved value is false.
	/// </summary>
	[SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)] bool m_hideAnomaly = true;

    public ResTutorialHideAnomaly()
        : base()
    {
    }
	
	public override Result Clone()
	{
		ResTutorialHideAnomaly result = new ResTutorialHideAnomaly();
		result.m_hideSavedPlanetTrailFX = m_hideSavedPlanetTrailFX;
		result.m_hideLastSavedPlanetTrailFX = m_hideLastSavedPlanetTrailFX;
		result.m_hideAnomaly = m_hideAnomaly;
		return result;
	}
	
	public override bool RunResult(EventParticipant a_participant)
    {
		if (HomeworldMapUI.Instance != null)
		{
			PlanetUI currentPlanet = HomeworldMapUI.Instance.GetNextUnsavedPlanet();

			// Each of the three planet lookups is null-checked on its own, so a missing planet
			// skips only its own effect.
			if (currentPlanet != null)
			{
				currentPlanet.EnableBlockedFX(!m_hideAnomaly);
			}
            currentPlanet = HomeworldMapUI.Instance.GetMostRecentlySavedPlanet();
            if (currentPlanet != null)
            {
                currentPlanet.EnableSavedFX(!m_hideSavedPlanetTrailFX);
            }
            currentPlanet = HomeworldMapUI.Instance.GetMostRecentlySavedPlanet(-1);
            if (currentPlanet != null)
            {
                currentPlanet.EnableSavedFX(!m_hideLastSavedPlanetTrailFX);
            }
		}
		return true;
	}
}
