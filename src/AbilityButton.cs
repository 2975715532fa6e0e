/*
 * Drives one on-screen ability button for either a hero or a pet. One of the Initialize overloads
 * binds the owner and subscribes to the owner's awaken and sleep events and to the ability's
 * started, ready and complete events. Each handler switches the button between ready, active,
 * cooldown and asleep visuals. Update animates the active-effect bar, the cooldown countdown and
 * the edit-mode shake every frame. Clicking during cooldown opens a gem popup that can reset the
 * cooldown or, for augmentable abilities, super charge it, and OnDestroy removes the subscriptions
 * Initialize made.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class AbilityButton : MonoBehaviour {
    const string m_abilityActivateSound = "AbilityDisplay_ActivateAbility";

    private HeroAbilityTemplate m_heroAbility;
    private Sprite m_abilityIcon;

    [SerializeField]
    protected Button m_button;

    [SerializeField]
    protected Image m_abilityButtonImage;

    [SerializeField]
    protected Text m_coolDownText;

    [SerializeField]
    protected Text m_effectText;

    [SerializeField]
    protected Image m_effectFillImage;

    [SerializeField]
    protected GameObject m_timerPanel;

    [SerializeField]
    protected Color m_fullAbilityBarColor;

    [SerializeField]
    protected Color m_emptyAbilityBarColor;

    [SerializeField]
    protected AnimationCurve m_shakeCurve;

    [SerializeField]
    protected Image m_overlayImage;

    [SerializeField]
    protected Color m_cooldownOverlayColor;

    [Tooltip("UI element indicating Super Charge is enabled for this ability.")]
    [SerializeField]
    private RectTransform m_superChargeIndicator;

    [Tooltip("Text field for displaying active Super Charge augmentation.")]
    [SerializeField]
    private LocalizedText m_superChargeModifier;

    [TemplateIDField(typeof(GameObject), "Super Charge FX TID", "Super Charge FX TID")]
    [SerializeField]
    private int m_superChargeFXTID;

    [SerializeField]
    private Transform m_superChargeAnchor;

    private HeroInstance m_hero;
    private PetInstance m_pet;
    private AbilityPanel m_abilityPanel;
    /// <summary>
    /// True from the ability's start until the cooldown state is entered; Update refreshes the
    /// effect bar only while it is set.
    /// </summary>
    private bool m_abilityActive;
    /// <summary>
    /// Time fed into m_shakeCurve while editing; it starts at a random offset chosen in
    /// SetEditMode.
    /// </summary>
    private float m_editTime;
    private bool m_isEditing;
    /// <summary>
    /// Set while the super charge selector is open, so the global super-charged event does not
    /// refresh the indicator before the selector's own callback does.
    /// </summary>
    private bool m_waitingForSuperchargeAnim;
    private GameObject m_superChargeInstance;

    public Button Button {
        get { return m_button; }
    }

    public HeroInstance Hero {
        get { return m_hero; }
    }

    public PetInstance Pet {
        get { return m_pet; }
    }

    /// <summary>
    /// The hero index takes precedence over the pet index; -1 means Initialize has not bound
    /// either.
    /// </summary>
    public long Index {
        get {
            if (Hero != null) {
                return Hero.HeroIndex;
            }
            if (Pet != null) {
                return Pet.PetIndex;
            }
            return -1;
        }
    }

    /// <summary>
    /// For a pet, being awake means its visual is active.
    /// </summary>
    public bool IsAwakened {
        get {
            if (m_hero != null) {
                return m_hero.IsAwakened;
            }

            if (m_pet != null) {
                return m_pet.PetVisualActive;
            }

            return false;
        }
    }

    /// <summary>
    /// Resolved lazily on first use and then cached for the button's life; if both a hero and a pet
    /// were set, the pet's ability would win because it is assigned last. It stays null until
    /// Initialize runs, and Update, the click handler and the state setters use it directly, so
    /// they rely on Initialize having run.
    /// </summary>
    private HeroAbilityTemplate HeroAbility {
        get {
            if (m_heroAbility == null) {
                if (m_hero != null) {
                    m_heroAbility = m_hero.HeroAbility;
                }

                if (m_pet != null) {
                    m_heroAbility = m_pet.HeroAbility;
                }
            }

            return m_heroAbility;
        }
    }

    /// <summary>
    /// Unlike HeroAbility, this checks the hero first and falls back to the pet only when there is
    /// no hero.
    /// </summary>
    private Sprite AbilityIcon {
        get {
            if (m_abilityIcon == null) {
                if (m_hero != null) {
                    m_abilityIcon = m_hero.HeroTemplate.AbilityIcon;
                }
                else if (m_pet != null) {
                    m_abilityIcon = m_pet.PetAsset.AbilityIcon;
                }
            }

            return m_abilityIcon;
        }
    }

    /// <summary>
    /// Before Initialize the ability is null and RefreshSuperCharge returns at once; the Initialize
    /// overloads call it again once the owner is known.
    /// </summary>
    private void OnEnable()
    {
        RefreshSuperCharge();
    }

    private void Update() {
        // The bar stops updating once ActiveTimeRemaining reaches zero; AbilityCompleteHandler
        // then switches the visuals.
        if (m_abilityActive && HeroAbility.ActiveTimeRemaining > 0.0f) {
            // Fraction of effect time left. For example, 5 s remaining of a 20 s effect gives
            // 0.25, so the bar is a quarter full and its colour sits a quarter of the way from the
            // empty colour to the full colour.
            float barValue = Mathf.Clamp(HeroAbility.ActiveTimeRemaining / HeroAbility.AbilityEffectTime, 0.0f, 1.0f);
            m_effectFillImage.color = Color.Lerp(m_emptyAbilityBarColor, m_fullAbilityBarColor, barValue);
            m_effectFillImage.fillAmount = barValue;
            m_effectText.text = EverUIUtils.FormatTime(HeroAbility.ActiveTimeRemaining);
        }

        // Only SetAbilityCooldownState shows the countdown text, so this refresh runs only in that
        // state.
        if (m_coolDownText != null && m_coolDownText.gameObject.activeSelf) {
            m_coolDownText.text = EverUIUtils.FormatTime(HeroAbility.CooldownRemainingSeconds);
        }

        if (m_isEditing) {
            m_editTime += Time.deltaTime;
            // The curve value is used directly as a Z rotation in degrees.
            transform.rotation = Quaternion.Euler(0f, 0f, m_shakeCurve.Evaluate(m_editTime));
        }
    }

    private void OnDestroy() {
        // A button that was never initialized has no ability and made no subscriptions, so there
        // is nothing to undo.
        if (HeroAbility == null) {
            return;
        }

        if (m_superChargeInstance != null) {
            Destroy(m_superChargeInstance);
            m_superChargeInstance = null;
        }

        if (m_hero != null) {
            m_hero.OnAwakenHeroEvent -= HeroAwakenHandler;
        }

        if (m_pet != null) {
            m_pet.OnPetActive -= PetAwakenHandler;
            m_pet.OnPetInActive -= PetSleepingHandler;
        }

        HeroAbility.OnAbilityStartedEvent -= AbilityStartedHandler;
        HeroAbility.OnAbilityReadyEvent -= AbilityReadyHandler;
        HeroAbility.OnAbilityCompleteEvent -= AbilityCompleteHandler;
        // The GameClient singleton may already be gone during teardown, so unregistering is
        // guarded.
        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null) {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ABILITY_SUPERCHARGED, OnAbilitySuperCharged);
        }
    }

    /// <summary>
    /// Binds a hero. m_hero must be set before SetButtonState because IsAwakened, HeroAbility and
    /// AbilityIcon all derive from it. Call this once per button; OnDestroy removes each handler a
    /// single time.
    /// </summary>
    public void Initialize(HeroInstance a_hero, AbilityPanel a_abilityPanel) {
        m_hero = a_hero;
        m_abilityPanel = a_abilityPanel;
        m_timerPanel.SetActive(false);
        SetButtonState();
        m_hero.OnAwakenHeroEvent += HeroAwakenHandler;
        HeroAbility.OnAbilityStartedEvent += AbilityStartedHandler;
        HeroAbility.OnAbilityCompleteEvent += AbilityCompleteHandler;
        HeroAbility.OnAbilityReadyEvent += AbilityReadyHandler;
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ABILITY_SUPERCHARGED, OnAbilitySuperCharged);
        RefreshSuperCharge();
    }

    /// <summary>
    /// Pet counterpart of the hero overload. It listens to both the active and inactive events, so
    /// the button also returns to the asleep visuals when the pet becomes inactive.
    /// </summary>
    public void Initialize(PetInstance a_pet, AbilityPanel a_abilityPanel) {
        m_pet = a_pet;
        m_abilityPanel = a_abilityPanel;
        m_timerPanel.SetActive(false);
        SetButtonState();
        m_pet.OnPetActive += PetAwakenHandler;
        m_pet.OnPetInActive += PetSleepingHandler;
        HeroAbility.OnAbilityStartedEvent += AbilityStartedHandler;
        HeroAbility.OnAbilityCompleteEvent += AbilityCompleteHandler;
        HeroAbility.OnAbilityReadyEvent += AbilityReadyHandler;
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ABILITY_SUPERCHARGED, OnAbilitySuperCharged);
        RefreshSuperCharge();
    }

    /// <summary>
    /// The checks run in order. In edit mode the click is logged and nothing happens. A sleeping
    /// owner plays the error sound. A cooldown with no effect still running opens the gem popup
    /// instead of casting.
    /// </summary>
    public void AbilityButtonClickedHandler() {
        if (m_isEditing) {
            Logger.LogStatus("AbilityButton", "Ability is being edited");
            return;
        }

        if (!IsAwakened) {
            Logger.LogStatus("AbilityButton", "Hero is not awake");
            Game.PlayGenericErrorSound();
            return;
        }

        // Because ActiveTimeRemaining must also be zero or less, a click while the effect is still
        // running falls through to ExecuteAbility instead of opening the popup.
        if (HeroAbility.IsOnCooldown && HeroAbility.ActiveTimeRemaining <= 0.0f) {
            Logger.LogStatus("AbilityButton", "Ability is on cooldown");
            SetButtonState();

            OnAbilityClickedDuringCooldown();
            return;
        }

        if (HeroAbility.ExecuteAbility(false, false)) {
            Logger.LogStatus("AbilityButton", "Executing ability");
            Game.PlaySoundByName(m_abilityActivateSound, Game.GenericSoundBankID, null);
            // The lifetime cast counter grows only when ExecuteAbility reports success.
            GlobalStats.LifetimeHeroAbilityCastings.Add(1);
        }
        else {
            Logger.LogStatus("AbilityButton", "Ability is currently executing");
        }
    }

    /// <summary>
    /// MODAL_POPUP is posted first. Cancelling, a failed Create and the confirm path through
    /// TriggerResetCooldown each call ModalPopupClosed to balance it.
    /// </summary>
    private void OnAbilityClickedDuringCooldown() {
        Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
        Canvas rootCanvas = GetComponentInParent<Canvas>();
        // Augmentable abilities get a two-choice popup: reset the cooldown, or reset it and super
        // charge. All other abilities get the reset-only popup.
        if (HeroAbility.CanAugment) {
            RefreshSuperChargePopupControl refreshSuperChargePopup = RefreshSuperChargePopupControl.Create(rootCanvas);
            if (refreshSuperChargePopup != null) {
                // GetCost is handed over as a delegate, so the price is computed when the popup
                // calls it rather than here.
                RefreshPopupControl.RefreshArgs resetArgs = new RefreshPopupControl.RefreshArgs {
                    GetCost = GetCurrentGemCost,
                    OnConfirm = OnResetCooldownForGems,
                    m_name = HeroAbility.AbilityName
                };
                RefreshPopupControl.RefreshArgs superchargeArgs = new RefreshPopupControl.RefreshArgs {
                    GetCost = GetSuperChargeCost,
                    OnConfirm = OnSuperChargeForGems,
                    m_name = HeroAbility.AbilityName
                };
                refreshSuperChargePopup.Show(resetArgs, superchargeArgs, OnModalCancelled);
            }
            else {
                OnModalCancelled();
            }
            return;
        }

        RefreshPopupControl refreshPopup = RefreshPopupControl.Create(rootCanvas);
        if (refreshPopup != null) {
            RefreshPopupControl.RefreshArgs args = new RefreshPopupControl.RefreshArgs {
                m_confirmText = MonoSingleton<GameClient>.Instance.ClientConstants.m_resetPowerForGemsText,
                GetCost = GetCurrentGemCost,
                OnConfirm = OnResetCooldownForGems,
                m_name = HeroAbility.AbilityName
            };
            refreshPopup.Show(args, OnModalCancelled);
        }
        else {
            OnModalCancelled();
        }
    }

    /// <summary>
    /// Writes this ability's remaining cooldown into a global stat and then returns the global
    /// reset-cost stat, keeping that order on each call.
    /// </summary>
    private long GetCurrentGemCost() {
        GlobalStats.AbilityCooldownSecondsRemaining.Set(HeroAbility.CooldownRemainingSeconds);
        return GlobalStats.AbilityCooldownResetCost.Value;
    }

    private void OnResetCooldownForGems(long a_cost) {
        TriggerResetCooldown(a_cost, "Reset Hero Cooldown");
    }

    /// <summary>
    /// Same pattern as GetCurrentGemCost, but it also publishes the total cooldown before reading
    /// the super charge cost.
    /// </summary>
    private long GetSuperChargeCost() {
        GlobalStats.AbilityCooldownSecondsRemaining.Set(HeroAbility.CooldownRemainingSeconds);
        GlobalStats.AbilityCooldownSecondsTotal.Set(HeroAbility.CooldownRemainingTotal);
        return GlobalStats.AbilitySuperChargeCost.Value;
    }

    /// <summary>
    /// The super charge runs only after the gem spend and cooldown reset succeed.
    /// TriggerResetCooldown has already closed the first modal, so a second MODAL_POPUP is posted
    /// for the selector and closed in its callback.
    /// </summary>
    private void OnSuperChargeForGems(long a_cost) {
        if (TriggerResetCooldown(a_cost, "Super Charge Hero Ability")) {
            m_waitingForSuperchargeAnim = true;
            HeroAbility.SuperCharge();
            Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
            // The callback clears m_waitingForSuperchargeAnim before refreshing, so later
            // super-charged events refresh the indicator again.
            SuperChargeSelector.Show(HeroAbility.Ability, () => {
                m_waitingForSuperchargeAnim = false;
                RefreshSuperCharge();
                Game.instance.ModalPopupClosed();
            });
        }
    }

    /// <summary>
    /// Returns true only when gems were spent and the ability was reset. The modal is closed before
    /// the affordability check, so an unaffordable confirm still dismisses the popup and plays the
    /// error sound.
    /// </summary>
    private bool TriggerResetCooldown(long a_cost, string a_reason) {
        if (Game.instance == null || Game.instance.StateMachine == null) {
            return false;
        }

        Game.instance.ModalPopupClosed();

        if (!MonoSingleton<GameClient>.Instance.Gems.CanAfford(a_cost)) {
            Game.PlayGenericErrorSound();
            return false;
        }

        // Both the reset path and the super charge path record the spend as RESET_HERO_COOLDOWN;
        // only the reason text tells them apart.
        MonoSingleton<GameClient>.Instance.SpendGem(a_cost, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Consume, a_reason, GameClient.GameItemType.RESET_HERO_COOLDOWN, HeroAbility.AbilityTID));

        HeroAbility.Reset();
        return true;
    }

    private void OnModalCancelled() {
        if (Game.instance == null || Game.instance.StateMachine == null) {
            return;
        }

        Game.instance.ModalPopupClosed();
    }

    /// <summary>
    /// Entering edit mode starts the shake at a random curve time, so several buttons do not shake
    /// in step. Leaving edit mode restores an upright rotation.
    /// </summary>
    public void SetEditMode(bool a_mode) {
        m_isEditing = a_mode;

        if (a_mode) {
            m_editTime = Random.Range(0f, m_shakeCurve.length);
        }
        else {
            transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Reapplies the icon, then picks the visuals by priority: asleep, then effect running, then
    /// cooldown, then ready.
    /// </summary>
    public void SetButtonState() {
        m_abilityButtonImage.sprite = AbilityIcon;
        if (IsAwakened) {
            if (HeroAbility.ActiveTimeRemaining > 0.0f) {
                SetAbilityStartedState();
            }
            else if (HeroAbility.IsOnCooldown) {
                SetAbilityCooldownState();
            }
            else {
                SetAbilityReadyState();
            }
        }
        else {
            // The asleep visuals match the ready state and the button stays interactable, so a
            // click reaches the not-awake branch and plays the error sound.
            m_button.interactable = true;
            m_timerPanel.SetActive(false);
            m_coolDownText.gameObject.SetActive(false);
            m_effectText.gameObject.SetActive(false);
            m_overlayImage.color = Color.clear;
        }
    }

    protected void HeroAwakenHandler(HeroInstance a_hero) {
        SetButtonState();
    }

    protected void PetAwakenHandler(PetInstance a_pet) {
        SetButtonState();
    }

    protected void PetSleepingHandler(PetInstance a_pet) {
        SetButtonState();
    }

    protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate) {
        SetAbilityStartedState();
    }

    /// <summary>
    /// Refreshes the super charge indicator when an ability completes, then moves the button to
    /// cooldown or ready depending on the template.
    /// </summary>
    protected void AbilityCompleteHandler(HeroAbilityTemplate a_abilityTemplate) {
        RefreshSuperCharge();

        if (a_abilityTemplate.IsOnCooldown) {
            SetAbilityCooldownState();
        }
        else {
            SetAbilityReadyState();
        }
    }

    protected void AbilityReadyHandler(HeroAbilityTemplate a_abilityTemplate) {
        SetAbilityReadyState();
    }

    /// <summary>
    /// Ignored while this button's own selector is open; the selector's callback does the refresh
    /// instead.
    /// </summary>
    private void OnAbilitySuperCharged(EventParticipant a_participant, ClickerEvents a_event) {
        if (!m_waitingForSuperchargeAnim) {
            RefreshSuperCharge();
        }
    }

    private void SetAbilityReadyState() {
        m_button.interactable = true;
        m_timerPanel.SetActive(false);
        m_coolDownText.gameObject.SetActive(false);
        m_effectText.gameObject.SetActive(false);
        m_overlayImage.color = Color.clear;
    }

    /// <summary>
    /// The effect text is cleared here and filled by Update on the next frame. The timer panel
    /// appears only for abilities with a positive effect time.
    /// </summary>
    private void SetAbilityStartedState() {
        m_abilityActive = true;
        m_overlayImage.color = Color.clear;

        if (HeroAbility.AbilityEffectTime > 0.0f) {
            m_timerPanel.SetActive(true);
            m_effectFillImage.fillAmount = 1.0f;
            m_effectFillImage.color = m_fullAbilityBarColor;
        }

        m_coolDownText.gameObject.SetActive(false);
        m_effectText.gameObject.SetActive(true);
        m_effectText.text = string.Empty;
    }

    /// <summary>
    /// Clearing m_abilityActive stops Update's bar refresh; the countdown text shown here is what
    /// Update fills from then on.
    /// </summary>
    private void SetAbilityCooldownState() {
        m_timerPanel.SetActive(false);
        m_overlayImage.color = m_cooldownOverlayColor;
        m_abilityActive = false;
        m_coolDownText.gameObject.SetActive(true);
        m_effectText.gameObject.SetActive(false);
        m_effectText.text = string.Empty;

        // Uses Unity's object truth test, so a destroyed panel is skipped just like a missing one.
        if (m_abilityPanel)
        {
            m_abilityPanel.SetBGInactive();
        }
    }

    /// <summary>
    /// Shows or hides the indicator and the FX from the ability's super charge state, and writes
    /// the multiplier into the MODIFIER text argument.
    /// </summary>
    private void RefreshSuperCharge() {
        if (HeroAbility == null)
        {
            return;
        }
        float multiplier = 1;
        bool superCharged = HeroAbility.SuperChargeActive(out multiplier);
        UIUtils.SetActive(m_superChargeIndicator, superCharged);

        if (superCharged)
        {
            CreateSuperChargeEffect();
        }
        else
        {
            DestroySuperChargeEffect();
        }

        // The multiplier is truncated to an int, so 2.5 shows as 2.
        UIUtils.SetMadlibArgs(m_superChargeModifier, "MODIFIER", (int)multiplier);
    }

    private void DestroySuperChargeEffect()
    {
        if (m_superChargeInstance != null)
        {
            Destroy(m_superChargeInstance);
            m_superChargeInstance = null;
        }
    }

    /// <summary>
    /// Creates at most one FX instance. It is skipped on low-memory devices, where only the
    /// indicator shows.
    /// </summary>
    private void CreateSuperChargeEffect()
    {
        if (m_superChargeInstance != null)
        {
            return;
        }

        if (SystemProfile.LowMemory)
        {
            return;
        }

        m_superChargeInstance = AssetFactory.Instance().InstantiateAsset(m_superChargeFXTID);

        if (m_superChargeInstance == null)
        {
            return;
        }

        // Parenting with worldPositionStays false and then resetting local position, scale and
        // rotation places the FX exactly on the anchor.
        m_superChargeInstance.transform.SetParent(m_superChargeAnchor, false);
        m_superChargeInstance.transform.localPosition = Vector3.zero;
        m_superChargeInstance.transform.localScale = Vector3.one;
        m_superChargeInstance.transform.localRotation = Quaternion.identity;
    }
}
