/*
 * Runs one modal window for inspecting heroes. A scroller across the top holds display cards for
 * every unlocked hero, and the selected hero's ability, hidden-talent and talent panels sit below
 * it. DisplayHeroInspection creates the window once, parents it to the UI canvas, sets the hero
 * and posts the modal popup event. Start then builds the card list with the scroller starting at
 * that hero. Scrolling to another card swaps the hero and redraws the panels, reusing pooled
 * talent views. Closing by button or device back plays a sound, reports the modal closed and
 * destroys the window.
 */
using System.Collections.Generic;
using Platform.Utility;
using UnityEngine;

public class HeroInspectionView : MonoBehaviour
{
    /// <summary>
    /// Template ID of the window prefab given to AssetFactory when the window is first created.
    /// </summary>
    private const int HERO_INSPECT_UI_TID =219344842;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Hero Card Prefab", "Hero Display Card for top scroll rect")]
    protected int m_heroDisplayCardPrefabID = 0;
    [SerializeField] protected Transform m_heroCardListContainer = null;

    [SerializeField] protected Transform m_inspectionLayoutContainer = null;
    [SerializeField] protected IndexedScroller m_IndexScroller = null;//top  card listing

    [SerializeField] protected HeroInspectionAbilityView m_abilityInspection = null;
    [SerializeField] protected HeroInspectionPassiveView m_passiveInspection = null;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Talent Inspection Prefab", "Prefab to instantiate for talent details")]
    protected int m_heroInspectTalentPrefabID = 0;
    private GameObject m_heroInspectTalentPrefabCache;
    /// <summary>
    /// Loads the talent prefab from AssetCacher on first use and reuses the cached reference
    /// afterwards. It is fetched again only while the cache is null.
    /// </summary>
    private GameObject HeroInspectTalentPrefab
    {
        get
        {
            if(m_heroInspectTalentPrefabCache == null)
            {
                m_heroInspectTalentPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_heroInspectTalentPrefabID);
            }

            return m_heroInspectTalentPrefabCache;
        }
    }


    private GameObject m_heroDisplayCardPrefabCache;
    /// <summary>
    /// Same lazy caching as the talent prefab, for the hero card prefab.
    /// </summary>
    private GameObject HeroDisplayCardPrefab
    {
        get
        {
            if(m_heroDisplayCardPrefabCache == null)
            {
                m_heroDisplayCardPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_heroDisplayCardPrefabID);
            }

            return m_heroDisplayCardPrefabCache;
        }
    }

    /// <summary>
    /// Shared by DisplayHeroInspection so repeated calls reuse one window; OnDestroy clears it so
    /// the next call builds a new one.
    /// </summary>
    private static HeroInspectionView m_instance = null;

    private List<HeroDisplayCard> m_heroDisplayCards = new List<HeroDisplayCard>();
    /// <summary>
    /// Pool of talent views indexed by talent order. It only grows, and views beyond the current
    /// hero's talent count are hidden.
    /// </summary>
    private List<HeroInspectionTalentView> m_talentInspections = new List<HeroInspectionTalentView>();
    private HeroInstance m_hero;

    private HeroInstance Hero
    {
        get { return m_hero; }
        set
        {
            // Assigning the hero already shown does nothing, so the panels are redrawn only on an
            // actual change.
            if (m_hero == value)
            {
                return;
            }

            m_hero = value;

            DisplayHeroTalents();
        }
    }

    public static HeroInspectionView DisplayHeroInspection(HeroInstance a_hero)
    {
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<HeroInspectionView>(HERO_INSPECT_UI_TID);
            // On failure the error is logged and null is returned, so callers must handle a
            // missing window.
            if (m_instance == null)
            {
                Platform.Logging.Logger.LogError("ExpandedHero", "Unable to create ExpandedHero window using prefab path - " + HERO_INSPECT_UI_TID);
                return null;
            }

            RectTransform rectTransform = m_instance.GetComponent<RectTransform>();
            EverUIUtils.SetParent(rectTransform, Game.instance.uiManager.Canvas.transform);
        }

        // Setting the hero must happen before Start runs on a new window, because BuildHeroList
        // uses m_hero.HeroIndex as the scroller's starting index.
        m_instance.Hero = a_hero;
		Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);

        return m_instance;
    }

    void Start()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            // The back-button handler is registered only when a GameClient exists, matching the
            // check in OnDestroy.
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, DeviceBackButtonHandler);
        }
        
        BuildHeroList();
    }

    void OnDestroy()
    {
        m_instance = null;
        if (MonoSingleton<GameClient>.HasInstance)//null check for unit tests
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, DeviceBackButtonHandler);
        }
    }
    
    void DeviceBackButtonHandler(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Flags the back-button data as handled when it is present; the window closes either way.
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        CloseExpandedHero();
    }

    public void ScrollIndexChangedHandler(int a_heroindex)
    {
        // Clamps the scroller index into the card list. For example, with 5 cards, 7 becomes 4 and
        // -1 becomes 0.
        a_heroindex = Mathf.Clamp(a_heroindex, 0, m_heroDisplayCards.Count - 1);
        HeroDisplayCard heroCard = m_heroDisplayCards[a_heroindex];
        Hero = heroCard.Hero;
    }

    protected void DisplayHeroTalents()
    {
        if (m_hero == null)
        {
            return;
        }

        m_abilityInspection.Display(m_hero);

        m_passiveInspection.Display(m_hero);

        // Counts the views filled so far and doubles as the index into the pool.
        int inspectorTalentViewCount = 0;

        foreach (HeroTalentInstance talent in Hero.HeroTalents)
        {
            // A null entry in the list is skipped without advancing the counter.
            HeroTalentInstance cachedTalent = talent;
            if (cachedTalent == null)
            {
                continue;
            }

            //get prefab instance
            HeroInspectionTalentView talentDetailsView = null;
            // Reuses the pooled view at this index when one exists; otherwise it instantiates one,
            // adds it to the pool and parents it to the layout container without keeping world
            // position. For example, with 3 pooled views and 5 talents, views 0 to 2 are reused
            // and 2 are created.
            if(inspectorTalentViewCount >= m_talentInspections.Count)
            {
                GameObject heroInspectTalentInstance = GameObject.Instantiate(HeroInspectTalentPrefab);
                talentDetailsView = heroInspectTalentInstance.GetComponent<HeroInspectionTalentView>();
                m_talentInspections.Add(talentDetailsView);
                
                talentDetailsView.transform.SetParent(m_inspectionLayoutContainer, false);
            }
            else
            {
                talentDetailsView = m_talentInspections[inspectorTalentViewCount];
            }

            talentDetailsView.DisplayTalent(talent);

            inspectorTalentViewCount++;
        }

        // Hides pooled views left over from a hero with more talents. Reused views are reactivated
        // by DisplayTalent.
        for (int i = inspectorTalentViewCount; i < m_talentInspections.Count; i++)
        {
            m_talentInspections[i].gameObject.SetActive(false);
        }
    }

    public void CloseExpandedHero()
    {
        Game.PlaySoundByName("Generic_PaperClose");
        // Reports the modal closed before destroying the window. OnDestroy then clears the static
        // instance and unregisters the back-button handler.
        Game.instance.ModalPopupClosed(false);
        Destroy(this.gameObject);
    }

    private void BuildHeroList()
    {
        List<Transform> indexScrollerCardList = new List<Transform>();

        foreach (HeroInstance heroInstance in MonoSingleton<GameClient>.Instance.HeroDataInstances.Values)
        {
            // Locked heroes get no card, so each card's list position, which
            // ScrollIndexChangedHandler uses, counts only unlocked heroes.
            if (!heroInstance.IsUnlocked)
            {
                continue;
            }
            
            GameObject heroCard = GameObject.Instantiate(HeroDisplayCardPrefab);
            HeroDisplayCard cardDetails = heroCard.GetComponent<HeroDisplayCard>();
            // An instance without a HeroDisplayCard is left out of both the card list and the
            // scroller.
            if (cardDetails == null)
            {
                continue;
            }

            cardDetails.Initialize(heroInstance);
            m_heroDisplayCards.Add(cardDetails);

            Transform indexScrollerTransform = cardDetails.transform;
            indexScrollerTransform.SetParent(m_heroCardListContainer, false);
            indexScrollerCardList.Add(indexScrollerTransform);
        }

        // The scroller starts at the selected hero's HeroIndex, and the change handler is attached
        // only after Init.
        m_IndexScroller.Init(indexScrollerCardList, (int)m_hero.HeroIndex);
        m_IndexScroller.m_OnChangeEvent = new IndexedScroller.ChangeEvent(ScrollIndexChangedHandler);
    }
}
