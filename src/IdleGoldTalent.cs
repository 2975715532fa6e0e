/*
 * Turns the talent level into an idle gold boost, kept in the IdleGoldBoostSnakeSpirit stat, that
 * is on during passive play and off during active play. UpdateLevel registers both play-mode
 * handlers once, recomputes the bonus, and then reapplies or clears it according to the stored
 * idle flag. ApplyEffect and RemoveEffect keep that flag and the stat in step. When
 * Game.instance.IdleTimeReset is negative, which IdleSecondsTalent produces by writing minus its
 * bonus, leaving idle play clears the boost after a timer instead of at once.
 */
using UnityEngine;

public class IdleGoldTalent : IdleTalent {

    private bool m_isIdle = false;
    private bool m_isInitialized = false;
    private float m_goldBonus = 0;

    //========================
    //Overriden Functions
    //========================
    protected override void UpdateLevel() {
        // The flag keeps later level changes from registering the same handlers a second time.
        if (this.m_isInitialized == false) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, this.OnBeginActivePlay);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, this.OnBeginPassivePlay);
            this.m_isInitialized = true;
        }
        // CalculateBonus(0) reads the current Level. The value is stored so that ApplyEffect can
        // set it again when passive play begins.
        this.m_goldBonus = this.CalculateBonus(0);
        // Reapplying here lets a level change made while idle update the stat at once. Otherwise
        // the stat is reset to 0.
        if (this.m_isIdle) {
            this.ApplyEffect();
        }
        else {
            this.RemoveEffect();
        }
    }
    //========================
    //Event Functions
    //========================
    public void OnBeginActivePlay(EventParticipant a_participant, ClickerEvents a_event) {
        // A negative value holds a delay. For -3, a timer named RemoveGoldEffect calls
        // RemoveEffect after 3. Zero or a positive value removes the boost now.
        if (Game.instance.IdleTimeReset < 0) {
            GameUtils.AddTimer(this.RemoveEffect, "RemoveGoldEffect", -Game.instance.IdleTimeReset);
        }
        else {
            this.RemoveEffect();
        }
    }

    public void OnBeginPassivePlay(EventParticipant a_participant, ClickerEvents a_event) {
        this.ApplyEffect();
    }

    public void RemoveEffect() {
        this.m_isIdle = false;
        GlobalStats.IdleGoldBoostSnakeSpirit.Set(0);
    }

    public void ApplyEffect() {
        this.m_isIdle = true;
        GlobalStats.IdleGoldBoostSnakeSpirit.Set(this.m_goldBonus);

    }

    /// <summary>
    /// Both handlers are unregistered so that the event manager keeps no callbacks to this
    /// component. The step is skipped when the client or its event manager no longer exists.
    /// </summary>
    private void OnDestroy() {
        if (!Platform.Utility.MonoSingleton<GameClient>.HasInstance || Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager == null) {
            return;
        }
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_ACTIVE_PLAY, this.OnBeginActivePlay);
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BEGIN_PASSIVE_PLAY, this.OnBeginPassivePlay);
    }
}
