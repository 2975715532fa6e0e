/// <summary>
/// Base of the results that switch a second effect on and off as game events fire. Running the
/// result hooks the subclass's events, undoing it unhooks them. While applied, one clone of
/// m_effectToApply is active; clearing m_active stops further applications.
/// </summary>
public abstract class ApplyConditionalResult : ClickerEffects.ClickerResult
{
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public ClickerEffects.ClickerEffect m_effectToApply = new ClickerEffects.ClickerEffect();

  protected EventParticipant m_participant;
  protected HeroEventData m_heroData;
  protected bool m_active;

  private ClickerEffects.ClickerEffect m_appliedEffect;

  public override bool RunResult(EventParticipant a_participant)
  {
    m_participant = a_participant;
    m_heroData = a_participant != null ? a_participant.GetDataByType<HeroEventData>() : null;
    m_active = true;
    RegisterEvents();
    return true;
  }

  public override bool UndoResult()
  {
    Cleanup();
    m_active = false;
    return true;
  }

  protected abstract void RegisterEvents();

  protected abstract void Cleanup();

  /// <summary>
  /// Applies a clone of the effect unless one is still running; a timed clone that ran out is
  /// replaced.
  /// </summary>
  protected void ApplyEffect()
  {
    if (!m_active || m_effectToApply == null || (m_appliedEffect != null && !m_appliedEffect.Expired))
    {
      return;
    }

    m_appliedEffect = m_effectToApply.Clone();
    EffectManager.Instance().ApplyEffect(m_participant, m_appliedEffect, false);
  }

  protected void RemoveEffect()
  {
    if (m_appliedEffect == null)
    {
      return;
    }

    EffectManager.Instance().RemoveEffect(m_appliedEffect);
    m_appliedEffect = null;
  }
}
