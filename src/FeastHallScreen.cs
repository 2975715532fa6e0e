/*
 * Runs the feast hall menu screen: it switches between five tabs (boost, upgrade, quest, relic,
 * cauldron), keeps scroll position and the ready-to-cast filter, and opens popups and other
 * screens. Each tab is backed by a serialized TabDisplayData subclass. The spell-card tabs fill
 * their card lists from pooled prefabs in a background runnable, and until that fill finishes they
 * put off showing and refreshing. OnScreenCreate must run first: it sets the static Instance,
 * starts the fills and selects the boost tab. Start registers the client events that refresh
 * whichever tab is active, and OnDestroy cancels pending fills and unregisters those events.
 */
using DarkTonic.MasterAudio;
using Platform;
using Platform.Logging;
using Platform.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Logger = Platform.Logging.Logger;

public class FeastHallScreen : UIScreen
{
    /// <summary>
    /// Tag passed to Logger.LogStatus, both by this screen and by the nested SpellTabDisplayData
    /// when a spell catalogue is empty.
    /// </summary>
    public static readonly string SUBSYSTEM = "FeastHallScreen";

    /// <summary>
    /// Template id passed to SimplePopup.Create when a hero quest is collected.
    /// </summary>
    public const int QUEST_COMPLETE_POPUP_TID = 361368725;

    /// <summary>
    /// Boost and quest share SpellTabDisplayData, relics add a lock check, and the cauldron tab
    /// uses the plain base class, whose Init and Update do nothing.
    /// </summary>
    [SerializeField] protected SpellTabDisplayData m_boostDisplayData;
    [SerializeField] protected UpgradeTabDisplayData m_upgradeDisplayData;
    [SerializeField] protected SpellTabDisplayData m_questDisplayData;
    [SerializeField] protected LockSpellTabDisplayData m_relicDisplayData;
    [SerializeField] protected TabDisplayData m_cauldronDisplayData;
    [SerializeField] protected CauldronView m_cauldronTab;
    [SerializeField] private FeastHallUpgradeView m_upgradeTab;

    /// <summary>
    /// One scroll rect is shared by every spell-card tab, so the boost and quest positions are
    /// saved on hide and restored on show.
    /// </summary>
    [SerializeField] protected ScrollRect m_spellCardRect;
    /// <summary>
    /// The empty-list widgets belong to the screen but are driven by
    /// SpellTabDisplayData.SetSpellListEmptyObject through its m_feastHall reference.
    /// </summary>
    [SerializeField] protected GameObject m_spellListEmptyObject;
    [SerializeField] protected Text m_spellListEmptyText;
    [SerializeField] protected Button m_GameScreenButton;
    [SerializeField] protected ItemBanner m_itemBanner;
    [SerializeField] protected FeastHallUpgradeBanner m_feastHallUpgradeBanner;
    [SerializeField] protected SimplePopup m_simplePopup;
    [SerializeField] protected GameObject m_halfScreenBlocker;
    [SerializeField] protected GameObject m_tabBlocker;

    /// <summary>
    /// m_legendaryHeroUnlockedText is the format template for the quest-complete popup, and the
    /// wings and essence texts are inserted into it as arguments.
    /// </summary>
    [SerializeField] protected LocalizationText m_legendaryHeroUnlockedText;
    [SerializeField] protected LocalizationText m_legendaryWingsUnlockedText;
    [SerializeField] protected LocalizationText m_essenceRewardedText;
    [SerializeField] protected LocalizationText m_enchantedHeroWeaponText;
    [SerializeField] protected LocalizationText m_notYetFoundTitle;
    [SerializeField] protected LocalizationText m_notYetFoundDescription;
    [SerializeField] protected LocalizationText m_maxCauldronLevelText;
    [SerializeField] protected LocalizationText m_maxCauldronLevelErrorText;
    [SerializeField] protected LocalizationText m_completeHeroQuestDescription;
    /// <summary>
    /// Shown only while the boost or quest tab is selected; the other tab handlers hide it.
    /// </summary>
    [SerializeField] protected GameObject m_readyToCastParent;
    [SerializeField] protected GameObject m_TabBackground;
    [SerializeField] protected Transform m_crossPromoParent;
    [SerializeField] protected Toggle m_readyToCastToggle;
    [SerializeField] protected BootsOfSpeedView m_bootsOfSpeedView;

    /// <summary>
    /// Set by each tab handler when its tab is selected and not cleared on deselect, so event
    /// handlers refresh the last selected tab. It stays null until OnScreenCreate selects the boost
    /// tab.
    /// </summary>
    private TabDisplayData m_activeTabDisplay;
    /// <summary>
    /// Created on first use in ShowRelicPopup and reused after that.
    /// </summary>
    private RelicPopupControl m_relicPopupControl;

