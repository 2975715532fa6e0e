/*
 * Drives the startup patching screen on top of UIPatching. It picks a weighted random background,
 * mirrors base progress and looping text into its own widgets, and routes login and connection
 * events from LoginManager into popups. Awake hides every background and seeds the candidate list.
 * SetBackgroundCR then waits for ClientConfig before it adds ad backgrounds and shows one.
 * WaitForLogin and WaitToLoadScene share one flag so the LoginManager handlers are added once, and
 * OnDestroy removes them only when that flag is set. m_validConnection and
 * m_showingConnectionPrompt are shared by the connection handlers and by every prompt that clears
 * the flag.
 */
using Platform.Logging;
using Platform.Login.AuthV1;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Logger = Platform.Logging.Logger;

#pragma warning disable 1591

public class EverUIPatching : UIPatching
{
	/// <summary>
	/// One selectable background: the scene object to enable and its draw weight. When
	/// UseAdBackground is set, it also carries the sprite and localized texts handed to
	/// AdBackgroundUI.
	/// </summary>
	[Serializable]
	public class BackgroundDisplay
	{
		[SerializeField]
		private GameObject m_backgroundObject;
		[SerializeField]
		private bool m_useAdBackground;
		[SerializeField]
		private Sprite m_displaySprite;
		[SerializeField]
		private LocalizationText m_displayTitleText;
		[SerializeField]
		private LocalizationText m_displayDescriptionText;
		/// <summary>
		/// Relative chance in PickBackground. Entries with a weight of 0 or less are never chosen
		/// by the roll.
		/// </summary>
		[SerializeField]
		private int m_weight = 1;

		public int Weight
		{
			get
			{
				return m_weight;
			}
		}

		public GameObject BackgroundObject
		{
			get
			{
				return m_backgroundObject;
			}
		}

		public bool UseAdBackground
		{
			get
			{
				return m_useAdBackground;
			}
		}

		public Sprite DisplaySprite
		{
			get
			{
				return m_displaySprite;
			}
		}

		public string DisplayTitleText
		{
			get
			{
				return m_displayTitleText.Text;
			}
		}

		public string DisplayDescriptionText
		{
			get
			{
				return m_displayDescriptionText.Text;
			}
		}
	}

	/// <summary>
	/// Selects which button layout and close action MessageBoxForShutDown uses.
	/// </summary>
	private enum ShutdownReason
	{
		InvalidToken,
		ClientOutOfDate,
		DataOutOfDate,
		Banned
	}

	private const string SUBSYSTEM = "EverUIPatching";
	/// <summary>
	/// Used both as Application.targetFrameRate and as the refresh rate passed to
	/// Screen.SetResolution.
	/// </summary>
	private const int TARGET_FRAME_RATE = 30;

	[SerializeField]
	private Text m_loopingTextLabel;
	[SerializeField]
	private Image m_totalProgressBar;
	[SerializeField]
	private GameObject m_totalProgressBarBorder;

	[SerializeField]
	private List<BackgroundDisplay> m_genericBackgroundList;
	[SerializeField]
	private List<BackgroundDisplay> m_adBackgroundList;
	[SerializeField]
	private bool m_rotateBackgrounds;

	[SerializeField]
	private PrivacyPolicyPopupControl m_privacyPolicyUI;
	[SerializeField]
	private GenericPopupControl m_genericPopupControl;
	[SerializeField]
	private ConnectivityPopup m_connectivityPopup;
	[SerializeField]
	private LocalizationText m_noConnectionPrompt;

	[SerializeField]
	private AdBackgroundUI m_adBackgroundUI;

	/// <summary>
	/// Candidates for PickBackground. Awake fills it with the generic list, and SetBackgroundCR
	/// adds the ad list when the launch type is nonzero.
	/// </summary>
	private List<BackgroundDisplay> m_backgroundList = new List<BackgroundDisplay>();
	/// <summary>
	/// The display currently shown. SetBackground disables it before switching, and
	/// UpdateLoopingText re-applies it with text on.
	/// </summary>
	private BackgroundDisplay m_currentDisplay;
	/// <summary>
	/// Guards the handlers so they are added once, whichever of WaitForLogin or WaitToLoadScene
	/// runs first. OnDestroy checks it before removing them.
	/// </summary>
	private bool m_registeredLoginManagerCallbacks;

