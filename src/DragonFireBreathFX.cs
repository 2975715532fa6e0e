/*
 * Plays the breath-ready animation trigger and sound whenever the current pet's hero ability
 * reports it is ready, or when the client raises the ability-supercharged event. On enable it
 * subscribes to the ability's ready and triggered events. If no pet exists yet, a coroutine polls
 * each frame and subscribes once one appears. OnDisable undoes these subscriptions and stops any
 * pending polling coroutine.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using Platform.Utility;

public class DragonFireBreathFX : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The Animator that controls visually displaying breath ready FX.")]
    protected Animator m_breathFXAnimator;
    [SerializeField]
    [Tooltip("The name of the trigger that displays breath ready")]
    protected string m_breathReadyTrigger = "BreathReady";

    [TemplateIDField(typeof(DynamicSoundGroupCreator), "Sound Bank", "Sound Bank")]
    [SerializeField]
    int m_soundBank;
    [SerializeField]
    string m_soundGroup;

    protected void OnEnable()
    {
        // With no pet yet there is no ability to subscribe to, so subscribing is deferred to the
        // polling coroutine.
        if (Game.instance.CurrentPet == null)
        {
            StartCoroutine(RegisterEventsCR());
        }
        else
        {
            Game.instance.CurrentPet.HeroAbility.OnAbilityReadyEvent += OnAbilityReady;
            Game.instance.CurrentPet.HeroAbility.OnAbilityTriggeredEvent += OnAbilityTriggered;
        }

        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ABILITY_SUPERCHARGED, OnAbilitySuperCharged);            
        }

        // An ability that is already off cooldown when this component enables still shows the FX
        // at once, instead of waiting for a ready event.
        if (Game.instance.CurrentPet != null && !(Game.instance.CurrentPet.HeroAbility.IsOnCooldown))
        {
            OnAbilityReady(Game.instance.CurrentPet.HeroAbility);
        }
    }

    protected IEnumerator RegisterEventsCR()
    {
        // Waits one frame per pass. If the component is disabled first, StopAllCoroutines in
        // OnDisable ends this loop before it subscribes.
        while (Game.instance.CurrentPet == null)
        {
            yield return null;
        }

        Game.instance.CurrentPet.HeroAbility.OnAbilityReadyEvent += OnAbilityReady;
        Game.instance.CurrentPet.HeroAbility.OnAbilityTriggeredEvent += OnAbilityTriggered;
    }

    protected void OnDisable()
    {
        // A current pet may not exist at disable time, so only unsubscribe when there is one.
        if (Game.instance.CurrentPet != null)
        {
            Game.instance.CurrentPet.HeroAbility.OnAbilityReadyEvent -= OnAbilityReady;
            Game.instance.CurrentPet.HeroAbility.OnAbilityTriggeredEvent -= OnAbilityTriggered;
        }

        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ABILITY_SUPERCHARGED, OnAbilitySuperCharged);
        }

        // Stops a still-polling RegisterEventsCR so it cannot subscribe handlers after this
        // component is disabled.
        StopAllCoroutines();
    }

    protected void OnAbilityReady(HeroAbilityTemplate a_template)
    {
        m_breathFXAnimator.SetTrigger(m_breathReadyTrigger);
        MonoSingleton<AudioManager>.Instance.Play(m_soundGroup, m_soundBank);
    }

    protected void OnAbilityTriggered(HeroAbilityTemplate a_template)
    {

    }

    /// <summary>
    /// Supercharging gives the same trigger and sound as the ready event, and the participant and
    /// event arguments are ignored.
    /// </summary>
    protected void OnAbilitySuperCharged(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_breathFXAnimator.SetTrigger(m_breathReadyTrigger);
        MonoSingleton<AudioManager>.Instance.Play(m_soundGroup, m_soundBank);
    }

}
