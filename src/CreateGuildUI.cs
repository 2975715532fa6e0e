/*
 * Lets the player pick a guild banner and type a name, then asks the guild manager to create the
 * guild. Start requests the available banner images, and their callback starts a coroutine that
 * builds one toggle entry per cached banner and preselects the default one. Picking a banner
 * stores it, refreshes the create button, and waits for the banner's image to load before showing
 * it. The create button can be pressed only while both a name and a banner with a key exist. When
 * the guild manager reports a created guild with info, the static OnGuildCreated is raised and the
 * popup is destroyed; the back button also destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Core.Common;
using Core.Client;
using System.Collections.Generic;

/// <summary>
/// Guild creation UI
/// </summary>
public class CreateGuildUI : MonoBehaviour
{
    private const string SUBSYSTEM = "CreateGuildUI";
    /// <summary>
    /// Because it is static, every instance shares it, and destroying the popup does not clear it;
    /// it is raised only when the created guild's info is not null.
    /// </summary>
    public static Action OnGuildCreated = null;

    /// <summary>
    /// Template ID of the banner entry prefab, loaded through the asset cacher in AddBannerEntry.
    /// </summary>
    [TemplateIDField(typeof(GuildBannerUI))]
    [SerializeField]
    private int m_guildBannerUITID;

    [SerializeField]
    private Transform m_bannerEntryParent;

    [SerializeField]
    [Tooltip("The toggle group where avatar images will be added.")]
    private ToggleGroup m_group;

    [SerializeField]
    [Tooltip("Image containing the currently selected avatar.")]
    private RawImage m_selectedBannerImage;

    [SerializeField]
    private RawImage m_backgroundBannerImage;

    [SerializeField]
    private InputField m_guildNameInput;
    
    [SerializeField]
    private Button m_createGuildButton;

    [SerializeField]
    private GameObject m_loadingObject;

    [SerializeField]
    private LocalizationText m_guildCreateFailText;

    [SerializeField]
    private LocalizationText m_guildDefaultMOTDText;

    private GuildBannerUI m_selectedBanner;

    protected GuildBannerUI Banner
    {
        get
        {
            return m_selectedBanner;
        }
        set
        {
            // Set the current banner
            m_selectedBanner = value;
        }
    }

    /// <summary>
    /// Set on the first focus of the name field, so the placeholder is hidden once and never shown
    /// again.
    /// </summary>
    private bool m_deletePlaceholder = false;

    private string m_guildNameText;
    /// <summary>
    /// Becomes true on the first banner selection, so the default banner is preselected only if
    /// nothing was chosen earlier.
    /// </summary>
    private bool m_selectedIcon = false;

    void Start()
    {
        // Disable create button until text is entered
        m_createGuildButton.interactable = false;

        // Request banner images
        EverGuildManager.Instance().GetAvailableBannerImages(OnReceivedGuildBanners);

        // This registration is undone in OnClose.
        if (GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    void Update()
    {
        if (!m_deletePlaceholder && null != m_guildNameInput && m_guildNameInput.isFocused)
        {
			m_deletePlaceholder = true;
			UIUtils.SetActive(m_guildNameInput.placeholder, false);
        }
    }

    void OnEnable()
    {
        GuildManager.OnGuildCreated += OnGuildManagerGuildCreated;
    }

    void OnDisable()
    {
        GuildManager.OnGuildCreated -= OnGuildManagerGuildCreated;
    }

    /// <summary>
    /// Yields after each entry, so building spreads over frames; with three cached banners it takes
    /// three frames. Each pair's key is the banner key and its value is the image URL.
    /// </summary>
    private IEnumerator AddGuildBannerCR()
    {
        SortedDictionary<string,string> banners = EverGuildManager.Instance().BannerImageCache;

        foreach (var avatar in banners)
        {
            GuildBannerUI banner = AddBannerEntry(avatar.Key, avatar.Value, false);

            // If several URLs contain the default key, only the first one in sorted key order is
            // selected, because m_selectedIcon is true after that.
            if (!m_selectedIcon && avatar.Value.Contains(EverGuildManager.Instance().DEFAULT_BANNER_IMAGE_KEY))
            {
                OnBannerSelected(true, banner);
            }
            yield return null;
        }
    }

    private GuildBannerUI AddBannerEntry(string a_key, string a_url, bool a_selected)
    {
        GuildBannerUI guildBannerTemplate = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GuildBannerUI>(m_guildBannerUITID, 1, AssetCacher.FlushMethod.Remove);

        if (null != guildBannerTemplate)
        {
            GuildBannerUI entryUI = GameObject.Instantiate(guildBannerTemplate);
            if (null != entryUI)
            {
                entryUI.SetBannerInfo(a_key, a_url);
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                entryUI.transform.SetParent(m_bannerEntryParent, false);

                // The lambda captures entryUI, so each toggle reports its own entry.
                entryUI.Toggle.onValueChanged.AddListener((bool a_on) =>
                {
                    OnBannerSelected(a_on, entryUI);
                });

                // The toggle group keeps at most one banner on, so turning one on turns the
                // previous one off.
                entryUI.Toggle.group = m_group;

                if (a_selected)
                {
                    entryUI.Toggle.isOn = true;
                }

                return entryUI;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads Banner every frame rather than a local copy. A coroutine started for an earlier pick
    /// therefore applies whichever banner is current once that banner's image has loaded.
    /// </summary>
    private IEnumerator WaitForSelectedBannerCR()
    {
        if (m_selectedBannerImage == null)
        {
            yield break;
        }

        if (Banner == null)
        {
            yield break;
        }

        while (!Banner.IsImageLoaded)
        {
            yield return null;
        }

        // Change background to match border image
        if (m_backgroundBannerImage != null)
        {
            m_backgroundBannerImage.material = GameClient.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(Banner.URL);
        }
        
        m_selectedBannerImage.texture = Banner.Icon;
    }

    private void UpdateCreateButton()
    {
        if (m_createGuildButton != null)
        {
            // For example, a name "Ab" with a selected banner whose key is empty still leaves the
            // button disabled.
            m_createGuildButton.interactable = !string.IsNullOrEmpty(m_guildNameText) && Banner != null && !string.IsNullOrEmpty(Banner.Key);
        }
    }
    /// <summary>
    /// The error code is not checked; entries are built from whatever the banner cache holds.
    /// </summary>
    private void OnReceivedGuildBanners(GuildErrorCode a_errorCode)
    {
        StartCoroutine(AddGuildBannerCR());
    }

    private void OnBannerSelected(bool a_on, GuildBannerUI a_banner)
    {
        // Toggles that switch off also fire, and ignoring them leaves the selection to the toggle
        // that switched on.
        if (!a_on)
        {
            return;
        }

        m_selectedIcon = true;
        Banner = a_banner;
        UpdateCreateButton();
        StartCoroutine(WaitForSelectedBannerCR());
    }

    public void OnTextChanged(string a_text)
    {
        m_guildNameText = a_text;
        UpdateCreateButton();
    }

    public void OnCreateGuildButton()
    {
        // Reads the field directly instead of m_guildNameText, then re-checks the same conditions
        // as UpdateCreateButton.
        string guildName = m_guildNameInput.text;

        if (!string.IsNullOrEmpty(guildName) && null != Banner && !string.IsNullOrEmpty(Banner.Key))
        {
            // Stays active until OnGuildManagerGuildCreated hides it.
            UIUtils.SetActive(m_loadingObject, true);
            EverGuildManager.Instance().CreateGuild(guildName, "guild description", Banner.Key, m_guildDefaultMOTDText.Text, GuildRecruitmentStatus.INVITE, null);
        }
    }

    /// <summary>
    /// The loading object is hidden before the null check, so a failed create does not leave it
    /// showing; with null info the popup stays open.
    /// </summary>
    private void OnGuildManagerGuildCreated(GuildErrorCode a_errorCode, GuildInfo a_guildInfo)
    {
        UIUtils.SetActive(m_loadingObject, false);

        if (a_guildInfo == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Guild info is null");
            return;
        }

        if (null != OnGuildCreated)
        {
            OnGuildCreated();
        }
        OnClose();
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        OnClose();
    }

    /// <summary>
    /// Destroying the object also runs OnDisable, which removes the GuildManager handler.
    /// </summary>
    public void OnClose()
    {
        if (GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        Destroy(this.gameObject);
    }
}
