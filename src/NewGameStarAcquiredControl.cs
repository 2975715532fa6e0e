using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

/// <summary>
/// For now, You just need to create an object through instant InstantiateComponent
/// If you want to just run this on scene startup, you will need to something slightly
/// different because we do not have the 'ask myself onclick' I want us to have.
/// </summary>
public class NewGameStarAcquiredControl : MonoBehaviour
{
    public const string SUBSYSTEM = "NewGameStarAcquiredControl";
    /// <summary>
    /// Template id handed to the asset factory to instantiate this window's prefab.
    /// </summary>
    public const int NGSAC_TID = 667239281; //Prefab NewGameStarAcquired

    [SerializeField]
    protected Animator m_animatorFXStar;

    [SerializeField]
    protected Animator m_animatorBanner;

    [SerializeField]
    protected Animator m_animatorButton;

    [SerializeField]
    protected Animator m_animatorStarCount;

    //our star count text
    [SerializeField]
    protected Text m_earnedStarsAmountText;

    [SerializeField]
    protected Text m_totalStarsAmountText;

    [Header("Sounds")]
    [SerializeField]
    protected GlobalSoundGroup m_bannerOpenSound;

    [SerializeField]
    protected GlobalSoundGroup m_bannerCloseSound;

    [SerializeField]
    protected GlobalSoundGroup m_textZoomSound;

    [Header("Star FX"), TemplateIDField(typeof(GameObject), "Star FX Prefab", "Star FX to display in UI space under StarFXParent")]
    [SerializeField]
    protected int m_starFXID;

    [SerializeField]
    protected Transform m_starFXParent;

    //our close event handler
    private Action m_closeHandler;

    //our star fx instance
    private GameObject m_starFXInstance;

    //our static instance to simplify code use
    public static NewGameStarAcquiredControl sm_instance;

    [SerializeField]
    protected string m_animClose = "Close";

    [SerializeField]
    protected float m_removeAfterCloseTime = 0.5f;

    /// <summary>
    /// Most lame preload ever.
    /// </summary>
    public static void Preload()
    {
        //create our object
        sm_instance = AssetFactory.Instance().InstantiateComponent<NewGameStarAcquiredControl>(
            NGSAC_TID);
        // Pools the star effect so the later request in CreateStarFX can come from the pool.
        if (sm_instance == null)
            return;

        //now the next time we instantiate from template this starter preloads our objects
        MonoSingleton<GameClient>.Instance.PoolObject(sm_instance.m_starFXID);
    }

    /// <summary>
    /// Displays the star acquired control window.
    /// </summary>
    /// <param name="a_earnedStars"></param>
    /// <param name="a_totalStars"></param>
    /// <param name="a_closeHandler"></param>
    /// <returns></returns>
    public static NewGameStarAcquiredControl DisplayStarAcquired(
        long a_earnedStars, long a_totalStars, Action a_closeHandler)
    {
        //create our object
        if(sm_instance == null)
        {
            // Created here only when Preload did not run or did not succeed.
            sm_instance =
                AssetFactory.Instance().InstantiateComponent<NewGameStarAcquiredControl>(
                NGSAC_TID);

            if(sm_instance == null)
            {
                Logger.LogError(SUBSYSTEM,
                    "DisplayStarAcquired - Unable to create object using AssetPath - "+
                    NGSAC_TID);
                return null;
            }
        }
        //now parent it under the canvas
        RectTransform uiTransform = sm_instance.GetComponent<RectTransform>();
        Transform parentTransform = null;
        //is the clicker game already loaded?
        if(Game.instance != null &&
           Game.instance.uiManager != null)
        {
            parentTransform = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            //no so just get the root canvas
            parentTransform = (FindObjectOfType(typeof(Canvas)) as Canvas).transform;
        }
        // False keeps the local layout of the prefab instead of its world position.
        uiTransform.transform.SetParent(parentTransform, false);
        //finally init with our data
        sm_instance.Init(a_earnedStars, a_totalStars, a_closeHandler);
        //done
        return sm_instance;
    }

    /// <summary>
    /// Inits our control and turns on our particle system.
    /// </summary>
    protected void Init(long a_earnedStars, long a_totalStars, Action a_closeHandler)
    {
        //cache it
        m_closeHandler = a_closeHandler;
        //set our star text
        if(m_earnedStarsAmountText != null)
            m_earnedStarsAmountText.text = a_earnedStars.ToString();
        if (m_totalStarsAmountText != null)
            m_totalStarsAmountText.text = a_totalStars.ToString();
        //create our fx
        CreateStarFX();
        //show it on the screen
        PlayOpen();
    }

