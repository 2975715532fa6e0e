using UnityEngine;
using Platform.Utility;


/// <summary>
/// Wraps the premium stat "GlobalStats.PotOfGoldUncollected".
/// Receives "on gold added" event and adds a percentage of the added gold to the Pot of Gold.
/// Activates Pot of Gold bonus levels based off of "GlobalStats.PremiumPotOfGoldLevel"
/// </summary>
public class PotOfGoldManager : Singleton<PotOfGoldManager>
{
  private double ActiveGoldCollectionPercent { get; set; }
  /// <summary>
  /// Stops the automatic accumulation of gold for the POG - we might overshoot 
  /// the pot level if we actively accumulate gold while the gold is being removed.
  /// </summary>
  private BigInteger PendingGoldToCollect { get; set; }
  /// <summary>
  /// Non-zero pending gold means coins from EmptyPot are still being collected.
  /// </summary>
  public bool CollectionInProgress { get { return !PendingGoldToCollect.IsZero(); } }

  protected void OnCreateInstance()
  {
    PendingGoldToCollect = BigInteger.CreateWithValueZero;
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_GOLD, OnGoldAdded);
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_SHOW_NEW_GAME_REWARDS, OnShowNewGameRewards);
    GlobalStats.PremiumPotOfGoldLevel.Stat.OnStatValueChangedEvent += LevelStatValueChangedHandler;
    // Applies the current level at creation, since the change event only reports later changes.
    LevelStatValueChangedHandler(0, GlobalStats.PremiumPotOfGoldLevel.Stat.Value);
  }

  /// <summary>
  /// Spawns coins and zeros out the Pot of Gold. 
  /// </summary>
  public bool EmptyPot()
  {
    if(CollectionInProgress)
    {
      return false;
    }

    BigInteger uncollected = GlobalStats.PotOfGoldUncollected.Value;
    if(uncollected.IsZero())
    {
      return false;
    }

    // The spawned amount is held as pending so that collecting those coins as gold is not fed back
    // into the pot.
    PendingGoldToCollect += uncollected;
    Vector3 startPosition = new Vector3(Game.instance.m_rightHeroExclusion * 2.2f,
      (Game.instance.m_enemyPosition.y) + 3,
      (Game.instance.m_enemyPosition.z - 1f));
    InventoryManager.SpawnResource(InventoryManager.ResourceType.GOLD, uncollected, InventoryManager.DEFAULT_DROP_NUMBER, startPosition);
    return true;
  }

  private void OnGoldAdded(EventParticipant a_participant, ClickerEvents a_event)
  {
    var data = a_participant.GetDataByType<BigIntegerData>();
    if(data != null)
    {
      //Could be an else-if but just to be paranoid wrapping in null checks anyway.
      if(ActiveGoldCollectionPercent > 0 && !data.m_bigInteger.IsZero())
      {
        // Gold arriving while pending exceeds it is treated as collected coins and only shrinks
        // the pending amount.
        if(CollectionInProgress && (PendingGoldToCollect > data.m_bigInteger))
        {
          PendingGoldToCollect -= data.m_bigInteger;
        }
        else
        {
          // Only the part above the pending amount counts as new gold. Example: pending 100,
          // arriving 150 gives 50, and a 10 percent level saves 5.
          var amtToAdd = new BigFloat(CollectionInProgress ? (data.m_bigInteger - PendingGoldToCollect) : data.m_bigInteger);
          var amountToSave = (amtToAdd * ActiveGoldCollectionPercent).ToBigInteger();

          //This pot is empty, set it to the absolute value, same as spawning coin courier (SpawnHeroCourier)
          if(!PendingGoldToCollect.IsZero())
          {
            PendingGoldToCollect = BigInteger.CreateWithValueZero;
            // Once collection has finished the pot is overwritten rather than added to, since it
            // was emptied.
            GlobalStats.PotOfGoldUncollected.Set(amountToSave);  
          }
          else
          {
            GlobalStats.PotOfGoldUncollected.Add(amountToSave);
          }
        }
      }
    }
  }

  private void LevelStatValueChangedHandler(long a_previousValue, long a_newValue)
  {
    PremiumUpgradesSettings.PotOfGoldLevel level = Singleton<PremiumUpgrades>.Instance().GetPotOfGoldLevel(a_newValue);

    if(level == null)
    {
      // An unknown or zero level turns collection off.
      ActiveGoldCollectionPercent = 0;
    }
    else
    {
      ActiveGoldCollectionPercent = level.BonusPercent;
    }
  }

  private void OnShowNewGameRewards(EventParticipant a_participant, ClickerEvents a_event)
  {
    // Pending coins are dropped on a new game so collection is not left blocked.
    PendingGoldToCollect = BigInteger.CreateWithValueZero;
  }


}
