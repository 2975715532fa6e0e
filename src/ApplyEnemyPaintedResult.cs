/// <summary>
/// Keeps an effect on while the current enemy is modified. Each new enemy first removes the effect,
/// then reapplies it at once if the current fight reports WasModified, and a later modify event
/// applies it. Events are hooked only when Combat exists, and Cleanup removes the effect before
/// unhooking.
/// </summary>
public class ApplyEnemyPaintedResult : ApplyConditionalResult
{
  public override Result Clone()     
  {
    ApplyEnemyPaintedResult clone = new ApplyEnemyPaintedResult();
    clone.m_effectToApply = m_effectToApply;
    return clone; 
  }

  protected override void RegisterEvents()
  {
    if(Game.instance.Combat != null)
    {
      Game.instance.Combat.OnEnemySet += OnEnemySet;
      Game.instance.Combat.OnEnemyModified += OnEnemyModified;
    }
  }

  protected override void Cleanup()
  {
    RemoveEffect();
    if(Game.instance.Combat != null)
    {
      Game.instance.Combat.OnEnemySet -= OnEnemySet;
      Game.instance.Combat.OnEnemyModified -= OnEnemyModified;
    }
  }

  private void OnEnemySet()
  {
    // always remove when enemy changes
    RemoveEffect();

    // check if this enemy is already modified, if so, turn on painting
    if(Game.instance.CurrentFight != null && Game.instance.CurrentFight.WasModified == true)
    {
      ApplyEffect();
    }
  }

  private void OnEnemyModified()
  {
    ApplyEffect();
  }
}
