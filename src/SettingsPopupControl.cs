using System;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This file contains setting methods for adjusting sound, or any other user settings.
/// </summary>
public class SettingsPopupControl : MonoBehaviour
{
	private const int SETTINGS_POPUP_TID = 498850322;
	private const int LANGUAGE_SELECTION_TID = 1779044477;
	private const int RESET_CONFIRM_TID  = 2025391574;
	
	//Private variables
	[SerializeField] private Button m_ExitButton;

	[SerializeField] private Toggle m_SoundToggle;
	[SerializeField] private Toggle m_MusicToggle;
	[SerializeField] private Toggle m_VibrationToggle;
    [SerializeField] private Toggle m_LowMemToggle;
	[SerializeField] private Button m_LeaderBoardsButton;
	[SerializeField] private Button m_StatisticsButton;
	[SerializeField] private Button m_LanguageButton;
	[SerializeField] private Button m_CreditsButton;
	[SerializeField] private Button m_HelpButton;
	[SerializeField] private Button m_PlayerHandleButton;
	[SerializeField] private Button m_PrivacyPolicyButton;
	[SerializeField] private Toggle m_ShowLeaderBoardToggle;
	[SerializeField] private Text  m_versionText;
	[SerializeField] private LocalizationText m_ConnectionErrorText;
	[SerializeField] private LocalizationText m_facebookResetNoticeTitle;
	[SerializeField] private LocalizationText m_facebookResetNoticeBody;

    [SerializeField] private bool m_enableLanguages;

    [SerializeField] private LocalizationText m_lowMemSettingChanged;

	[SerializeField] private Button m_dailyNewsButton;

	protected System.Action m_closeCallback = null;
	protected static SettingsPopupControl m_instance = null;

	private int m_hiddenButtonPushCount = 0;
	private bool m_sentModelOpenMessage = false;

	// Use this for initialization
	void Start ()
	{
		//get the toggles
		m_SoundToggle.onValueChanged.AddListener(ToggleSound);
		m_MusicToggle.onValueChanged.AddListener(ToggleMusic);
		m_VibrationToggle.onValueChanged.AddListener(ToggleVibration);
        m_LowMemToggle.onValueChanged.AddListener(ToggleLowMem);
		m_ShowLeaderBoardToggle.onValueChanged.AddListener(ToggleShowLoaderBoard);

        m_LanguageButton.interactable = m_enableLanguages;

		//and listen for the buttons
		m_ExitButton.onClick.AddListener(ClickExit);
		m_LeaderBoardsButton.onClick.AddListener(ClickLeaderBoards);
		m_StatisticsButton.onClick.AddListener(ClickStatistics);
		m_LanguageButton.onClick.AddListener(ClickLanguage);
		m_CreditsButton.onClick.AddListener (ClickCredits);
		m_HelpButton.onClick.AddListener (ClickHelp);
		m_PlayerHandleButton.onClick.AddListener(ClickPlayerHandle);
		m_PrivacyPolicyButton.onClick.AddListener(ClickPrivacyPolicy);
		m_dailyNewsButton.onClick.AddListener(ClickDailyRewards);
		
		UpdateButtonStatus();
		
		// register for back button
		if (MonoSingleton<GameClient>.HasInstance)
		{			
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
	}
	
	// called when back button is pressed.
	void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// set the message complete so others don't try to close it
		if (a_participant.GetDataByType<BackButtonEventData>() != null)
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		
		// close the popup
		Transform settingsPopupTransform = transform;
		// Closes only when this popup is the last child of its parent, which is the topmost popup
		// drawn, so Back closes the top popup first.
		if (settingsPopupTransform.parent != null && settingsPopupTransform.GetSiblingIndex() == settingsPopupTransform.parent.childCount - 1 )
		{	
			ClickExit();
		}
	}
	
