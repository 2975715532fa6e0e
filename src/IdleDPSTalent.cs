using Platform.Utility;
using UnityEngine;

/// <summary>
/// Stores the ClickStat and adds it to the users actual ClickValues
/// while they are not currently clicking the mouse.
/// </summary>
public class IdleDPSTalent : IdleTalent
{
    [Tooltip("StatResult to apply for the Idle. The value is determined from the level of the Talent")]
    [SerializeField]
    private ApplyStatResult m_result;
    private ClickerEffects.ClickerEffect m_effect;
    private float m_dpsBonus;
    private bool m_isIdle;
    private bool m_isInitialized;

    protected override void UpdateLevel()
    {
        // Registers the effect and the event handlers once, lazily on the first level update;
        // OnDestroy unregisters them.
        if (!m_isInitialized)
        {
            m_effect = new ClickerEffects.ClickerEffect();
            m_effect.m_eDurationType = ClickerEffects.ClickerEffect.DurationType.DT_CONSTANT;
            m_effect.m_effectResults.AddResult(m_result);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);
            m_isInitialized = true;
        }

        // The effect is only live while idle, so only then does it need removing before the value
        // changes.
        if (m_isIdle)
        {
            Singleton<EffectManager>.Instance().RemoveEffect(m_effect);
        }

        m_dpsBonus = CalculateBonus();
        // The fractional part is truncated. Example: a bonus of 12.9 is applied as 12.
        m_result.m_statValue = ((int)m_dpsBonus).ToString();

        if (!m_isIdle)
        {
            return;
        }

        EventParticipant participant = new EventParticipant();
        Singleton<EffectManager>.Instance().ApplyEffect(participant, m_effect);
    }

    /// <summary>
    /// Event handler that is called when we start actively playing the game. Remove the effect.
    /// </summary>
    public void OnBeginActivePlay(EventParticipant a_participant, ClickerEvents a_event)
    {
        // A negative IdleTimeReset delays the removal by its magnitude in seconds, so idle damage
        // lingers briefly after play resumes.
        if (Game.instance.IdleTimeReset < 0)
        {
            GameUtils.AddTimer(RemoveEffect, "RemoveDPSEffect", -Game.instance.IdleTimeReset, false);
        }
        else
        {
            RemoveEffect();
        }
    }

    /// <summary>
    ///  Event handler that is called when we start passively playing the game. Add the effect.
    /// </summary>
    public void OnBeginPassivePlay(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Applies the effect without removing it first, so it relies on the effect manager when
        // passive play begins twice.
        ApplyEffect();
    }

    /// <summary>
    /// Remove the DPS effect. Occurs when player starts to play actively
    /// </summary>
    public void RemoveEffect()
    {
        m_isIdle = false;
        Singleton<EffectManager>.Instance().RemoveEffect(m_effect);
    }

    /// <summary>
    /// Apply the DPS effect. Occurs when player switches to passive play.
    /// </summary>
    public void ApplyEffect()
    {
        m_isIdle = true;
        EventParticipant participant = new EventParticipant();
        Singleton<EffectManager>.Instance().ApplyEffect(participant, m_effect);
    }

    public override void ResetData()
    {
        base.ResetData();
        RemoveEffect();
    }

    private void OnDestroy()
    {
        // During shutdown the client may already be gone, so this skips unregistering rather than
        // creating or touching a destroyed instance.
        if (!MonoSingleton<GameClient>.HasInstance || MonoSingleton<GameClient>.Instance.ClientEventManager == null)
        {
            return;
        }
        
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, OnBeginActivePlay);
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, OnBeginPassivePlay);
    }
}
