using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Purpose:
/// - Top-level class to display a list of all known Spirits and their details
/// - Populates itself from data stored in Game.instance.SpiritProgression
/// </summary>
public class SpiritListUI : MonoBehaviour
{
    // Template ID for this UI's prefab
    private const int PREFAB_TID = 955761854;

    /// <summary>
    /// Serialized classes / fields / types
    /// (viewable in-editor, NOT parseable at runtime)
    /// </summary>

    [System.Serializable]
    public class SpiritTypeData
    {
        #region Public_Properties

        public SpiritTemplateAsset.SpiritType SpiritType { get { return m_spiritType; } }
        public CullToRect EntryParent { get { return m_spiritEntryParent; } }

        #endregion

        /// <summary>
        /// Serialized fields
        /// </summary>

        [Tooltip("Spirit type to associate this data")]
        [SerializeField]
        SpiritTemplateAsset.SpiritType m_spiritType;

        [Tooltip("Transform to parent each Spirit Entry")]
        [SerializeField]
        CullToRect m_spiritEntryParent;
    }

    [Header("Spirit Entries")]
    [SerializeField]
    [TemplateIDField(typeof(SpiritListEntry), "Spirit Entry Prefab", "Prefab to use for each spirit entry")]
    int m_spiritEntryPrefab;

    [Tooltip("Spirit data by Type")]
    [SerializeField]
    List<SpiritTypeData> m_spiritTypeData = new List<SpiritTypeData>();

    /// <summary>
    /// Non-serialized fields
    /// </summary>

    // Book-keeping: tracking whether or not this instance has requested for the game
    //   to pop-up
    bool m_stateMachinePosted;

    // Dictionary of spirit-to-entry mappings
    Dictionary<SpiritTemplateAsset, SpiritListEntry> m_spiritEntries = new Dictionary<SpiritTemplateAsset, SpiritListEntry>();

    #region Public_Static_Methods

    public static void Create()
    {
        SpiritListUI spirit_list_ui = AssetFactory.Instance().InstantiateComponent<SpiritListUI>(PREFAB_TID);
        if(spirit_list_ui == null)
        {
            return;
        }

        EverUIUtils.SetParent(spirit_list_ui.GetComponent<RectTransform>(), GameScreen.Instance.transform);
    }

    #endregion

    #region MonoBehaviour_Methods

    void Start()
    {
        // Notify the game to pop-up
        if(Game.instance != null &&
           !Game.instance.StateMachine.IsInState(Game.Keys.TUTORIAL))
        {
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
            // Remember the post so OnDestroy only reports a close for a pop-up this instance
            // opened; during the tutorial nothing is posted and nothing is reported.
            m_stateMachinePosted = true;
        }

        Refresh();
    }

    void OnDestroy()
    {
        if(Game.instance != null && m_stateMachinePosted)
        {
            // Pairs with the MODAL_POPUP post in Start, letting the game leave the pop-up state
            // once the list is gone.
            Game.instance.ModalPopupClosed();
            m_stateMachinePosted = false;
        }

        ClearData();
    }

    #endregion

    #region Class_Methods

    /// <summary>
    /// Refreshes the display UI based on current data
    /// </summary>
    public void Refresh()
    {
        if(Game.instance == null || Game.instance.SpiritProgression == null)
        {
            return;
        }

        foreach(SpiritTemplateAsset spirit in Game.instance.SpiritProgression.SpiritList)
        {
            SpiritListEntry spirit_list_entry = null;
            // A cached entry that has since been destroyed compares equal to null in Unity, so it
            // falls through and a new entry is built for that spirit.
            if(m_spiritEntries.TryGetValue(spirit, out spirit_list_entry) &&
               spirit_list_entry != null)
            {
                spirit_list_entry.Refresh();
            }
            else
            {
                SpiritTypeData spirit_type_data = GetTypeData(spirit);
                // Spirits whose type has no configured data or parent are skipped and retried on
                // the next Refresh.
                if(spirit_type_data == null ||
                   spirit_type_data.EntryParent == null)
                {
                    continue;
                }

                spirit_list_entry = AssetFactory.Instance().InstantiateComponent<SpiritListEntry>(m_spiritEntryPrefab);

                if(spirit_list_entry == null)
                {
                    continue;
                }

                // Init runs before caching and parenting so the entry shows its spirit's data as
                // soon as it is visible.
                spirit_list_entry.Init(spirit);

                // Cache entry to spirit
                m_spiritEntries[spirit] = spirit_list_entry;

                // Parent widget
                ObjectCullNodeData data = new ObjectCullNodeData(spirit_list_entry.gameObject);
                // Entries are added in a culled state and left to the parent to show when they
                // fall inside its rect.
                data.SetCullState(true);
                spirit_type_data.EntryParent.AddCullNode(data);
            }
        }
    }

    #endregion

    #region Private_Class_Methods

    /// <summary>
    /// Clears all data related to spirit entries
    /// </summary>
    private void ClearData()
    {
        foreach(SpiritTypeData spirit_type_data in m_spiritTypeData)
        {
            // Assumes every configured type has an EntryParent; a missing parent throws here even
            // though Refresh tolerates it.
            spirit_type_data.EntryParent.Clear();
        }

        m_spiritEntries.Clear();
    }

    /// <summary>
    /// Returns the type data matching the specified spirit's type
    /// </summary>
    /// <param name="a_spirit">spirit to lookup type data for</param>
    /// <returns>type data for the spirit's type</returns>
    private SpiritTypeData GetTypeData(SpiritTemplateAsset a_spirit)
    {
        if(a_spirit == null)
        {
            return null;
        }

        // The first matching type wins, so duplicate entries for one type leave the later ones
        // unused.
        foreach(SpiritTypeData spirit_type_data in m_spiritTypeData)
        {
            if(spirit_type_data != null &&
               spirit_type_data.SpiritType == a_spirit.Type)
            {
                return spirit_type_data;
            }
        }

        return null;
    }

    /// <summary>
    /// Event responder to close the UI
    /// </summary>
    public void HandleCloseButton()
    {
        Destroy(gameObject);
    }
    #endregion
}
