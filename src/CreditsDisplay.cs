/*
 * Shows a scrolling credits screen. Start builds one row per logo, section heading and contributor
 * from m_creditsData, then Init places the list below the viewport. Update then moves the list up
 * at m_ScrollRate units per second. When the full list has passed and m_RestartDelay has elapsed,
 * Reset moves it back to the start and raises m_OnCreditsComplete, so the scroll loops and the
 * event fires once per pass. Create keeps a single static instance, which is cleared again in
 * OnDestroy.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CreditsDisplay : MonoBehaviour
{
    /// <summary>
    /// Template IDs: one for the row prefab cached in Start, one for the panel instantiated in
    /// Create.
    /// </summary>
    public const int CREDITS_ENTRY_TID = 51836605;
    public const int CREDITS_UI_TID = 2114943727;

    [SerializeField]
    private Button m_exitButton;

    [SerializeField]
    private GameObject m_ListPanel;

    [SerializeField]
    private Sprite m_GameLogo;

    [SerializeField]
    private float m_ScrollRate;
    [SerializeField]
    private float m_RestartDelay;

    [SerializeField]
    protected UnityEvent m_OnCreditsComplete;

    [SerializeField]
    private CreditsContent m_creditsData;

    /// <summary>
    /// Y position the list is put back to by Init and by Reset.
    /// </summary>
    private float m_contentStartingY;

    private RectTransform m_contentTransform;
    private RectTransform m_parentTransform;

    private float m_contentHeight;
	/// <summary>
	/// Seconds since Init or the last Reset.
	/// </summary>
	private float m_dt;
    private float m_completeTime;

    private bool m_IsInitilized = false;

    protected static CreditsDisplay m_instance;

    private GameObject m_creditsEntryPrefabCache;

    void Start ()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent (
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        //Get a refrence to the prefab
        m_creditsEntryPrefabCache = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject> (CreditsDisplay.CREDITS_ENTRY_TID, 1, AssetCacher.FlushMethod.Remove);

        // BuildCredits needs the prefab cached on the line before. Init comes last, because it
        // reads the list's size after the rows are added.
        BuildCredits ();
        Init ();
    }

    private void OnBackButton (EventParticipant a_participant, ClickerEvents a_event)
    {
        // The back-button event may carry no BackButtonEventData. When present it is marked
        // complete before this panel closes.
        if (a_participant.GetDataByType<BackButtonEventData> () != null) {
            a_participant.GetDataByType<BackButtonEventData> ().Complete = true;
        }

        OnClickExit ();
    }

    void Update ()
    {
        if (m_IsInitilized) {
            m_dt += Time.deltaTime;
            
            // Recomputed every frame, so a change in the list's or the viewport's height after
            // Init changes the loop length.
            m_contentHeight = m_contentTransform.rect.height + m_parentTransform.rect.height;
            m_completeTime = m_contentHeight / m_ScrollRate;

            m_contentTransform.anchoredPosition = new Vector2 (m_contentTransform.anchoredPosition.x, 
                    m_contentTransform.anchoredPosition.y + m_ScrollRate * Time.deltaTime);

			
            // Example: a list 900 high plus a viewport 600 high at a rate of 100 takes 15 s. With
            // a restart delay of 2 it resets after just over 17 s.
            if (m_dt > m_completeTime + m_RestartDelay) {
                Reset ();
            }
        }
    }

    private void Init ()
    {
        m_contentTransform = m_ListPanel.GetComponent<RectTransform> ();
        m_parentTransform = m_ListPanel.transform.parent.GetComponent<RectTransform> ();

        // Starts the list one viewport height below the viewport's anchored Y.
        m_contentStartingY = m_parentTransform.anchoredPosition.y - m_parentTransform.rect.height;
        m_contentHeight = m_contentTransform.rect.height + m_parentTransform.rect.height;

        m_completeTime = m_contentHeight / m_ScrollRate;
        m_contentTransform.anchoredPosition = new Vector2 (m_contentTransform.anchoredPosition.x, m_contentStartingY);
		
        m_IsInitilized = true;
    }

    void OnEnable ()
    {
        m_exitButton.onClick.AddListener (OnClickExit);	
    }

    void OnDisable ()
    {
        m_exitButton.onClick.RemoveListener (OnClickExit);	
    }

    void OnDestroy ()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance) {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent (
                ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        // Clears the static instance so the next Create instantiates a new panel.
        if (m_instance != null) {
            m_instance = null;
        }
    }

    public static void Create (Transform parent)
    {
        // if it hadn't existed before then make it; if it has then show it
        if (m_instance == null) {
            // The first call instantiates the panel. Later calls reuse and show the existing one.
            // Either way it is reparented to the given parent.
            m_instance = AssetFactory.Instance ().InstantiateComponent<CreditsDisplay> (CreditsDisplay.CREDITS_UI_TID);
        } 
        else {
            m_instance.Show ();
        }
		
        // attach it's transform to the parent gameobject
        EverUIUtils.SetParent (m_instance.GetComponent<RectTransform> (), parent, -1, true);
    }

    public static void Destroy ()
    {
        if (m_instance != null) {
            Destroy (m_instance.gameObject);
        }
    }

    public void Show ()
    {
        if (!this.gameObject.activeInHierarchy) {
            this.gameObject.SetActive (true);
        }
    }

    public void Hide ()
    {
        if (this.gameObject.activeInHierarchy) {
            this.gameObject.SetActive (false);
        }
    }

    public void OnClickExit ()
    {
        // Destroys the panel rather than hiding it, so OnDestroy unregisters the back-button
        // handler and clears the static instance.
        Destroy (gameObject);
    }

    protected void Reset ()
    {
        // Returns the list to its start position, restarts the timer and notifies listeners that a
        // pass has finished.
        m_contentTransform.anchoredPosition = new Vector2 (m_contentTransform.anchoredPosition.x, m_contentStartingY);

        m_dt = 0;

        if (m_OnCreditsComplete != null)
            m_OnCreditsComplete.Invoke ();
    }

    void CreateHeadingPanel (string a_heading)
    {
        // Each row is a new copy of the cached prefab added to the end of the list panel. The
        // heading, name and image helpers differ only in the setter they call.
        GameObject obj = Instantiate (m_creditsEntryPrefabCache);
        CreditDisplayPanel credits = obj.GetComponent<CreditDisplayPanel> ();

        EverUIUtils.SetParent (credits.GetComponent<RectTransform> (), m_ListPanel.transform, -1, true);
        credits.SetHeading (a_heading);
    }

    void CreateNamePanel (string a_nameandtitle)
    {
        GameObject obj = Instantiate (m_creditsEntryPrefabCache);
        CreditDisplayPanel credits = obj.GetComponent<CreditDisplayPanel> ();

        EverUIUtils.SetParent (credits.GetComponent<RectTransform> (), m_ListPanel.transform, -1, true);
        credits.SetContributor (a_nameandtitle);
    }

    void CreateImagePanel (Sprite a_src)
    {
        GameObject obj = Instantiate (m_creditsEntryPrefabCache);
        CreditDisplayPanel credits = obj.GetComponent<CreditDisplayPanel> ();

        EverUIUtils.SetParent (credits.GetComponent<RectTransform> (), m_ListPanel.transform, -1, true);
        credits.SetImage (a_src);
    }

    void BuildCredits ()
    {
        // The logo row, when set, always comes first.
        if (m_GameLogo != null) {
            CreateImagePanel (m_GameLogo);
        }

        foreach (CreditsSection section in m_creditsData.Sections) {
            string heading = section.Heading;
            CreateHeadingPanel (heading);

            foreach (Contributor entry in section.Entries) {
                string name;
                // A title of exactly one space means no title, and the row shows the name alone.
                // Otherwise it is "name - title", e.g. "Ann - Art".
                if (string.Compare (entry.Title, " ") == 0) {
                    name = entry.Name;
                } 
                else {
                    name = entry.Name + " - " + entry.Title;
                }
                CreateNamePanel (name);
            }
        }      
    }   
}
