/*
 * Shows a banner for a newly awakened hero, with its name, title and flavor text, and displays the
 * hero in the hero viewer. DisplayHero creates a new window every time it is called and attaches
 * it to a canvas. The close button or the back-button event closes the viewer, plays the close
 * animations, waits, calls the close handler and destroys the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Platform.Logging;
using Logger = Platform.Logging.Logger;
using Platform.Utility;

public class NewHeroAwakenedControl : MonoBehaviour
{
#region constants

	public const string SUBSYSTEM = "NewHeroAwakenedControl";
	public const int AWAKENED_UI_TID = 500199949;

#endregion
#region inspector fields	

	[SerializeField] protected Text m_heroNameText;
	[SerializeField] protected Text m_heroTitleText;
	[SerializeField] protected Text m_heroFlavorText;

	[SerializeField] protected float m_removeAfterCloseTime = 1.0f;

	[Header("Animators")]
	[SerializeField] protected Animator m_animatorBanner;
	[SerializeField] protected Animator m_animatorButton;
	[SerializeField] protected Animator m_animatorHeroBanner;
	[SerializeField] protected string m_animClose = "Close";

	[Header("Sounds")]
	[SerializeField] protected GlobalSoundGroup m_bannerOpenSound;
	[SerializeField] protected GlobalSoundGroup m_bannerCloseSound;
	
#endregion
#region fields

	System.Action m_closeHandler;

	// Set once the close has started, so it only runs once.
	bool m_isClosing = false;

#endregion

	/// <summary>
	/// The canvas is chosen as in the rewards window: the UI manager's canvas if it exists,
	/// otherwise the first Canvas in the scene. Returns null if the window cannot be created.
	/// </summary>
	public static NewHeroAwakenedControl DisplayHero(HeroInstance a_hero, System.Action a_closeHandler = null)
	{
		var instance = AssetFactory.Instance().InstantiateComponent<NewHeroAwakenedControl>(AWAKENED_UI_TID);
		if (instance == null)
		{
			Logger.LogError(SUBSYSTEM, "NewHeroAwakenedControl - Unable to create object using AssetPath - " + AWAKENED_UI_TID);
			return null;
		}

		RectTransform instanceRT = instance.GetComponent<RectTransform>();
		Transform parent = (Game.instance != null && Game.instance.uiManager != null) ? Game.instance.uiManager.Canvas.transform : (FindObjectOfType(typeof(Canvas)) as Canvas).transform;
		
		EverUIUtils.SetParent(instanceRT, parent);
		
		instance.Init(a_hero, a_closeHandler);
		
		return instance;
	}

	protected void Init(HeroInstance a_hero, System.Action a_closeHandler)
	{
		// The handler is stored before the null check, so a window opened with a null hero still
		// calls it when it closes.
		m_closeHandler = a_closeHandler;

		if (a_hero == null)
		{
			Logger.LogError(SUBSYSTEM, "Cannot display hero awakened with null heroTemplate");
			return;
		}

		if (m_heroNameText != null)
		{
			m_heroNameText.text = a_hero.HeroTemplate.DisplayName;
		}

		if (m_heroTitleText != null)
		{
			m_heroTitleText.text = a_hero.HeroTemplate.TitleName;
		}

		if (m_heroFlavorText != null)
		{
			m_heroFlavorText.text = a_hero.GetFlavorText();
		}
		HeroViewerManager.Instance.Display(a_hero, false, false, null);
		m_bannerOpenSound.Play();
	}

	/// <summary>
	/// Unlike the rewards window, the close handler runs before Destroy is requested.
	/// </summary>
	protected IEnumerator RemoveWindow()
	{
		yield return new WaitForSeconds(m_removeAfterCloseTime);

		if (m_closeHandler != null)
		{
			m_closeHandler();
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// The hero viewer is closed at once, while the window itself stays until the close delay has
	/// passed.
	/// </summary>
	protected void PlayClose()
	{
		if (m_isClosing)
		{
			return;
		}
		m_isClosing = true;

		HeroViewerManager.Instance.Close();

		m_bannerCloseSound.Play();

		if (m_animatorBanner != null)
		{
			m_animatorBanner.SetTrigger(m_animClose);
		}

		if (m_animatorButton != null)
		{
			m_animatorButton.SetTrigger(m_animClose);
		}

		if (m_animatorHeroBanner != null)
		{
			m_animatorHeroBanner.SetTrigger(m_animClose);
		}

		StartCoroutine(RemoveWindow());
	}

	public void OnCloseButton()
	{
		PlayClose();
		// The tutorial trigger is posted on every click, even when a close is already under way.
		// The back-button path does not post it.
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_AWAKEN_HERO);
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		var data = a_participant.GetDataByType<BackButtonEventData>();

		if (data != null)
		{
			data.Complete = true;
		}

		PlayClose();
	}

	/// <summary>
	/// Registering in Awake lets the back button close the banner as soon as it is created.
	/// </summary>
	void Awake()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
	
	void OnDestroy()
	{
		if (GameClient.HasInstance)
		{
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
}
