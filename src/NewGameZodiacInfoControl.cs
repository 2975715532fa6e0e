using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;


/// <summary>
/// Zodiac info pop-up: plays sounds, runs a single close animation on continue or back, then
/// removes itself and reports closing.
/// </summary>
public class NewGameZodiacInfoControl : MonoBehaviour
{
    public const string SUBSYSTEM = "NewGameZodiacInfoControl";
    /// <summary>
    /// Template id handed to the asset factory to instantiate this window's prefab.
    /// </summary>
    public const int NGZIC_TID = 1846612100;    //Prefab NewGameZodiacInfo

    [Header("Animators")]
    [SerializeField]
    protected Animator m_animator;

    [Header("Sounds")]
    [SerializeField]
    protected GlobalSoundGroup m_windowOpenSound;

    [SerializeField]
    protected GlobalSoundGroup m_windowCloseSound;

    //our close event handler
    private Action m_closeHandler;
    //set once the close has started, so it only runs once
    private bool m_isClosing;

	[Header("Timings")]
	[SerializeField]
	protected float m_removeAfterCloseTime = 0.5f;	
	[SerializeField]
	protected string m_animClose = "Close";

    /// <summary>
    /// Displays the zodiac info control window.
    /// </summary>
    /// <returns></returns>
    public static NewGameZodiacInfoControl DisplayZodiacInfo(Action a_closeHandler)
    {
        //create our object
        NewGameZodiacInfoControl control =
            AssetFactory.Instance().InstantiateComponent<NewGameZodiacInfoControl>(
            NGZIC_TID);
        // On failure the error is logged and null returned, so callers must check the result and
        // their close handler is never called.
        if (control == null)
        {
            Logger.LogError(SUBSYSTEM,
                "DisplayZodiacInfo - Unable to create object using AssetPath - " +
                NGZIC_TID);
            return null;
        }
        //now parent it under the canvas
        RectTransform uiTransform = control.GetComponent<RectTransform>();
        // Parents under the game UI canvas when it exists, otherwise under whatever canvas is
        // found first; with no canvas in the scene this lookup throws.
        Transform parentTransform = null;
        //is the clicker game already loaded?
        if (Game.instance != null &&
            Game.instance.uiManager != null)
        {
            parentTransform = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            //no so just get the root canvas
            parentTransform = (FindObjectOfType(typeof(Canvas)) as Canvas).transform;
        }
        EverUIUtils.SetParent(uiTransform, parentTransform);
        //finally init with our data
        control.Init(a_closeHandler);
        //done
        return control;
    }

    /// <summary>
    /// Inits our control and plays the open sound.
    /// </summary>
    protected void Init(Action a_closeHandler)
    {
        m_closeHandler = a_closeHandler;
        //play our open sound
        m_windowOpenSound.Play();
    }

    /// <summary>
    /// Slightly delayed call, so we can run the close animation for our window
    /// </summary>
    /// <returns></returns>
    protected IEnumerator RemoveWindow()
    {
        // Gives the close animation time to play; the handler runs after Destroy is requested,
        // which completes at frame end.
        yield return new WaitForSeconds(m_removeAfterCloseTime);
        //destroy our gameobject, which will cause a cascade of destruction
        Destroy(gameObject);
        //call our close handler if it was set
        if (m_closeHandler != null)
            m_closeHandler();
    }

    /// <summary>
    /// Called by UI in editor to close and continue
    /// </summary>
    public void HandleContinueClick()
    {
        PlayClose();
    }

    /// <summary>
    /// Made its own method for playing close, so if you make an event for that as well,
    /// you can allow users to x out of the window.
    /// </summary>
    protected void PlayClose()
    {
        if (m_isClosing)
            return;
        m_isClosing = true;
        //play our close sound
        m_windowCloseSound.Play();
        // The animator is optional; without it the window still vanishes after the wait.
        if (m_animator != null)
            m_animator.SetTrigger(m_animClose);

        //start a coroutine to remove the window
        StartCoroutine(RemoveWindow());
    }

    /// <summary>
    /// Called when we receive the back button press when open.
    /// </summary>
    /// <param name="a_participant"></param>
    /// <param name="a_event"></param>
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Marking the back press complete tells the sender this pop-up handled it.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        PlayClose();
    }

    private void Start()
    {
        // Back button handling only works when the client exists at start; otherwise the window
        // closes only through continue.
        if (MonoSingleton<GameClient>.HasInstance)
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
    }

    private void OnDestroy()
    {
        // The client may already be gone during shutdown, so unregistering only happens when it
        // still exists.
        if (MonoSingleton<GameClient>.HasInstance)
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
    }
}
