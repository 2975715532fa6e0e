using UnityEngine;
using UnityEngine.UI;
using ZenvaTor;

public class TimeGatePlayerPanel : PlayerAvatarItem
{
    #region PUBLIC_VARS

    #endregion //PUBLIC_VARS

    #region PRIVATE_VARS

    private const string SUBSYSTEM = "TimeGatePlayerPanel";
    
    [SerializeField] private Animator m_animator;
    [SerializeField] private Text m_standing;
    [SerializeField] private Text m_enemiesDefeated;
    [SerializeField] private Text m_bestStreak;
    [SerializeField] private GameObject m_hostParent;
    [SerializeField] private GameObject m_localPlayerBackground;
    [Tooltip("Object to turn on if this player has the most kills")]
    [SerializeField] private Transform m_mostKillsParent;
    [Tooltip("Object to turn on if this player has the longest kill streak")]
    [SerializeField] private Transform m_longestStreakParent;
    
    // Guild Member
    [Tooltip("Object to toggle when friend is in a guild")]
    [Header("Guild")]
    [SerializeField] protected GameObject m_guildRoot;
    [Tooltip("Text field to populate with the name of the guild the friend is in")]
    [SerializeField] protected Text m_guildNameText;
    [Tooltip("Image to apply the icon of the guild the friend is in to")]
    [SerializeField] protected RawImage m_guildImage;
    [Tooltip("Image to apply the banner of the guild the friend is in to")]
    [SerializeField] protected Image m_guildBannerImage;
    
    #endregion //PRIVATE_VARS


    #region PROPERTIES

    #endregion //PROPERTIES
    
    
    #region MONOBEHAVIOUR_METHODS       

    /// <summary> Creates the TimeGatePlayerPanel object from the given prefab. </summary>
    /// <param name="parent"></param>
    /// <param name="a_prefab"></param>
    /// <returns></returns>
    public static TimeGatePlayerPanel Create(Transform parent, GameObject a_prefab)
    {
        // The prefab must hold a TimeGatePlayerPanel on its root, or panel is null and the next
        // line throws.
        GameObject obj = Instantiate(a_prefab);
        TimeGatePlayerPanel panel = obj.GetComponent<TimeGatePlayerPanel>();
        EverUIUtils.SetParent(panel.GetComponent<RectTransform>(), parent);
        return panel;
    }

    /// <summary> Removes the friend data of a player who is not a friend </summary>
    public void OnDestroy()
    {
        // Friend data for non-friends is removed when the panel goes away; data for real friends
        // is left in place.
        if (m_kiWrapUser != null && !m_kiWrapUser.isFriend && m_playerFriendData != null)
        {
            Platform.Utility.MonoSingleton<FriendManager>.Instance.RemoveEverFriendData(m_playerFriendData);
        }
    }

    #endregion //MONOBEHAVIOUR_METHODS

    /// <summary>
    /// Populates the panel with the given player and rank.
    /// </summary>
    /// <param name="player"></param>
    /// <param name="rank"></param>
    /// <param name="killCount"></param>
    /// <param name="a_isHost"></param>
    /// <param name="a_mostKills"></param>
    /// <param name="a_highestStreak"></param>
    public void Init(TimeGateParticipantData player, int rank, int killCount, bool a_isHost, bool a_mostKills, bool a_highestStreak)
    {
        m_standing.text = rank.ToString();
        m_enemiesDefeated.text = killCount.ToString();
        if (m_bestStreak != null)
        {
            m_bestStreak.text = player.BestKillStreak.ToString();
        }
        UIUtils.SetActive(m_hostParent, a_isHost);

        bool localPlayer = false;
        // Only a KIWrapLocalUser with a handle can match, so any other login never marks a row as
        // the local player.
        Platform.Login.AuthV1.KIWrapLocalUser localuser = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;
        if (localuser != null && localuser.playerHandle != null && localuser.playerHandle.id == player.m_userHandleID)
        {
            localPlayer = true;
        }
        UIUtils.SetActive(m_localPlayerBackground, localPlayer);
        UIUtils.SetActive(m_mostKillsParent, a_mostKills);
        UIUtils.SetActive(m_longestStreakParent, a_highestStreak);


        // Run last, after the rank, kill and badge fields are set from the arguments.
        InitializeAvatarItem(player.m_userHandleID);
    }
    
    public void ShowStreak(bool a_enabled)
    {
        if (m_animator != null)
        {
            // Drives the bShowStreak parameter on the animator; nothing happens when no animator
            // is assigned.
            m_animator.SetBool("bShowStreak", a_enabled);
        }
    }

    #region UPDATING_INFO

    /// <summary> Refreshes additional guild data UI </summary>
    public void RefreshGuildData()
    {
        // Nothing changes until friend data is present, so call again once it is loaded.
        if (m_playerFriendData == null)
        {
            return;
        }

        if (m_guildRoot != null)
        {
            m_guildRoot.SetActive(m_playerFriendData.HasGuild);
        }

        if (m_playerFriendData.HasGuild)
        {
            if (m_guildNameText != null)
            {
                m_guildNameText.text = m_playerFriendData.GuildName;
            }
            if (m_guildImage != null)
            {
                // The icon stays hidden until the banner arrives, so a failed load leaves it
                // hidden.
                m_guildImage.gameObject.SetActive(false);
                EverGuildManager.Instance().LoadBannerImage(m_playerFriendData.GuildBannerURL, GuildBannerLoaded);
            }
        }
    }
    #endregion //UPDATING_INFO

    #region CALLBACKS
    
    /// <summary>
    /// Applies the loaded guild banner.
    /// </summary>
    /// <param name="a_banner"></param>
    private void GuildBannerLoaded(Texture2D a_banner)
    {
        if (m_guildImage != null)
        {
            // Reads m_playerFriendData when the banner load returns, not when it was requested.
            m_guildBannerImage.material = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.GuildIconBannerData.GetBannerMaterial(m_playerFriendData.GuildBannerURL);
            m_guildImage.gameObject.SetActive(true);
            m_guildImage.texture = a_banner;
        }
    }
    #endregion //CALLBACKS

    #region UTILITIES

    /// <summary>
    /// Updates the text within a localized text object by a specified string key
    /// </summary>
    /// <param name="a_field">The localized text field to be updated</param>
    /// <param name="a_key">The key for the madlib of the localized text field to update</param>
    /// <param name="a_text">The string to insert into the madlib for this localized text field</param>
    private void UpdateLocalizedText(LocalizedText a_field, string a_key, string a_text)
    {
        a_field.m_madLibs.AddArg(a_key, a_text);
        a_field.RefreshText();
    }

    #endregion //UTILITIES
}
