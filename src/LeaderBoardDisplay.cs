/*
 * Shows the leaderboard as a stack of tier prefabs, loaded either globally or for friends only.
 * Start subscribes DisplayLeaderBoard to the leaderboard's loaded event. It then starts the query
 * named by the saved preference and sets the friends toggle to match. Each load clears the panel
 * and shows the loading indicator. The loaded event hides the indicator and builds one tier object
 * for each configured LeaderBoardTier. Later toggle changes save the new preference and start the
 * other query, while m_manuallySettingToggle stops Start's own toggle change from doing the same.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform;
using Platform.Logging;
using Platform.Utility;

using System;
using Logger = Platform.Logging.Logger;

public class LeaderBoardDisplay : MonoBehaviour
{
    /// <summary>
    /// There are two instances of these settings. LoadGlobalLeaderBoard reads only the top count
    /// and padding, and LoadFriendsLeaderBoard reads only the three include flags.
    /// </summary>
    [Serializable]
    public class DisplaySettings
    {
        [SerializeField] protected bool m_includeKIFriends;
        [SerializeField] protected bool m_includeRecommendedFacebookFriends;
        [SerializeField] protected bool m_includeRecommendedKIFriends;

        /// <summary>
        /// Passed as the last two arguments to LoadGlobal. With the defaults, that is the top 10
        /// entries plus 5 players on each side of the local player.
        /// </summary>
        [Tooltip("How many Top entries to retrieve for the Leaderboard (Global Only)")]
        [SerializeField] protected int m_topPlayerCount = 10;
        [Tooltip("How many Users on each side of the local player to retrieve for the Leaderboard (Global Only)")]
        [SerializeField] protected int m_userPadding = 5;

        public int TopPlayerCount
        {
            get
            {
                return m_topPlayerCount;
            }
        }

        public int UserPadding
        {
            get
            {
                return m_userPadding;
            }
        }

        public bool IncludeKIFriends
        {
            get { return m_includeKIFriends; }
        }

        public bool IncludeRecommendedFacebookFriends
        {
            get {  return m_includeRecommendedFacebookFriends; }
        }

        public bool IncludeRecommendedKIFriends
        {
            get { return m_includeRecommendedKIFriends;  }
        }
    }
    /// <summary>
    /// A template ID, resolved through AssetCacher in DisplayLeaderBoard. One copy of the prefab is
    /// instantiated for each entry in m_tiers.
    /// </summary>
    [TemplateIDFieldAttribute(typeof(GameObject), "Tier Prefab", "Prefab to load for each Tier in the Leaderboards")]
    [SerializeField]
    protected int m_standingTierPrefab;

    [SerializeField] protected DisplaySettings m_globalSettings;
    [SerializeField] protected DisplaySettings m_friendsOnlySettings;

    [SerializeField] protected GameObject m_tierDisplayPanel;
    /// <summary>
    /// The array order sets the order of the tier objects added under the tier panel.
    /// </summary>
    [SerializeField] protected LeaderBoardTier[] m_tiers;

    [SerializeField] protected ScrollRect m_scrollRect;
    [SerializeField] protected GameObject m_continueButton;

    [SerializeField] private Toggle m_friendsOnlyToggle;
    [SerializeField] private GameObject m_standingListAnchor;
    [SerializeField] private GameObject m_tglFriendsOnlyAnchor;
    [SerializeField] private GameObject m_buttonPanelAnchor;
    [SerializeField] private GameObject m_loadingIndicatorAnchor;

    /// <summary>
    /// True only while Start sets the toggle itself. FriendsToggleChangedHandler returns early
    /// while it is set, so the preference is not rewritten and no second load is started.
    /// </summary>
    private bool m_manuallySettingToggle = false;


    void Start()
    {
        EverLeaderboard leaderboard = MonoSingleton<GameClient>.Instance.Leaderboard;
        // Subscribing before any load is requested means a loaded event raised during the request
        // is still shown.
        leaderboard.LeaderboardLoadedEvent += DisplayLeaderBoard;


        if (MonoSingleton<GameClient>.Instance.GetSavedLeaderboardShowOnlyFriends() == true)
        {
            // The load is requested first and the toggle is set afterwards. The flag keeps any
            // handler raised by the isOn change from issuing a second request.
            m_manuallySettingToggle = true;     // prevent it from triggering the load
            LoadFriendsLeaderBoard();
            if (m_friendsOnlyToggle != null)
            {
                m_friendsOnlyToggle.isOn = true;
            }
            m_manuallySettingToggle = false;
        }
        else
        {
            m_manuallySettingToggle = true;     // prevent it from triggering the load
            LoadGlobalLeaderBoard();            
            if (m_friendsOnlyToggle != null)
            {
                m_friendsOnlyToggle.isOn = false;
            }
            m_manuallySettingToggle = false;
        }


        // The continue button is visible only when Game.LeaderboardSuspendedPlay is set, which
        // LeaderBoardPopupControl.Create writes before it builds or shows the popup.
        m_continueButton.SetActive(Game.instance.LeaderboardSuspendedPlay);
    }

    private void OnDestroy()
    {
        // Unsubscribing only when a GameClient exists keeps teardown from touching a singleton
        // that is already gone.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            EverLeaderboard leaderboard = MonoSingleton<GameClient>.Instance.Leaderboard;

            leaderboard.LeaderboardLoadedEvent -= DisplayLeaderBoard;
        }
        
    }

    private void DisplayLeaderBoard(EverLeaderboard a_leaderBoard)
    {

        // Loading is turned off first, so the normal UI comes back even when the panel or prefab
        // is missing and nothing is built.
        SetLoading(false);

        if (!m_tierDisplayPanel)
        {
            return;
        }

        GameObject tierPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_standingTierPrefab);

        if (tierPrefab == null)
        {
            Logger.LogError("LeaderBoardDisplay", "standingTierPrefab could not be found " + m_standingTierPrefab);
            return;
        }

        // The panel is cleared right before rebuilding, so repeated loaded events do not stack
        // duplicate tiers.
        ClearBoard();

        foreach (LeaderBoardTier tier in m_tiers)
        {
            GameObject tierObject = Instantiate(tierPrefab);
            if (tierObject == null)
            {
                Logger.LogError("LEADERBOARD", "Failed to instantiate Tier Prefab (" + m_standingTierPrefab + ")");
                return;
            }
            // With worldPositionStays false, the tier keeps its prefab layout values under the
            // panel instead of its world position.
            tierObject.transform.SetParent(m_tierDisplayPanel.transform, false);

            LeaderBoardTierDisplay display = tierObject.GetComponent<LeaderBoardTierDisplay>();
            // Each tier display gets the shared scroll rect and its own LeaderBoardTier data.
            display.Init(m_scrollRect, tier);

        }
        if (m_scrollRect != null)
        {
            // A normalized vertical position of 0 scrolls the list to its bottom once all tiers
            // are added.
            m_scrollRect.verticalNormalizedPosition = 0.0f;
        }

        return;

    }

    private void ClearBoard()
    {
        if (!m_tierDisplayPanel)
        {
            return;
        }

        m_tierDisplayPanel.transform.DestroyAllChildren();
    }

    private void LoadGlobalLeaderBoard()
    {
        
        // The panel is reactivated and emptied, and the loading state is shown, all before the
        // request goes out. DisplayLeaderBoard later reverses the loading state.
        m_tierDisplayPanel.SetActive(true);

        ClearBoard();
        SetLoading(true);

        EverLeaderboard leaderboard = MonoSingleton<GameClient>.Instance.Leaderboard;

        leaderboard.LoadGlobal(false, false, false, m_globalSettings.TopPlayerCount, m_globalSettings.UserPadding);

    }

    private void LoadFriendsLeaderBoard(bool a_override = false)
    {
        m_tierDisplayPanel.SetActive(true);

        ClearBoard();
        SetLoading(true);

        EverLeaderboard leaderboard = MonoSingleton<GameClient>.Instance.Leaderboard;

        leaderboard.LoadFriends(m_friendsOnlySettings.IncludeKIFriends, m_friendsOnlySettings.IncludeRecommendedFacebookFriends, m_friendsOnlySettings.IncludeRecommendedKIFriends);
    }

    /// <summary>
    /// Changes made by the user save the new preference first and then reload the matching board.
    /// </summary>
    public void FriendsToggleChangedHandler(bool a_on)
    {
        if (m_manuallySettingToggle)
        {
            return;         // do not process
        }

        MonoSingleton<GameClient>.Instance.SetSavedLeaderboardShowOnlyFriends(a_on);

        if (a_on == true)
        {
            LoadFriendsLeaderBoard();
        }
        else
        {
            LoadGlobalLeaderBoard();
        }
    }

    /// <summary>
    /// The loading indicator is always set opposite to the list, toggle and button anchors. Any
    /// anchor left unassigned is skipped.
    /// </summary>
    private void SetLoading(bool a_loading)
    {
        if (m_standingListAnchor != null)
        {
            m_standingListAnchor.SetActive(!a_loading);
        }

        if (m_tglFriendsOnlyAnchor != null)
        {
            m_tglFriendsOnlyAnchor.SetActive(!a_loading);
        }

        if (m_buttonPanelAnchor != null)
        {
            m_buttonPanelAnchor.SetActive(!a_loading);
        }

        if (m_loadingIndicatorAnchor != null)
        {
            m_loadingIndicatorAnchor.SetActive(a_loading);
        }
    }
}