    public CauldronView CauldronTab { get { return m_cauldronTab; } }
    public ItemBanner ItemBanner { get { return m_itemBanner; } }
    public LocalizationText EnchantedHeroWeaponText { get { return m_enchantedHeroWeaponText; } }
    public LocalizationText MaxCauldronLevelText { get { return m_maxCauldronLevelText; } }
    public LocalizationText MaxCauldronLevelErrorText { get { return m_maxCauldronLevelErrorText; } }
    public LocalizationText CompleteHeroQuestDescription { get { return m_completeHeroQuestDescription; } }

    /// <summary>
    /// Normalized scroll positions saved when the boost or quest tab is hidden; DelaySetScrollPos
    /// applies them one frame after the tab is shown again.
    /// </summary>
    private Vector2 m_previousBoostPos = Vector2.zero;
    private Vector2 m_previousQuestPos = Vector2.zero;

    /// <summary>
    /// Assigned in OnScreenCreate; OnDestroy clears it only if it still points at this screen, so a
    /// newer screen's value survives.
    /// </summary>
    public static FeastHallScreen Instance { get; protected set; }

    /// <summary>
    /// Mirrors the filter setting persisted on GameClient and is read by every spell tab's
    /// UpdateSpellCards to decide which cards stay visible.
    /// </summary>
    public bool FilterSpells { get; set; }

