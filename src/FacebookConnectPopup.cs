/*
 * Shows one shared popup that prompts the player to connect Facebook. DisplayWindow builds it from
 * the prefab, attaches it to the first Canvas found, and lets Init swap in the reminder title and
 * body. The Facebook button calls Login, which saves the mute settings and may start a login
 * attempt. LoginManager's OnReady then reaches OnLoggedIn, which hides the loading animation,
 * restores audio, and closes the popup once logged in. Close always runs the exit callback before
 * destroying the popup.
 */
using UnityEngine;
using Platform;
using Platform.Utility;
using Platform.Logging;
using System;

internal class FacebookConnectPopup : MonoBehaviour
{
	private const string SUBSYSTEM						= "FacebookConnectPopup";

	private const int WINDOW_TEMPLATE_ID				= 1157245404;
	private static FacebookConnectPopup m_instance		= null;
	[SerializeField]
	private LocalizationText m_reminderTitle			= new LocalizationText();	// Reminder popup title
	[SerializeField]
	private LocalizationText m_reminderBody				= new LocalizationText();	// Reminder popup body text
	[SerializeField]
	private LocalizedText m_title						= null;
	[SerializeField]
	private LocalizedText m_body						= null;


	private bool m_loadingAnim							= false;
	private Action m_onExitAction						= null;
	
	private bool m_cachedMuteSound						= false;
	private bool m_cachedMuteMusic						= false;

	/// <summary>
	/// Display new window using given parameters
	/// </summary>
	public static FacebookConnectPopup DisplayWindow(Action a_onExitAction, bool a_isReminder)			// callback
	{
		// A popup that is already open only takes the new callback, so a later reminder request
		// does not rerun Init or change its text.
		if (m_instance != null)
		{
			// just change the callback
			m_instance.m_onExitAction = a_onExitAction;
			return m_instance;
		}
		
		// create new popup window
		m_instance = AssetFactory.Instance().InstantiateComponent<FacebookConnectPopup>(WINDOW_TEMPLATE_ID);
		
		// do we have window ?
		if (m_instance == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "Unable to create window using prefab id - " + WINDOW_TEMPLATE_ID);
			// do not proceed anymore
			if (a_onExitAction != null)
			{
				// The callback still runs when creation fails, so the caller's flow goes on even
				// though null is returned.
				a_onExitAction();
			}
			return null;
		}
		
		// attach new window
		Canvas canvas = UnityEngine.Object.FindObjectOfType(typeof(Canvas)) as Canvas;
		// do we have canvas to attach to ?
		if (canvas == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "Cannot find a Canvas to attach to");
			// do not proceed anymore
			if (a_onExitAction != null)
			{
				a_onExitAction();
			}
			return null;
		}
		
		// attach new object to canvas
		RectTransform rect		= m_instance.GetComponent<RectTransform>();
		EverUIUtils.SetParent(rect, canvas.transform, -1, true);
		m_instance.Init(a_onExitAction, a_isReminder);
		
		return m_instance;
	}

	private void Init(Action a_onExitAction, bool a_isReminder)
	{
		m_onExitAction = a_onExitAction;
		// For non-reminder popups the text set in the prefab stays as it is.
		if(a_isReminder)
		{
			if(m_title != null)
			{
				m_title.m_text = m_reminderTitle;
				m_title.RefreshText();
			}
			if(m_body != null)
			{
				m_body.m_text = m_reminderBody;
				m_body.RefreshText();
			}
		}
	}

	private void Start()
	{
		if (LoginManager.HasInstance)
		{
			LoginManager.Instance.OnReady += OnLoggedIn;
		}

		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	void OnDestroy()
	{
		// Clearing the shared instance lets the next DisplayWindow call create a new popup.
		m_instance = null;
		if (LoginManager.HasInstance)
		{
			LoginManager.Instance.OnReady -= OnLoggedIn;
		}

		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		if (a_participant.GetDataByType<BackButtonEventData>() != null)
		{	
			// The back press is only marked handled; the popup stays open.
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}
	}

	private void Close()
	{
		if(m_onExitAction != null)
		{
			m_onExitAction();
		}
		Destroy(gameObject);
	}

	private void Login()
	{
		// Mute flags are saved on every press, even when no login attempt starts, and RestartAudio
		// writes them back later.
		m_cachedMuteSound = AudioManager.Instance.MuteSound;
		m_cachedMuteMusic = AudioManager.Instance.MuteMusic;

		// A login is tried only when not already logged in and not already logging in;
		// m_loadingAnim records that this popup showed the loading animation, so OnLoggedIn hides
		// only what it showed.
		if (!LoginManager.Instance.StateMachine.IsInState(LoginManager.Keys.LOGGED_IN_FB) &&
		    LoginManager.Instance.Status != LoginManager.LoginStatus.LOGGING_IN &&
		    GameClient.AttemptGameLogin(true))
		{
			m_loadingAnim = true;
			GameClient.Instance.ShowLoadingAnimation(true);
		}
	}

	private void OnLoggedIn()
	{
		if(m_loadingAnim)
		{
			m_loadingAnim = false;
			GameClient.Instance.ShowLoadingAnimation(false);
		}

		// Audio is restored on every OnReady, whether or not Facebook login succeeded.
		Runnable.Run(RestartAudio(), "RestartAudio");

		if (LoginManager.IsLoggedInToFacebook())
		{
			// hide this window
			Close();
		}
	}

	private System.Collections.IEnumerator RestartAudio()
	{
		// Waits two frames before writing the saved mute flags back.
		for(int i = 0; i < 2; i++)
		{
		yield return null;
		}
		AudioManager.Instance.MuteSound = m_cachedMuteSound;
		AudioManager.Instance.MuteMusic = m_cachedMuteMusic;
	}

	/// <summary>
	/// Facebook button pressed
	/// </summary>
	public void OnFacebookButton()
	{
		Login();
	}

	/// <summary>
	/// Exit button pressed
	/// </summary>
	public void OnClickExit()
	{
		Close();
	}
}
