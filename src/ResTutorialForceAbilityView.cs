/*
 * Switches the ability inventory view for a tutorial by passing the inverse of m_listDisplayMode
 * to its toggle handler. It returns false at once when there is no game instance.
 */
using UnityEngine;

public class ResTutorialForceAbilityView : ClickerEffects.ClickerResult
{
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public bool m_listDisplayMode;

  public override Result Clone()     
  {
    ResTutorialForceAbilityView clone = new ResTutorialForceAbilityView();
    clone.m_listDisplayMode = m_listDisplayMode;
    return clone;
  }

  public override bool RunResult(EventParticipant a_participant)
  {
    if(!Game.instance)
    {
      return false;
    }
    bool success = false;

    GameScreen.Instance.AbilityInventoryView.AbilityViewToggleHandler(!m_listDisplayMode);

    return success;
  }
}
