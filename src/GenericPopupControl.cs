/*
 * Shows a message popup on the first Canvas found in the scene. DisplayWindow instantiates a fresh
 * popup from a prefab, and DisplayWindowFromInstance reuses an instance the caller passes in. Both
 * paths parent the window to the canvas and call Initialize, which sets the texts, picks the
 * visible buttons and their localized labels from ButtonType, and stores the callbacks and closing
 * rules. A button click closes the popup and then runs the stored action; closing destroys a
 * created window but only deactivates a reused one. Start registers for the Android back button
 * event with GameClient's event manager, and OnDestroy removes that registration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericPopupControl : MonoBehaviour
{
    public enum ButtonType
    {
        OK,
        OK_CANCEL,
        YES_NO,
        YES_NO_CANCEL,
        USEMOBILEDATA_TRYAGAIN,
        CLOSE_HELP,
        ACCEPT_NOTHANKS
    }

    /// <summary>
    /// Prefab id handed to AssetFactory when DisplayWindow creates a new window.
    /// </summary>
    private const int WINDOW_TEMPLATE_ID = 911292210;
    private const string SUBSYSTEM = "GenericPopupControl";

    [SerializeField]
    private Text m_titleText;
    [SerializeField]
    private Text m_bodyText;

    [SerializeField]
    private Image m_titleIcon;
    [SerializeField]
    private Image m_bodyIcon;

    [SerializeField]
    private GameObject m_button1Object;
    [SerializeField]
    private GameObject m_button2Object;
    [SerializeField]
    private GameObject m_button3Object;
    [SerializeField]
    private GameObject m_exitButtonObject;

    [SerializeField]
    private Text m_button1Text;
    [SerializeField]
    private Text m_button2Text;
    [SerializeField]
    private Text m_button3Text;

    /// <summary>
    /// Stored by Initialize and run after the matching button click; either may be null, and then
    /// the click only closes (or, for CLOSE_HELP, does nothing).
    /// </summary>
    private Action m_button1Action;
    private Action m_button2Action;

    /// <summary>
    /// The way the window's buttons are laid out
    /// </summary>
    /// <value>The buttons</value>
    public ButtonType Buttons { get; private set; }
    /// <summary>
    /// The window's title icon
    /// </summary>
    /// <value>The title icon.</value>
    public Image TitleIcon
    {
        get { return m_titleIcon; }
    }
    /// <summary>
    /// The window's body icon
    /// </summary>
    /// <value>The body image.</value>
    public Image BodyIcon
    {
        get { return m_bodyIcon; }
    }

    /// <summary>
    /// True by default; only ButtonType.CLOSE_HELP sets it false, so the popup stays open after
    /// button 2 runs its action.
    /// </summary>
    public bool CloseAfterButton2 { get; private set; }
    private bool AllowBackButton { get; set; }
    /// <summary>
    /// True for windows created by DisplayWindow and false for reused instances, which Close then
    /// only deactivates.
    /// </summary>
    private bool DestroyOnClose { get; set; }

    public static GenericPopupControl DisplayWindowFromInstance(string a_localizedTitleText, string a_localizedBodyText, ButtonType a_buttonType, Action a_button1Action, Action a_button2Action, GenericPopupControl a_existingInstance, bool a_allowBackButton = true)
    {
        //Find Canvas
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Cannot find a Canvas to attach to");
            // Returns null without touching a_existingInstance when no Canvas exists.
            return null;
        }
        //Parent the window to the canvas - this will reset anchors and position
        RectTransform windowRect = a_existingInstance.GetComponent<RectTransform>();
        EverUIUtils.SetParent(windowRect, canvas.transform, -1, true);
        // Passes false for destroy-on-close, so closing this instance only deactivates it and a
        // later call can display it again.
        a_existingInstance.Initialize(a_localizedTitleText, a_localizedBodyText, a_buttonType, a_button1Action, a_button2Action, a_allowBackButton, false);
        // A previous Close may have deactivated the instance, so it is switched back on here.
        UIUtils.SetActive(a_existingInstance, true);
        return a_existingInstance;
    }

    public static GenericPopupControl DisplayWindow(string a_localizedTitleText, string a_localizedBodyText, ButtonType a_buttonType)
    {
        // Overload with no callbacks and the back button allowed; every click just closes the
        // window.
        return DisplayWindow(a_localizedTitleText, a_localizedBodyText, a_buttonType, null, null, true);
    }

    public static GenericPopupControl DisplayWindow(string a_localizedTitleText, string a_localizedBodyText, ButtonType a_buttonType, Action a_button1Action, Action a_button2Action = null, bool a_allowBackButton = true)
    {
        GenericPopupControl window = null;
        window = AssetFactory.Instance().InstantiateComponent<GenericPopupControl>(WINDOW_TEMPLATE_ID);
        if (window == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Unable to create GenericPopupControl window using prefab id - " + WINDOW_TEMPLATE_ID);
            return null;
        }
        //Find Canvas
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Cannot find a Canvas to attach to");
            return null;
        }
        //Parent the window to the canvas - this will reset anchors and position
        RectTransform windowRect = window.GetComponent<RectTransform>();
        EverUIUtils.SetParent(windowRect, canvas.transform, -1, true);
        // True for destroy-on-close: each window made here is removed from the scene when closed
        // instead of being kept for reuse.
        window.Initialize(a_localizedTitleText, a_localizedBodyText, a_buttonType, a_button1Action, a_button2Action, a_allowBackButton, true);
        return window;
    }

    /// <summary>
    /// Initialize the window
    /// </summary>
    /// <param name="a_localizedTitleText">Localized title text.</param>
    /// <param name="a_localizedBodyText">Localized body text.</param>
    /// <param name="a_buttonType">Button type.</param>
    /// <param name="a_button1Action">Button 1 action.</param>
    /// <param name="a_button2Action">Button 2 action.</param>
    private void Initialize(string a_localizedTitleText, string a_localizedBodyText, ButtonType a_buttonType, Action a_button1Action, Action a_button2Action, bool a_allowBackButton, bool a_destroyOnClose)
    {
        Buttons = a_buttonType;
        m_titleText.text = a_localizedTitleText;

        //If title string is empty, deactivate the title game object as well.
        m_titleText.gameObject.SetActive(!string.IsNullOrEmpty(a_localizedTitleText));

        m_bodyText.text = a_localizedBodyText;
        m_button1Action = a_button1Action;
        m_button2Action = a_button2Action;
        // Reset on every call so a reused instance does not keep the false value left by an
        // earlier CLOSE_HELP popup.
        CloseAfterButton2 = true;
        AllowBackButton = a_allowBackButton;
        DestroyOnClose = a_destroyOnClose;
        //Hide title and body icons, called sets will show them
        m_titleIcon.gameObject.SetActive(false);
        m_bodyIcon.gameObject.SetActive(false);

        m_button1Object.SetActive(true);
        // Button 2 is shown for every type except OK, and for OK as well when a button 2 action is
        // given; in that OK case the switch below sets no label, so it keeps its current text.
        m_button2Object.SetActive(m_button2Action != null || Buttons != ButtonType.OK);
        // Button 3 is always hidden here; OnClickButton3 would only close the window.
        m_button3Object.SetActive(false);

        // The separate exit button appears only for the two types that include a cancel choice.
        m_exitButtonObject.SetActive(Buttons == ButtonType.OK_CANCEL || Buttons == ButtonType.YES_NO_CANCEL);

        switch (Buttons)
        {
            case ButtonType.OK:
                m_button1Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "OK"));
                break;
            case ButtonType.OK_CANCEL:
                m_button1Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "OK"));
                m_button2Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "Cancel"));
                break;
            case ButtonType.YES_NO:
            // YES_NO_CANCEL uses the same Yes/No labels as YES_NO; its cancel choice is the exit
            // button enabled above.
            case ButtonType.YES_NO_CANCEL:
                m_button1Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "Yes"));
                m_button2Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "No"));
                break;
            case ButtonType.USEMOBILEDATA_TRYAGAIN:
                m_button1Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "TryAgain"));
                m_button2Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "UseMobileData"));
                break;
            case ButtonType.CLOSE_HELP:
                m_button1Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "OK"));
                m_button2Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Settings", "Help"));
                // Button 2 therefore runs its help action without closing the popup.
                CloseAfterButton2 = false;
                break;
            case ButtonType.ACCEPT_NOTHANKS:
                m_button1Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "Accept"));
                m_button2Text.text = Singleton<StringTable>.Instance().GetString(new STKey("Global", "No Thanks"));
                break;
        }
    }

    public void DisableOnClickSoundButton1()
    {
        DarkTonic.MasterAudio.EventSounds button1Sounds = m_button1Object.GetComponent<DarkTonic.MasterAudio.EventSounds>();
        if (button1Sounds != null)
            button1Sounds.unityButtonClickedSound.SoundEvents.Clear();
    }

    public void DisableOnClickSoundButton2()
    {
        DarkTonic.MasterAudio.EventSounds button2Sounds = m_button2Object.GetComponent<DarkTonic.MasterAudio.EventSounds>();
        if (button2Sounds != null)
            button2Sounds.unityButtonClickedSound.SoundEvents.Clear();
    }

    /// <summary>
    /// Click button 1
    /// </summary>
    public void OnClickButton1()
    {
        // Closing before invoking means an action that shows this same instance again through
        // DisplayWindowFromInstance is not hidden by this click afterwards.
        Close();
        if (m_button1Action != null)
        {
            m_button1Action.Invoke();
        }
    }

    /// <summary>
    /// Click button 2
    /// </summary>
    public void OnClickButton2()
    {
        if (CloseAfterButton2)
        {
            Close();
        }
        if (m_button2Action != null)
        {
            m_button2Action.Invoke();
        }
    }

    /// <summary>
    /// Click button 3
    /// </summary>
    public void OnClickButton3()
    {
        Close();
    }

    /// <summary>
    /// Click close
    /// </summary>
    public void OnClickExitButton()
    {
        Close();
    }

    private void Close()
    {
        if (DestroyOnClose)
        {
            // Unity destroys the object at the end of the frame, so click handlers still run their
            // actions after calling Close.
            Destroy(gameObject);
        }
        else {
            gameObject.SetActive(false);
        }
    }

    //------------------------------------------------------
    // Android back button handling
    //------------------------------------------------------

    /// <summary>
    /// Register to events on start
    /// </summary>
    void Start()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            // Registration happens only when GameClient exists, and OnDestroy unregisters under
            // the same check.
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    void OnDestroy()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    /// <summary>
    /// Handles behaviour when the android back button is pressed
    /// </summary>
    /// <param name="a_event"></param>
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // The back press is marked complete whenever the event carries BackButtonEventData, even
        // when AllowBackButton is false.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        if (AllowBackButton)
        {
            // Back goes through the exit button path, which closes without running either button
            // action.
            OnClickExitButton();
        }
    }
}
