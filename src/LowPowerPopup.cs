/*
 * A popup that can switch off the low-memory setting. Create loads the prefab through the asset
 * cacher and parents it under the given transform. Start registers for the back-button close event
 * and posts a modal-popup event to the game state machine, and OnDestroy unregisters. Each exit
 * goes through OnClose, which reports the modal closed and then destroys the popup.
 */
using Platform.Utility;
using System;
using UnityEngine;

public class LowPowerPopup : MonoBehaviour
{
    [SerializeField]
    private LocalizationText m_lowMemSettingChanged;

    public static void Create(Transform a_parent)
    {
        LowPowerPopup popupPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<LowPowerPopup>(1705706911, 1, AssetCacher.FlushMethod.Remove);
        if (popupPrefab != null)
        {
            LowPowerPopup popup = UnityEngine.Object.Instantiate<LowPowerPopup>(popupPrefab);
            if (popup != null)
            {
                // Passing false makes the popup take its placement from the parent rather than
                // keeping its world position.
                popup.transform.SetParent(a_parent, false);
            }
        }
    }

    private void Start()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, new EventManager.EventHandler(this.OnBackButton));
        }
        if (Game.instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        }
    }

    private void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            // A new delegate for the same method on this instance compares equal, so this removes
            // the handler that Start added.
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, new EventManager.EventHandler(this.OnBackButton));
        }
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        this.OnClose();
    }

    public void OnConfirmButton()
    {
        bool lowMemSettings = SystemProfile.GetLowMemSettings();
        if (lowMemSettings)
        {
            SystemProfile.SetLowMemSetting(false);
            // If the setting was on, it is cleared and a notice is shown. The popup stays open
            // until that notice's OK closes it.
            GenericPopupControl.DisplayWindow(null, this.m_lowMemSettingChanged.Text, GenericPopupControl.ButtonType.OK, delegate
            {
                this.OnClose();
            }, null, true);
        }
        else
        {
            this.OnClose();
        }
    }

    public void OnCancelButton()
    {
        this.OnClose();
    }

    public void OnClose()
    {
        if (Game.instance != null)
        {
            Game.instance.ModalPopupClosed(false);
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
