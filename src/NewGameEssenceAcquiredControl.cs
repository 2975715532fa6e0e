/*
 * Shows a popup reporting essence just earned and the new total. Preload or DisplayEssenceAcquired
 * creates one shared instance in sm_instance, and DisplayEssenceAcquired parents it to a canvas
 * and calls Init, which fills the texts, spawns a pooled essence effect and plays the open sounds.
 * A continue click or a back-button event leads to PlayClose, which fires the close animations and
 * starts RemoveWindow. After a delay, RemoveWindow removes the effect, destroys the popup and
 * calls the caller's close handler.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Platform.Logging;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class NewGameEssenceAcquiredControl : MonoBehaviour
{
	public const string SUBSYSTEM = "NewGameEssenceAcquiredControl";
	
	public const int NEW_GAME_ESSENCE_ACQUIRED_CONTROL_TID = 687428240;

    [SerializeField]
    protected Animator m_animatorBanner;
    [SerializeField]
    protected Animator m_animatorButton;
    [SerializeField]
    protected Animator m_animatorEssenceCount;

    [SerializeField]
    protected Text m_earnedEssenceAmountText;
    [SerializeField]
    protected Text m_totalEssenceAmountText;

	[SerializeField]
	protected string m_animClose = "Close";
	[SerializeField]
	protected float m_removeAfterCloseTime = 0.5f;

	[Header("Sounds")]
    [SerializeField]
    protected GlobalSoundGroup m_bannerOpenSound;
    [SerializeField]
    protected GlobalSoundGroup m_bannerCloseSound;
    [SerializeField]
    protected GlobalSoundGroup m_textZoomSound;
	
	[Header("Essence FX")]
	[SerializeField]
	[TemplateIDField(typeof(GameObject), "Essence FX Prefab", "Essence FX to display in UI space under EssenceFXParent")]
	protected int m_essenceFXID;
	[SerializeField]
	protected Transform  m_essenceFXParent;

	/// <summary>
	/// Supplied by the caller of DisplayEssenceAcquired and invoked at the end of RemoveWindow.
	/// </summary>
	private Action m_closeHandler;

	// Set once the close has started, so it only runs once.
	private bool m_isClosing;

	private GameObject m_essenceFXInstance;
	
    /// <summary>
    /// Shared by Preload and DisplayEssenceAcquired, so a preloaded instance is reused by the next
    /// display call instead of instantiating again.
    /// </summary>
    public static NewGameEssenceAcquiredControl sm_instance;

    /// <summary>
    /// Loads the asset into the instance. Not necessary, but will ensure no stalls when displaying the earned essence UI
    /// </summary>
    public static void Preload()
    {
        sm_instance = AssetFactory.Instance().InstantiateComponent<NewGameEssenceAcquiredControl>(NEW_GAME_ESSENCE_ACQUIRED_CONTROL_TID);
        if (sm_instance == null)
            return;

        // Pools the effect template so CreateEssenceFX can later request it from the pool manager
        // without a stall; skipped when the popup failed to load.
        MonoSingleton<GameClient>.Instance.PoolObject(sm_instance.m_essenceFXID);
    }

    public static NewGameEssenceAcquiredControl DisplayEssenceAcquired(BigInteger a_earnedEssence, BigInteger a_totalEssence, Action a_closeHandler)
    {
        if (sm_instance == null)
        {
            sm_instance = AssetFactory.Instance().InstantiateComponent<NewGameEssenceAcquiredControl>(NEW_GAME_ESSENCE_ACQUIRED_CONTROL_TID);
            if (sm_instance == null)
            {
                Logger.LogError(SUBSYSTEM, "DisplayEssenceAcquired - Unable to create object using AssetPath - " + NEW_GAME_ESSENCE_ACQUIRED_CONTROL_TID);
                return null;
            }
        }
        
        RectTransform rtEssenceAcquired = sm_instance.GetComponent<RectTransform>();
        Transform parentCanvas;
        // When the game's UI manager is unavailable, the popup falls back to the first Canvas
        // found in the scene.
        if (Game.instance != null && Game.instance.uiManager != null)
        {
            parentCanvas = Game.instance.uiManager.Canvas.transform;
        }
        else
        {
            parentCanvas = (FindObjectOfType(typeof(Canvas)) as Canvas).transform;
        }

        EverUIUtils.SetParent(rtEssenceAcquired, parentCanvas);

		// Parenting happens before Init, so the effect and open sounds start with the popup
		// already on its canvas.
		sm_instance.Init(a_earnedEssence, a_totalEssence, a_closeHandler);

        return sm_instance;
    }

	protected void Init(BigInteger a_earnedEssence, BigInteger a_totalEssence, Action a_closeHandler)
	{
		m_closeHandler = a_closeHandler;
		
		if (m_earnedEssenceAmountText != null)
		{
            m_earnedEssenceAmountText.text = a_earnedEssence.ToDisplayString();
        }

        if (m_totalEssenceAmountText != null)
        {
   			m_totalEssenceAmountText.text = a_totalEssence.ToDisplayString();
        }

		CreateEssenceFX();
		
		PlayOpen();
	}

	protected IEnumerator RemoveWindow()
	{
		// The wait lets the Close animations fired in PlayClose play out first; with the default
		// 0.5 the popup lasts half a second after the click.
		yield return new WaitForSeconds(m_removeAfterCloseTime);

		// Get rid of essences FX
		RemoveEssenceFX();
				
		// Destroy self
		Destroy(gameObject);
		
		// Call the close handler if there is one
		if (m_closeHandler != null)
		{
			// Unity defers Destroy to the end of the frame, so the handler still runs while this
			// object exists.
			m_closeHandler();
		}
	}

	public void HandleContinueClick()
	{
		PlayClose();
	}
	
	protected void PlayOpen()
	{
		m_bannerOpenSound.Play();
		m_textZoomSound.Play();
	}
	
	protected void PlayClose()
	{
		// Continue clicks and back-button events can both arrive; without this flag a second call
		// would replay the sound and start a second RemoveWindow, calling the handler twice.
		if (m_isClosing)
		{
			return;
		}
		m_isClosing = true;

		m_bannerCloseSound.Play();

		if (m_animatorBanner != null)
		{
			m_animatorBanner.SetTrigger(m_animClose);
		}

		if (m_animatorButton  != null)
		{
    		m_animatorButton.SetTrigger(m_animClose);
        }

		if (m_animatorEssenceCount != null)
		{
    		m_animatorEssenceCount.SetTrigger(m_animClose);
        }

		StartCoroutine(RemoveWindow());
	}
	
	protected void CreateEssenceFX()
	{		
		// A template id of tid.NULL means no effect was assigned, so the popup opens without one.
		if (m_essenceFXID == tid.NULL)
		{
			Logger.LogError(SUBSYSTEM, "CreateEssenceFX - EssenceFXID is null");
			return;
		}
		
		m_essenceFXInstance = GameClient.Instance.PoolManager.RequestObject(m_essenceFXID);

		if (m_essenceFXInstance == null)
		{
			Logger.LogError(SUBSYSTEM, "CreateEssenceFX - Unable to create Essence Instance using - " + m_essenceFXID);
			return;
		}
		
		if (m_essenceFXParent == null)
		{
			// The requested instance stays in m_essenceFXInstance, so RemoveEssenceFX still
			// destroys it on close even though it was never parented.
			Logger.LogError(SUBSYSTEM, "CreateEssenceFX - EssenceFXParent is set to null");
			return;
		}
			
		m_essenceFXInstance.transform.SetParent(m_essenceFXParent);
		// Centers the effect on its parent after reparenting.
		m_essenceFXInstance.transform.localPosition = Vector3.zero;
	}
	
	protected void RemoveEssenceFX()
	{
		if (m_essenceFXInstance != null)		
		{
			Destroy(m_essenceFXInstance);
			m_essenceFXInstance = null;
		}
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// When the event carries back-button data it is marked complete before the popup closes
		// the same way a continue click does.
		if (a_participant.GetDataByType<BackButtonEventData>() != null)
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}

		PlayClose();
	}

	private void OnDestroy()
	{
		if (GameClient.HasInstance)
		{
			// Pairs with the registration in Start so a destroyed popup stops receiving
			// back-button events.
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	private void Start()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
}
