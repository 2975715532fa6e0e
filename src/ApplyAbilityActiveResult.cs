/*
 * Keeps an effect applied only while the hero's ability runs: the start event applies it, and the
 * complete and stop events both remove it. Hooking and unhooking are both skipped when the hero
 * data, its HeroData or its HeroAbility is null, and Cleanup removes the effect before unhooking.
 */
using UnityEngine;

public class ApplyAbilityActiveResult : ApplyConditionalResult
{
  public override Result Clone()     
  {
    ApplyAbilityActiveResult clone = new ApplyAbilityActiveResult();
    clone.m_effectToApply = m_effectToApply.Clone();
    return clone; 
  }

  protected override void RegisterEvents()
  {
    if(m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
    {
      m_heroData.HeroData.HeroAbility.OnAbilityStartedEvent += OnAbilityStarted;
      m_heroData.HeroData.HeroAbility.OnAbilityCompleteEvent += OnAbilityStopped;
      m_heroData.HeroData.HeroAbility.OnAbilityStopEvent += OnAbilityStopped;
    }
  }

  protected override void Cleanup()
  {
    // force the effect off
    RemoveEffect();

    if(m_heroData != null && m_heroData.HeroData != null && m_heroData.HeroData.HeroAbility != null)
    {
      m_heroData.HeroData.HeroAbility.OnAbilityStartedEvent -= OnAbilityStarted;
      m_heroData.HeroData.HeroAbility.OnAbilityCompleteEvent -= OnAbilityStopped;
      m_heroData.HeroData.HeroAbility.OnAbilityStopEvent -= OnAbilityStopped;
    }
  }

  private void OnAbilityStarted(HeroAbilityTemplate a_template)
  {
    ApplyEffect();
  }

  /// <summary>
  /// Shared by the complete and stop events, so either way the ability ends turns the effect off.
  /// </summary>
  private void OnAbilityStopped(HeroAbilityTemplate a_template)
  {
    RemoveEffect();
  }
}