	/// <summary>
	/// Cleared by OnNoConnection and set by OnConnectionRestored. DisplayWindowDelayed reads it to
	/// decide whether to show the no-connection popup again.
	/// </summary>
	private bool m_validConnection;
	/// <summary>
	/// True while the no-connection popup is up, so OnConnectionRestored knows to dismiss it. Other
	/// prompts clear it so that a restored connection leaves them open.
	/// </summary>
	private bool m_showingConnectionPrompt;

	private void Awake()
	{
		Application.targetFrameRate = TARGET_FRAME_RATE;
		int height = Screen.height;
		int width = Screen.width;
		bool isFullScreen = true;
		// Re-applies the current screen size in fullscreen with the same 30 Hz refresh rate.
		Screen.SetResolution(width, height, isFullScreen, TARGET_FRAME_RATE);
		// Every background starts hidden, so only the one SetBackground picks becomes visible.
		for (int i = 0; i < m_genericBackgroundList.Count; i++)
		{
			m_genericBackgroundList[i].BackgroundObject.SetActive(false);
		}
		for (int i = 0; i < m_adBackgroundList.Count; i++)
		{
			m_adBackgroundList[i].BackgroundObject.SetActive(false);
		}
		// Ad backgrounds are left out here because SetBackgroundCR decides whether to add them.
		for (int i = 0; i < m_genericBackgroundList.Count; i++)
		{
			m_backgroundList.Add(m_genericBackgroundList[i]);
		}

		StartCoroutine(SetBackgroundCR());
	}

	private IEnumerator SetBackgroundCR()
	{
		// ClientConfig must be initialized before AppVersion can be read for the launch-type
		// check.
		while (!ClientConfig.Instance().IsInitialized)
		{
			yield return null;
		}

		Logger.LogStatus(SUBSYSTEM, "Checking if this is the first run");
		// Ad backgrounds join the pool only when FirstRun.GetLaunchType returns a value other than
		// 0 for the configured AppVersion.
		if (FirstRun.GetLaunchType(ClientConfig.Instance().Get<string>("AppVersion", null)) != 0)
		{
			for (int i = 0; i < m_adBackgroundList.Count; i++)
			{
				m_backgroundList.Add(m_adBackgroundList[i]);
			}
		}

		if (m_backgroundList == null || m_backgroundList.Count < 1)
		{
			Logger.LogError(SUBSYSTEM, "m_backgroundList is null or empty");
			yield break;
		}
		SetBackground(PickBackground(), false);
	}

	/// <summary>
	/// Rolls an integer below the sum of weights, then walks the positive-weight entries and
	/// subtracts each weight until the roll goes negative. With weights 1, 3 and 2 the total is 6:
	/// a roll of 3 becomes 2 after the first entry and -1 after the second, so the second entry is
	/// chosen. Returns null if no entry is reached, and SetBackground ignores a null display.
	/// </summary>
	private BackgroundDisplay PickBackground()
	{
		BackgroundDisplay display = null;
		int totalWeight = 0;
		List<BackgroundDisplay> weightList = new List<BackgroundDisplay>();

		foreach (BackgroundDisplay bgDisplay in m_backgroundList)
		{
			totalWeight += bgDisplay.Weight;
			if (bgDisplay.Weight > 0)
			{
				weightList.Add(bgDisplay);
			}
		}

		// With no total weight the roll cannot pick anything meaningful, so the first entry is
		// switched on directly to keep a background visible.
		if (totalWeight == 0)
		{
			Logger.LogError(SUBSYSTEM, "Total chance for all backgrounds is 0!");
			m_backgroundList[0].BackgroundObject.SetActive(true);
		}

		// Seeded from Environment.TickCount, so separate launches generally roll differently.
		System.Random chanceRoller = new System.Random(Environment.TickCount);
		int chancePick = chanceRoller.Next(0, totalWeight);
		Logger.LogStatus(SUBSYSTEM, "Rolled " + chancePick + "/" + (totalWeight - 1));

		foreach (BackgroundDisplay bgDisplay in weightList)
		{
			chancePick -= bgDisplay.Weight;
			if (chancePick < 0)
			{
				display = bgDisplay;
				break;
			}
		}

		return display;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Handlers are removed only if one of the login coroutines added them.
		if (m_registeredLoginManagerCallbacks)
		{
			LoginManager.OnNoConnection -= OnNoConnection;
			LoginManager.OnConnectionRestored -= OnConnectionRestored;
			LoginManager.OnInvalidToken -= OnInvalidToken;
			LoginManager.OnDeviceBanned -= OnDeviceBanned;
			LoginManager.OnClientOutOfDate -= OnClientOutOfDate;
			LoginManager.OnDataOutOfDate -= OnDataOutOfDate;
			LoginManager.OnInvalidCID -= OnInvalidCID;
			LoginManager.OnNewGameState -= OnNewGameState;
		}
	}

