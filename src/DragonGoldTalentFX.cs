/*
 * Fires the gold-boost animator trigger on every add-gold client event, then clears the trigger
 * one frame later. Registration happens in OnEnable and is removed in OnDisable.
 */
using UnityEngine;
using System.Collections;

public class DragonGoldTalentFX : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The Animator that controls visually displaying gold collection.")]
    protected Animator m_goldTalentAnimator;
    [SerializeField]
    [Tooltip("The name of the trigger that displays gold collection")]
    protected string m_goldCollectedTrigger = "GoldBoost";

    protected void OnEnable()
    {
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_GOLD, OnGoldCollected);        
    }

    protected void OnDisable()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.Instance != null)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ADD_GOLD, OnGoldCollected);
        }
    }

    private void OnGoldCollected(EventParticipant a_participant, ClickerEvents a_event)
    {
        // With no animator assigned, gold events are ignored silently.
        if (m_goldTalentAnimator == null)
        {
            return;
        }
        m_goldTalentAnimator.SetTrigger(m_goldCollectedTrigger);
        StartCoroutine(ResetTriggerCR());
    }

    /// <summary>
    /// Waiting one frame gives the animator a chance to consume the trigger. Resetting it
    /// afterwards stops an unconsumed trigger from firing the effect later.
    /// </summary>
    private IEnumerator ResetTriggerCR()
    {
        yield return null;
        m_goldTalentAnimator.ResetTrigger(m_goldCollectedTrigger);
    }

}
