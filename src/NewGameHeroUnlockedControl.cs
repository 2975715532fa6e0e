using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;


/// <summary>
/// Hero unlock pop-up: names the hero, opens the 3D hero display, and on continue or back plays the
/// close animations, waits, reports closing, then destroys itself.
/// </summary>
public class NewGameHeroUnlockedControl : MonoBehaviour
{
    public const string SUBSYSTEM = "NewGameHeroUnlocked";
    /// <summary>
    /// Template id handed to the asset factory to instantiate this window's prefab.
    /// </summary>
    public const int NGHUC_TID = 14779195; //Prefab NewGameHeroUnlocked

    //hero name
    [SerializeField]
    protected LocalizedText m_textHeroName;

    [Header("Animators")]
    [SerializeField] protected Animator m_animatorBanner;
    [SerializeField] protected Animator m_animatorButton;
    [SerializeField] protected Animator m_animatorHeroBanner;

    [Header("Sounds")]
    [SerializeField]
    protected GlobalSoundGroup m_bannerOpenSound;

    [SerializeField]
    protected GlobalSoundGroup m_bannerCloseSound;

    //our close event handler
    private Action m_closeHandler;
    //set once the close has started, so it only runs once
    private bool m_isClosing;

    [SerializeField]
    protected float m_removeAfterCloseTime = 0.5f;

    [SerializeField]
    protected string m_animClose = "Close";

    /// <summary>
    /// Preloads the hero's 3D display so it is ready before the window opens.
    /// </summary>
    public static void Preload(HeroTemplateAsset a_heroTemplate)
    {
        MonoSingleton<HeroViewerManager>.Instance.PreloadHeroDisplay(a_heroTemplate, true);
    }

    /// <summary>
    /// Displays the hero unlocked control window.
    /// </summary>
    /// <param name="a_heroInstance"></param>
    /// <param name="a_closeHandler"></param>
    /// <returns></returns>
    public static NewGameHeroUnlockedControl DisplayHeroUnlock(
        HeroInstance a_heroInstance, Action a_closeHandler)
    {
        //create our object
        NewGameHeroUnlockedControl control =
            AssetFactory.Instance().InstantiateComponent<NewGameHeroUnlockedControl>(
            NGHUC_TID);

        // On failure the error is logged and null returned, so callers must check the result and
        // their close handler is never called.
        if (control == null)
        {
            Logger.LogError(SUBSYSTEM,
                "DisplayHeroUnlock - Unable to create object using AssetPath - " +
                NGHUC_TID);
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
        control.Init(a_heroInstance, a_closeHandler);
        //done
        return control;
    }

    /// <summary>
    /// Inits our control and displays the hero.
    /// </summary>
    protected void Init(HeroInstance a_heroInstance, Action a_closeHandler)
    {
        m_closeHandler = a_closeHandler;
        // The close handler is stored before this check, so a window opened with a null hero still
        // runs the handler when closed.
        if (a_heroInstance == null)
        {
            Logger.LogError(
                SUBSYSTEM, "Cannot display hero unlock with null hero template");
            return;
        }

        //setup our hero name
        if (m_textHeroName != null)
        {
            // The localized text fills its "Hero" placeholder from this argument, so the name must
            // be added before the refresh.
            m_textHeroName.m_madLibs.AddArg("Hero", a_heroInstance.HeroTemplate.DisplayName);
            m_textHeroName.RefreshText();
        }

        //play our open sound
        m_bannerOpenSound.Play();

        //call the HVM and get it to open
        MonoSingleton<HeroViewerManager>.Instance.Display(
            a_heroInstance,
            true,
            false,
            null);
    }

    /// <summary>
    /// Slightly delayed call, so we can run the close animation for our window
    /// </summary>
    /// <returns></returns>
    protected IEnumerator RemoveWindow()
    {
        //close the hero display
        MonoSingleton<HeroViewerManager>.Instance.Close();

        // Gives the close animations time to play before the window is removed.
        yield return new WaitForSeconds(m_removeAfterCloseTime);
        //call our close handler if it was set
        if (m_closeHandler != null)
            m_closeHandler();
        //destroy our gameobject, which will cause a cascade of destruction
        Destroy(gameObject);
    }

    /// <summary>
    /// Called by UI in editor to close and continue
    /// </summary>
    public void HandleContinueClick()
    {
        // Continue and back both go through the same close path, which runs only once.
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
        m_bannerCloseSound.Play();
        // Each animator is optional; the same trigger name drives all three close animations.
        if (m_animatorBanner != null)
            m_animatorBanner.SetTrigger(m_animClose);
        if (m_animatorButton != null)
            m_animatorButton.SetTrigger(m_animClose);
        if (m_animatorHeroBanner != null)
            m_animatorHeroBanner.SetTrigger(m_animClose);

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

    private void OnDestroy()
    {
        // The client may already be gone during shutdown, so unregistering only happens when it
        // still exists.
        if (MonoSingleton<GameClient>.HasInstance)
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
    }

    private void Start()
    {
        // Back button handling only works when the client exists at start; otherwise the window
        // closes only through continue.
        if (MonoSingleton<GameClient>.HasInstance)
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
    }
}