    /// <summary>
    /// Called by UI in editor to close and continue
    /// </summary>
    public void HandleContinueClick()
    {
        PlayClose();
    }

    /// <summary>
    /// Plays the close anim for our star FX.
    /// </summary>
    protected void PlayStarFXExitAnim()
    {
        if (m_animatorFXStar != null)
            m_animatorFXStar.SetTrigger(m_animClose);
    }

    /// <summary>
    /// Plays the open sounds for the window.
    /// </summary>
    protected void PlayOpen()
    {
        //play our open sound
        m_bannerOpenSound.Play();
        //zoom text sound too
        m_textZoomSound.Play();
    }

    /// <summary>
    /// Made its own method for playing close, so if you make an event for that as well,
    /// you can allow users to x out of the window.
    /// </summary>
    protected void PlayClose()
    {
        //play our close sound
        m_bannerCloseSound.Play();
        if (m_animatorBanner != null)
            m_animatorBanner.SetTrigger(m_animClose);
        if(m_animatorButton != null)
            m_animatorButton.SetTrigger(m_animClose);
        if (m_animatorStarCount != null)
            m_animatorStarCount.SetTrigger(m_animClose);
        PlayStarFXExitAnim();

        //remove the star FX
        RemoveStarFX();
    }

    /// <summary>
    /// Creates the star FX particles.
    /// </summary>
    protected void CreateStarFX()
    {
        //null check
        if(m_starFXID == tid.NULL)
        {
            // Zero means no effect prefab was assigned, so the window opens without particles.
            Logger.LogError(SUBSYSTEM,"CreateStarFX - starFXID is null");
            return;
        }
        //now create it from pool
        m_starFXInstance = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(
            m_starFXID);
        if (m_starFXInstance == null)
        {
            Logger.LogError(SUBSYSTEM, "CreateStarFX - Unable to create star Instance using - "+
                            m_starFXID);
            return;
        }
        //null check
        if (m_starFXParent == null)
        {
            // The effect instance has already been taken from the pool here and stays unparented.
            Logger.LogError(SUBSYSTEM, "CreateStarFX - starFXParent is set to null");
            return;
        }
        //now parent it
        m_starFXInstance.transform.SetParent(m_starFXParent);
        // Centres the effect on its parent.
        m_starFXInstance.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Removes the star FX from live state.
    /// </summary>
    protected void RemoveStarFX()
    {
        // Only direct children of the effect root are shrunk; deeper particle systems keep their
        // size until destroyed.
        if (m_starFXInstance != null)
        {
            foreach (Transform child in m_starFXInstance.transform)
            {
                ParticleSystem tempParticleSystem = child.GetComponent<ParticleSystem>();
                if (tempParticleSystem != null)
                {
                    StartCoroutine(ScaleStarDownCR(tempParticleSystem));
                }
            }
        }

        // Runs even without an effect, since this coroutine also destroys the window and reports
        // closing.
        StartCoroutine(DestroyStarCR());
    }

    private IEnumerator ScaleStarDownCR(ParticleSystem a_system)
    {
        // Shrinks particle start size linearly to zero over the close time; with a 0.5 s close
        // time and start size 2, at 0.25 s the size is 1.
        float startSize = a_system.startSize;
        float time = Time.time;
        while (Time.time - time < m_removeAfterCloseTime)
        {
            float newSize = Mathf.Lerp(startSize, 0, (Time.time - time)/m_removeAfterCloseTime);
            a_system.startSize = newSize;
            // Toggling the object off and on restarts the system each frame, presumably so the new
            // size takes effect.
            a_system.gameObject.SetActive(false);
            a_system.gameObject.SetActive(true);
            yield return null;
        }
    }

    /// <summary>
    /// Waits for the close animations, then destroys the effect and the window before calling the
    /// close handler.
    /// </summary>
    private IEnumerator DestroyStarCR()
    {
        yield return new WaitForSeconds(m_removeAfterCloseTime);
        if(m_starFXInstance != null)
        {
            Destroy(m_starFXInstance);
            m_starFXInstance = null;
        }
        // Destroy takes effect at frame end, so the handler below still runs.
        Destroy(gameObject);
        if(m_closeHandler != null)
            m_closeHandler();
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
        if(MonoSingleton<GameClient>.HasInstance)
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
