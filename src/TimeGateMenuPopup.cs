/*
 * Builds and refreshes one list of time gate panels inside a popup that exists at most once,
 * through a static instance. Create and the static Destroy post menu start and end events to the
 * game state machine around the instance's life. Start caches the entry prefab, hooks the back
 * button, fills the list and asks TimeGateManager for a server update. After that, any manager
 * event queues a rebuild for the next frame, which clears every spawned panel and runs Init again.
 * The description panel's visibility is kept in PlayerPrefs between openings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;

/// <summary>
/// This component manages an Instance of the TimeGateMenuPopup prefab.
/// The Instance is created by a call to the static Create(Transform)
/// method, and destroyed by a call to its Destroy() method.
/// </summary>
public class TimeGateMenuPopup : MonoBehaviour
{
    private const int TIME_GATE_POPUP_TID = 676239722;
    private const int TIME_GATE_EVENT_ENTRY_TID = 1923665339;
    public const string SUBSYSTEM = "TimeGateMenuPopup";
    public const string DESC_ENABLED_KEY = "TimeGateDescriptionEnabled";
    /// <summary>
    /// The cap is checked only while adding unjoined gates. Key, local and joined panels count
    /// toward it but are never cut. With 20 panels already spawned, at most 4 unjoined panels
    /// follow.
    /// </summary>
    private const int MAX_LIST_ITEMS = 24;
    
    [SerializeField] private GameObject m_content;
    [SerializeField] private GameObject m_descriptionParent;

    private static TimeGateMenuPopup m_instance;
    private GameObject m_eventEntryPrefabCache;
    /// <summary>
    /// Every panel Init spawns, in list order. ClearPanels returns these to the pool and empties
    /// the list.
    /// </summary>
    private List<MonoBehaviour> m_spawnedPanels = new List<MonoBehaviour>();
    /// <summary>
    /// Non-null while a rebuild is queued for the next frame, so a burst of events causes one
    /// rebuild.
    /// </summary>
    private Coroutine m_resetCoroutine;    
    
    
    #region STATIC METHODS

    /// <summary> Read-only Instance accessor. </summary>
    public static TimeGateMenuPopup Instance { get { return m_instance; } }

    /// <summary> Gets the TimeGateMenuPopup prefab from AssetFactory, instantiates
    /// it, and parents it to the specified parent Transform. </summary>
    /// <param name="a_parent"> The Transform to parent the TimeGateMenuPopup Instance to. </param>
    public static void Create(Transform a_parent)
    {
        // An existing instance is reused and only moved to the new parent. The start event is
        // still posted on every call.
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<TimeGateMenuPopup>(TIME_GATE_POPUP_TID);
        }
        
        // Passing false keeps the prefab's local layout rather than its world position.
        m_instance.transform.SetParent(a_parent, false);
        Game.instance.StateMachine.Post(Game.Events.TIME_GATE_MENU_START);
    }

    /// <summary> Destroys the TimeGateMenuPopup Instance. </summary>
    public static void Destroy()
    {
        if(m_instance != null)
        {
            Game.instance.StateMachine.Post(Game.Events.TIME_GATE_MENU_END);
            Destroy(m_instance.gameObject);
        }
        
        m_instance = null;
    }
    #endregion //STATIC METHODS

    #region INSTANCE METHODS

    /// <summary> The OnExit method when this popup is about to go away. </summary>
    public void OnExit()
    {
        // Calls the static Destroy, which posts the end event and destroys this object.
        Destroy();
    }
    
    #region MonoBehaviour METHODS

    void Start()
    {
        // Cached once here and handed to every entry panel that AddPanel creates.
        m_eventEntryPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(TIME_GATE_EVENT_ENTRY_TID, 1, AssetCacher.FlushMethod.Remove);
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        
        Init();

        MonoSingleton<TimeGateManager>.Instance.UpdateMyTimeGateFromServer();

        // A missing key reads as 1, so the description is shown on first open.
        int setting = PlayerPrefs.GetInt(DESC_ENABLED_KEY, 1);
        SetDescriptionEnabled(setting == 1);
    }

    #endregion //MonoBehaviour METHODS

    /// <summary>
    /// Rebuilds the list from scratch, and does nothing while no instance exists. The queued
    /// rebuild after manager events calls this.
    /// </summary>
    public static void Reset()
    {
        if(m_instance)
        {
            m_instance.ClearPanels();
            m_instance.Init();
        }
    }

    public void Init()
    {
        // Unsubscribing first keeps each handler attached once, even though Init runs again on
        // every rebuild.
        UnregisterEvents();
        RegisterEvents();

        // With no gate list yet, the list stays empty until a later rebuild.
        if(MonoSingleton<TimeGateManager>.Instance.TimeGateInstances != null)
        {
            // Key
            TimeGateKeyAcquiredPanel keyPanel = null;
            if (MonoSingleton<TimeGateManager>.Instance.GetNextTimeGateKey() != null)
            {
                // The key panel is spawned first, so it sits above all gate entries.
                keyPanel = TimeGateKeyAcquiredPanel.Create(m_content.transform);
                m_spawnedPanels.Add(keyPanel);
            }

            // User
            TimeGateInstance localTimeGate = MonoSingleton<TimeGateManager>.Instance.GetLocalUserTimeGate();
            if(localTimeGate != null)
            {
                AddPanel(localTimeGate);
            }

            // Joined
            List<TimeGateInstance> joinedInstances = MonoSingleton<TimeGateManager>.Instance.TimeGateInstances.FindAll(g => g.IsJoined);
            // Finished gates come first, then gates waiting to complete. List.Sort is unstable, so
            // the order among equal gates is not fixed.
            joinedInstances.Sort(JoinedTimeGateSort);
            foreach(TimeGateInstance joinedGate in joinedInstances)
            {
                // The local user's gate already has its panel above the joined gates.
                if (joinedGate == localTimeGate)
                    continue;
                AddPanel(joinedGate);
            }

            // Unjoined
            List<TimeGateInstance> unjoinedInstances = MonoSingleton<TimeGateManager>.Instance.TimeGateInstances.FindAll(g => !g.IsJoined);
            foreach(TimeGateInstance unjoinedGate in unjoinedInstances)
            {
                if (unjoinedGate.Template == null)
                {
                    continue;
                }
                
                // Only gates that are still open are listed among the unjoined entries.
                if (unjoinedGate.IsExpired || unjoinedGate.IsFinished || unjoinedGate.IsWaitingToComplete)
                    continue;
                
                AddPanel(unjoinedGate);
                if (m_spawnedPanels.Count >= MAX_LIST_ITEMS)
                    break;
            }
        }
    }

    public GameObject GetLocalUserPanel()
    {
        foreach (MonoBehaviour mono in m_spawnedPanels)
        {
            TimeGateEventEntryPanel entryPanel = mono as TimeGateEventEntryPanel;
            // Skips panels that are not entry panels.
            if (entryPanel == null)
                continue;
            if (entryPanel.TimeGate == MonoSingleton<TimeGateManager>.Instance.GetLocalUserTimeGate())
                return mono.gameObject;
        }
        
        // Null when no spawned entry panel shows the local user's gate.
        return null;
    }

    private void AddPanel(TimeGateInstance a_timeGate)
    {
        TimeGateEventEntryPanel panel = TimeGateEventEntryPanel.Create(m_content.transform, m_eventEntryPrefabCache);
        panel.Init(a_timeGate);
        m_spawnedPanels.Add(panel);
    }

    private void SetDescriptionEnabled(bool a_enabled)
    {
        // Only a real change toggles the object and writes the preference, so a call with the
        // current value does nothing.
        if(m_descriptionParent != null && m_descriptionParent.activeSelf != a_enabled)
        {
            m_descriptionParent.SetActive(a_enabled);
            PlayerPrefs.SetInt(DESC_ENABLED_KEY, a_enabled ? 1 : 0);
        }
    }

    private void RegisterEvents()
    {
        if (MonoSingleton<TimeGateManager>.HasInstance)
        {
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateInvitesUpdated += OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateRewardsUpdated += OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateAdded += OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateJoined += OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateRemoved += OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateKeyCollected += OnTimeGateKeyCollected;

            // A static event on TimeGateInstance, raised by any gate instance rather than by the
            // manager.
            TimeGateInstance.OnInstanceDataUpdated += OnTimeGatesUpdated;
        }
    }

    private void UnregisterEvents()
    {
        if (MonoSingleton<TimeGateManager>.HasInstance)
        {
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateInvitesUpdated -= OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateRewardsUpdated -= OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateAdded -= OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateJoined -= OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateRemoved -= OnTimeGatesUpdated;
            MonoSingleton<TimeGateManager>.Instance.OnTimeGateKeyCollected -= OnTimeGateKeyCollected;

            TimeGateInstance.OnInstanceDataUpdated -= OnTimeGatesUpdated;
        }
    }

    private void OnTimeGatesUpdated(TimeGateInstance a_instance)
    {
        // Several events in one frame start only one coroutine.
        if (m_resetCoroutine == null)
            m_resetCoroutine = StartCoroutine(ResetCoroutine());
    }

    private void OnTimeGateKeyCollected(TimeGateManager.PersistedTimeGateKey a_timeGateKey)
    {
        if (m_resetCoroutine == null)
            m_resetCoroutine = StartCoroutine(ResetCoroutine());
    }
    
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Sets Complete on the event's back button data when it carries one, then closes the
        // popup.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        OnExit();
    }

    public void OnDescriptionButton()
    {
        if(m_descriptionParent != null)
        {
            SetDescriptionEnabled(!m_descriptionParent.activeSelf);
        }
    }

    /// <summary>
    /// Runs for the static Destroy and for any other destruction of the object, releasing the back
    /// button handler, manager events and spawned panels.
    /// </summary>
    private void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        UnregisterEvents();
        ClearPanels();
    }

    private IEnumerator ResetCoroutine()
    {
        // Waiting one frame lets every event raised in the current frame arrive before the list is
        // rebuilt.
        yield return null;
        Reset();
        // Cleared after the rebuild so that later events can queue another.
        m_resetCoroutine = null;
    }

    private void ClearPanels()
    {
        foreach (MonoBehaviour mono in m_spawnedPanels)
        {
            if (mono != null)
            {
                // Detached before being returned to the pool. When no pool manager exists, the
                // panel is only detached.
                mono.transform.SetParent(null, false);
                if (mono.gameObject != null && MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.PoolManager != null)
                {
                    MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(mono.gameObject);
                }
            }
        }
        m_spawnedPanels.Clear();

        // Starts at index 1, so the content's first child is kept and every later child is
        // destroyed.
        for (int i = 1; i < m_content.transform.childCount; ++i)
        {
            Destroy(m_content.transform.GetChild(i).gameObject);
        }
    }

    private int JoinedTimeGateSort(TimeGateInstance a_x, TimeGateInstance a_y)
    {
        // Example: a finished x against an unfinished y returns -1, so x sorts first. Two
        // unfinished gates where only y is waiting to complete return 1, which places y first.
        if (a_x.IsFinished != a_y.IsFinished)
            return a_x.IsFinished ? -1 : 1;
        else if (a_x.IsWaitingToComplete != a_y.IsWaitingToComplete)
            return a_x.IsWaitingToComplete ? -1 : 1;
        else
            return 0;
    }
    #endregion //INSTANCE METHODS
}
