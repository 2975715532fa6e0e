/// <summary>
/// Turns the effect on once the boss timer runs low and off when the fight ends.
/// </summary>
public class ApplyBossTimerLowResult : ApplyConditionalResult
{
  public override Result Clone()     
  { 
    ApplyBossTimerLowResult clone = new ApplyBossTimerLowResult();
    // The effect is shared with the clone, not cloned.
    clone.m_effectToApply = m_effectToApply;
    return clone; 
  }

  protected override void RegisterEvents()
  {
    if(Game.instance.Combat != null)
    {
      Game.instance.Combat.OnBeginBossFight += OnBossFightBegin;
      Game.instance.Combat.OnWinBossFight += OnBossFightComplete;
      Game.instance.Combat.OnLoseBossFight += OnBossFightComplete;
    }
  }

  protected override void Cleanup()
  {
    RemoveEffect();
    if(Game.instance.Combat != null)
    {
      Game.instance.Combat.OnBeginBossFight -= OnBossFightBegin;
      Game.instance.Combat.OnWinBossFight -= OnBossFightComplete;
      Game.instance.Combat.OnLoseBossFight -= OnBossFightComplete;
    }
  }

  /// <summary>
  /// Hooks the timer event only for the length of the fight, because the timer may change between
  /// fights.
  /// </summary>
  private void OnBossFightBegin()
  {
    // ignore if the timer is null
    if(Game.instance.Combat != null && Game.instance.Combat.Timer != null)
    {
      // register for the timer low event to let us know to start working
      Game.instance.Combat.Timer.BossTimerLowEvent += OnBossTimerLow;
    }
  }

  private void OnBossTimerLow()
  {
    // apply now that the timer is low
    ApplyEffect();
  }

  private void OnBossFightComplete()
  {
    if(Game.instance.Combat != null && Game.instance.Combat.Timer != null)
    {
      Game.instance.Combat.Timer.BossTimerLowEvent -= OnBossTimerLow;
    }

    // remove our effect since the fight is over
    RemoveEffect();
  }
}
