/*
 * Drives the feast hall icon's alert badge from five checks: a cauldron level-up the owned items
 * can pay for, an affordable feast hall upgrade, a quest to start or collect, a castable relic,
 * and tutorial 12 not yet being complete. The check re-runs in Start, on every enable, and on each
 * item added, item removed or level change event from the game client.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeastHallIconAlertControl: IconAlertControl
{
    const int GET_SPELL_TUTORIAL_ID = 12;
    /// <summary>
    /// Loaded once in Start and reused by every later check, so items added to the cauldron list
    /// after Start are not seen.
    /// </summary>
    List<ItemAsset> m_cauldronItems;

    /// <summary>
    /// Events are registered before the first check. The cauldron list is loaded here, and Unity
    /// runs Start after the first OnEnable, so that first OnEnable check has no list yet.
    /// </summary>
    protected override void Start()
    {
        RegisterEvents();
        m_cauldronItems = InventoryManager.GetAllCauldronItems();
        AlertUpdate();
    }

    protected void OnDestroy()
    {
        UnregisterEvents();
    }

    /// <summary>
    /// Replaces the base OnEnable without calling it, so this control never joins the shared timer
    /// and refreshes only here, in Start and on the three events.
    /// </summary>
    protected override void OnEnable()
    {
        AlertUpdate();
    }

    private void RegisterEvents()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnUpdateEvent);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnUpdateEvent);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnUpdateEvent);
        }
    }

    private void UnregisterEvents()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnUpdateEvent);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnUpdateEvent);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, OnUpdateEvent);
        }
    }

    protected override void AlertUpdate()
    {
        // Any one true check is enough. The badge stays on until tutorial 12 is complete, whatever
        // the other checks say.
        SetAlertActive(HasCauldronToAlert(m_cauldronItems) || HasUpgradesToAlert() || HasQuestToAlert() || HasRelicToAlert() || !EverClickerTutorialManager.Instance.IsTutorialComplete(GET_SPELL_TUTORIAL_ID));
    }

    private void OnUpdateEvent(EventParticipant a_participant, ClickerEvents a_event)
    {
        AlertUpdate();
    }
}
