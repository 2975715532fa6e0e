/*
 * Applies an effect when the hero's ability starts, hooking only the start event on the hero
 * data's ability. Cleanup only unhooks that event. Both steps are skipped when any link in the
 * hero data chain is null.
 */
using UnityEngine;

public class ApplyAbilityUsedResult : ApplyConditionalResult
{
  /// <summary>
  /// Saved flag; when set, the first ability start also clears m_active.
  /// </summary>
  [SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
  private bool m_effectsBonusStacks;

  public override Result Clone()     
  {
    ApplyAbilityUsedResult clone = new ApplyAbilityUsedResult();
    clone.m_effectToApply = m_effectToApply.Clone();
    clone.m_effectsBonusStacks = m_effectsBonusStacks;
    return clone; 
  }

  protected override void RegisterEvents()
  {
    if(m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
    {
      m_heroData.HeroData.HeroAbility.OnAbilityStartedEvent += OnAbilityStarted;
    }
  }

  protected override void Cleanup()
  {
    if(m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
    {
      m_heroData.HeroData.HeroAbility.OnAbilityStartedEvent -= OnAbilityStarted;
    }
  }

  private void OnAbilityStarted(HeroAbilityTemplate a_template)
  {
    ApplyEffect();

    // Without m_effectsBonusStacks, m_active keeps its value and the handler stays subscribed, so
    // each later ability start calls ApplyEffect again.
    if(m_effectsBonusStacks)
      m_active = false; // this effect should no longer hook events.  Too efficient for its own good
  }
}