	public static void Create(Transform a_parent, System.Action a_closeCallback = null )
	{
		// At most one settings popup exists; a second Create reuses it and replaces its close
		// callback.
		if ( m_instance == null )
		{
			//instantiate our new popup
			m_instance = AssetFactory.Instance().InstantiateComponent<SettingsPopupControl>(SETTINGS_POPUP_TID);
		}
		
		// If the asset cannot be made, the close callback still runs so the caller is not left
		// waiting for a close.
		if (m_instance == null)
		{
			Platform.Logging.Logger.LogError("SettingsPopupControl", "Unable to create Settings Window using - " + SETTINGS_POPUP_TID);
			if (a_closeCallback != null)
			{
				a_closeCallback();
			}
			return;
		}
		m_instance.m_closeCallback = a_closeCallback;
		m_instance.Show();

        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent);
		
		if ( MonoSingleton<GameClient>.Instance.ClientEventManager )
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP, OnClose);
		}

		// The modal message is not posted in the feast hall, and the flag records whether it was
		// sent so Destroy only reports a close it opened.
		if( Game.instance && !Game.instance.StateMachine.IsInState( Game.Keys.FEAST_HALL ) )
		{
			Game.instance.StateMachine.Post( Game.Events.MODAL_POPUP, null, true );
			m_instance.m_sentModelOpenMessage = true;
		}
	}
	
	private static void OnClose( EventParticipant a_a_participant, ClickerEvents a_a_event)
	{
		if ( m_instance != null )
		{
			m_instance.ClickExit();
		}
	}
	

	
	public static void Destroy( bool a_override = false )
	{
		if ( m_instance != null )
		{
			// a_override skips telling the game the modal closed, for callers that handle that
			// state change themselves.
			if( !a_override && Game.instance && m_instance.m_sentModelOpenMessage )
			{
				Game.instance.ModalPopupClosed( false );
			}
			GameObject.Destroy(m_instance.gameObject);
		}
		
		// Unregistered even when no instance exists, because Create registers the static handler
		// each time it is called.
		if ( MonoSingleton<GameClient>.Instance.ClientEventManager )
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP, OnClose);
		}
	}
	
	/// <summary>
	/// if the sound or music setting are turned off, turn them back on
	/// </summary>
	public static void ResetSounds()
	{
		MonoSingleton<AudioManager>.Instance.MuteSound = false;
		MonoSingleton<AudioManager>.Instance.MuteMusic = false;
		UpdateWorldSounds();
	}
	
	/// <summary>
	///  This toggles the sound setting
	/// </summary>
	/// <param name="a_isOn"> Is the sound is on</param>
	protected void ToggleSound( bool a_isOn)
	{
		MonoSingleton<AudioManager>.Instance.MuteSound = (!a_isOn);
		UpdateButtonStatus();
		UpdateWorldSounds();
	}
	
	/// <summary>
	/// This toggles the music setting
	/// </summary>
	/// <param name="a_isOn"> Is the music is on</param>
	protected void ToggleMusic( bool a_isOn)
	{
		MonoSingleton<AudioManager>.Instance.MuteMusic = (!a_isOn);
		UpdateButtonStatus();
		UpdateWorldSounds();
	}
	
	private static void UpdateWorldSounds()
	{
		// Music is off here, so the current bed is stopped; music on restarts the feast hall or
		// planet sound instead.
		if (MonoSingleton<AudioManager>.Instance.MuteMusic)
		{
			MonoSingleton<AudioManager>.Instance.FireEvent("StopBeds"); // Using AudioEvents.PlayNothingEvent would've been ideal but the planet script doesn't take nothing into account.
		}
		else if (FeastHallScreen.Instance != null)
		{
			MonoSingleton<AudioManager>.Instance.FireEvent("PlayFeastHall");
		}
		else if (Game.instance != null && Game.instance.Combat != null && Game.instance.Combat.Planet != null)
		{
			Game.instance.Combat.Planet.ReloadSound();
		}
	}
	
	/// <summary>
	/// This refreshes the buttons when the in app purchase setting changes.
	/// </summary>
	/// <param name="a_isOn">Is the setting on?</param>
	protected void ToggleInAppPurchases( bool a_isOn)
	{
		UpdateButtonStatus();
	}
	
	/// <summary>
	/// This toggles the show leaderboard setting
	/// </summary>
	/// <param name="a_isOn">Is the setting on?</param>
	protected void ToggleShowLoaderBoard( bool a_isOn)
	{
		MonoSingleton<GameClient>.Instance.SaveShowLeaderBoard( a_isOn );
		UpdateButtonStatus();
	}
	
	/// <summary>
	/// This toggles the vibration setting
	/// </summary>
	/// <param name="a_isOn">Is the setting on?</param>
	protected void ToggleVibration( bool a_isOn)
	{
		MonoSingleton<GameClient>.Instance.SetSavedVibrationSetting( a_isOn );
		UpdateButtonStatus();
	}
		
	// Settings to fit low memory devices.
	private void ToggleLowMem(bool a_isOn)
	{
		// If changing aren't changing values, return.
		bool oldSetting = SystemProfile.GetLowMemSettings();
		if(a_isOn == oldSetting)
			return;

		SystemProfile.SetLowMemSetting(a_isOn);

        GenericPopupControl.DisplayWindow(null, m_lowMemSettingChanged.Text, GenericPopupControl.ButtonType.OK);
	}

	/// <summary>
	/// This closes the Settings popup
	/// </summary>
	public void ClickExit() 
	{
		// Uses the static instance rather than this, so the callback and destroy always act on the
		// one live popup.
		if (m_instance.m_closeCallback != null)
		{
			m_instance.m_closeCallback();
		}
		Destroy();
	}
	
	/// <summary>
	/// This loads the leaderboard popup
	/// </summary>
	protected void ClickLeaderBoards()
	{
		LeaderBoardPopupControl.Create (this.gameObject.transform.parent, false, null);
		BackgroundBehavior.ShowPauseBanner (true);
		
		UpdateButtonStatus();
	}

	/// <summary>
	/// This loads the Statistics popup
	/// </summary>
	protected void ClickStatistics()
	{
		TrackedStatsDisplay.Create (gameObject.transform.parent);
		UpdateButtonStatus();
	}
	
	/// <summary>
	/// This loads the Language popup
	/// </summary>
	protected void ClickLanguage()
	{
        LanguageSelectionPopupControl.Create(gameObject.transform.parent, LANGUAGE_SELECTION_TID);
	}
	
	/// <summary>
	/// This loads the Credits popup
	/// </summary>
	protected void ClickCredits()
	{
		CreditsDisplay.Create (this.gameObject.transform.parent);
		UpdateButtonStatus();
	}

	/// <summary>
	/// This loads the Help UI
	/// </summary>
	protected void ClickHelp()
	{
		UpdateButtonStatus ();

		if (!MonoSingleton<KICustomerSupport>.Instance.CreateSupportTicket())
		{
			GenericPopupControl.DisplayWindow(string.Empty, m_ConnectionErrorText.Text, GenericPopupControl.ButtonType.OK );
		}
	}

	/// <summary>
	/// This loads the playerHandle changing popup
	/// </summary>
	protected void ClickPlayerHandle()
	{
		MonoSingleton<EverUserManager>.Instance.ShowPlayerHandleUI(null);
	}

	protected void ClickPrivacyPolicy()
	{
		bool hasOptedIn = false;
		string country = OS.GetCountryCodeFromSettings();
		PrivacyPolicy.HasOptedIn(out hasOptedIn);
		int affirmationRequiredVersion = 0;
		// A country is an opt-in region only if listed in the required regions table; others just
		// open the policy page in the browser.
		bool isOptInCountry = PrivacyPolicy.Instance().GetRequiredRegionsInfo().TryGetValue(country, out affirmationRequiredVersion);
		Platform.Logging.Logger.LogStatus("SettingsPopupControl", string.Format("region = {0} isOptInCountry = {1} updateRequired = {2}", country, isOptInCountry, hasOptedIn));

		if ( !isOptInCountry )
		{
			string link = PrivacyPolicy.GetPrivacyPolicyURL();
			Application.OpenURL(link);
		}
		else
		{
			PrivacyPolicyPopupControl.Create (null, false );
		}
	}

	private void ClickDailyRewards()
	{
		MonoSingleton<MarketingManager>.Instance.ShowCurrentDailyNews();
		// The button stays disabled until marketing reports finished, which unsubscribes itself so
		// the handler is added only once per click.
		m_dailyNewsButton.interactable = false;
		MonoSingleton<MarketingManager>.Instance.OnMarketingFinished+= UnlockDailyNewsButton;
		MonoSingleton<MarketingManager>.Instance.PlayInterstitial();
	}

	void UnlockDailyNewsButton( bool a_val )
	{
		MonoSingleton<MarketingManager>.Instance.OnMarketingFinished-= UnlockDailyNewsButton;
		m_dailyNewsButton.interactable = true;
	}

	/// <summary>
	/// This hides the setting window from the user
	/// </summary>
	public void Hide() 
	{
		if (m_closeCallback != null)
		{
			m_closeCallback();
		}
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// This displays the window and updates button status
	/// </summary>
	public void Show() 
	{
		gameObject.SetActive(true);
		UpdateButtonStatus();
		if (MonoSingleton<Platform.CSR.CSRManager>.HasInstance)
			MonoSingleton<Platform.CSR.CSRManager>.Instance.ShowCSRButton(true);
	}
	
	/// <summary>
	/// This updates the respective buttons to the correct settings.
	/// </summary>
	private void UpdateButtonStatus()
	{
		//start with the sound
		m_MusicToggle.isOn = !MonoSingleton<AudioManager>.Instance.MuteMusic;
		m_SoundToggle.isOn = !MonoSingleton<AudioManager>.Instance.MuteSound;
		string versionInformation = ClientConfig.Instance().GetVersionInformation (false);
		string tapJoySuffix = ClientConfig.Instance().Get<string>("TapJoySuffix", null);
		Platform.Logging.Logger.LogStatus("SettingsPopupControl", 
			string.Format("clientVersion = \"{0}\" \"{1}\"", versionInformation != null ? versionInformation : string.Empty, 
			tapJoySuffix != null ? tapJoySuffix : string.Empty ));
		m_versionText.text = versionInformation + tapJoySuffix;
		m_ShowLeaderBoardToggle.isOn = MonoSingleton<GameClient>.Instance.GetSavedLeaderBoard();
		m_VibrationToggle.isOn = MonoSingleton<GameClient>.Instance.GetSavedVibrationSetting();
		m_LowMemToggle.isOn = SystemProfile.GetLowMemSettings();
		// Leaderboards and statistics need a running game, so they are disabled without one.
		bool gameAvailable = ( Game.instance != null );
		m_LeaderBoardsButton.interactable = gameAvailable;
		m_StatisticsButton.interactable = gameAvailable;
	}

	void OnDestroy()
	{
		if ( MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager )
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP, OnClose);
		}
		
		// The back-button event is registered in Start only when GameClient exists, so it is
		// removed under the same condition.
		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}

		if ( MonoSingleton<MarketingManager >.HasInstance )
		{
			MonoSingleton< MarketingManager >.Instance.OnMarketingFinished-= UnlockDailyNewsButton;
		}
		// Clearing the static lets the next Create build a fresh popup instead of using a
		// destroyed one.
		m_instance = null;
	}

	public void OnEnableLogging()
	{
		this.m_hiddenButtonPushCount++;

		// Ten presses of the hidden button raise the debug log reactor to log everything; further
		// presses keep it there.
		if ( this.m_hiddenButtonPushCount >= 10 )
		{
			LogReactor logReactor = Platform.Logging.Logger.FindReactor("LogDebug");
			if ( logReactor != null )
				logReactor.DefaultTriggerLevel = Platform.Logging.LogLevel.All;
		}
	}
}
