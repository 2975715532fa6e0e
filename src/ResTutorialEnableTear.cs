/*
 * A tutorial step on the homeworld map. By m_enable, it toggles the tear effect on the next
 * unsaved planet and the character display on every unsaved planet. Nothing happens when the map
 * UI has no instance, and the result always reports success.
 */
using UnityEngine;
using System;

[Serializable]
public class ResTutorialEnableTear : ClickerEffects.ClickerResult
{
  [SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
  private bool m_enable;

  /// <summary>
  /// Copies m_enable into the clone.
  /// </summary>
  public override Result Clone()     
  {
    ResTutorialEnableTear clone = new ResTutorialEnableTear();
    clone.m_enable = m_enable;
    
    return clone;
  }

  public override bool RunResult(EventParticipant a_participant)
  {
    if(HomeworldMapUI.Instance != null)
    {
      PlanetUI planet = HomeworldMapUI.Instance.GetNextUnsavedPlanet();
      if(planet != null)
      {
        planet.EnableTearFX(m_enable);
      }
    }

    if(HomeworldMapUI.Instance == null)
      return true;

    // Turn off other people for the sake of Tutorial Clarity
    for(int i = 0; i < HomeworldMapUI.Instance.Planets.Count; i++)
    {
      PlanetUI planet = HomeworldMapUI.Instance.Planets[i];
      // Saved planets and planets without a character UI are skipped. A false m_enable hides the
      // characters and a true one shows them again.
      if(!planet.IsSaved && planet.CharacterUI != null)
      {
        planet.CharacterUI.gameObject.SetActive(m_enable);
      }
    }

    return true;
  }
}