    private void Start()
    {
        // The return-to-game button stays disabled until OnTransitionComplete turns it back on.
        if (m_GameScreenButton.IsInteractable())
        {
            m_GameScreenButton.interactable = false;
        }

        // The event manager is reached through GameClient, so registration is skipped when no
        // GameClient exists; OnDestroy makes the same check before unregistering.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON, OnBackButton);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, OnUpdateSpellCards);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }

        FeastHall.m_instance.SetCameraInput(true);
        FeastHall.m_instance.SetCameraZoomStandard(45f);

        // The boots view starts disabled; QuestsTabSelectedHandler enables it only while the quest
        // tab is open.
        if (m_bootsOfSpeedView != null)
        {
            m_bootsOfSpeedView.SetEnabled(false);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // Stops any card-creation runnable still in progress so it does not keep requesting pooled
        // cards for a destroyed screen. The upgrade and cauldron data have no fill to cancel.
        m_boostDisplayData.CancelFill();
        m_questDisplayData.CancelFill();
        m_relicDisplayData.CancelFill();

        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON, OnBackButton);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, OnUpdateSpellCards);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // The close-popup notice is sent first, and the screen then acts only if the event carries
        // BackButtonEventData that is not yet Complete.
        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, a_participant);

        BackButtonEventData data = a_participant.GetDataByType<BackButtonEventData>();
        if (data != null && a_participant.GetDataByType<BackButtonEventData>().Complete == false)
        {
            // Complete is set before transitioning, so this method does not handle the same event
            // data twice.
            data.Complete = true;
            Instance.TransitionToGame(false);
        }
    }

    public override void OnScreenCreate(UIManager ui)
    {
        base.OnScreenCreate(ui);

        // Set before anything else here, because later calls may reach the screen through
        // Instance.
        Instance = this;

        EventManager.NotifyEventAll(ClickerEvents.EVENT_ON_ALL_OBJECTS_READY);

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_ENTER_FEASTHALL);

        // FilterSpells is assigned before the toggle, so any handler that compares the two sees
        // them already equal and does nothing.
        FilterSpells = MonoSingleton<GameClient>.Instance.GetFilterSpells();
        m_readyToCastToggle.isOn = FilterSpells;

        // The spell tabs each return their old cards to the pool and start a new asynchronous
        // fill. Upgrade and cauldron inherit the empty Init.
        m_boostDisplayData.Init();
        m_upgradeDisplayData.Init();
        m_questDisplayData.Init();
        m_relicDisplayData.Init();
        m_cauldronDisplayData.Init();

        // The boost tab is the default. Its fill has only just started, so Show records a deferred
        // request and the cards appear when the fill completes.
        BoostTabSelectedHandler(true);

        // One-shot: OnTransitionComplete unregisters itself after the first call.
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_TRANSITION_COMPLETE, OnTransitionComplete);

        // false snaps the lock state without playing the unlock animation; OnInventoryUpdated
        // later passes true.
        m_relicDisplayData.CheckLock(false);
        m_upgradeDisplayData.CheckLock(false);
    }

    private void OnTransitionComplete(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (m_GameScreenButton.IsInteractable() == false)
        {
            m_GameScreenButton.interactable = true;
        }

        // Cross-promo art is requested only when a parent is assigned and the promo manager
        // reports a non-empty active promo id.
        if (m_crossPromoParent != null)
        {
            var promoId = MonoSingleton<Platform.CrossPromo.PromoManager>.Instance.GetActivePromo();
            if (!string.IsNullOrEmpty(promoId))
            {
                MonoSingleton<Platform.CrossPromo.PromoManager>.Instance.GetMainArt(
                    promoId,
                    m_crossPromoParent
                );
            }
        }

        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_TRANSITION_COMPLETE, OnTransitionComplete);
    }

    /// <summary>
    /// Called through a 0.1 s timer set by OnQuestCollected; does nothing when no quest hero is
    /// focused.
    /// </summary>
    private void FocusOnHero()
    {
        HeroInstance questHero = FeastHall.m_instance.FocusQuestHero;

        if (questHero != null)
        {
            FeastHall.m_instance.TriggerHeroQuestAction(questHero, null);
        }
    }

    public void BoostTabSelectedHandler(bool a_on)
    {
        if (a_on)
        {
            // While the tab's fill is running, Show defers and IsShown stays false, so selecting
            // the tab again repeats this path until the cards exist.
            if (m_boostDisplayData.IsShown) return;
            if (!m_TabBackground.activeInHierarchy) m_TabBackground.SetActive(true);

            m_activeTabDisplay = m_boostDisplayData;
            m_boostDisplayData.Show();

            if (m_readyToCastParent != null)
            {
                m_readyToCastParent.SetActive(true);
            }

            // Returns early while filling; otherwise it shows or hides each card according to
            // FilterSpells.
            m_boostDisplayData.Update();

            // The saved position is applied one frame later, after cards activated by Update have
            // been laid out.
            StartCoroutine(DelaySetScrollPos(m_previousBoostPos));

            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_BOOST_TAB_OPENED);
        }
        else
        {
            // Saves the position before Hide, because Hide deactivates the cards and may reset the
            // scroll rect.
            m_previousBoostPos = m_spellCardRect.normalizedPosition;
            m_boostDisplayData.Hide();
        }
    }

    /// <summary>
    /// Has no IsShown guard, and it hides the shared tab background, which the spell-card tabs turn
    /// back on.
    /// </summary>
    public void UpgradesTabSelectedHandler(bool a_on)
    {
        if (a_on)
        {
            if (m_TabBackground.activeInHierarchy) m_TabBackground.SetActive(false);

            m_activeTabDisplay = m_upgradeDisplayData;
            m_upgradeDisplayData.Show();
            m_upgradeTab.ShowView();

            if (m_readyToCastParent != null)
            {
                m_readyToCastParent.SetActive(false);
            }

            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_UPGRADE_TAB_OPENED);
        }
        else
        {
            m_upgradeDisplayData.Hide();
            m_upgradeTab.HideView();
        }
    }

    public void QuestsTabSelectedHandler(bool a_on)
    {
        if (a_on)
        {
            if (m_questDisplayData.IsShown) return;
            if (!m_TabBackground.activeInHierarchy) m_TabBackground.SetActive(true);

            m_activeTabDisplay = m_questDisplayData;
            m_questDisplayData.Show();

            if (m_readyToCastParent != null)
            {
                m_readyToCastParent.SetActive(true);
            }

            m_questDisplayData.Update();

            // Picks the first card whose hero has an active quest or a quest ready to collect. For
            // example, with cards [no quest, active quest, collectible] it centres on the second.
            // If none matches, which includes a fill still in progress with an empty list, the
            // saved position is restored instead.
            bool questFound = false;

            for (int i = 0; i < m_questDisplayData.SpellCards.Count; ++i)
            {
                SpellCard card = m_questDisplayData.SpellCards[i];

                if (card is QuestSpellCard)
                {
                    QuestSpellCard questCard = card as QuestSpellCard;

                    bool questCanBeSeen = questCard.QuestSpell.HeroDataInstance.HasActiveQuest ||
                        questCard.QuestSpell.HeroDataInstance.CanCollectQuest();
                    if (questCanBeSeen)
                    {
                        // Centring waits a frame inside the coroutine, and the loop breaks so only
                        // one centring coroutine starts.
                        StartCoroutine(CenterScrollRectToQuestCR(questCard));
                        questFound = true;
                        break;
                    }
                }
            }

            if (!questFound)
            {
                StartCoroutine(DelaySetScrollPos(m_previousQuestPos));
            }

            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_QUEST_TAB_OPENED);
        }
        else
        {
            m_previousQuestPos = m_spellCardRect.normalizedPosition;
            m_questDisplayData.Hide();
        }

        // Runs for both selection and deselection, so the boots view follows the quest tab's
        // state.
        if (m_bootsOfSpeedView != null)
        {
            m_bootsOfSpeedView.SetEnabled(a_on);
        }
    }

    //Wait until next frame for spell card layout to update
    private IEnumerator CenterScrollRectToQuestCR(QuestSpellCard a_spellCard)
    {
        yield return null;
        
        RectTransform cardTrans = a_spellCard.GetComponent<RectTransform>();
        UIUtils.CenterScrollRectToItem(m_spellCardRect, cardTrans);

        // Also moves the 3D feast hall camera to the same card's hero, found by its template TID.
        FeastHall.m_instance.CenterToHero(a_spellCard.QuestSpell.HeroDataInstance.HeroTemplate.TID);
    }

    public void RelicsTabSelectedHandler(bool a_on)
    {
        if (a_on)
        {
            if (m_relicDisplayData.IsShown) return;
            if (!m_TabBackground.activeInHierarchy) m_TabBackground.SetActive(true);

            m_activeTabDisplay = m_relicDisplayData;
            m_relicDisplayData.Show();

            if (m_readyToCastParent != null)
            {
                m_readyToCastParent.SetActive(false);
            }

            // Relics keep no saved position; the scroll is set to (0,0) at once, without waiting a
            // frame.
            m_spellCardRect.normalizedPosition = Vector2.zero;

            m_relicDisplayData.Update();

            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_RELIC_TAB_OPENED);
        }
        else
        {
            m_relicDisplayData.Hide();
        }
    }

    public void CauldronTabSelectedHandler(bool a_on)
    {
        if (a_on)
        {
            if (m_TabBackground.activeInHierarchy) m_TabBackground.SetActive(false);

            m_activeTabDisplay = m_cauldronDisplayData;

            // Camera input is turned off while the cauldron view is open and turned back on when
            // its tab is deselected.
            FeastHall.m_instance.SetCameraInput(false);

            m_cauldronDisplayData.Show();
            m_cauldronTab.ShowView();

            if (m_readyToCastParent != null)
            {
                m_readyToCastParent.SetActive(false);
            }

            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_WAR_TAB_OPENED);
        }
        else
        {
            m_cauldronDisplayData.Hide();
            m_cauldronTab.HideView();

            FeastHall.m_instance.SetCameraInput(true);
        }
    }

    private void TransitionToGame()
    {
        TransitionToGame(false);
    }

    public void TransitionToGame(bool a_dueToPause)
    {
        // Both guards log and return without notifying, so the transition is dropped rather than
        // retried.
        if (FeastHall.m_instance == null)
        {
            Logger.LogStatus(SUBSYSTEM, "not processing transition due to FeastHall instance being null");
            return;
        }

        if (FeastHall.m_instance.IsCastingSpell)
        {
            Logger.LogStatus(SUBSYSTEM, "not processing transition due to FeastHall instance casting spell");
            return;
        }

        if (a_dueToPause)
        {
            // Only a pause-driven transition puts up a loading screen, which waits for
            // EVENT_ON_TRANSITION_COMPLETE on the client event manager.
            LoadingScreen.CreateLoadingScreen(null, ClickerEvents.EVENT_ON_TRANSITION_COMPLETE, MonoSingleton<GameClient>.Instance.ClientEventManager);
        }

        // Listeners of EVENT_ON_GAME_TRANSITION read DueToPause from the TransitionToGameEventData
        // attached to the participant.
        EventParticipant participant = new EventParticipant();
        TransitionToGameEventData data = new TransitionToGameEventData();
        data.DueToPause = a_dueToPause;
        participant.AddData(data);

        MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, participant);

        // Prepare AssetCacher for a large amount of rarely-used Asset Loads
        MonoSingleton<AssetCacher>.Instance.ClearCache();
        // Starts Unity's asynchronous unload of unreferenced assets; the method does not wait for
        // it to finish.
        Resources.UnloadUnusedAssets();
    }

    public void ShowRelicPopup(SpellAsset a_spell)
    {
        // If Create returns null, nothing is shown and the next call tries to create the popup
        // again.
        if (m_relicPopupControl == null)
        {
            m_relicPopupControl = RelicPopupControl.Create(transform);
        }

        if (m_relicPopupControl != null)
        {
            m_relicPopupControl.Show(a_spell);
        }
    }

    public void ShowRankBanner(Sprite a_sprite, int a_level, FHUpgradeActionType a_upgradeType)
    {
        if (m_feastHallUpgradeBanner != null)
        {
            m_feastHallUpgradeBanner.Show(a_sprite, a_level, a_upgradeType);
        }
    }

    public void ShowSimplePopup(string a_message)
    {
        if (m_simplePopup != null)
        {
            m_simplePopup.Show(a_message);
        }
    }

    public void ShowSettings()
    {
        // These overlays are parented to the screen's parent, so they sit next to this screen
        // rather than inside it.
        SettingsPopupControl.Create(gameObject.transform.parent, null);
    }

    public void ShowFollowUs()
    {
        FollowUsDisplay.Create(gameObject.transform.parent);
    }

    public void ShowMailbox()
    {
        MailboxDisplay.OpenMailbox(gameObject.transform.parent);
    }

    public void ShowStore()
    {
        ShowStore(null);
    }

    public void ShowStore(string a_sku)
    {
        StoreScreen.Create(gameObject.transform.parent, null, a_sku, false, false);
    }

    public void ShowAchievements()
    {
        Achievements.Create(gameObject.transform.parent);
    }

    public void ShowSocial()
    {
        FriendsDisplay.DisplayFriends(null);
    }

    /// <summary>
    /// Both blockers are optional references, and a missing one makes the call do nothing.
    /// </summary>
    public void SetHalfScreenBlocker(bool a_enabled)
    {
        if (m_halfScreenBlocker != null)
        {
            m_halfScreenBlocker.SetActive(a_enabled);
        }
    }

    public void SetTabBlocker(bool a_enabled)
    {
        if (m_tabBlocker != null)
        {
            m_tabBlocker.SetActive(a_enabled);
        }
    }

    public void FilterCastableSpellsHandler(bool a_on)
    {
        // While any spell tab is filling, a change is refused and the toggle is set back to
        // FilterSpells. For example, the user switches it on while FilterSpells is false: isOn
        // returns to false, and if that re-enters this method, the toggle already matches and it
        // returns.
        if (m_boostDisplayData.IsFillRunning || m_questDisplayData.IsFillRunning || m_relicDisplayData.IsFillRunning)
        {
            if (m_readyToCastToggle.isOn != FilterSpells)
            {
                m_readyToCastToggle.isOn = FilterSpells;
            }
            return;
        }

        bool isOn = m_readyToCastToggle.isOn;
        // Skips duplicate calls, such as the toggle being set back to the value it already had.
        if (FilterSpells == isOn) return;

        FilterSpells = isOn;

        MonoSingleton<GameClient>.Instance.SetFilterSpells(isOn);

        // Only the active tab is refreshed; other spell tabs apply the filter the next time they
        // are selected and updated.
        m_activeTabDisplay.Update();
    }

    public void OnMissingIngredientStoreButton()
    {
        // Boost, upgrade and cauldron open the "Boosts" store page. Quest, relic, or a null active
        // tab open "Hero Upgrades".
        if (m_activeTabDisplay == m_boostDisplayData || m_activeTabDisplay == m_upgradeDisplayData || m_activeTabDisplay == m_cauldronDisplayData)
        {
            StoreScreen.Create(gameObject.transform.parent, "Boosts");
        }
        else
        {
            StoreScreen.Create(gameObject.transform.parent, "Hero Upgrades");
        }
    }

    public void OnQuestCollected(bool a_legendaryUnlocked)
    {
        // Requires FeastHall.m_instance.FocusQuestHero to be set, since its template and quest
        // data are read with no null checks.
        L10N.MadlibBlock block = new L10N.MadlibBlock();
        block.AddArg<string>("Hero", FeastHall.m_instance.FocusQuestHero.HeroTemplate.DisplayName);
        block.AddArg<int>("Buff", FeastHall.m_instance.FocusQuestHero.HeroTemplate.Quest.CompleteStatUpgrade.UpgradeMultiplier);
        block.AddArg<string>("Type", FeastHall.m_instance.FocusQuestHero.HeroTemplate.Quest.CompleteStatUpgrade.UpgradeTypeName);

        BigInteger essenceToReward = FeastHall.m_instance.FocusQuestHero.QuestEssenceToReward;
        L10N.MadlibBlock essenceBlock = new L10N.MadlibBlock();
        essenceBlock.AddArg<string>("Essence", essenceToReward.ToString());
        // The essence sentence is added only when the reward is non-zero, and legendary wings text
        // only when a_legendaryUnlocked is true; otherwise each argument is an empty string.
        block.AddArg<string>("EssenceText", essenceToReward.IsZero() ? string.Empty : m_essenceRewardedText.GetStringWithFormat(essenceBlock));

        block.AddArg<string>("LegendaryText", !a_legendaryUnlocked ? string.Empty : m_legendaryWingsUnlockedText.Text);

        SimplePopup.Create(transform.parent, QUEST_COMPLETE_POPUP_TID);
        // Show is called on SimplePopup.m_instance right after Create, so that static must refer
        // to the popup just created.
        SimplePopup.m_instance.Show(m_legendaryHeroUnlockedText.GetStringWithFormat(block));

        // The 0.1 s delay lets the popup appear before the camera moves to the quest hero.
        GameUtils.AddTimer(FocusOnHero, "FocusOnHero", 0.1f);

        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COMPLETE_QUEST);

        // Sets the quest tab's toggle to on, which may fire that toggle's change handler.
        m_questDisplayData.IsIon = true;

        MonoSingleton<AudioManager>.Instance.FireEvent("FeastHall_QuestComplete");
    }

    private void OnInventoryUpdated(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Animated lock checks run first, so a newly collected relic or upgrade plays its unlock
        // animation.
        m_relicDisplayData.CheckLock(true);
        m_upgradeDisplayData.CheckLock(true);

        m_activeTabDisplay.Update();
    }

    private void OnUpdateSpellCards(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_activeTabDisplay.Update();
    }

    /// <summary>
    /// Waits one frame so the content size reflects cards that were just activated before the
    /// position is applied.
    /// </summary>
    private IEnumerator DelaySetScrollPos(Vector2 a_value)
    {
        yield return null;
        m_spellCardRect.normalizedPosition = a_value;

        yield break;
    }

    /// <summary>
    /// Base tab state: the toggle, an optional Animator driven by its "Active" bool, and IsShown.
    /// Show and Hide do not check whether the tab is already in that state.
    /// </summary>
    [System.Serializable]
    protected class TabDisplayData
    {
        [SerializeField] protected Toggle m_toggle;
        [SerializeField] protected EventSounds m_tabSounds;
        [SerializeField] protected Animator m_tabAnimator;

        public EventSounds TabSounds { get { return m_tabSounds; } }

        public bool IsShown { get; protected set; }

        public virtual void Init() { }

        public virtual void Show()
        {
            if (m_tabAnimator)
            {
                m_tabAnimator.SetBool("Active", true);
            }

            IsShown = true;
        }

        public virtual void Hide()
        {
            if (m_tabAnimator != null)
            {
                m_tabAnimator.SetBool("Active", false);
            }

            if (m_tabSounds != null)
            {
                // Hide turns off the tab's event sounds, and Show here does not turn them back on.
                m_tabSounds.disableSounds = true;
            }

            IsShown = false;
        }

        /// <summary>
        /// Reads and writes the tab toggle's isOn; writing may fire the toggle's change handler.
        /// </summary>
        public bool IsIon
        {
            get { return m_toggle.isOn; }
            set { m_toggle.isOn = value; }
        }

        /// <summary>
        /// Empty by default, so refreshing the cauldron tab through m_activeTabDisplay does
        /// nothing.
        /// </summary>
        public virtual void Update()
        {

        }
    }

    /// <summary>
    /// Spell-card tab: its card list is built from the inventory catalogue for m_spellType, and
    /// Show and Update are put off until that build finishes.
    /// </summary>
    [System.Serializable]
    protected class SpellTabDisplayData : TabDisplayData
    {
        [SerializeField] protected SpellTab m_spellType;
        /// <summary>
        /// A template id that the pool manager uses to preload and request card instances.
        /// </summary>
        [SerializeField, TemplateIDField(typeof(GameObject), "Spell Card Prefab", "Prefab used to create a list of Spell Cards")]
        protected int m_spellCardPrefab;
        [SerializeField] protected Transform m_spellCardParent;
        [SerializeField] protected LocalizationText m_emptySpellText;
        /// <summary>
        /// Back reference to the owning screen, used for FilterSpells and for its shared empty-list
        /// widgets and scroll rect.
        /// </summary>
        [SerializeField] protected FeastHallScreen m_feastHall;

        public SpellTab SpellType { get { return m_spellType; } }
        public Transform SpellCardParent { get { return m_spellCardParent; } }

        /// <summary>
        /// A non-null runnable id means a fill is pending. CreateSpellCards clears it when it
        /// finishes, and CancelFill clears it when the fill is stopped.
        /// </summary>
        public bool IsFillRunning { get { return !string.IsNullOrEmpty(m_createCardsRunnableID); } }
        /// <summary>
        /// Set by Show during a fill so CreateSpellCards shows the tab when it finishes, and
        /// cleared by Hide so a tab the user left does not appear.
        /// </summary>
        private bool ShowOnCreateSpellCards { get; set; }

        private string m_createCardsRunnableID;

        private List<SpellCard> m_spellCards = new List<SpellCard>();
        public List<SpellCard> SpellCards { get { return m_spellCards; } }

        public override void Init()
        {
            // The old runnable is cancelled before the list is cleared, so it cannot add cards to
            // the emptied list.
            CancelFill();

            ClearSpellCards();
            m_createCardsRunnableID = GameUtils.AddRunnable(CreateSpellCards(), "CreateSpellCards", true);
        }

        public override void Show()
        {
            // Hides the empty-state object so the user does not see "no spells" while cards are
            // still loading.
            if (IsFillRunning)
            {
                ShowOnCreateSpellCards = true;
                SetSpellListEmptyObject(false);
                return;
            }

            base.Show();

            m_spellCardParent.gameObject.SetActive(true);
        }

        public override void Hide()
        {
            base.Hide();

            // Cards are deactivated but stay in the list; only ClearSpellCards returns them to the
            // pool.
            HideSpellCards();

            m_spellCardParent.gameObject.SetActive(false);

            SetSpellListEmptyObject(false);

            ShowOnCreateSpellCards = false;
        }

        public override void Update()
        {
            base.Update();

            if (IsFillRunning) return;

            UpdateSpellCards();
        }

        public void CancelFill()
        {
            if (IsFillRunning)
            {
                // Cancels only a running fill, and the id is cleared in either case, so calling
                // this twice does nothing more.
                Runnable.Cancel(m_createCardsRunnableID);
            }
            m_createCardsRunnableID = null;
        }

        private void HideSpellCards()
        {
            for (int i = 0; i < m_spellCards.Count; ++i)
            {
                SpellCard card = m_spellCards[i];

                // The Unity == overload also treats destroyed cards and objects as null, so those
                // are skipped.
                if (card != null && card.gameObject != null)
                {
                    card.gameObject.SetActive(false);
                }
            }
        }

        private void ClearSpellCards()
        {
            //Return all Spell Card instances to the pool
            for (int i = 0; i < m_spellCards.Count; ++i)
            {
                SpellCard card = m_spellCards[i];

                if (card != null)
                {
                    MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(card.gameObject);
                }
            }
            // Cleared after every non-null card has been returned; null entries are simply
            // dropped.
            m_spellCards.Clear();
        }

        //Create all spell cards (owned and unowned) in the list
        private IEnumerator CreateSpellCards()
        {
            // Puts off the catalogue read until the runnable's first step, after Init has
            // returned.
            yield return null;

            List<ItemAsset> collectedspells = InventoryManager.GetSpellCatalogue(m_spellType);
            // An empty catalogue is only logged; the loop does nothing and the fill ends with no
            // cards, so UpdateSpellCards shows the empty state.
            if (collectedspells.Count == 0)
            {
                Logger.LogStatus(SUBSYSTEM, string.Format("No collected spells of type {0}", m_spellType));
            }

            for (int i = 0; i < collectedspells.Count; ++i)
            {
                ItemAsset spell = collectedspells[i];

                //Skip adding hero quest spells that are locked
                QuestSpellAsset questSpell = spell as QuestSpellAsset;
                // A quest spell whose hero is still locked gets no card at all, so unlocking a
                // hero needs another Init to add it.
                if (questSpell != null && questSpell.HeroDataInstance != null && questSpell.HeroDataInstance.IsUnlocked == false)
                {
                    continue;
                }

                // Checked before the request; if the prefab was not preloaded, one extra frame
                // passes after the request.
                bool prefabLoaded = MonoSingleton<GameClient>.Instance.PoolManager.HasPreloaded(m_spellCardPrefab);
                GameObject spellCardGO = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_spellCardPrefab);
                if (spellCardGO == null)
                {
                    continue;
                }
                else if (!prefabLoaded)
                {
                    yield return null;
                }

                SpellCard spellCard = spellCardGO.GetComponent<SpellCard>();
                if (spellCard == null)
                {
                    continue;
                }
                spellCard.SetSpell(spell as SpellAsset);

                IEnumerator enumerable = spellCard.CreateSpellComponents();
                // Steps the card's component builder once per frame and ignores whatever it
                // yields, so a builder with N steps takes N frames.
                while (enumerable.MoveNext())
                {
                    yield return null;
                }

                // Cards are added inactive, and UpdateSpellCards decides which ones become
                // visible.
                spellCard.gameObject.SetActive(false);
                spellCard.transform.SetParent(m_spellCardParent, false);

                m_spellCards.Add(spellCard);
            }

            // Cleared before Show and Update are called, because both check IsFillRunning and
            // would otherwise defer or skip again.
            m_createCardsRunnableID = null;

            if (ShowOnCreateSpellCards)
            {
                Show();
                Update();
                ShowOnCreateSpellCards = false;
            }
        }

        /// <summary>
        /// With the filter on, only cards whose CanShowOnCastable is true are active. For example,
        /// three cards with none castable are all hidden and the empty-state object is shown. With
        /// the filter off, one non-null card is enough to hide the empty state, and an empty list
        /// always shows it.
        /// </summary>
        private void UpdateSpellCards()
        {
            bool spellFound = false;

            for (int i = 0; i < m_spellCards.Count; ++i)
            {
                SpellCard spell = m_spellCards[i];
                if (spell == null) continue;

                if (m_feastHall.FilterSpells)
                {
                    bool shouldShow = spell.CanShowOnCastable();
                    spell.gameObject.SetActive(shouldShow);

                    spellFound = spellFound || shouldShow;
                }
                else
                {
                    spell.gameObject.SetActive(true);
                    spellFound = true;
                }
            }

            SetSpellListEmptyObject(!spellFound);
        }

        private void SetSpellListEmptyObject(bool a_enabled)
        {
            if (m_feastHall.m_spellListEmptyObject != null)
            {
                m_feastHall.m_spellListEmptyObject.SetActive(a_enabled);
            }

            // When enabled, the shared empty text is set to this tab's own message and the scroll
            // rect is reset to (0,0).
            if (a_enabled)
            {
                if (m_feastHall.m_spellListEmptyText != null)
                {
                    m_feastHall.m_spellListEmptyText.text = m_emptySpellText.Text;
                }

                if (m_feastHall.m_spellCardRect != null)
                {
                    m_feastHall.m_spellCardRect.normalizedPosition = Vector2.zero;
                }
            }
        }
    }

    /// <summary>
    /// Spell tab whose toggle stays locked until the player owns, or can cast, a spell of its type.
    /// </summary>
    [System.Serializable]
    protected class LockSpellTabDisplayData : SpellTabDisplayData
    {
        [SerializeField]
        protected Animator m_lockAnimator;

        public void CheckLock(bool a_animate)
        {
            // The tab unlocks when any spell of its type is collected or, failing that, when any
            // catalogue entry is a SpellAsset whose CanCast is true. For example, with nothing
            // collected and a catalogue of [not castable, castable], it unlocks at the second
            // entry.
            List<SpellAsset> collectedRelics = InventoryManager.GetCollectedSpells(m_spellType);

            bool shouldLock = Enumerable_Extension.IsNullOrEmpty(collectedRelics);

            if (shouldLock)
            {
                List<ItemAsset> collectedspells = InventoryManager.GetSpellCatalogue(m_spellType);

                foreach (ItemAsset itemAsset in collectedspells)
                {
                    SpellAsset relic = itemAsset as SpellAsset;
                    if (relic != null && relic.CanCast())
                    {
                        shouldLock = false;
                        break;
                    }
                }
            }

            if (shouldLock)
            {
                m_toggle.interactable = false;
                m_lockAnimator.gameObject.SetActive(true);
            }
            else
            {
                // The unlock visuals run only on a change from locked to unlocked. An animated
                // unlock fires the "unlock" trigger and leaves the lock object active here, while
                // a non-animated unlock hides it at once.
                if (m_toggle.interactable == false)
                {
                    if (a_animate)
                    {
                        m_lockAnimator.SetTrigger("unlock");
                    }
                    else
                    {
                        m_lockAnimator.gameObject.SetActive(false);
                    }
                }
                m_toggle.interactable = true;
            }
        }
    }

    /// <summary>
    /// Upgrade tab lock: the same rule as LockSpellTabDisplayData, fixed to SpellTab.Upgrade. It
    /// builds no spell-card list because it derives from the base TabDisplayData.
    /// </summary>
    [System.Serializable]
    protected class UpgradeTabDisplayData : TabDisplayData
    {
        [SerializeField]
        protected Animator m_lockAnimator;

        public void CheckLock(bool a_animate)
        {
            // Either collected upgrades or a castable upgrade in the catalogue unlock the tab.
            // When neither is found, the toggle is made non-interactable and the lock object is
            // shown.
            List<SpellAsset> collectedUpgrades = InventoryManager.GetCollectedSpells(SpellTab.Upgrade);

            bool shouldLock = Enumerable_Extension.IsNullOrEmpty(collectedUpgrades);

            if (shouldLock)
            {
                List<ItemAsset> collectedspells = InventoryManager.GetSpellCatalogue(SpellTab.Upgrade);

                foreach (ItemAsset itemAsset in collectedspells)
                {
                    SpellAsset upgrade = itemAsset as SpellAsset;
                    if (upgrade != null && upgrade.CanCast())
                    {
                        shouldLock = false;
                        break;
                    }
                }
            }

            if (shouldLock)
            {
                m_toggle.interactable = false;
                m_lockAnimator.gameObject.SetActive(true);
            }
            else
            {
                // As in the relic lock, the unlock animation or the hiding of the lock object
                // happens only on the change from locked to unlocked.
                if (m_toggle.interactable == false)
                {
                    if (a_animate)
                    {
                        m_lockAnimator.SetTrigger("unlock");
                    }
                    else
                    {
                        m_lockAnimator.gameObject.SetActive(false);
                    }
                }
                m_toggle.interactable = true;
            }
        }
    }
}
