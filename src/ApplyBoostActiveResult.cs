/// <summary>
/// Keeps an effect on while a boost is running. The game's boost-used event applies it and the
/// boost-ended event removes it, whichever boost fired. Cleanup removes the effect, then unhooks
/// both events.
/// </summary>
public class ApplyBoostActiveResult : ApplyConditionalResult
{
  public override Result Clone()     
  {
    ApplyBoostActiveResult clone = new ApplyBoostActiveResult();
    clone.m_effectToApply = m_effectToApply.Clone();
    return clone; 
  }

  protected override void RegisterEvents()
  {
    Game.instance.OnBoostUsedEvent += OnBoostUsed;
    Game.instance.OnBoostEffectEndedEvent += OnBoostEnded;
  }

  protected override void Cleanup()
  {
    RemoveEffect();
    Game.instance.OnBoostUsedEvent -= OnBoostUsed;
    Game.instance.OnBoostEffectEndedEvent -= OnBoostEnded;
  }

  private void OnBoostUsed(BoostAsset a_boost)
  {
    ApplyEffect();
  }

  private void OnBoostEnded(BoostAsset a_boost)
  {
    RemoveEffect();
  }
}