	/// <summary>
	/// A null display is ignored. Ad-backed displays are also passed to AdBackgroundUI along with
	/// a_showText, and the chosen object is enabled last.
	/// </summary>
	private void SetBackground(BackgroundDisplay a_display, bool a_showText)
	{
		if (m_backgroundList == null || a_display == null)
		{
			return;
		}
		// The same display is not turned off, so re-applying it, as UpdateLoopingText does, keeps
		// it active.
		if (m_currentDisplay != null && m_currentDisplay != a_display)
		{
			m_currentDisplay.BackgroundObject.SetActive(false);
		}
		m_currentDisplay = a_display;
		if (m_currentDisplay.UseAdBackground && m_adBackgroundUI != null)
		{
			m_adBackgroundUI.SetDisplay(m_currentDisplay, a_showText);
		}
		m_currentDisplay.BackgroundObject.SetActive(true);
	}

	protected override void EnableProgressUI(bool a_enabled)
	{
		base.EnableProgressUI(a_enabled);

		// Unity's implicit bool check skips widgets that are unassigned or destroyed.
		if (m_totalProgressBar)
		{
			m_totalProgressBar.gameObject.SetActive(a_enabled);
		}
		if (m_totalProgressBarBorder)
		{
			m_totalProgressBarBorder.SetActive(a_enabled);
		}
	}

	protected override void OnValuesUpdated()
	{
		base.OnValuesUpdated();

		if (m_totalProgressBar)
		{
			// Image.fillAmount clamps to 0–1, so TotalProgressPercent works here as a fraction of
			// the bar.
			m_totalProgressBar.fillAmount = TotalProgressPercent;
		}
	}

	protected override void UpdateLoopingText(string a_text)
	{
		base.UpdateLoopingText(a_text);

		// Empty text leaves the label as it was. Non-empty text also re-applies the current
		// background with its text flag on, so AdBackgroundUI gets a_showText true once loading
		// messages start.
		if (m_loopingTextLabel && !string.IsNullOrEmpty(a_text))
		{
			m_loopingTextLabel.gameObject.SetActive(true);
			m_loopingTextLabel.text = a_text;

			SetBackground(m_currentDisplay, true);
		}

		if (!m_rotateBackgrounds || m_backgroundList == null || m_backgroundList.Count <= 0)
		{
			return;
		}
	}

