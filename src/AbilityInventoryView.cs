/*
 * Builds a Unity ability inventory screen with one entry for the active pet, if it has an ability,
 * and one for each awakened hero. Each entry is a list panel plus a grid button, created by
 * coroutines and recorded in shared lists. Start subscribes to hero-awaken, ability ready/complete
 * and active-pet-change events, then builds the view, and OnDestroy unsubscribes. A PlayerPrefs
 * value picks list or grid mode. The reset button is enabled while any hero or pet ability is on
 * cooldown, and confirming in a modal popup spends gems and resets hero cooldowns.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platform;
using Platform.Utility;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public class AbilityInventoryView : MonoBehaviour
{
    /// <summary>
    /// Stored under the "AbilityListView" PlayerPrefs key; a missing key reads as list mode.
    /// </summary>
    private const int LIST_DISPLAY_MODE = 0;

    /// <summary>
    /// Written when the view toggle is on, so toggle on means grid.
    /// </summary>
    private const int GRID_DISPLAY_MODE = 1;

    /// <summary>
    /// Pairs one entry's list panel with its grid button. Exactly one of Hero or Pet is set, and
    /// Index holds that object's HeroIndex or PetIndex for sorting.
    /// </summary>
    class AbilityDisplayData
    {
        public long Index { get; set; }
        public HeroInstance Hero { get; set; }
        public PetInstance Pet { get; set; }
        public AbilityPanel AbilityInfo { get; set; }
        public AbilityButton AbilityButtonView { get; set; }
    }

    [SerializeField] private Toggle m_listGridViewToggle;
    [SerializeField] protected Toggle m_abilityTab;
    [SerializeField] protected VerticalLayoutGroup m_abilityGridContainer;
    [SerializeField] protected AbilityGridView m_abilityGridView;
    [SerializeField] protected ScrollRect m_abilityGridViewScrollRect;
    [SerializeField] protected ScrollRect m_abilityListViewScrollRect;
    [SerializeField] protected Transform m_abilityListViewContainer;
    [SerializeField] protected Button m_listResetButton;

    [SerializeField] 
    [TemplateIDField(typeof(GameObject), "Ability List Prefab", "")]
    protected int m_abilityListPrefabID;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Ability Button Prefab", "Ability Button Prefab for List & Grid View")]
    protected int m_abilityButtonPrefabID;

    /// <summary>
    /// Static, so it is shared by every instance and outlives this component. It is set by the
    /// asynchronous load callback, and later views reuse it without loading again.
    /// </summary>
    private static GameObject m_cachedAbilityListPrefab;

    /// <summary>
    /// Filled by creation coroutines a frame or more after Initialize starts them, so its count can
    /// lag behind the displays requested.
    /// </summary>
    private List<AbilityDisplayData> m_abilityDisplays = new List<AbilityDisplayData>();
    private List<AbilityPanel> m_abilityPanels = new List<AbilityPanel>();
    /// <summary>
    /// Fetched from AssetCacher once, on first need, and used for both panels and grid buttons.
    /// </summary>
    private GameObject m_abilityButtonPrefabCache;

    public bool isOn
    {
        get { return m_abilityTab.isOn; }
        set { m_abilityTab.isOn = value; }
    }

    void Start()
    {
        RegisterEvents();
        Initialize();
    }

    void OnDestroy()
    {
        UnregisterEvents();
    }

    public void EnableAbilityDisplay(bool a_val)
    {
        gameObject.SetActive(a_val);
    }

    public void CancelGridViewEdit()
    {
        m_abilityGridView.IsEditing = false;
    }

    public void ResetScrollRectPosition()
    {
        m_abilityListViewScrollRect.verticalNormalizedPosition = 1f;
    }

    public void AbilityTabValueChangedHandler(bool a_on)
    {
        gameObject.SetActive(a_on);
        // Example: with one display and zero total stars the toggle stays hidden even while the
        // tab is on.
        m_listGridViewToggle.gameObject.SetActive(a_on && (m_abilityDisplays.Count > 1 || (long)GlobalStats.TotalStars > 0));
    }

    public void OnResetAllAbilitiesClicked()
    {
        Canvas canvas = GetComponentInParent<Canvas>();  
        RefreshPopupControl refreshControl = RefreshPopupControl.Create(canvas);
        // Create can return null, in which case no modal event is posted and nothing is shown.
        if (refreshControl != null)
        {
            // MODAL_POPUP is posted before showing. Both the confirm path and the cancel path call
            // ModalPopupClosed to pair it.
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
            RefreshPopupControl.RefreshArgs args = new RefreshPopupControl.RefreshArgs()
            {
                m_confirmText = MonoSingleton<GameClient>.Instance.ClientConstants.m_resetAllAbilitiesForGemsText,
                GetCost = GetResetAllAbilitiesGemCost,
                OnConfirm = OnConfirmResetAllAbilities,
                m_overrideCaption = MonoSingleton<GameClient>.Instance.ClientConstants.m_resetAllAbilitiesForGemsBtnText
            };
            
            refreshControl.Show(args, OnModalCancelled);
        }
    }

    /// <summary>
    /// Passed as a delegate, so the cost is read when the popup asks for it, not when it is opened.
    /// </summary>
    private long GetResetAllAbilitiesGemCost()
    {
        return GlobalStats.ResetAllAbilitiesCost.Value;
    }

    private void OnConfirmResetAllAbilities(long a_cost)
    {
        if(Game.instance == null || Game.instance.StateMachine == null)
        {
            return;
        }

        // The modal is closed before the affordability check, so a failed purchase still leaves
        // the popup state closed.
        Game.instance.ModalPopupClosed();
            
        if(!MonoSingleton<GameClient>.Instance.Gems.CanAfford(a_cost))
        {
            Game.PlayGenericErrorSound();
            return;
        }

        // Gems are spent only after CanAfford passes, and the reset follows the spend.
        MonoSingleton<GameClient>.Instance.SpendGem(a_cost, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Consume, 
            "Reset All Cooldowns", GameClient.GameItemType.RESET_ALL_COOLDOWNS));
        MonoSingleton<GameClient>.Instance.ResetHeroCooldowns();
    }

    private void OnModalCancelled()
    {
        if (Game.instance == null || Game.instance.StateMachine == null)
        {
            return;
        }

        Game.instance.ModalPopupClosed();
    }

    void HeroAwakenedHandler(HeroInstance a_hero)
    {
        // Runs as a coroutine so the awaken event returns at once.
        Runnable.Run(HeroAwakenedHandlerCR(a_hero), "HeroAwakenedHandlerCR");
    }

    private IEnumerator HeroAwakenedHandlerCR(HeroInstance a_hero)
    {
        // Waits one frame, then runs creation to completion so the new entry is in
        // m_abilityDisplays before sorting. Sorting still runs if creation exits early.
        yield return null;
        yield return Runnable.Run(CreateAbilityInfoView(a_hero), "HeroAwakenedHandlerCR - CreateAbilityInfoView");
        SortAbilityList();
    }

    void Clear()
    {
        // Grid buttons are cleared through the grid view. Panels are destroyed here because this
        // class instantiated and tracked them.
        m_abilityGridView.ClearItems();

        m_abilityDisplays.Clear();      
        foreach (AbilityPanel panel in m_abilityPanels)
        {
            Destroy(panel.gameObject);
        }

        m_abilityPanels.Clear();
    }

    public void Initialize()
    {
        // Rebuilds from scratch. Creation is only started here, so num_ability_displays counts
        // requested entries, not finished ones. This path does not sort, so list order follows
        // coroutine completion.
        Clear();
        m_abilityGridView.Initialize();

        int num_ability_displays = 0;
        Runnable.Run(InitResetButton(), "Init - ResetButton");

        PetInstance activePet = Game.instance.CurrentPet;
        if (activePet != null && activePet.HeroAbility != null)
        {
            Runnable.Run(CreateAbilityInfoView(Game.instance.CurrentPet), "Init - CreateAbilityInfoView");
            ++num_ability_displays;
        }

        foreach (KeyValuePair<int, HeroInstance> pair in MonoSingleton<GameClient>.Instance.HeroDataInstances)
        {
            HeroInstance hero = pair.Value;
            if (hero.IsAwakened)
            {
                Runnable.Run(CreateAbilityInfoView(hero), "Init - CreateAbilityInfoView");
                ++num_ability_displays;
            }
        }

        if (num_ability_displays > 0)
        {
            // The toggle appears only if this view is active in the hierarchy, and its state is
            // set to match the stored mode.
            m_listGridViewToggle.gameObject.SetActive(gameObject.activeInHierarchy);
            m_listGridViewToggle.isOn = !IsListMode();
        }
        else
        {
            m_listGridViewToggle.gameObject.SetActive(false);
        }

        // The template argument is not read by UpdateResetButtonState, so null is fine.
        UpdateResetButtonState(null);
    }

    void OnPetChangedHandler(PetInstance a_pet)
    {
        // A pet change rebuilds every entry, hero panels included.
        Initialize();
    }

    public void AbilityViewToggleHandler(bool a_on)
    {
        CancelGridViewEdit();
        // The choice is saved immediately so it survives restarts.
        PlayerPrefs.SetInt("AbilityListView", a_on ? GRID_DISPLAY_MODE : LIST_DISPLAY_MODE);
        PlayerPrefs.Save();
        // The list scroll view and the grid container are shown exclusively.
        m_abilityListViewScrollRect.gameObject.SetActive(!a_on);
        m_abilityGridContainer.gameObject.SetActive(a_on);
    }

    private bool IsListMode()
    {
        return LIST_DISPLAY_MODE == PlayerPrefs.GetInt("AbilityListView", LIST_DISPLAY_MODE);
    }

    /// <summary>
    /// Pets sort before heroes, and entries of the same kind sort by ascending Index. Example: pet
    /// 3, hero 2, hero 0 sorts to pet 3, hero 0, hero 2.
    /// </summary>
    private int CompareAbilityDisplayData(AbilityDisplayData a, AbilityDisplayData b)
    {
        if(a.Pet == null && b.Pet == null)
        {
            return a.Index.CompareTo(b.Index);
        }
        else if (a.Pet != null && b.Pet != null)
        {
            return a.Index.CompareTo(b.Index);
        }
        else if(a.Pet != null )
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    private void SortAbilityList()
    {
        // When m_listResetButton is assigned, numbering starts at 1, so sibling index 0 is not
        // given to any panel. Only panels in m_abilityDisplays are moved.
        int index = (m_listResetButton == null) ? 0 : 1;
        m_abilityDisplays.Sort(CompareAbilityDisplayData);

        foreach (AbilityDisplayData data in m_abilityDisplays)
        {
            data.AbilityInfo.transform.SetSiblingIndex(index++);
        }
    }

    private void AbilityListPrefabLoaded(object a_object)
    {
        // The as-cast yields null for a non-GameObject result. The error is logged, and creators
        // waiting on the field keep waiting.
        m_cachedAbilityListPrefab = a_object as GameObject;
        if(m_cachedAbilityListPrefab == null)
        {
            Logger.LogError("AbilityInventoryView", "m_cachedAbilityListPrefab is null");
        }
    }

    private IEnumerator InitResetButton()
    {
        // Deferred one frame before adding the grid reset button.
        yield return null;
        m_abilityGridView.AddResetButton();
    }

    private IEnumerator CreateAbilityInfoView(HeroInstance a_hero)
    {  
        // Yields once first. Every coroutine started in the same Initialize then sees a null
        // prefab and may start its own load, and all of them wait on the shared static field.
        yield return null;

        if (m_cachedAbilityListPrefab == null)
        {
            Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(m_abilityListPrefabID, AbilityListPrefabLoaded), "AsyncLoad - abilityListPrefabID");
        }

        // Polls once per frame, with no limit, until the load callback stores the prefab.
        while(m_cachedAbilityListPrefab == null)
        {
            yield return null;
        }

        GameObject inst = GameObject.Instantiate(m_cachedAbilityListPrefab);
        if (inst == null)
        {
            Logger.LogError("AbilityDisplayUI", "OnScreenCreate() - Failed to instantiate Ability Panel Prefab (" + m_abilityListPrefabID + ")");
            yield break;
        }

        AbilityPanel abilityPanel = inst.GetComponent<AbilityPanel>();
        if(abilityPanel == null)
        {
            Logger.LogError("AbilityDisplayUI", "OnScreenCreate() - Ability Panel Prefab doesnt have an ability Panel attached (" + m_abilityListPrefabID + ")");
            yield break;
        }

        if(m_abilityButtonPrefabCache == null)
        {
            m_abilityButtonPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_abilityButtonPrefabID, 1, AssetCacher.FlushMethod.Remove);
        }

        // The panel also receives the button prefab.
        abilityPanel.Init(a_hero, m_abilityButtonPrefabCache);

        // A separate button is instantiated for the grid view, apart from anything the panel
        // builds.
        GameObject abilityButtonGO = GameObject.Instantiate(m_abilityButtonPrefabCache);
        AbilityButton abilityButton = abilityButtonGO.GetComponent<AbilityButton>();
        if (abilityButton == null)
        {
            Logger.LogError("AbilityDisplayUI", "OnScreenCreate() - Failed to instantiate Ability Button Prefab");
            yield break;
        }

        abilityButton.Initialize(a_hero, null);

        // Pet stays null, which is what makes CompareAbilityDisplayData treat this entry as a
        // hero.
        AbilityDisplayData data = new AbilityDisplayData() 
        { 
            Index = a_hero.HeroIndex, 
            Hero = a_hero,
            AbilityInfo = abilityPanel,
            AbilityButtonView = abilityButton
        };
        
        m_abilityDisplays.Add(data);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position.
        abilityPanel.transform.SetParent(m_abilityListViewContainer, false);
        m_abilityPanels.Add(abilityPanel);
        // The entry is registered in all three places only after every check has passed. An early
        // exit leaves the panel instance untracked.
        m_abilityGridView.AddGridButton(abilityButton);
    }

    /// <summary>
    /// Mirrors the hero version. It differs only in the Init and Initialize overloads, setting Pet,
    /// and taking Index from PetIndex.
    /// </summary>
    private IEnumerator CreateAbilityInfoView(PetInstance a_pet)
    {
        yield return null;

        if (m_cachedAbilityListPrefab == null)
        {
            Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<GameObject>(m_abilityListPrefabID, AbilityListPrefabLoaded), "AsyncLoad - abilityListPrefabID");
        }

        while (m_cachedAbilityListPrefab == null)
        {
            yield return null;
        }

        GameObject inst = GameObject.Instantiate(m_cachedAbilityListPrefab);
        if (inst == null)
        {
            Logger.LogError("AbilityDisplayUI", "OnScreenCreate() - Failed to instantiate Ability Panel Prefab (" + m_abilityListPrefabID + ")");
            yield break;
        }

        AbilityPanel abilityPanel = inst.GetComponent<AbilityPanel>();
        if (abilityPanel == null)
        {
            Logger.LogError("AbilityDisplayUI", "OnScreenCreate() - Ability Panel Prefab doesnt have an ability Panel attached (" + m_abilityListPrefabID + ")");
            yield break;
        }

        if (m_abilityButtonPrefabCache == null)
        {
            m_abilityButtonPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_abilityButtonPrefabID, 1, AssetCacher.FlushMethod.Remove);
        }

        abilityPanel.Init(a_pet, m_abilityButtonPrefabCache);


        GameObject abilityButtonGO = GameObject.Instantiate(m_abilityButtonPrefabCache);
        AbilityButton abilityButton = abilityButtonGO.GetComponent<AbilityButton>();
        if (abilityButton == null)
        {
            Logger.LogError("AbilityDisplayUI", "OnScreenCreate() - Failed to instantiate Ability Button Prefab");
            yield break;
        }

        abilityButton.Initialize(a_pet, null);

        AbilityDisplayData data = new AbilityDisplayData()
        {
            Index = a_pet.PetIndex,
            Pet = a_pet,
            AbilityInfo = abilityPanel,
            AbilityButtonView = abilityButton
        };

        m_abilityDisplays.Add(data);
        abilityPanel.transform.SetParent(m_abilityListViewContainer, false);
        m_abilityPanels.Add(abilityPanel);
        m_abilityGridView.AddGridButton(abilityButton);
    }

    private void UpdateResetButtonState(HeroAbilityTemplate a_template)
    {
        // Checks heroes first, then scans pets only when no hero ability is on cooldown.
        List<HeroInstance> heroData = Game.instance.HeroProgressionData.HeroInstances;
        bool cooldown = (heroData.Find(h => h.HeroAbility.IsOnCooldown) != null);

        if(!cooldown)
        {
            PetInstance activePet = Game.instance.CurrentPet;
            List<ItemAsset> abilityItems = InventoryManager.GetSpellCatalogue(SpellTab.Pet);
            foreach (ItemAsset asset in abilityItems)
            {
                PetAsset petAsset = asset as PetAsset;
                // Assets that are not PetAsset, and pets without an ability TID, are skipped.
                if (petAsset != null && !tid.IsNull(petAsset.AbilityPrefabTID))
                {
                    // The active pet is matched by comparing its ability TID to the asset's prefab
                    // TID cast to ulong. Its live ability is read, and continue skips building a
                    // temporary copy.
                    if (activePet != null && activePet.HeroAbility != null && activePet.HeroAbility.AbilityTID == (ulong)petAsset.AbilityPrefabTID)
                    {
                        if (activePet.HeroAbility != null)
                        {
                            cooldown |= activePet.HeroAbility.IsOnCooldown;
                        }

                        continue;
                    }

                    // For every other catalogued pet, a throwaway PetInstance is built from the
                    // asset just to read its ability's cooldown flag.
                    PetInstance pet = new PetInstance();
                    pet.InitWithPet(petAsset);
                    pet.InitPetHeroAbility();
                    if (pet.HeroAbility != null)
                    {
                        cooldown |= pet.HeroAbility.IsOnCooldown;
                    }
                }
            }
        }

        if(m_listResetButton != null)
        {
            // The reset is only clickable while something is on cooldown.
            m_listResetButton.interactable = cooldown;
        }

        // The grid view's reset button gets the same state.
        m_abilityGridView.SetResetButtonState(cooldown);
    }

    /// <summary>
    /// Pet events are attached only to the pet active at this call. A later pet change runs
    /// Initialize, which does not subscribe to the new pet.
    /// </summary>
    void RegisterEvents()
    {
        if(GameClient.HasInstance)
        {
            foreach(KeyValuePair<int, HeroInstance> heroData in MonoSingleton<GameClient>.Instance.HeroDataInstances)
            {
                HeroInstance hero = heroData.Value;
                hero.OnAwakenHeroEvent += HeroAwakenedHandler;
                // Both ready and complete events re-evaluate the reset button state, so it tracks
                // cooldowns starting and ending.
                hero.HeroAbility.OnAbilityReadyEvent += UpdateResetButtonState;
                hero.HeroAbility.OnAbilityCompleteEvent += UpdateResetButtonState;
            }
        }

        if(Game.instance != null)
        {
            PetInstance activePet = Game.instance.CurrentPet;
            if(activePet != null && activePet.HeroAbility != null)
            {
                activePet.HeroAbility.OnAbilityReadyEvent += UpdateResetButtonState;
                activePet.HeroAbility.OnAbilityCompleteEvent += UpdateResetButtonState;
            }            
            Game.instance.OnActivePetChanged += OnPetChangedHandler;
        }       
    }

    /// <summary>
    /// Detaches the handlers that RegisterEvents attached, guarded by the same instance checks.
    /// </summary>
    void UnregisterEvents()
    {
        if (GameClient.HasInstance)
        {
            foreach (KeyValuePair<int, HeroInstance> heroData in MonoSingleton<GameClient>.Instance.HeroDataInstances)
            {
                HeroInstance hero = heroData.Value;
                hero.OnAwakenHeroEvent -= HeroAwakenedHandler;
                hero.HeroAbility.OnAbilityReadyEvent -= UpdateResetButtonState;
                hero.HeroAbility.OnAbilityCompleteEvent -= UpdateResetButtonState;
            }
        }

        if (Game.instance != null)
        {
            PetInstance activePet = Game.instance.CurrentPet;
            if (activePet != null && activePet.HeroAbility != null)
            {
                activePet.HeroAbility.OnAbilityReadyEvent -= UpdateResetButtonState;
                activePet.HeroAbility.OnAbilityCompleteEvent -= UpdateResetButtonState;
            }
            Game.instance.OnActivePetChanged -= OnPetChangedHandler;
        }
    }
}
