/*
 * Manages one privacy policy popup held in a static instance. Create instantiates the startup or
 * opt-out window template when no instance exists, while DisplayStartupControl adopts a given
 * control instead; both run Init to parent the popup under a Canvas and wire its buttons. Opting
 * in at startup records consent and runs the supplied callback before closing. Opting out records
 * it, saves PlayerPrefs, shows a thanks popup and starts a coroutine that quits once that popup is
 * acknowledged, or at once when the active scene is Loading. The back button maps to opt-out at
 * startup and to close otherwise.
 */
using System.Collections;
using Platform;
using Platform.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using Logger = Platform.Logging.Logger;

public class PrivacyPolicyPopupControl : MonoBehaviour
{
	private const string LOADING_SCENE_NAME = "Loading";
	private const string SUBSYSTEM = "PrivacyPolicyPopupControl";
	private const int WINDOW_TEMPLATE_ID_STARTUP = 1342507696;
	private const int WINDOW_TEMPLATE_ID_OPTOUT = 344949050;

	[SerializeField] private LocalizedHyperlinkText m_bodyText;

	[SerializeField] private Button m_viewPolicyButton;

	[SerializeField] private Button m_optInButton;

	[SerializeField] private Button m_optOutButton;

	[SerializeField] private LocalizationText m_thanksForPlaying;

	private Action m_optInAction;

	private bool m_isStartUp;

	private static PrivacyPolicyPopupControl m_instance;

	private bool m_endSaveRoutine;

	/// <summary>
	/// Any previous popup is destroyed first. If a_control is null, this falls back to
	/// instantiating the startup template.
	/// </summary>
	public static PrivacyPolicyPopupControl DisplayStartupControl(PrivacyPolicyPopupControl a_control, Action a_optInAction)
	{
		if (m_instance != null)
		{
			Destroy();
		}
		m_instance = a_control;
		if (m_instance == null)
		{
			return Create(a_optInAction, true);
		}
		Instance().m_isStartUp = true;
		Instance().Init(a_optInAction);
		return m_instance;
	}

	public static PrivacyPolicyPopupControl Create(Action a_optInAction, bool a_isStartUp)
	{
		if (m_instance == null)
		{
			// a_isStartUp picks the template only when a new instance is made. An existing
			// instance is reused and just reinitialised with the new flag and callback.
			m_instance = AssetFactory.Instance().InstantiateComponent<PrivacyPolicyPopupControl>((!a_isStartUp) ? WINDOW_TEMPLATE_ID_OPTOUT : WINDOW_TEMPLATE_ID_STARTUP);
		}
		Instance().m_isStartUp = a_isStartUp;
		Instance().Init(a_optInAction);
		return m_instance;
	}

	public static PrivacyPolicyPopupControl Instance()
	{
		return m_instance;
	}

	/// <summary>
	/// Clears the static reference even when no instance exists, so the next Create builds a fresh
	/// popup.
	/// </summary>
	public static void Destroy()
	{
		if (m_instance != null)
		{
			UnityEngine.Object.Destroy(m_instance.gameObject);
		}
		m_instance = null;
	}

	public void Close()
	{
		Destroy();
	}

	/// <summary>
	/// Without a Canvas, the method returns before storing the callback or adding listeners, so the
	/// buttons stay unwired. The view-policy button is optional, while the opt-in and opt-out
	/// buttons are used unchecked.
	/// </summary>
	private void Init(Action a_optInAction)
	{
		Canvas canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
		if (canvas == null)
		{
			Logger.LogError("PrivacyPolicyPopupControl", "Cannot find a Canvas to attach to");
			return;
		}
		RectTransform rectTransform = GetComponent<RectTransform>();
		EverUIUtils.SetParent(rectTransform, canvas.transform);
		m_optInAction = a_optInAction;
		if (m_viewPolicyButton != null)
		{
			m_viewPolicyButton.onClick.AddListener(ShowPrivacyPolicyURL);
		}
		m_optOutButton.onClick.AddListener(PrivacyPolicyOptOut);
		m_optInButton.onClick.AddListener(PrivacyPolicyOptIn);
	}

	private void ShowPrivacyPolicyURL()
	{
		Application.OpenURL(PrivacyPolicy.GetPrivacyPolicyURL());
	}

	private void PrivacyPolicyOptOut()
	{
		Logger.LogStatus("PrivacyPolicyPopupControl", "PrivacyPolicyOptOut() - opting out");
		PrivacyPolicy.OptOut();
		PlayerPrefs.Save();
		// Reset before the coroutine starts so QuitCR waits. Either ThanksQuit or the Loading
		// scene check below sets it to release the quit.
		m_endSaveRoutine = false;
		StartCoroutine(QuitCR());
		GenericPopupControl.DisplayWindow(null, m_thanksForPlaying.Text, GenericPopupControl.ButtonType.OK, ThanksQuit);
		Scene activeScene = SceneManager.GetActiveScene();
		string text = (!activeScene.IsValid()) ? "NOT FOUND" : activeScene.name;
		// In the Loading scene, the coroutine is released immediately instead of waiting for the
		// thanks popup's OK.
		if (text.CompareTo("Loading") == 0)
		{
			m_endSaveRoutine = true;
		}
	}

	private IEnumerator QuitCR()
	{
		while (!m_endSaveRoutine)
		{
			yield return null;
		}
		// After release, the game waits half a second before quitting.
		yield return new WaitForSeconds(0.5f);
		Logger.LogStatus("PrivacyPolicyPopupControl", "PrivacyPolicyOptOut() - quiting game");
		GameClient.Quit();
	}

	private void ThanksQuit()
	{
		m_endSaveRoutine = true;
	}

	private void PrivacyPolicyOptIn()
	{
		// Outside startup, opt-in neither records consent nor runs the callback; it only closes
		// the popup.
		if (m_isStartUp)
		{
			PrivacyPolicy.OptIn();
			if (m_optInAction != null)
			{
				m_optInAction();
			}
		}
		Close();
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		if (a_participant.GetDataByType<BackButtonEventData>() != null)
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}
		if (m_isStartUp)
		{
			PrivacyPolicyOptOut();
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// The body text's URL argument is rebuilt from the current policy URL each time the popup is
	/// enabled. The back-button handler is registered only while the popup is enabled, matching
	/// OnDisable.
	/// </summary>
	private void OnEnable()
	{
		if (m_bodyText != null)
		{
			string privacyPolicyURL = PrivacyPolicy.GetPrivacyPolicyURL();
			Logger.LogError("PrivacyPolicyPopupControl", "URL = " + privacyPolicyURL);
			L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
			madlibBlock.AddArg("URL", privacyPolicyURL);
			m_bodyText.m_madLibs = madlibBlock;
		}
		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	private void OnDisable()
	{
		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
}