	protected override void DisplayMessagePrompt(MessagePromptType a_promptType)
	{
		// The prompt type's name is passed as the ERROR_CODE argument for the localized prompt
		// text.
		L10N.MadlibBlock madLibs = new L10N.MadlibBlock();
		madLibs.AddArg<string>("ERROR_CODE", a_promptType.ToString());
		MessagePromptData promptData = GetMessagePrompt(a_promptType);

		// Dismissable prompts get two buttons; the full-mobile reachability prompt uses a Try
		// Again/Use Mobile Data layout instead of OK/Cancel.
		if (promptData.CanDismiss)
		{
			if (a_promptType != MessagePromptType.REACHABILITY_MOBILE_FULL)
			{
				GenericPopupControl.DisplayWindowFromInstance(
					string.Empty,
					promptData.Text.GetStringWithFormat(madLibs),
					GenericPopupControl.ButtonType.OK_CANCEL,
					OnMessagePromptConfirm,
					OnMessagePromptDeny,
					m_genericPopupControl);
			}
			else
			{
				GenericPopupControl.DisplayWindowFromInstance(
					string.Empty,
					promptData.Text.GetStringWithFormat(madLibs),
					GenericPopupControl.ButtonType.USEMOBILEDATA_TRYAGAIN,
					OnMessagePromptConfirm,
					OnMessagePromptDeny,
					m_genericPopupControl);
			}
		}
		else
		{
			GenericPopupControl.DisplayWindowFromInstance(
					string.Empty,
					promptData.Text.GetStringWithFormat(madLibs),
					GenericPopupControl.ButtonType.OK,
					OnMessagePromptConfirm,
					null,
					m_genericPopupControl);
		}
		// Clearing the flag keeps OnConnectionRestored from pressing a button on this prompt.
		m_showingConnectionPrompt = false;
	}

	/// <summary>
	/// Adds the handlers once, starts auto-login and waits for the login manager. It then drives
	/// the base coroutine by hand, yielding each value the base produces so its steps run inside
	/// this one. A failed LoginAuto ends the coroutine without running the base steps.
	/// </summary>
	protected override IEnumerator WaitForLogin()
	{
		if (!m_registeredLoginManagerCallbacks)
		{
			Logger.LogStatus(SUBSYSTEM, "WaitForLogin - regsitereing connection callbacks");
			LoginManager.OnNoConnection += OnNoConnection;
			LoginManager.OnConnectionRestored += OnConnectionRestored;
			LoginManager.OnInvalidToken += OnInvalidToken;
			LoginManager.OnDeviceBanned += OnDeviceBanned;
			LoginManager.OnClientOutOfDate += OnClientOutOfDate;
			LoginManager.OnDataOutOfDate += OnDataOutOfDate;
			LoginManager.OnInvalidCID += OnInvalidCID;
			LoginManager.OnNewGameState += OnNewGameState;

			m_registeredLoginManagerCallbacks = true;
		}

		if (!GameClient.LoginAuto())
		{
			Logger.LogError(SUBSYSTEM, "Failed to login");
			yield break;
		}
		while (!GameClient.LoginManagerInitialized)
		{
			yield return null;
		}

		IEnumerator baseLogin = base.WaitForLogin();
		while (baseLogin.MoveNext())
		{
			yield return baseLogin.Current;
		}
	}

	protected override void ShowPrivacyPolicy()
	{
		if (m_privacyPolicyUI == null)
		{
			base.ShowPrivacyPolicy();
			return;
		}

		// HidePrivacyPolicy is the close callback: it sets PrivacyPolicyOptedIn and hides the
		// panel.
		PrivacyPolicyPopupControl.DisplayStartupControl(m_privacyPolicyUI, HidePrivacyPolicy);
		m_privacyPolicyUI.gameObject.SetActive(true);
	}

	private void HidePrivacyPolicy()
	{
		PrivacyPolicyOptedIn = true;

		if (m_privacyPolicyUI != null)
		{
			m_privacyPolicyUI.gameObject.SetActive(false);
		}
	}

	protected override void LoadScene(string a_sceneName)
	{
		// An invalid active scene is compared under a placeholder name, so the load still goes
		// ahead. Loading the scene that is already active is skipped.
		Scene activeScene = SceneManager.GetActiveScene();
		string currentSceneName = activeScene.IsValid() ? activeScene.name : "NOT FOUND";
		if (currentSceneName != a_sceneName)
		{
			// Bundle builds load the scene's bundle first. Otherwise WaitToLoadScene logs in
			// before starting the launcher.
			if (AssetFactoryPatcher.UseBundles)
			{
				StartCoroutine(EverLoadSceneBundles(a_sceneName));
			}
			else
			{
				StartCoroutine(WaitToLoadScene(a_sceneName));
			}
		}
	}

	/// <summary>
	/// Waits for the scene's bundle load to finish before calling Launcher.Initialize.
	/// </summary>
	protected IEnumerator EverLoadSceneBundles(string a_sceneName)
	{
		yield return StartCoroutine(AssetFactoryPatcher.Instance().Bundles.LoadBundleForScene(a_sceneName));
		Launcher.Initialize(a_sceneName);
	}

