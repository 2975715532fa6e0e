/*
 * Shows a one-off prize offer. A loot table picks a prize type, the premium drop amount for that
 * type is cached and shown, and accepting plays a rewarded video ad whose outcome decides whether
 * currency is spawned. CreatePrizeEvent builds the popup, publishes it through the static Instance
 * and calls Init, which hooks the ad-response and close-modal handlers. OnVideoResponse must
 * report success before OnAdCompleted, since the reward is spawned only when m_adFinished is set.
 * The no, back and close-modal handlers, ad completion, ad closing and a failed ad response all
 * end in Close, which unhooks the ad handlers, clears Instance and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public class PrizeEventControl : MonoBehaviour
{
    private const int PRIZE_EVENT_UI_TID = 1869847731;

    public const string SUBSYSTEM = "PrizeEventControl";
    public const string TOKEN_AMOUNT = "Amount";

    [SerializeField] protected LocalizedText m_watchEventText;
    [SerializeField] protected Image m_prizeIcon;
    [SerializeField] protected LocalizedText m_prizeText;
    [SerializeField] private Button m_yesButton;
    [SerializeField] private Button m_noButton;
    [SerializeField] private LootTableAsset m_lootTable;

    /// <summary>
    /// Set once by AssignLoot. While it is null, Init shows an empty amount and OnAdCompleted
    /// spawns nothing.
    /// </summary>
    private SecureBigInteger m_cachedPrizeAmount;
    private Vector3? m_prizeSpawnPosition;
    /// <summary>
    /// Set by OnVideoResponse, and OnAdCompleted grants the prize only when it is true. A
    /// completion event without a prior successful response closes the popup with no reward.
    /// </summary>
    private bool m_adFinished = false;
    private PrizeTypeAsset m_activePrize = null;

    public static PrizeEventControl Instance { get; protected set; }
    /// <summary>
    /// Unity's overloaded != also treats a destroyed Instance that was never cleared as absent.
    /// </summary>
    public static bool IsEventActive { get { return Instance != null; } }
    
    /// <summary>
    /// Returns null without publishing Instance when Game or its PrizeProgression is missing, when
    /// the prefab cannot be instantiated, or when the loot table yields something other than a
    /// PrizeTypeAsset. The optional spawn position is stored before Init and is later passed to the
    /// currency spawn calls and to PopupNoVideo.
    /// </summary>
    public static PrizeEventControl CreatePrizeEvent(Vector3? a_prizeSpawnPosition = null)
    {
        if (Game.instance == null || Game.instance.PrizeProgression == null)
        {
            Logger.LogError(SUBSYSTEM, "CreatePrizeEvent() failed because Game is null or PrizeProgression is null");
            return null;
        }

        PrizeEventControl instance = AssetFactory.Instance().InstantiateComponent<PrizeEventControl>(PRIZE_EVENT_UI_TID);

        if (instance == null)
        {
            Logger.LogError(SUBSYSTEM, "CreatePrizeEvent - Unable to create object using AssetPath - " + PRIZE_EVENT_UI_TID);
            return null;
        }

        // Loot must be assigned before Init, because Init reads m_activePrize.Name and IconTID.
        if (!instance.AssignLoot())
        {
            Logger.LogError(SUBSYSTEM, "CreatePrizeEvent - Unable to create prize from table!");
            return null;
        }

        Instance = instance;
        Instance.m_prizeSpawnPosition = a_prizeSpawnPosition;

        RectTransform rectTransform = instance.GetComponent<RectTransform>();
        EverUIUtils.SetParent(rectTransform, GameScreen.Instance.transform);
        instance.Init();

        return instance;
    }    

    void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        BackButtonEventData eventData = a_participant.GetDataByType<BackButtonEventData>();
        if (eventData != null)
        {
            eventData.Complete = true;
        }

        Close();
    }

    protected void Init()
    {
        // The amount is formatted once and reused under the Amount token in both the watch text
        // and the prize text.
        string bigIntegerString = m_cachedPrizeAmount != null ? m_cachedPrizeAmount.Data.ToDisplayString() : string.Empty; 

        m_watchEventText.m_madLibs.AddArg(TOKEN_AMOUNT, bigIntegerString);
        m_watchEventText.m_madLibs.AddArg("AmountType", m_activePrize.Name);
        m_watchEventText.RefreshText();


        // A null sprite leaves the icon's existing sprite in place.
        SpriteDisplayData sprite = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_activePrize.IconTID, 1, AssetCacher.FlushMethod.Remove);

        if (sprite != null)
        {
            m_prizeIcon.sprite = sprite.UISprite;
        }

        m_prizeText.m_madLibs.AddArg(TOKEN_AMOUNT, bigIntegerString);
        m_prizeText.RefreshText();

        // Subscribed before any ad is requested, so OnVideoResponse receives the response to the
        // request made in OnYesButton. Close removes this subscription.
        MonoSingleton<MarketingManager>.Instance.OnAdRequestComplete += OnVideoResponse;

        if (MonoSingleton<GameClient>.Instance.ClientEventManager)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP, OnClose);
        }

        // Pairs with Game.instance.ModalPopupClosed in Close.
        Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
    }

    void Start()
    {
        // Back-button registration happens here, while close-modal registration happens in Init;
        // OnDestroy removes both.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    void OnDestroy()
    {
        if (Game.instance != null)
        {
            // Clears the in-ad flag set by OnYesButton, however the popup goes away.
            Game.instance.IsInTapjoyAd = false;
        }

        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CLOSE_MODAL_POPUP, OnClose);
        }

        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    /// <summary>
    /// Static, so it closes whichever popup Instance currently holds rather than a particular
    /// object.
    /// </summary>
    static void OnClose(EventParticipant a_a_participant, ClickerEvents a_a_event)
    {
        Destroy();
    }

    public static void Destroy()
    {
        // Unity's bool conversion is false for both null and destroyed objects.
        if (Instance)
            Instance.Close();
    }

    public void Close()
    {
        Game.instance.ModalPopupClosed();
        if (MonoSingleton<MarketingManager>.HasInstance)
        {
            MonoSingleton<MarketingManager>.Instance.OnAdRequestComplete -= OnVideoResponse;
            MonoSingleton<MarketingManager>.Instance.OnTapjoyAdCompleted -= OnAdCompleted;
            MonoSingleton<MarketingManager>.Instance.OnAdClosed -= OnAdClosed;
        }

        // Keeps an older popup that is closing from clearing a newer Instance.
        if (Instance == this)
        {
            Instance = null;
        }
        // With an argument this resolves to UnityEngine.Object.Destroy, not to the parameterless
        // static Destroy above.
        Destroy(this.gameObject);
    }

    public void OnYesButton()
    {
        if (Game.instance)
        {
            Game.instance.IsInTapjoyAd = true;
        }

        MonoSingleton<MarketingManager>.Instance.OnTapjoyAdCompleted += OnAdCompleted;
        MonoSingleton<MarketingManager>.Instance.OnAdClosed += OnAdClosed;

        // Gold requests the placement string "Critter", any other type except None requests
        // "CritterPlus", and None passes null.
        string prizeType = null;
        if (m_activePrize.Type == PrizeTypeAsset.PrizeType.Gold)
        {
            prizeType = "Critter";
        }
        else if (m_activePrize.Type != PrizeTypeAsset.PrizeType.None)
        {
            prizeType = "CritterPlus";
        }

        MonoSingleton<MarketingManager>.Instance.DisplayClientRewardedVideoAd(prizeType);

        // Disabling both buttons stops a second ad request. The popup then waits for the ad
        // events.
        m_yesButton.interactable = false;
        m_noButton.interactable = false;
    }

    public void OnNoButton()
    {
        if (m_activePrize != null)
        {
            EverAnalytics.LogUnrewardedAdEvent(false, false, m_activePrize.ETLImportantString);
        }

        Close();
    }

    public void OnAdCompleted()
    {
        Logger.LogStatus(SUBSYSTEM, "OnAdCompleted");

        if (m_adFinished && m_cachedPrizeAmount != null)
        {
            // Gold passes 10 as the second spawn argument where Essence and Gems pass 1. Any other
            // type grants nothing but still closes.
            switch (m_activePrize.Type)
            {
                case PrizeTypeAsset.PrizeType.Essence:
                    InventoryManager.SpawnEssence(m_cachedPrizeAmount.Data, 1, m_prizeSpawnPosition);
                    break;
                case PrizeTypeAsset.PrizeType.Gems:
                    InventoryManager.SpawnGems(m_cachedPrizeAmount.Data, 1, m_prizeSpawnPosition);
                    break;
                case PrizeTypeAsset.PrizeType.Gold:
                    InventoryManager.SpawnGold(m_cachedPrizeAmount.Data, 10, m_prizeSpawnPosition);
                    break;
                default:
                    break;
            }

            
        }

        Close();
    }

    public void OnAdClosed()
    {
        Logger.LogStatus(SUBSYSTEM, "OnAdClosed");
        Close();
    }

    public void OnVideoResponse(MarketingManager.AdRequestType a_request, MarketingManager.AdRequestResponse a_response)
    {
        // Any other request type or response counts as failure, including responses to other ad
        // requests, so the no-video popup is shown and this popup closes.
        if (a_request == MarketingManager.AdRequestType.ClientRewardedVideoAd && a_response == MarketingManager.AdRequestResponse.Success)
        {
            m_adFinished = true;
            EverAnalytics.LogUnrewardedAdEvent(true, true, m_activePrize.ETLImportantString);
        }
        else
        {
            m_adFinished = false;
            EverAnalytics.LogUnrewardedAdEvent(true, false, m_activePrize.ETLImportantString);
            PopupNoVideo.Create(m_prizeSpawnPosition);
            Close();
        }
    }

    private bool AssignLoot()
    {
        // The is test is false for null, so a PrizeTypeAsset that passes is never null. Anything
        // else makes CreatePrizeEvent fail.
        ItemAsset prize = InventoryManager.GetLoot(m_lootTable);
        if (prize is PrizeTypeAsset)
        {
            m_activePrize = (PrizeTypeAsset)prize;
            if (m_activePrize != null)
            {
                m_cachedPrizeAmount = GetPrizeAmount();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the premium drop stat for the prize type. None and any unlisted type get zero, which
    /// OnAdCompleted's switch skips anyway.
    /// </summary>
    private SecureBigInteger GetPrizeAmount()
    {
        switch (m_activePrize.Type)
        {
            case PrizeTypeAsset.PrizeType.Essence:
                return new SecureBigInteger(GlobalStats.PrizeEssenceDropAmountPremium.Value);
            case PrizeTypeAsset.PrizeType.Gems:
                return new SecureBigInteger(GlobalStats.PrizeGemDropAmountPremium.Value);
            case PrizeTypeAsset.PrizeType.Gold:
                return new SecureBigInteger(GlobalStats.PrizeGoldDropAmountPremium.Value);
            default:
                return new SecureBigInteger(BigInteger.CreateWithValueZero);
        }
    }
}
