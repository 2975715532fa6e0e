/*
 * Asks the player to confirm quitting. Create instantiates the cached prefab under a given parent,
 * Start registers the back-button handler and posts MODAL_POPUP, cancel or back closes the popup,
 * and confirm calls GameClient.Quit.
 */
using Platform;
using UnityEngine;
using UnityEngine.SceneManagement;
using Platform.Utility;

/// <summary>
/// Used from within a Unity scene only
/// </summary>
public class QuitGamePopup : MonoBehaviour
{
    private static int QUIT_POPUP_TID = 1293081875;

    public static void Create(Transform a_parent)
    {
        // If the prefab cannot be cached, nothing is created and no error is logged.
        QuitGamePopup prefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<QuitGamePopup>(QUIT_POPUP_TID, 1, AssetCacher.FlushMethod.Remove);
        if (prefab != null)
        {
            QuitGamePopup popup = GameObject.Instantiate<QuitGamePopup>(prefab);

            if (popup != null)
            {
                // Passing false keeps the prefab's local position and scale, so the popup lays out
                // relative to its parent.
                popup.transform.SetParent(a_parent, false);
            }
        }
    }

    void Start()
    {
        if(MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        if (Game.instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
        }
    }

    void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }
    
    void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        BackButtonEventData eventData = a_participant.GetDataByType<BackButtonEventData>();
        if (eventData != null)
        {
            eventData.Complete = true;
        }

        OnClose();
    }

    public void OnConfirmButton()
    {
        GameClient.Quit();
    }

    public void OnCancelButton()
    {
        OnClose();
    }

    /// <summary>
    /// ModalPopupClosed pairs with the MODAL_POPUP posted in Start; both are skipped when there is
    /// no Game instance.
    /// </summary>
    public void OnClose()
    {
        if (Game.instance != null)
        {
            Game.instance.ModalPopupClosed();
        }

        Destroy(this.gameObject);
    }
}