	/// <summary>
	/// Repeats the handler registration and auto-login of WaitForLogin for the non-bundle path,
	/// then frees MemoryDisplay and starts the launcher on the named scene. A failed LoginAuto
	/// stops here, and the scene is never loaded.
	/// </summary>
	private IEnumerator WaitToLoadScene(string a_sceneName)
	{
		if (!m_registeredLoginManagerCallbacks)
		{
			Logger.LogStatus(SUBSYSTEM, "WaitToLoadScene - regsitereing connection callbacks");
			LoginManager.OnNoConnection += OnNoConnection;
			LoginManager.OnConnectionRestored += OnConnectionRestored;
			LoginManager.OnInvalidToken += OnInvalidToken;
			LoginManager.OnDeviceBanned += OnDeviceBanned;
			LoginManager.OnClientOutOfDate += OnClientOutOfDate;
			LoginManager.OnDataOutOfDate += OnDataOutOfDate;
			LoginManager.OnInvalidCID += OnInvalidCID;
			LoginManager.OnNewGameState += OnNewGameState;

			m_registeredLoginManagerCallbacks = true;
		}

		if (!GameClient.LoginAuto())
		{
			Logger.LogError(SUBSYSTEM, "Failed to login");
			yield break;
		}
		while (!GameClient.LoginManagerInitialized)
		{
			yield return null;
		}
		MemoryDisplay.Free();
		Launcher.Initialize(a_sceneName);
	}

	private void OnNoConnection()
	{
		Logger.LogStatus(SUBSYSTEM, "OnNoConnection");
		m_validConnection = false;
		// If the shared popup control is already showing a window, no second one is opened, but
		// the lost connection is still recorded.
		if (m_genericPopupControl.isActiveAndEnabled)
		{
			return;
		}
		m_showingConnectionPrompt = true;
		// Closing this popup calls OnConnectionPopupClosed, which starts the delayed retry check.
		GenericPopupControl.DisplayWindowFromInstance(
			null,
			m_noConnectionPrompt.Text,
			GenericPopupControl.ButtonType.OK,
			OnConnectionPopupClosed,
			null,
			m_genericPopupControl,
			false);
	}

	private void OnConnectionRestored()
	{
		Logger.LogStatus(SUBSYSTEM, "OnConnectionRestored");
		m_validConnection = true;
		// Presses the popup's first button to dismiss the no-connection prompt, but only when that
		// prompt is the one showing.
		if (m_showingConnectionPrompt)
		{
			m_genericPopupControl.OnClickButton1();
		}
		m_showingConnectionPrompt = false;
	}

	private void OnConnectionPopupClosed()
	{
		m_showingConnectionPrompt = false;
		Runnable.Run(DisplayWindowDelayed(), "DisplayWindowDelayed");
	}

	/// <summary>
	/// After a_delayTime seconds (1 by default), shows the no-connection popup again if the
	/// connection is still down and no such popup is open. Its close callback restarts this check,
	/// so the prompt keeps returning until OnConnectionRestored sets m_validConnection.
	/// </summary>
	private IEnumerator DisplayWindowDelayed(float a_delayTime = 1.0f)
	{
		yield return new WaitForSeconds(a_delayTime);
		if (!m_validConnection && !m_showingConnectionPrompt)
		{
			GenericPopupControl.DisplayWindowFromInstance(
			null,
			m_noConnectionPrompt.Text,
			GenericPopupControl.ButtonType.OK,
			OnConnectionPopupClosed,
			null,
			m_genericPopupControl,
			false);
			m_showingConnectionPrompt = true;
		}
	}

	/// <summary>
	/// Token, ban and out-of-date events all end in MessageBoxForShutDown, and only the reason
	/// differs.
	/// </summary>
	private void OnInvalidToken(LocalizationText a_title, LocalizationText a_body)
	{
        Logger.LogStatus(SUBSYSTEM, "OnInvalidToken");
		MessageBoxForShutDown(a_title, a_body, ShutdownReason.InvalidToken);
	}

