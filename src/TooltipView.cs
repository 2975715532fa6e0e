/*
 * Shows one shared tooltip, created on first use from a template id. Display stores the
 * TooltipViewInfo, sets the localized text, picks pivot, padding and background mirroring for the
 * chosen pivot, places the tooltip at a corner of the parent rect, plays the open animation and
 * sound, then starts a coroutine that plays the close animation and sound after a delay.
 * m_viewInfo, m_closeRoutine and m_opened hold state between these calls. A feast hall transition
 * event destroys the tooltip, and the next DisplayTooltip then creates a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class TooltipView : UIBehaviour
{
    /// <summary>
    /// Template id handed to AssetFactory when the shared tooltip instance is first created.
    /// </summary>
    private const int TOOLTIP_UI_TID  = 1281871441;
    
    public const string SUBSYSTEM = "TooltipView";

    //--------------------------------------------------------------------------
    // Data [Inspector] Properties

    [SerializeField] protected float m_baseDisplayTime = 3.0f;

    [SerializeField] protected RectTransform m_rectTransform;

    [SerializeField, Header("Animations")]
    protected Animator m_animator;

    [SerializeField] protected string m_tOpenAnimation = "tOpen";
    [SerializeField] protected string m_tCloseAnimation = "tClose";

    [SerializeField] protected GlobalSoundGroup m_openSound;
    [SerializeField] protected GlobalSoundGroup m_closeSound;

    [SerializeField] protected LocalizedText m_descriptionText;

    [SerializeField, Header("Placement Settings")]
    protected Image m_backgroundImage;

    [SerializeField] protected VerticalLayoutGroup m_containerLayoutGroup;
    
    /// <summary>
    /// SetCorner uses the facing-up pair for top pivots and for the default case, and the
    /// facing-down pair for bottom pivots.
    /// </summary>
    [SerializeField] protected int m_facingUpTopPadding = 100;
    [SerializeField] protected int m_facingUpBottomPadding = 20;
    [SerializeField] protected int m_facingDownTopPadding = 20;
    [SerializeField] protected int m_facingDownBottomPadding = 100;

    protected TooltipViewInfo m_viewInfo;
    /// <summary>
    /// Pending auto-close coroutine; Display and StartClose stop it before starting another, so
    /// only one close timer runs.
    /// </summary>
    protected Coroutine m_closeRoutine;
    /// <summary>
    /// True between the open and close animations; PlayOpenAnimation returns early when set, so
    /// calling Display again while shown does not replay the open trigger or sound.
    /// </summary>
    protected bool m_opened;

    /// <summary>
    /// Shared instance used by the static entry points; OnDestroy clears it only when it points at
    /// the object being destroyed.
    /// </summary>
    private static TooltipView m_instance;
    
    /// <summary>
    /// Creates the shared instance on first use, then forwards to Display; if creation fails it
    /// logs an error and nothing is shown.
    /// </summary>
    public static void DisplayTooltip(TooltipViewInfo a_info)
    {
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<TooltipView>(TOOLTIP_UI_TID);
        }
        
        if (m_instance == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "DisplayTooltip - Failed to instantiate instance using - " + TOOLTIP_UI_TID);
            return;
        }
        
        m_instance.Display(a_info);
    }

    /// <summary>
    /// Does nothing if no instance exists; otherwise it starts the delayed close rather than
    /// closing at once.
    /// </summary>
    public static void CloseTooltip()
    {
        if (m_instance == null)
        {
            return;
        }

        m_instance.StartClose();
    }

    protected override void Start()
    {
        RegisterEvents();
    }

    protected override void OnDestroy()
    {
        UnregisterEvents();

        if (m_instance == this)
        {
            m_instance = null;
        }
    }
    
    /// <summary>
    /// Clearing the handle and the opened flag keeps the state in step with the stopped coroutines,
    /// so the next Display plays the open animation again.
    /// </summary>
    protected override void OnDisable()
    {
        m_opened = false;
        m_closeRoutine = null;
        StopAllCoroutines();
    }

    private void RegisterEvents()
    {
        if (GameClient.HasInstance && GameClient.Instance.ClientEventManager != null)
        {
            GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnTransition);
        }
    }

    private void UnregisterEvents()
    {
        if (GameClient.HasInstance && GameClient.Instance.ClientEventManager != null)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, OnTransition);
        }
    }

    /// <summary>
    /// Any feast hall transition destroys the tooltip; OnDestroy then unregisters the event and
    /// clears the shared instance.
    /// </summary>
    private void OnTransition(EventParticipant a_participant, ClickerEvents a_event)
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Info without a Parent is rejected because SetPosition reads the parent's corners; otherwise
    /// any pending close is stopped before the new info replaces m_viewInfo.
    /// </summary>
    public void Display(TooltipViewInfo a_info)
    {
        if (a_info.Parent == null)
        {
            Platform.Logging.Logger.LogError("TOOLTIP" , "Invalid TooltipViewInfo - No Parent Provided - " + a_info.ViewName);
            return;
        }
        
        if (m_closeRoutine != null)
        {
            StopCoroutine(m_closeRoutine);
            m_closeRoutine = null;
        }
        
        m_viewInfo = a_info;

        SetDescription();

        SetCorner();

        SetPosition();

        PlayOpenAnimation();

        // The override wins only when positive: override 0 with base 3.0 gives 3 seconds. If both
        // are zero or negative, no close is scheduled until StartClose is called.
        float delay = (m_viewInfo.OverrideDisplayTime > 0.0f) ? m_viewInfo.OverrideDisplayTime : m_baseDisplayTime;
        
        if (delay > 0.0f)
        {
            StartClose();
        }
    }
    
    /// <summary>
    /// Restarts the countdown; the delay is recomputed from the current info by the same rule as in
    /// Display.
    /// </summary>
    public void StartClose()
    {
        if (m_closeRoutine != null)
        {
            StopCoroutine(m_closeRoutine);
        }

        float delay = (m_viewInfo.OverrideDisplayTime > 0.0f) ? m_viewInfo.OverrideDisplayTime : m_baseDisplayTime;
        m_closeRoutine = StartCoroutine(Close(delay));
    }

    /// <summary>
    /// After the wait, only the close animation and sound play; the object is not hidden or
    /// destroyed here.
    /// </summary>
    private IEnumerator Close(float a_delay)
    {
        yield return new WaitForSeconds(a_delay);

        PlayCloseAnimation();
    }

    private void SetDescription()
    {
        // Copies the info's madlib block, which the getter creates empty on first read, into the
        // text before the description is assigned and refreshed.
        if (m_viewInfo.Madlibs != null)
        {
            m_descriptionText.m_madLibs = m_viewInfo.Madlibs;
        }

        m_descriptionText.m_text = m_viewInfo.Description;
        
        m_descriptionText.RefreshText();
    }

    /// <summary>
    /// Example: TopRight uses top padding 100 and bottom padding 20 and scales the background by
    /// (-1,-1,1), mirroring it on both axes. Bottom pivots keep y at 1 and use the facing-down
    /// paddings. Pivots not listed get an unscaled background and the facing-up paddings.
    /// </summary>
    private void SetCorner()
    {
        m_rectTransform.SetPivot(m_viewInfo.PivotLocation);

        Vector3 scale;
        int topPadding;
        int bottomPadding;
        
        switch (m_viewInfo.PivotLocation)
        {
            case RectTransform_Extension.Pivot.TopLeft:
            case RectTransform_Extension.Pivot.TopCenter:
                topPadding = m_facingUpTopPadding;
                bottomPadding = m_facingUpBottomPadding;
                scale = new Vector3(1, -1, 1);
                break;
            case RectTransform_Extension.Pivot.TopRight:
                topPadding = m_facingUpTopPadding;
                bottomPadding = m_facingUpBottomPadding;
                scale = new Vector3(-1, -1, 1);
                break;
            case RectTransform_Extension.Pivot.BottomLeft:
            case RectTransform_Extension.Pivot.BottomCenter:
                topPadding = m_facingDownTopPadding;
                bottomPadding = m_facingDownBottomPadding;
                scale = new Vector3(1, 1, 1);
                break;
            case RectTransform_Extension.Pivot.BottomRight:
                topPadding = m_facingDownTopPadding;
                bottomPadding = m_facingDownBottomPadding;
                scale = new Vector3(-1, 1, 1);
                break;
            default:
                topPadding = m_facingUpTopPadding;
                bottomPadding = m_facingUpBottomPadding;
                scale = Vector3.one;
                break;
        }

        // The background and layout group are optional; without them only the pivot changes.
        if (m_backgroundImage != null)
        {
            m_backgroundImage.transform.localScale = scale;
        }

        if (m_containerLayoutGroup != null)
        {
            m_containerLayoutGroup.padding.top = topPadding;
            m_containerLayoutGroup.padding.bottom = bottomPadding;
        }
    }

    private void SetPosition()
    {
        // Corner.Default leaves the tooltip at its current place under its current parent.
        if (m_viewInfo.DisplayCorner == RectTransform_Extension.Corner.Default)
        {
            return;
        }
        
        // GetWorldCorners fills four world-space points in the order bottom-left, top-left,
        // top-right, bottom-right, and the corner enum's integer value indexes this array.
        Vector3[] parentCorners = new Vector3[4];
        m_viewInfo.Parent.GetWorldCorners(parentCorners);
        
        // Reparents without keeping the world position, then sets the world position directly.
        // Example: corner (200, 50, 0) with offset (10, -5) gives (210, 45, 0); z comes from the
        // corner.
        transform.SetParent(m_viewInfo.Parent.transform, false);

        Vector3 position = parentCorners[(int)m_viewInfo.DisplayCorner];
        position = new Vector3(
            position.x + m_viewInfo.PositionOffset.x, 
            position.y + m_viewInfo.PositionOffset.y, 
            position.z);
        
        transform.position = position;
    }

    private void PlayOpenAnimation()
    {
        if (m_opened)
        {
            return;
        }
        
        m_opened = true;
        
        if (m_animator != null)
        {
            m_animator.SetTrigger(m_tOpenAnimation);
        }

        PlayOpenSound();
    }

    private void PlayCloseAnimation()
    {
        m_opened = false;
        
        if (m_animator != null)
        {
            m_animator.SetTrigger(m_tCloseAnimation);
        }

        PlayCloseSound();
    }
    
    /// <summary>
    /// The info's override sound plays only when its group name is non-empty; otherwise the
    /// inspector default plays.
    /// </summary>
    private void PlayOpenSound()
    {
        if (m_viewInfo != null && !string.IsNullOrEmpty(m_viewInfo.OverrideOpenSound.GroupName))
        {
            m_viewInfo.OverrideOpenSound.Play();
        }
        else
        {
            m_openSound.Play();
        }
    }
    
    /// <summary>
    /// Same rule as PlayOpenSound, using the close sounds.
    /// </summary>
    private void PlayCloseSound()
    {
        if (m_viewInfo != null && !string.IsNullOrEmpty(m_viewInfo.OverrideCloseSound.GroupName))
        {
            m_viewInfo.OverrideCloseSound.Play();
        }
        else
        {
            m_closeSound.Play();
        }
    }

    /// <summary>
    /// Per-call settings: text, anchor rect, corner, pivot, offset, display time and sound
    /// overrides, marked serializable so its fields can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class TooltipViewInfo
    {
        [SerializeField] private LocalizationText m_description;
        [SerializeField] private RectTransform m_parent;
        [SerializeField, Tooltip("Location in relation to the parent rect that the tooltip begins")] 
        private RectTransform_Extension.Corner m_displayCorner;
        [SerializeField, Tooltip("Pivot direction to determine how the tooltip will expand")] 
        private RectTransform_Extension.Pivot m_pivotLocation;
        [SerializeField] private Vector2 m_positionOffset;
        [SerializeField] private float m_overrideDisplayTime;
        [SerializeField] private GlobalSoundGroup m_overrideOpenSound;
        [SerializeField] private GlobalSoundGroup m_overrideCloseSound;

        private L10N.MadlibBlock m_madlibs;

        public string ViewName { get; set; }
        
        public LocalizationText Description
        {
            get { return m_description; }
        }

        public float OverrideDisplayTime
        {
            get { return m_overrideDisplayTime; }
        }

        public RectTransform Parent
        {
            get { return m_parent; }
        }

        public RectTransform_Extension.Corner DisplayCorner
        {
            get { return m_displayCorner; }
            set { m_displayCorner = value; }
        }

        public RectTransform_Extension.Pivot PivotLocation
        {
            get { return m_pivotLocation; }
            set { m_pivotLocation = value; }
        }

        public Vector2 PositionOffset
        {
            get { return m_positionOffset; }
        }

        public GlobalSoundGroup OverrideOpenSound
        {
            get { return m_overrideOpenSound; }
        }

        public GlobalSoundGroup OverrideCloseSound
        {
            get { return m_overrideCloseSound; }
        }

        /// <summary>
        /// Creates an empty block on first read, so the getter never returns null, even after null
        /// is assigned.
        /// </summary>
        public L10N.MadlibBlock Madlibs
        {
            get
            {
                if (m_madlibs == null)
                {
                    m_madlibs = new L10N.MadlibBlock();
                }
                return m_madlibs;
            }
            set { m_madlibs = value;  }
        }

        /// <summary>
        /// ViewName defaults to the tooltip's full type name and appears in Display's error log.
        /// </summary>
        public TooltipViewInfo()
        {
            ViewName = typeof(TooltipView).FullName;
        }

        /// <summary>
        /// Copies only the description, parent, corner, pivot and view name; offset, display time,
        /// sound overrides and madlibs keep their defaults.
        /// </summary>
        public TooltipViewInfo(TooltipViewInfo a_info)
        {
            m_description = a_info.Description;
            m_parent = a_info.Parent;
            m_displayCorner = a_info.DisplayCorner;
            m_pivotLocation = a_info.PivotLocation;
            ViewName = a_info.ViewName;
        }

        public void SetDescription(LocalizationText a_text)
        {
            m_description = a_text;
        }
    }
}
