/*
 * Builds a popup list of tracked statistics: for each section of m_trackedStatsContent it adds a
 * heading panel, then one panel per entry, under m_ListPanel. Start caches both panel prefabs,
 * builds the list once, and adds a repeating timer that clears the panels, asks TrackedStats to
 * update its data and rebuilds. One static instance is made through Create and removed by Destroy,
 * the exit button or the back-button event. OnDestroy unregisters the event, cancels the timer and
 * clears the instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrackedStatsDisplay : MonoBehaviour
{
    private const int STATSISTICS_UI_TID        = 1467679414;
    private const int STAT_PANEL_TID            = 117370268;
    private const int STAT_HEADER_TID           = 597379710;
    /// <summary>
    /// Name the repeating update is registered under, so OnDestroy can cancel it with
    /// Runnable.Cancel.
    /// </summary>
    private const string c_runnableUpdateName   = "TrackedStatsDisplay:UpdateData";

    [SerializeField]private Button              m_exitButton;
    [SerializeField]private GameObject          m_ListPanel;
    [SerializeField]private TrackedStatsContent m_trackedStatsContent;

    // cache
    protected static TrackedStatsDisplay        m_instance;
    private GameObject                          m_statPanelPrefabCache;
    private GameObject                          m_statHeaderPrefabCache;

    void                                Start()
    {
        if (GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.RegisterForEvent(
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        // The prefabs are cached before BuildVisuals runs, because both panel builders instantiate
        // from these cached objects.
        m_statPanelPrefabCache = AssetCacher.Instance.CacheAsset<GameObject>(STAT_PANEL_TID, 1, AssetCacher.FlushMethod.Remove);
        m_statHeaderPrefabCache = AssetCacher.Instance.CacheAsset<GameObject>(STAT_HEADER_TID, 1, AssetCacher.FlushMethod.Remove);

        BuildVisuals();

        GameUtils.AddTimer(UpdateData, c_runnableUpdateName, 1.0f, true, -1);
    }

    /// <summary>
    /// Marks the back-button event data complete when present, then closes the popup.
    /// </summary>
    private void                        OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        OnClickExit();
    }

    /// <summary>
    /// Old panels are scheduled for destruction before the data refresh, so the rebuild adds only
    /// panels for current values.
    /// </summary>
    private void                        UpdateData()
    {
        Clear();
        TrackedStats.Instance().DataUpdate();
        BuildVisuals();
    }

    private void                        OnEnable()
    {
        m_exitButton.onClick.AddListener(OnClickExit);
    }

    private void                        OnDisable()
    {
        m_exitButton.onClick.RemoveListener(OnClickExit);
    }

    private void                        OnDestroy()
    {
        if(GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent(
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        
        // The timer is cancelled and the instance cleared only while an instance is recorded.
        if (m_instance != null)
        {
            Runnable.Cancel(c_runnableUpdateName);
            m_instance = null;
        }
    }

    /// <summary>
    /// Reuses the existing instance if there is one, and reparents it to the given transform on
    /// every call.
    /// </summary>
    public static void                  Create(Transform parent)
    {
        if(m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<TrackedStatsDisplay>(STATSISTICS_UI_TID);
        }
        
        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), parent, -1, true);
    }

    /// <summary>
    /// Static counterpart of OnClickExit; m_instance is reset by OnDestroy, not here.
    /// </summary>
    public static void                  Destroy()
    {
        if (m_instance != null)
        {
            Destroy(m_instance.gameObject);
        }
    }

    protected void                      OnClickExit()
    {
        Destroy(this.gameObject);
    }

    private void                        CreateHeadingPanel(string a_heading)
    {
        GameObject panel = Instantiate(m_statHeaderPrefabCache);

        if (panel == null)
            return;

        TrackedStatsCategoryDisplayPanel item = panel.GetComponent<TrackedStatsCategoryDisplayPanel>();

        EverUIUtils.SetParent(item.GetComponent<RectTransform>(), m_ListPanel.transform, -1, true);

        item.SetTitle(a_heading);
    }

    private void                        CreateStatEntryPanel(string a_statname, string a_value)
    {
        GameObject panel = Instantiate(m_statPanelPrefabCache);

        if (panel == null)
            return;

        TrackedStatsDisplayPanel item = panel.GetComponent<TrackedStatsDisplayPanel>();

        EverUIUtils.SetParent(item.GetComponent<RectTransform>(), m_ListPanel.transform, -1, true);

        item.SetName(a_statname);
        item.SetValue(a_value);
    }
    
    /// <summary>
    /// Each section adds its heading followed by its entries, so the list order follows
    /// m_trackedStatsContent.
    /// </summary>
    private void                        BuildVisuals()
    {
        foreach(TrackedStatsCategory category in m_trackedStatsContent.Sections)
        {
            CreateHeadingPanel(category.Heading);
            foreach(TrackedStatsEntry entry in category.Entries)
            {
                CreateStatEntryPanel(entry.Title, entry.Value);
            }
        }        
    }

    /// <summary>
    /// Destroys only heading and stat panels under m_ListPanel, leaving other children in place;
    /// Object.Destroy takes effect at the end of the frame.
    /// </summary>
    private void                        Clear()
    {
        TrackedStatsCategoryDisplayPanel[] stats_categories = m_ListPanel.GetComponentsInChildren<TrackedStatsCategoryDisplayPanel>();
        TrackedStatsDisplayPanel[] stats_items = m_ListPanel.GetComponentsInChildren<TrackedStatsDisplayPanel>();

        foreach(TrackedStatsCategoryDisplayPanel category in stats_categories)
        {
            Destroy(category.gameObject);
        }

        foreach(TrackedStatsDisplayPanel item in stats_items)
        {
            Destroy(item.gameObject);
        }
    }
}
