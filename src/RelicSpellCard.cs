/*
 * Spell card for relic boost spells that is always offered as castable. Besides the base inventory
 * and casting events, it refreshes immediately when the locale changes or a relic upgrade event
 * fires.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Globalization;

public class RelicSpellCard : SpellCard {
    public BoostSpellAsset RelicSpell {
        get {
            return (m_spell != null) ? m_spell as BoostSpellAsset : null;
        }
    }
    public override bool CanShowOnCastable() {
        return true;
    }
    protected override void OnEnable() {
        // The base registrations come first here, and OnDisable removes the relic-specific
        // handlers before calling the base, reversing that order.
        base.OnEnable();
        KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
        Refresh();
        if(Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager != null) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_RELIC_UPGRADE, OnRelicUpgraded);
        }
    }
    protected override void OnDisable() {
        KILocale.Instance().OnLocaleChanged -= OnLocaleChanged;
        if(Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager != null) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_RELIC_UPGRADE, OnRelicUpgraded);
        }
        base.OnDisable();
    }
    protected void OnRelicUpgraded(EventParticipant a_participant, ClickerEvents a_event) {
        Refresh();
    }
    protected void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode) {
        // Unlike the quest card, this refreshes directly inside the handler instead of deferring
        // to Update.
        Refresh();
    }
}
