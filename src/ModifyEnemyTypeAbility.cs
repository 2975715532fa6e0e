using UnityEngine;

public class ModifyEnemyTypeAbility : AbilityCustomizer
{
  private void Start()
  {
    // Subscribes to the template assigned by the AbilityCustomizer base; the enemy changes on
    // every start, duplicates included.
    m_abilityTemplate.OnAbilityStartedEvent += AbilityStartedHandler;
  }

  private void OnDestroy()
  {
    m_abilityTemplate.OnAbilityStartedEvent -= AbilityStartedHandler;
  }

  protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
  {
    ModifyEnemyType();
  }

  /// <summary>
  /// The UI doesn't use the results of this so don't bother with that - just use the fight data.
  /// </summary>
  private void ModifyEnemyType()
  {
    FightData enemy = Game.instance.Combat.CurrentFight;
    if(enemy == null)
    {
      return;
    }

    // These special enemy types are never changed.
    if(enemy.TimeDevourer || enemy.Timescar)
    {
      return;
    }

    // Boss becomes timescar, golden becomes silver, silver becomes gold, anything else a random
    // choice.
    if(enemy.Boss)
    {
      // boss becomes timescar
      Game.instance.Combat.ModifyEnemySubType(enemy, FightData.SubTypeEnum.TIMESCAR);
    }
    else if(enemy.Golden)
    {
      // golden becomes silver
      Game.instance.Combat.ModifyEnemySubType(enemy, FightData.SubTypeEnum.SILVER);
    }
    else if(enemy.Silver)
    {
      // silver becomes gold
      Game.instance.Combat.ModifyEnemySubType(enemy, FightData.SubTypeEnum.GOLD);
    }
    else
    {
      // others become silver 50% or gold 50%
      Game.instance.Combat.ModifyEnemySubType(enemy, 
        (Game.instance.Combat.Rand() > 0.5) ? FightData.SubTypeEnum.SILVER : FightData.SubTypeEnum.GOLD);
    }

  }

}
