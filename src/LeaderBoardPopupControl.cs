/*
 * Runs a single leaderboard popup kept in a static instance, which Create builds or shows again
 * under a given parent. In suspended play, the exit button is hidden, a modal popup event is
 * posted and a pause backdrop is added. Closing then reports the modal close to Game. ClickExit
 * runs the one-shot exit callback and destroys the object. OnDestroy unregisters the back-button
 * handler and clears the instance so the next Create instantiates again.
 */
using SelnoDex.GameClient.GUI;
using Platform;
using Platform.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;



public class LeaderBoardPopupControl : MonoBehaviour
{
    private const int LEADERBOARD_UI_TID = 455992277;
    [SerializeField]
    private Button m_ExitButton;

    private static LeaderBoardPopupControl m_instance;

    private Action m_onExit;
    private bool m_suspendedPlay;

    public static void Create(Transform a_parent, bool a_suspendedPlay = false, Action a_onExit = null)
    {
        // Written before the popup is built or shown, so LeaderBoardDisplay.Start reads the
        // current value when it decides whether to show its continue button.
        Game.instance.LeaderboardSuspendedPlay = a_suspendedPlay;
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<LeaderBoardPopupControl>(LEADERBOARD_UI_TID);
        }

        if (m_instance)
        {
            m_instance.Show(a_suspendedPlay);
            // Each Create replaces any exit callback left from an earlier call.
            m_instance.m_onExit = a_onExit;
        }

        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent);
    }

    public void Show(bool a_suspendedPlay)
    {
        m_suspendedPlay = a_suspendedPlay;
        gameObject.SetActive(true);
        // In suspended play the exit button is hidden, but the back-button event still reaches
        // ClickExit.
        m_ExitButton.gameObject.SetActive(!m_suspendedPlay);

        if (m_suspendedPlay)
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null);
            MenuBackdrop backdrop = gameObject.GetOrAddComponent<MenuBackdrop>();
            backdrop.BackdropData.ShowPause = true;
        }
    }

    private void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        m_instance = null;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public static void Destroy()
    {
        if (m_instance != null)
        {
            Destroy(m_instance.gameObject);
        }
    }

    /// <summary>
    /// Close
    /// </summary>
    public void ClickExit()
    {
        // The callback is cleared after it runs, so it fires at most once.
        if (m_instance.m_onExit != null)
        {
            m_instance.m_onExit();
            m_instance.m_onExit = null;
        }
        // ModalPopupClosed is called only in suspended play, pairing with the MODAL_POPUP event
        // that Show posts in that case.
        if (m_suspendedPlay)
        {
            Game.instance.ModalPopupClosed(false);
        }
        Destroy(gameObject);
    }

    void Start()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        
        m_ExitButton.onClick.AddListener(ClickExit);
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // When the event carries back-button data, it is marked Complete before the popup closes.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        ClickExit();
    }
}