    private void OnDeviceBanned(LocalizationText a_title, LocalizationText a_body)
    {
        Logger.LogStatus(SUBSYSTEM, "OnDeviceBanned");
		MessageBoxForShutDown(a_title, a_body, ShutdownReason.Banned);
    }

    private void OnClientOutOfDate(LocalizationText a_title, LocalizationText a_body)
    {
        Logger.LogStatus(SUBSYSTEM, "OnClientOutOfDate");
		MessageBoxForShutDown(a_title, a_body, ShutdownReason.ClientOutOfDate);
    }

    private void OnDataOutOfDate(LocalizationText a_title, LocalizationText a_body)
    {
        Logger.LogStatus(SUBSYSTEM, "OnDataOutOfDate");
		MessageBoxForShutDown(a_title, a_body, ShutdownReason.DataOutOfDate);
    }

    /// <summary>
    /// An invalid CID logs the user off instead of quitting.
    /// </summary>
    private void OnInvalidCID(LocalizationText a_title, LocalizationText a_body)
    {
        Logger.LogStatus(SUBSYSTEM, "OnInvalidCID");
        MessageBoxForLogoff(a_title, a_body);
    }

    private void OnNewGameState(LocalizationText a_title, LocalizationText a_body, Action a_action1, Action a_action2)
    {
        Logger.LogStatus(SUBSYSTEM, "OnNewGameState");
        // The caller's two actions become the Accept and No Thanks button callbacks.
        GenericPopupControl.DisplayWindowFromInstance(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.ACCEPT_NOTHANKS, a_action1, a_action2, m_genericPopupControl, false);
    }

    private void MessageBoxForLogoff(LocalizationText a_title, LocalizationText a_body)
	{
        GenericPopupControl.DisplayWindowFromInstance(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.OK, LogoffInternal, null, m_genericPopupControl);

        m_showingConnectionPrompt = false;
    }

	private void LogoffInternal()
    {
		LoginClient.Instance().Logoff(false, false, false);
    }

    private void MessageBoxForShutDown(LocalizationText a_title, LocalizationText a_body, ShutdownReason a_reason)
	{
        Logger.LogStatus(SUBSYSTEM, "MessageBoxForShutDown");

        // An invalid token quits on OK. An out-of-date client goes to the update page and then
        // quits. Out-of-date data or a ban offers Close to quit or Help to open a support ticket.
        switch (a_reason)
		{
			case ShutdownReason.InvalidToken:
				GenericPopupControl.DisplayWindowFromInstance(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.OK, QuitGame, null, m_genericPopupControl);
				break;
			case ShutdownReason.ClientOutOfDate:
				GenericPopupControl.DisplayWindowFromInstance(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.OK, ClientOutOfDateQuit, null, m_genericPopupControl);
				break;
			case ShutdownReason.DataOutOfDate:
			case ShutdownReason.Banned:
				GenericPopupControl.DisplayWindowFromInstance(a_title.Text, a_body.Text, GenericPopupControl.ButtonType.CLOSE_HELP, QuitGame, OpenCSR, m_genericPopupControl);
				break;
		}
		// Clears the flag so a later OnConnectionRestored does not press this popup's button.
		m_showingConnectionPrompt = false;
	}

	private void QuitGame()
	{
        GameClient.Quit();
    }

	private void ClientOutOfDateQuit()
	{
        Logger.LogStatus(SUBSYSTEM, "ProcessShutDownEvent");
        // A configured ClientUpdateURL is opened in the browser, and when it is missing or empty
        // the native store page opens instead. The game quits either way.
        string bundlePath = ClientConfig.Instance().Get<string>("ClientUpdateURL", null);
        if (string.IsNullOrEmpty(bundlePath))
        {
            Platform.Utility.NativeStore.Open("com.SelnoDex.Ever", null);
        }
        else
        {
            Application.OpenURL(bundlePath);
        }
        GameClient.Quit();
    }

	private void OpenCSR()
	{
		// Help button action for the data-out-of-date and banned popups.
		Platform.Utility.MonoSingleton<KICustomerSupport>.Instance.CreateSupportTicket();
	}
}
