/// <summary>
/// Applies an effect once when the hero awakens, then clears the base m_active flag. The awaken
/// event is hooked and unhooked only when the hero data and its HeroData are present, and Cleanup
/// only unhooks that event.
/// </summary>
public class ApplyHeroAwakenedResult : ApplyConditionalResult
{
  public override Result Clone()     
  {
    ApplyHeroAwakenedResult clone = new ApplyHeroAwakenedResult();
    clone.m_effectToApply = m_effectToApply.Clone();
    return clone; 
  }

  protected override void RegisterEvents()
  {
    if(m_heroData != null && m_heroData.HeroData != null)
    {
      m_heroData.HeroData.OnAwakenHeroEvent += OnHeroAwakened;
    }
  }

  protected override void Cleanup()
  {
    if(m_heroData != null && m_heroData.HeroData != null)
    {
      m_heroData.HeroData.OnAwakenHeroEvent -= OnHeroAwakened;
    }
  }

  private void OnHeroAwakened(HeroInstance a_hero)
  {
    ApplyEffect();

    // this effect should no longer hook events.  Too efficient for its own good
    m_active = false; 
  }
}
