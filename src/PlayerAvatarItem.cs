/*
 * Shows a player's avatar picture, an optional premium frame, a friend halo and a name, loading
 * each from the user and friend managers. One of three InitializeAvatarItem overloads starts this.
 * An ID or a handle loads the KIWrapUser asynchronously, and OnUserLoaded passes it to the
 * KIWrapUser overload, which fills in friend data and the final name. Every overload calls Clear
 * first. Image loads are guarded by m_loadingData and by comparing the requested handle with the
 * current one, so late results for a replaced player are dropped.
 */
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Platform.Logging;

public class PlayerAvatarItem : MonoBehaviour
{
    private const string SUBSYSTEM = "PlayerAvatarItem";

    [SerializeField]
    private RawImage m_avatarIcon = null;

    [SerializeField]
    private Image m_premiumAvatarFrameImage = null;

    [SerializeField]
    private GameObject m_premiumAvatarFrameAnchor = null;

    [SerializeField]
    private GameObject m_haloAnchor = null;

    [SerializeField]
    [Tooltip("Field to use to display this friend's main name (Friend name or Player Handle).")]
    protected LocalizedText m_mainName = null;

    protected KIWrapUser m_kiWrapUser = null;
    private PlayerHandle m_playerHandle = null;
    protected FriendManager.EverFriendData m_playerFriendData = null;

    private RectTransform AvatarIconRectTransform
    {
        get
        {
            if(null == m_avatarIconRectTransform && null != m_avatarIcon)
            {
                m_avatarIconRectTransform = m_avatarIcon.GetComponent<RectTransform>();
            }
            return m_avatarIconRectTransform;
        }
    }
    private RectTransform m_avatarIconRectTransform = null;

    public Texture DisplayedAvatarImage
    {
        get { return (m_avatarIcon != null) ? m_avatarIcon.texture : null; }
    }

    /// <summary>
    /// True while a user or image load is in flight, and RefreshPortrait starts no image load while
    /// it is set. Clear, OnUserLoaded and OnTextureLoaded reset it.
    /// </summary>
    private bool m_loadingData = false;

    protected virtual LocalizationText PlayerNameText
    {
        get { return MonoSingleton<GameClient>.Instance.ClientConstants.PlayerNameText; }
    }

    /// <summary>
    /// Madlib key that UpdateNameText(string) fills with the player name inside PlayerNameText.
    /// Subclasses may override both.
    /// </summary>
    protected virtual string PlayerNameMadLib
    {
        get { return "NAME"; }
    }

    protected virtual void OnEnable()
    {
        // Subscribed only while the item is enabled, so friend updates that arrive while it is
        // disabled do not refresh the halo.
        FriendManager.OnFriendDataUpdated += OnFriendDataUpdated;
    }

    protected virtual void OnDisable()
    {
        FriendManager.OnFriendDataUpdated -= OnFriendDataUpdated;
    }

    protected virtual void Clear()
    {
        m_kiWrapUser = null;
        m_playerHandle = null;
        m_playerFriendData = null;
        m_loadingData = false;

        if (MonoSingleton<GameClient>.HasInstance)
        {
            SetIcon(MonoSingleton<GameClient>.Instance.ClientConstants.m_defaultProfileIcon);
        }

        UpdatePlayerHalo();
        RefreshName(false);
    }

    protected void InitializeAvatarItem(string a_playerID)
    {
        Clear();
        // m_playerHandle is null after Clear, so RefreshPortrait below shows the default icon.
        // OnUserLoaded clears this flag before re-initializing.
        m_loadingData = true;
        MonoSingleton<EverUserManager>.Instance.LoadUser(a_playerID, OnUserLoaded);

        UpdatePlayerHalo();

        RefreshPortrait();
        // With no KIWrapUser set yet, false selects the loading text.
        RefreshName(false);
    }

    protected void InitializeAvatarItem(PlayerHandle a_playerHandle)
    {
        Clear();
        m_playerHandle = a_playerHandle;

        if (a_playerHandle != null)
        {
            // A null handle skips loading, so the default icon and the loading text stay in place.
            MonoSingleton<EverUserManager>.Instance.LoadUser(a_playerHandle.id, OnUserLoaded);
        }

        UpdatePlayerHalo();

        RefreshPortrait();
        RefreshName(false);
    }

    protected void InitializeAvatarItem(KIWrapUser a_user)
    {
        Clear();
        m_kiWrapUser = a_user;
        m_playerHandle = (a_user == null) ? null : a_user.playerHandle;

        m_playerFriendData = MonoSingleton<FriendManager>.Instance.GetEverFriendData(a_user);

        // Unity refuses to start a coroutine on an inactive object, so the friend refresh is
        // skipped then.
        if (gameObject.activeInHierarchy)
        {
            //Wait for the next frame otherwise it's too slow
            StartCoroutine(UpdateFriends());
        }

        UpdatePlayerHalo();

        RefreshPortrait();
        // true marks the user load as finished, so a null a_user shows the load-failed text
        // instead of the loading text.
        RefreshName(true);
    }

