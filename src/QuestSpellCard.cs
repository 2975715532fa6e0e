/*
 * Drives a spell card tied to one hero's quest. It switches between a quest-accept panel and a
 * spell panel, and between cast, rush and collect buttons, according to the hero's quest state.
 * Refresh rebuilds the whole layout. Update animates the timer bar every frame and uses the
 * m_forceRefresh flag to run a full Refresh on its next pass when the countdown ends, the locale
 * changes or the global quests-started stat changes. Rushing opens a confirmation popup that reads
 * the live gem cost; on confirm it spends gems, completes the quest on the hero and raises the
 * same event as the collect button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Globalization;

public class QuestSpellCard : SpellCard {
    [SerializeField]protected LocalizedText m_questsCompletedText;
    [UnityEngine.HeaderAttribute("Quest Spell")]
    [UnityEngine.TooltipAttribute("Panel to display if we need to cast the spell")]
    [SerializeField]protected Transform m_spellPanel;
    [SerializeField]protected HeroAvatar m_spellHero;
    [SerializeField]protected LocalizedText m_questLevelDesc1;
    [UnityEngine.HeaderAttribute("Quest Accept")]
    [UnityEngine.TooltipAttribute("Panel to display if we are already in a Quest")]
    [SerializeField]protected Transform m_questPanel;
    [SerializeField]protected HeroAvatar m_questHero;
    [SerializeField]protected Button m_questRushButton;
    [SerializeField]protected Button m_questCollectButton;
    [SerializeField]protected Text m_questName;
    [SerializeField]protected Text m_questStartDesc;
    [SerializeField]protected LocalizedText m_questLevelDesc2;
    [UnityEngine.HeaderAttribute("Messages")]
    [SerializeField]protected LocalizationText m_questDisabledHeroLocked;
    [SerializeField]protected Text m_timerText;
    [SerializeField]protected Image m_fillImage;
    [SerializeField]protected GameObject m_timerPanel;
    [SerializeField]protected Color m_fullBarColor;
    [SerializeField]protected Color m_emptyBarColor;
    [SerializeField]protected Text m_skipText;
    [SerializeField]protected Text m_essenceRewardDescription;
    [SerializeField]protected Button m_skipButton;
    [SerializeField]protected Button m_collectButton;
    /// <summary>
    /// Set by Refresh only while a quest is running and not yet collectable. Update reads it so
    /// that reaching zero forces a refresh only when the timer was actually on screen.
    /// </summary>
    private bool m_questTimerActive = false;
    /// <summary>
    /// Raised by event handlers and by Update, and consumed in Update, so that Refresh runs inside
    /// the frame loop at most once per frame.
    /// </summary>
    private bool m_forceRefresh = false;
    /// <summary>
    /// Null whenever the assigned spell is not a QuestSpellAsset, which is why every entry point
    /// checks it first.
    /// </summary>
    public QuestSpellAsset QuestSpell {
        get {
            return (m_spell != null) ? m_spell as QuestSpellAsset : null;
        }
    }
    /// <summary>
    /// Keeps the card in the castable list while the hero's quest is running, even if the base
    /// spell cannot be cast, so the rush and collect buttons stay reachable.
    /// </summary>
    public override bool CanShowOnCastable() {
        if(QuestSpell != null && QuestSpell.HeroDataInstance != null) {
            if(QuestSpell.HeroDataInstance.HasActiveQuest)
                return true;
        }
        return base.CanShowOnCastable();
    }
    /// <summary>
    /// Listeners are added once here rather than in OnEnable, so enabling and disabling the card
    /// repeatedly does not stack duplicate handlers.
    /// </summary>
    protected void Awake() {
        m_questCollectButton.onClick.AddListener(OnQuestCollectButton);
        m_questRushButton.onClick.AddListener(OnQuestRushButton);
    }
    protected void Update() {
        if(QuestSpell == null)
            return;
        HeroInstance hero = QuestSpell.HeroDataInstance;
        if(hero == null)
            return;
        if(hero.HasActiveQuest) {
            float secondsLeft = hero.TimeUntilQuestCompletion();
            // perc is the fraction of quest time still remaining. For example, 30 seconds left of
            // a 120-second quest gives 0.25: the bar is a quarter full and its colour sits a
            // quarter of the way from the empty colour to the full colour. The clamp pins overdue,
            // negative times at 0.
            float perc = Mathf.Clamp(secondsLeft / hero.HeroQuestDuration, 0f, 1f);
            m_fillImage.color = Color.Lerp(m_emptyBarColor, m_fullBarColor, perc);
            m_fillImage.fillAmount = perc;
            m_timerText.text = EverUIUtils.FormatTime(secondsLeft);
            // The rush cost is recomputed every frame until the quest can be collected, since
            // GetCurrentGemRushCost asks the hero to update it first.
            if(!hero.CanCollectQuest()) {
                m_skipText.text = GetCurrentGemRushCost().ToString();
            }
            if(m_questTimerActive && secondsLeft <= 0f) {
                m_forceRefresh = true;
            }
        }
        // Pending refresh requests are handled here, after the timer update, and the flag is
        // cleared before Refresh runs.
        if(m_forceRefresh == true) {
            m_forceRefresh = false;
            Refresh();
        }
    }
    protected override void OnEnable() {
        KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
        // Refreshing on enable shows any state changes that happened while the card was disabled.
        Refresh();
        GlobalStats.HeroQuestsStartedTotal.Stat.OnStatValueChangedEvent += HandleQuestsStartedTotalChanged;
        base.OnEnable();
    }
    protected override void OnDisable() {
        KILocale.Instance().OnLocaleChanged -= OnLocaleChanged;
        GlobalStats.HeroQuestsStartedTotal.Stat.OnStatValueChangedEvent -= HandleQuestsStartedTotalChanged;
        base.OnDisable();
    }
    protected void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode) {
        m_forceRefresh = true;
    }
    public override void Refresh() {
        if(QuestSpell == null)
            return;
        HeroInstance hero = QuestSpell.HeroDataInstance;
        // A running quest that is not yet collectable shows the timer text and the skip button.
        // Otherwise the timer panel stays up only when the quest is collectable, and the timer
        // text and skip button are hidden. Unlike Update, hero is not null-checked here.
        if(hero.HasActiveQuest && !hero.CanCollectQuest()) {
            m_questTimerActive = true;
            m_timerPanel.SetActive(true);
            m_timerText.transform.parent.gameObject.SetActive(true);
            m_skipText.text = GetCurrentGemRushCost().ToString();
            m_skipButton.gameObject.SetActive(true);
        }
        else {
            m_questTimerActive = false;
            m_timerPanel.SetActive(hero.CanCollectQuest());
            m_timerText.transform.parent.gameObject.SetActive(false);
            m_skipButton.gameObject.SetActive(false);
        }
        RecountComponents();
        UpdateCastButton();
        // Fills the TYPE and AMOUNT placeholders of the quests-completed text from the hero's
        // quest upgrade type and its current quest bonus value.
        UIUtils.SetMadlibArgs(m_questsCompletedText, "TYPE", hero.HeroTemplate.Quest.CompleteStatUpgrade.UpgradeTypeName);
        UIUtils.SetMadlibArgs(m_questsCompletedText, "AMOUNT", hero.HeroStats.HeroQuestDPTBonus.Value);
        // The quest-accept panel is used only for a hero that is neither awakened nor already on a
        // quest; every other case shows the spell panel.
        if(!hero.IsAwakened && !hero.HasActiveQuest) {
            DisplayQuest();
        }
        else {
            DisplaySpell();
        }
    }
    private void DisplaySpell() {
        UIUtils.SetActive(m_spellPanel, true);
        UIUtils.SetActive(m_questPanel, false);
        HeroInstance hero = QuestSpell.HeroDataInstance;
        if(m_spellHero != null)
            m_spellHero.SetHero(hero);
        if(m_spellName != null) {
            L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
            madlibBlock.AddArg("Hero", hero.HeroTemplate.DisplayName);
            m_spellName.text = QuestSpell.QuestNameText.GetStringWithFormat(madlibBlock);
        }
        bool isUnlocked = hero.IsUnlocked;
        if(m_spellDescription != null) {
            if(isUnlocked) {
                // Before a quest starts, the figure shown is the next quest's essence gain; during
                // a quest it is the reward already set for the current one. A zero reward hides
                // the reward line.
                BigInteger essenceReward = !hero.HasActiveQuest ? hero.GetNextQuestEssenceGained() : hero.QuestEssenceToReward;
                L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
                madlibBlock.AddArg("Hero", hero.HeroTemplate.DisplayName);
                madlibBlock.AddArg("Amount", Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(essenceReward));
                m_spellDescription.text = QuestSpell.LocalizationDescription.GetStringWithFormat(madlibBlock);
                UIUtils.SetActive(m_essenceRewardDescription, essenceReward.IsZero() == false);
                if(essenceReward.IsZero() == false) {
                    m_essenceRewardDescription.text = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_questEssenceGained.GetStringWithFormat(madlibBlock);
                }
            }
            else {
                // A locked hero gets the locked message instead of a description, and the level
                // description is hidden.
                m_spellDescription.text = m_questDisabledHeroLocked.Text;
            }
        }
        if(m_questLevelDesc1 != null) {
            if(isUnlocked) {
                m_questLevelDesc1.gameObject.SetActive(true);
                // Existing madlib arguments are cleared before RefreshText re-renders the level
                // description.
                m_questLevelDesc1.m_madLibs.Clear();
                m_questLevelDesc1.RefreshText();
            }
            else {
                m_questLevelDesc1.gameObject.SetActive(false);
            }
        }
        // Ingredients are hidden while a quest runs, because the rush and collect buttons replace
        // casting.
        m_ingredientsParent.gameObject.SetActive(!hero.HasActiveQuest);
    }
    private void DisplayQuest() {
        UIUtils.SetActive(m_spellPanel, false);
        UIUtils.SetActive(m_questPanel, true);
        HeroInstance hero = QuestSpell.HeroDataInstance;
        if(m_questHero != null)
            m_questHero.SetHero(hero);
        if(m_questName != null) {
            L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
            madlibBlock.AddArg("Hero", hero.HeroTemplate.DisplayName);
            m_questName.text = QuestSpell.QuestNameText.GetStringWithFormat(madlibBlock);
        }
        if(m_questStartDesc != null) {
            L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
            madlibBlock.AddArg("Hero", hero.HeroTemplate.DisplayName);
            m_questStartDesc.text = QuestSpell.QuestDescriptionText.GetStringWithFormat(madlibBlock);
        }
        if(m_questLevelDesc2 != null) {
            m_questLevelDesc2.m_madLibs.Clear();
            m_questLevelDesc2.RefreshText();
        }
    }
    protected override void UpdateCastButton()
    {
        if(QuestSpell == null)
            return;
        HeroInstance hero = QuestSpell.HeroDataInstance;
        // Order matters. A collectable quest also counts as active (OnQuestCollectButton requires
        // both), so collectability is tested first to keep it from showing the rush button. After
        // that: a running quest shows rush; a locked or unawakened hero shows no button; otherwise
        // the base cast button is used.
        if(hero.CanCollectQuest()) {
            UIUtils.SetActive(m_castButton, false);
            UIUtils.SetActive(m_questRushButton, false);
            UIUtils.SetActive(m_questCollectButton, true);
        }
        else if(hero.HasActiveQuest) {
            UIUtils.SetActive(m_castButton, false);
            UIUtils.SetActive(m_questRushButton, true);
            UIUtils.SetActive(m_questCollectButton, false);
        }
        else if(!hero.IsUnlocked || !hero.IsAwakened) {
            UIUtils.SetActive(m_castButton, false);
            UIUtils.SetActive(m_questRushButton, false);
            UIUtils.SetActive(m_questCollectButton, false);
        }
        else {
            base.UpdateCastButton();
            UIUtils.SetActive(m_questRushButton, false);
            UIUtils.SetActive(m_questCollectButton, false);
        }
    }
    /// <summary>
    /// The click does nothing if there is no feast hall, a spell is mid-cast, or the quest is not
    /// both active and collectable. The card itself changes no hero state; it raises
    /// EVENT_ON_QUEST_COLLECT with the hero attached and then redraws.
    /// </summary>
    public void OnQuestCollectButton() {
        if(FeastHall.m_instance == null || FeastHall.m_instance.IsCastingSpell)
            return;
        if(QuestSpell == null)
            return;
        if(!QuestSpell.HeroDataInstance.HasActiveQuest || !QuestSpell.HeroDataInstance.CanCollectQuest()) {
            return;
        }
        EventParticipant participant = new EventParticipant();
        participant.AddData(new HeroEventData() { HeroData = QuestSpell.HeroDataInstance });
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, participant);
        Refresh();
    }
    public void OnQuestRushButton() {
        if(FeastHall.m_instance == null || FeastHall.m_instance.IsCastingSpell)
            return;
        if(QuestSpell == null)
            return;
        // Rushing is allowed only while the quest runs and cannot yet be collected.
        if(!QuestSpell.HeroDataInstance.HasActiveQuest || QuestSpell.HeroDataInstance.CanCollectQuest()) {
            return;
        }
        Canvas canvas = GetComponentInParent<Canvas>();
        RefreshPopupControl control = RefreshPopupControl.Create(canvas);
        if(control != null) {
            // The popup receives the cost as a delegate rather than a number so it can read the
            // current cost, and Refresh is passed as its second argument.
            control.Show(new RefreshPopupControl.RefreshArgs() {
                m_confirmText = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_questRushText,
                    GetCost = GetCurrentGemRushCost,
                    OnConfirm = OnCompleteRushForGems
            }, Refresh);
        }
    }
    private long GetCurrentGemRushCost() {
        // The hero recomputes the early-completion cost before the property is read, so the
        // returned value reflects the current state.
        QuestSpell.HeroDataInstance.UpdateEarlyCompletionCost();
        return QuestSpell.HeroDataInstance.HeroQuestEarlyCompletionCost;
    }
    /// <summary>
    /// a_cost comes from the popup. The quest state is re-checked because the timer may have
    /// finished while the popup was open. Every early exit still refreshes, and an unaffordable
    /// cost also plays the error sound.
    /// </summary>
    private void OnCompleteRushForGems(long a_cost) {
        if(Game.instance == null || Game.instance.StateMachine == null) {
            Refresh();
            return;
        }
        if(!QuestSpell.HeroDataInstance.HasActiveQuest || QuestSpell.HeroDataInstance.CanCollectQuest()) {
            Refresh();
            return;
        }
        if(!Platform.Utility.MonoSingleton<GameClient>.Instance.Gems.CanAfford(a_cost)) {
            Refresh();
            Game.PlayGenericErrorSound();
            return;
        }
        // On success it spends the gems, completes the quest through OnRushQuest and raises the
        // same collect event as the collect button, in that order.
        Platform.Utility.MonoSingleton<GameClient>.Instance.SpendGem(a_cost, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Consume, "Complete Quest", GameClient.GameItemType.COMPLETE_QUEST, 0u));
        QuestSpell.HeroDataInstance.OnRushQuest();
        EventParticipant participant = new EventParticipant();
        participant.AddData(new HeroEventData() { HeroData = QuestSpell.HeroDataInstance });
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, participant);
        Refresh();
    }
    /// <summary>
    /// A change in the global quests-started total means some hero may have started a quest, so a
    /// deferred refresh is requested.
    /// </summary>
    private void HandleQuestsStartedTotalChanged(long a_previousValue, long a_newValue) {
        m_forceRefresh = true;
    }
}
