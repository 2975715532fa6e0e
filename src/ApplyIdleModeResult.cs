/*
 * Keeps an effect on during passive play and off during active play. It is driven by the
 * begin-passive and begin-active events of the client event manager. Cleanup removes the effect
 * before unregistering both handlers.
 */
using UnityEngine;

using Platform.Utility;
using Platform;

public class ApplyIdleModeResult : ApplyConditionalResult
{
  public override Result Clone()     
  {
    ApplyIdleModeResult clone = new ApplyIdleModeResult();
    clone.m_effectToApply = m_effectToApply;
    return clone; 
  }

  protected override void RegisterEvents()
  {
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay); 
    GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);

    // Registering alone would wait for the next begin-passive event, so a game that is already
    // idle gets the effect here at once.
    if(Game.instance.IsIdle)
      ApplyEffect();
  }

  protected override void Cleanup()
  {
    RemoveEffect();

    GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay); 
    GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);
  }

  private void OnBeginPassivePlay(EventParticipant a_participant, ClickerEvents a_event)
  {
    ApplyEffect();
  }

  private void OnBeginActivePlay(EventParticipant a_participant, ClickerEvents a_event)
  {
    RemoveEffect();
  }
}