    System.Collections.IEnumerator UpdateFriends()
    {
        yield return null;
        MonoSingleton<FriendManager>.Instance.UpdateFriends();
    }

    private void OnFriendDataUpdated()
    {
        // Friend data that was missing when the user was set is looked up again after
        // FriendManager updates.
        if (m_playerFriendData == null && m_kiWrapUser != null)
        {
            m_playerFriendData = MonoSingleton<FriendManager>.Instance.GetEverFriendData(m_kiWrapUser);
        }

        UpdatePlayerHalo();
    }

    protected virtual void OnUserLoaded(KIWrapUser a_user)
    {
        m_loadingData = false;
        InitializeAvatarItem(a_user);
    }

    protected void RefreshPortrait()
    {
        if (m_playerHandle == null || !m_playerHandle.isValidHandle)
        {
            SetIcon(MonoSingleton<GameClient>.Instance.ClientConstants.m_defaultProfileIcon);
            return;
        }

        if(m_avatarIcon != null && !m_loadingData)
        {
            m_loadingData = true;
            // Captured so that a texture arriving after the item was re-initialized for a
            // different handle is ignored.
            PlayerHandle requestedHandle = m_playerHandle;
            MonoSingleton<EverUserManager>.Instance.LoadImage(m_playerHandle, a_texture =>
            {
                if (requestedHandle == m_playerHandle)
                {
                    OnTextureLoaded(a_texture);
                }
            });
        }
    }

    private void OnTextureLoaded(Texture2D a_texture2D)
    {
        m_loadingData = false;
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "ImageLoaded() - for user " + (m_playerHandle == null ? "null user" : m_playerHandle.userName));
        SetIcon(a_texture2D);
    }

    protected void UpdatePremiumAvatarFrame()
    {
        bool isPremiumFrameActive = false;

        string avatarKey = null;
        if (m_playerHandle != null)
        {
            avatarKey = m_playerHandle.FindAvatarKey();
            // The frame shows only when the AP_SELNODEX avatar status is Active and
            // PremiumAvatarManager reports the key as premium. Otherwise the anchor is hidden.
            if (m_playerHandle.GetAvatarStatus(AuthenProvider.AP_SELNODEX) == PlayerHandle.AvatarStatus.Active)
            {
                isPremiumFrameActive = MonoSingleton<PremiumAvatarManager>.Instance.IsKeyPremiumAvatar(avatarKey);
            }
        }

        if (isPremiumFrameActive)
        {
            Sprite frameImage = MonoSingleton<GameClient>.Instance.ClientConstants.PremiumAvatarFrameData.GetIconFrame(avatarKey);
            // Without a frame sprite, the anchor is still shown with whatever sprite the image
            // already had.
            if (frameImage != null && m_premiumAvatarFrameImage != null)
            {
                m_premiumAvatarFrameImage.sprite = frameImage;
            }
        }

        UIUtils.SetActive(m_premiumAvatarFrameAnchor, isPremiumFrameActive);
    }

    protected void SetIcon(Texture2D a_texture)
    {
        // A null texture leaves the current picture in place, but the premium frame is still
        // re-evaluated.
        if (a_texture != null && m_avatarIcon != null)
        {
            m_avatarIcon.texture = a_texture;
        }

        UpdatePremiumAvatarFrame();
    }

    private void UpdatePlayerHalo()
    {
        if (m_playerFriendData == null)
        {
            UIUtils.SetActive(m_haloAnchor, false);
            return;
        }

        UIUtils.SetActive(m_haloAnchor, m_playerFriendData.HasHalo);
    }

    protected virtual void RefreshName(bool a_kiWrapLoaded)
    {
        // Without a user, a_kiWrapLoaded chooses between the failed and loading texts. Without a
        // GameClient, the name is left unchanged.
        if(m_kiWrapUser == null)
        {
            if (MonoSingleton<GameClient>.HasInstance)
            {
                if (a_kiWrapLoaded)
                {
                    UpdateNameText(MonoSingleton<GameClient>.Instance.ClientConstants.PlayerInfoLoadFailedText);
                }
                else
                {
                    UpdateNameText(MonoSingleton<GameClient>.Instance.ClientConstants.PlayerInfoLoadingText);
                }
            }

            return;
        }


        string nameToDisplay = MonoSingleton<EverUserManager>.Instance.GetUserName(m_kiWrapUser);
        // Null or empty names fall back to AnonymousUsername.
        if (string.IsNullOrEmpty(nameToDisplay))
        {
            nameToDisplay = MonoSingleton<EverUserManager>.Instance.AnonymousUsername;
        }

        UpdateNameText(nameToDisplay);
    }

    protected void UpdateNameText(LocalizationText a_text)
    {
        if(m_mainName != null)
        {
            m_mainName.m_text = a_text;
            m_mainName.RefreshText();
        }
    }

    protected void UpdateNameText(string a_value)
    {
        // Resets the label to the PlayerNameText template first, then fills its madlib slot and
        // refreshes again.
        UpdateNameText(PlayerNameText);
        if (m_mainName != null)
        {
            m_mainName.m_madLibs.AddArg(PlayerNameMadLib, a_value);
            m_mainName.RefreshText();
        }
    }
}
