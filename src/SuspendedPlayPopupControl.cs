/*
 * Shows a welcome-back popup with the passive gold earned while away. The amount counts up from
 * zero alongside the active vault chest's fill animation, and the popup offers a rewarded video to
 * multiply it or a purchase of the next vault level. Initialize parents the popup under the game
 * screen, hides every chest and resolves the upgrade store item; Update retries that until it
 * completes, and a coroutine waits for the catalog if needed. Show reads the pending gold, picks
 * the chest for the current vault level and starts the count-up. Start subscribes to ad and client
 * events and posts the modal popup event, and OnDestroy reverses these and raises OnUIClosed.
 * Collecting passes m_pendingGold to the simulator. The ad reward may have multiplied it, and a
 * vault purchase may have recalculated it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

public class SuspendedPlayPopupControl : MonoBehaviour
{
    /// <summary>
    /// Used as the placement key for the ad availability check, the ad request and every analytics
    /// call in this class.
    /// </summary>
    public const string UnrewardedETLType = "WelcomeBack";

    public const string SUBSYSTEM = "SuspendedPlayPopupControl";
    private const string WAIT_FOR_CATALOG_LOAD_RUNNABLE_NAME = "WaitForCatalogLoad";
    /// <summary>
    /// Static, so listeners subscribe on the type. It is raised from OnDestroy of any instance.
    /// </summary>
    public static event Action OnUIClosed;

    [SerializeField]
    private Text m_goldText;
    [SerializeField]
    private GameObject m_fullArrowObject;
    [SerializeField]
    private AwayArrowPercentCompleteUI m_percentCompleteUI;
    [SerializeField]
    private LocalizationText m_facebookConnectNoticeTitle;
    [SerializeField]
    private LocalizationText m_facebookConnectNoticeText;

    [SerializeField]
    private GameObject m_DealVideoObject;
    [SerializeField]
    private LocalizedText m_UpgradeBtnCostText;
    [SerializeField]
    private Button m_UpgradeButton;


    [LocalizedTextArgumentAttribute("VAULTNAME")]
    [SerializeField]
    protected LocalizedText m_vaultNameText;

    [SerializeField]
    [LocalizedTextArgumentAttribute("MAX_HOURS")]
    protected LocalizedText m_vaultDetailText;
    [SerializeField]
    private LocalizationText m_buyText;

    [Header("FX")]
    [SerializeField]
    private ParticleSystem m_Pfx_ChestTransition;
    [SerializeField]
    private GlobalSoundGroup m_chestTransitionSound;

    /// <summary>
    /// Pooled in Initialize and created by PlayVideoWatchFX once an ad reward is applied.
    /// </summary>
    [TemplateIDField(typeof(GameObject), "Video Watch FX", "FX to create/play after a video is watched and gold doubled")]
    [SerializeField]
    private int m_videoWatchFXID;
    [SerializeField]
    private Transform m_videoWatchParent;
    [SerializeField]
    private GlobalSoundGroup m_videoWatchFXSound;

    [Header("Store Panel")]
    [SerializeField]
    private GameObject m_storePanel;

    [LocalizedTextArgumentAttribute("VAULTNAME")]
    [SerializeField]
    private LocalizedText m_storePanelBannerText;
    [LocalizedTextArgumentAttribute("CURRENT")]
    [LocalizedTextArgumentAttribute("NEXT")]
    [SerializeField]
    private LocalizedText m_storePanelDescriptionText;
    [SerializeField]
    private Image m_storePanelIcon;
    [SerializeField]
    private Text m_storePanelPriceText;
    /// <summary>
    /// Indexed by the current vault level in SetStorePanel. Level 0 and levels past the array's end
    /// leave the icon unchanged.
    /// </summary>
    [SerializeField]
    private Sprite[] m_panelIconsByLevel;
    [SerializeField]
    private GameObject m_loadingAdObject;

    [SerializeField]
    [Header("Chests")]
    protected List<ChestAnimationControl> m_chestAnimations;
    [SerializeField]
    private int m_videoGoldMultiplier = 2;

    private ChestAnimationControl m_activeChest;
    private Store.Item m_item;

    /// <summary>
    /// Set once the ad reward is granted. ShowAdLoadingCR uses it to decide whether to bring back
    /// the deal button.
    /// </summary>
    private bool m_adFinished = false;
    /// <summary>
    /// Set by any ad response. When it is still false, Hide logs the popup as closed without ad
    /// engagement.
    /// </summary>
    private bool m_playerEngagedAd = false;
    /// <summary>
    /// Keeps a repeated completion event from multiplying the gold twice.
    /// </summary>
    private bool m_adViewFinishedHandlerProcessed = false;
    private BigInteger m_pendingGold = BigInteger.CreateWithValueZero;
    /// <summary>
    /// Fraction of the vault's maximum simulated time. It is the point the chest animation plays
    /// to.
    /// </summary>
    private float m_chestFillTarget;

    private static BigInteger BigIntZero = BigInteger.CreateWithValueZero;

    //timer stuff
    private float m_duration;
    /// <summary>
    /// m_duration counts the seconds elapsed in the current gold count-up and is reset to 0 when
    /// the count-up ends.
    /// </summary>
    private float m_startTime;
    private bool m_updateGold;

    /// <summary>
    /// False until SetItemData reaches a final state: no tier, no SKU, or the button was filled in.
    /// Update keeps calling SetItemData while it is false.
    /// </summary>
    private bool HasSetItemData { get; set; }

    public void Initialize()
    {
        // We need to unlink the FX so that it doesn't destroy itself when we unload the current level while showing this panel
        GameClient.Instance.PoolObject(m_videoWatchFXID);

        if (GameScreen.Instance != null)
        {
            transform.SetParent(GameScreen.Instance.transform, false);
            // The deal video button is hidden when there is no marketing manager or the ad can't
            // be shown. This check runs only when a GameScreen exists.
            if (!MarketingManager.Instance || !MarketingManager.Instance.CanShowClientRewardedVideoAd(UnrewardedETLType))
            {
                m_DealVideoObject.SetActive(false);
            }
        }

        // Turn off all the chests
        foreach (var chest in m_chestAnimations)
        {
            chest.gameObject.SetActive(false);
        }

        HasSetItemData = false;
        SetItemData();
    }

    public void HideShopPanel()
    {
        m_storePanel.SetActive(false);
    }

    private void SetItemData()
    {
        m_item = null;

        // Looks up the tier one above the current vault level, which is the level an upgrade would
        // buy; for example, level 2 looks up tier 3.
        PassiveSimulationTierData.SimulationTier tierData = Singleton<PassiveSimulator>.Instance().FindSimulationTier((int)(Singleton<PremiumUpgrades>.Instance().TreasureVaultLevel + 1));

        if (tierData == null)
        {
            Logger.LogStatus(SUBSYSTEM, "No simulationTier available, hiding upgrade button");
            HideUpgradeButton();
            HasSetItemData = true;
            return;
        }

        if (String.IsNullOrEmpty(tierData.UpgradeSKU))
        {
            Logger.LogStatus(SUBSYSTEM, "No upgrade sku specified, hiding upgrade button");
            HideUpgradeButton();
            HasSetItemData = true;
            return;
        }

        m_item = Store.Catalog.GetItem(tierData.UpgradeSKU);

        string strCost = string.Empty;

        if (m_item != null)
        {
            // Chooses the string by comparing the two numbers. With cost 5 and sale 3 the cost
            // string is shown; with cost 3 and sale 5 the sale string is shown.
            strCost = m_item.cost >= m_item.sale ? m_item.costStr : m_item.saleStr;
            Logger.LogStatus(SUBSYSTEM, string.Format("catalog item was found with cost {0} and sale {1}", m_item.cost, m_item.sale));
        }
        else
        {
            Logger.LogStatus(SUBSYSTEM, "catalog item not found");
            strCost = m_buyText.Text;

            if (!Store.Catalog.IsCatalogLoaded)
            {
                Logger.LogStatus(SUBSYSTEM, "catalog not loaded. starting a wait for the catalog");
                Runnable.Run(WaitForCatalogLoad(), WAIT_FOR_CATALOG_LOAD_RUNNABLE_NAME);
            }

            // Returns without setting HasSetItemData, so Update calls this again every frame until
            // the item is found.
            return;
        }


        if (m_UpgradeButton != null)
        {
            m_UpgradeButton.gameObject.SetActive(true);
            m_UpgradeBtnCostText.m_madLibs.AddArg("Generic", strCost);
            m_UpgradeBtnCostText.RefreshText();
        }

        HasSetItemData = true;
    }

    private IEnumerator WaitForCatalogLoad()
    {
        // Polls once per frame. SetItemData then runs again and may set up the upgrade button.
        while (!Store.Catalog.IsCatalogLoaded)
        {
            yield return null;
        }
        Logger.LogStatus(SUBSYSTEM, "catalog loaded. refreshing display");

        SetItemData();
    }

    private void HideUpgradeButton()
    {
        var gameObj = m_UpgradeButton != null ? m_UpgradeButton.gameObject : null;

        // Only deactivates a button that is active in the hierarchy; a missing button is ignored.
        if (gameObj != null && gameObj.activeInHierarchy)
        {
            gameObj.SetActive(false);
        }
    }

    public void ShowShopPanel()
    {
        m_storePanel.SetActive(true);
        SetStorePanel();
    }

    private void SetStorePanel()
    {
        // Needs the item that SetItemData found, so the shop panel can't be filled before the
        // catalog lookup succeeds.
        if (m_item == null)
        {
            Logger.LogError(SUBSYSTEM, "m_item is null, try calling SetItemdata() first");
            return;
        }

        int currentLevel = (int)GlobalStats.PremiumTreasureVaultLevel.Get();
        // The current tier supplies the CURRENT hours and the next tier supplies the vault name
        // and the NEXT hours.
        PassiveSimulationTierData.SimulationTier currentTier = Singleton<PassiveSimulator>.Instance().FindSimulationTier(currentLevel);

        PassiveSimulationTierData.SimulationTier nextUpgradeTier = Singleton<PassiveSimulator>.Instance().FindSimulationTier(currentLevel + 1);

        //update banner
        m_storePanelBannerText.m_madLibs.AddArg("VAULTNAME", nextUpgradeTier.VaultName);
        m_storePanelBannerText.RefreshText();

        //update hours info
        m_storePanelDescriptionText.m_madLibs.AddArg("CURRENT", currentTier.MaxSimulationHours);
        m_storePanelDescriptionText.m_madLibs.AddArg("NEXT", nextUpgradeTier.MaxSimulationHours);
        m_storePanelDescriptionText.RefreshText();

        //update price text
        if (m_storePanelPriceText != null)
            m_storePanelPriceText.text = m_item.costStr;
        
        //update icon
        if (currentLevel > 0 && currentLevel < m_panelIconsByLevel.Length)
        {
            m_storePanelIcon.sprite = m_panelIconsByLevel[currentLevel];
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);

        m_fullArrowObject.SetActive(false);

        // The text starts at 0 because UpdateGoldAmount counts up to the pending amount from
        // there.
        m_goldText.text = "0";
        // Pending gold is read once here. Only OnAdCompleted and UpdateVault change the local copy
        // after this.
        m_pendingGold = Singleton<PassiveSimulator>.Instance().PendingPassiveGold;
        Logger.LogStatus(SUBSYSTEM, "Show - setting pendingGold to " + m_pendingGold.ToDisplayString());

        SetVault();

        Game.PlaySoundByName("WelcomeBack_Start", Game.GenericSoundBankID);

        //update the gold UI text to tick instead of instantly updating it
        m_updateGold = true;

        //kick off a new MP task to check for daily news
        MarketingManager.Instance.CheckDailyNewsFresh();
    }
    
    public void Hide()
    {
        // A close without any ad response is logged as not engaged.
        if (!m_playerEngagedAd)
        {
            EverAnalytics.LogUnrewardedAdEvent(false, false, UnrewardedETLType);
        }

        Destroy(gameObject);
    }

    void Update()
    {
        if (!HasSetItemData)
        {
            // Retries item lookup each frame until it has been resolved once.
            SetItemData();
        }

        UpdateGoldAmount();
    }

    private void SetVault()
    {
        int vaultLevel = (int)GlobalStats.PremiumTreasureVaultLevel.Get();

        PassiveSimulationTierData.SimulationTier vaultTierData = Singleton<PassiveSimulator>.Instance().FindSimulationTier(vaultLevel);

        if (vaultTierData == null)
        {
            m_chestFillTarget = 0;
            HideActiveChest();
            m_activeChest = null;
        }
        else
        {
            // For example, 3600 simulated seconds in a tier with 7200 maximum gives a target of
            // 0.5.
            m_chestFillTarget = Singleton<PassiveSimulator>.Instance().SimulateTime / vaultTierData.MaxSimulationSeconds;

            ChestAnimationControl nextActiveChest = m_chestAnimations[vaultLevel];

            // The chest swap, particles and sound play only when the vault level maps to a
            // different chest, such as after buying a level.
            if (m_activeChest != nextActiveChest)
            {
                HideActiveChest();

                m_activeChest = nextActiveChest;
                m_activeChest.gameObject.SetActive(true);
                m_activeChest.Show();

                m_Pfx_ChestTransition.Play();

                m_chestTransitionSound.Play();
            }

            m_activeChest.PlayAnimationToPercentageOverDuration(m_chestFillTarget);

			m_vaultNameText.m_madLibs.AddArg("VAULTNAME", vaultTierData.VaultName);
            m_vaultNameText.RefreshText();

			m_vaultDetailText.m_madLibs.AddArg("MAX_HOURS", vaultTierData.MaxSimulationHours);
            m_vaultDetailText.RefreshText();
        }
    }

    private void HideActiveChest()
    {
        if (m_activeChest != null)
        {
            if (m_activeChest.gameObject.activeInHierarchy)
            {
                m_activeChest.gameObject.SetActive(false);
            }

			m_activeChest.Hide();
        }
    }

    public void OnCollectGold()
    {
        // The collected amount includes any ad multiplier already applied to m_pendingGold.
        Singleton<PassiveSimulator>.Instance().Collect(m_pendingGold);
        Hide();
    }

    public void WatchDealVideo()
    {
        MarketingManager.Instance.DisplayClientRewardedVideoAd(UnrewardedETLType);

        // The coroutine runs up to its first yield inside StartCoroutine, so the two lines below
        // run after its first IsAdRunning check.
        StartCoroutine(ShowAdLoadingCR());
        m_DealVideoObject.SetActive(false);
        ShowAdLoading(true);
    }

    IEnumerator ShowAdLoadingCR()
    {
        while(MarketingManager.Instance.IsAdRunning)
        {
            yield return null;
        }

        // The deal button returns only when no reward was granted, so the player can try again.
        if (!m_adFinished)
        {
            m_DealVideoObject.SetActive(true);
        }

        ShowAdLoading(false);
    }

    private void ShowAdLoading(bool a_show)
    {
        if (m_loadingAdObject != null)
        {
            m_loadingAdObject.SetActive(a_show);
        }
    }

    public void OnAdCompleted()
    {
        Logger.LogStatus(SUBSYSTEM, "OnAdCompleted");
        if (m_adViewFinishedHandlerProcessed)
        {
            Logger.LogStatus(SUBSYSTEM, "AdViewFinishedHandler - ad finish already processed. doing nothing");
            return;
        }

        // A second completion after the reward leaves the gold as it is.
        if (!m_adFinished)
        {
            m_adFinished = true;
            m_DealVideoObject.SetActive(false);

            ShowAdLoading(false);

            m_adViewFinishedHandlerProcessed = true;

            // For example, 1500 pending gold with a multiplier of 2 becomes 3000, and the text
            // jumps straight to it.
            m_pendingGold *= m_videoGoldMultiplier;
            Logger.LogStatus(SUBSYSTEM, "AdViewFinishedHandler - setting pendingGold to " + m_pendingGold.ToDisplayString());

            m_goldText.text = m_pendingGold.ToDisplayString();

            PlayVideoWatchFX();
        }
    }

    private void UpdateGoldAmount()
    {
        if (m_updateGold)
        {
            // The count-up lasts as long as the active chest's animation. Without an active chest
            // the final amount is shown at once.
            if (m_activeChest == null || m_duration >= m_activeChest.AnimationDuration)
            {
                m_goldText.text = m_pendingGold.ToDisplayString();

                // Shows either the full marker or the completion percentage; exactly one of the
                // two is left active.
                if (Singleton<PassiveSimulator>.Instance().IsFull)
                {
                    m_fullArrowObject.SetActive(true);
                    m_percentCompleteUI.gameObject.SetActive(false);
                }
                else
                {
                    m_fullArrowObject.SetActive(false);
                    m_percentCompleteUI.gameObject.SetActive(true);

                    float percent = Singleton<PassiveSimulator>.Instance().SimulateTimePercent;
                    m_percentCompleteUI.SetPercent(percent);
                }

                // Ends the count-up and resets the timer so UpdateVault can start a fresh one.
                m_updateGold = false;
                m_duration = 0;
            }
            else
            {
                // The fraction is taken before the timer advances, so the first frame shows 0.
                // With a 2-second animation and 0.5 seconds elapsed it shows a quarter of the
                // pending gold. This branch runs only while the fraction is below 1.
                BigInteger gold = Lerp(BigIntZero, m_pendingGold, m_duration / m_activeChest.AnimationDuration);
                m_duration += Time.deltaTime;
                m_goldText.text = gold.ToDisplayString();
            }
        }
    }

    public void OnVideoResponse(MarketingManager.AdRequestType a_request, MarketingManager.AdRequestResponse a_response)
    {
        // Any response counts as engagement; only a successful rewarded video request is logged as
        // a success.
        m_playerEngagedAd = true;
        if (a_request == MarketingManager.AdRequestType.ClientRewardedVideoAd && a_response == MarketingManager.AdRequestResponse.Success)
        {
            EverAnalytics.LogUnrewardedAdEvent(true, true, UnrewardedETLType);
        }
        else
        {
            EverAnalytics.LogUnrewardedAdEvent(true, false, UnrewardedETLType);
        }
    }

    private void ShopPurchaseCompleteHandler()
    {
        HideShopPanel();
        // Recalculates the gold for the new vault tier after the shop purchase completes.
        UpdateVault();
    }

    public void BuyVaultLevel()
    {
        ItemPurchasePopup.Create(transform.parent).Init(m_item, ShopPurchaseCompleteHandler);
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        var bbed = a_participant.GetDataByType<BackButtonEventData>();
        if (bbed != null)
        {
            // Only marks the back-button data complete; the popup is not hidden here.
            bbed.Complete = true;
        }
    }

    private void OnVaultLevelPurchase(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Clearing the flag makes the item lookup start over for the tier above the newly bought
        // level.
        HasSetItemData = false;
        SetItemData();

        // will also update the displayed list of chests which might change
        SetVault();
    }

    private void UpdateVault()
    {
        Logger.LogStatus(SUBSYSTEM, "UpdateVault");

        int vaultLevel = (int)GlobalStats.PremiumTreasureVaultLevel.Get();
        PassiveSimulationTierData.SimulationTier currentTier = Singleton<PassiveSimulator>.Instance().FindSimulationTier(vaultLevel);

        if (currentTier == null)
        {
            Logger.LogStatus(SUBSYSTEM, string.Format("currentTier for vaultLevel {0} was not found", vaultLevel));
            return;
        }

        // Pending gold is only refreshed when the simulator reports a recalculation. Otherwise the
        // displayed amount stays as it was.
        if (Singleton<PassiveSimulator>.Instance().CalculatePassiveGold(currentTier.MaxSimulationSeconds))
        {
            m_pendingGold = Singleton<PassiveSimulator>.Instance().PendingPassiveGold;
            Logger.LogStatus(SUBSYSTEM, "UpdateVault - setting pendingGold to " + m_pendingGold.ToDisplayString());

            if (m_adFinished)
            {
                m_pendingGold *= m_videoGoldMultiplier;
                Logger.LogStatus(SUBSYSTEM, "UpdateVault - ad finished setting pendingGold to " + m_pendingGold.ToDisplayString());
            }

            // Restarts the count-up from zero toward the new amount.
            m_updateGold = true;
        }
    }

    private void PlayVideoWatchFX()
    {
        if (m_videoWatchParent == null)
        {
            Logger.LogError(SUBSYSTEM, "PlayVideoWatchFX - Cannot create but the VideoWatchParent is null!");
            return;
        }

        GameObject videoWatchFX = AssetFactory.Instance().InstantiateAsset(m_videoWatchFXID);
        if (videoWatchFX == null)
        {
            Logger.LogError(SUBSYSTEM, "PlayVideoWatchFX - Unable to create FX with ID - " + m_videoWatchFXID);
            return;
        }

        // Parented under the given transform so the effect appears in the popup.
        videoWatchFX.transform.SetParent(m_videoWatchParent);

        if (m_videoWatchFXSound != null)
        {
            m_videoWatchFXSound.Play();
        }
    }

    private void Start()
    {
        // Each subscription is guarded by the singleton's existence, and OnDestroy removes them
        // under the same checks.
        if(MonoSingleton<MarketingManager>.HasInstance)
        {
            MonoSingleton<MarketingManager>.Instance.OnAdRequestComplete += OnVideoResponse;
            MonoSingleton<MarketingManager>.Instance.OnTapjoyAdCompleted += OnAdCompleted;
        }

        if(MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED, OnVaultLevelPurchase);
        }

        Logger.LogStatus(SUBSYSTEM, "Pausing gameplay");
        // Posts the modal popup event to the game state machine while the popup is open; OnDestroy
        // reports the popup closed.
        Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
    }

    private void OnDestroy()
    {
        // Stops the catalog wait so it can't call SetItemData on a destroyed popup.
        Runnable.Cancel(WAIT_FOR_CATALOG_LOAD_RUNNABLE_NAME);

        if(MonoSingleton<MarketingManager>.HasInstance)
        {
            MonoSingleton<MarketingManager>.Instance.OnAdRequestComplete -= OnVideoResponse;
            MonoSingleton<MarketingManager>.Instance.OnTapjoyAdCompleted -= OnAdCompleted;
        }

        if(MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_UPGRADE_PURCHASED, OnVaultLevelPurchase);
        }
        
        Logger.LogStatus(SUBSYSTEM, "Pausing gameplay");
        
        if (Game.instance != null)
        {
            Game.instance.ModalPopupClosed(false);
        }
        
        // Raised last, after the handlers are removed and the game is told the popup closed.
        if(OnUIClosed != null)
        {
            OnUIClosed();
        }
    }

    /// <summary>
    /// Returns a plus the difference scaled by the fraction. UpdateGoldAmount always passes zero
    /// for a and a fraction from 0 up to, but not including, 1.
    /// </summary>
    private BigInteger Lerp(BigInteger a, BigInteger b, float a_pecent)
    {
        BigInteger result = a;
        BigInteger diff = b - a;
        // The difference is scaled by the float and rounded down, however large it is. For example,
        // a difference of 999 at 0.5 gives 499.
        BigInteger diffPercent = BigInteger.Multiply(diff, a_pecent, BigInteger.RoundingModeType.RoundDown);
        result = a + diffPercent;
        return result;
    }
}
