/*
 * Popup shown when an ad is unavailable, granting a substitute loot item when dismissed. Create
 * instantiates the prefab under the game screen, stores it in the static Instance and runs Init,
 * which takes the loot from PrizeProgression and shows its icon and name. Close, reached from the
 * collect button, the back-button event or the static Destroy, posts SUCCESS to the game state
 * machine, spawns the loot at the stored position and destroys the popup.
 */
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

using Platform;
using Platform.Login;

using Accounting;

public class PopupNoVideo : MonoBehaviour {
    #region Constants
    /// <summary>
    /// Template ID handed to AssetFactory in Create.
    /// </summary>
    private const int POPUP_NOVIDEO_TID = 542302277;
    #endregion

    #region Properties
    private ItemAsset m_loot;
    /// <summary>
    /// Optional spawn position passed to InventoryManager.SpawnItem on Close.
    /// </summary>
    private Vector3? m_lootSpawnPosition;
    /// <summary>
    /// Most recently created popup; Close clears it only while it still refers to that popup.
    /// </summary>
    public static PopupNoVideo Instance { get; protected set; }

    [SerializeField]
    protected Image m_boostIcon = null;
    [SerializeField]
    protected LocalizedText m_boostText = null;
    #endregion

    #region Public Interface
    public static PopupNoVideo Create(Vector3? a_lootSpawnPosition)
    {
        PopupNoVideo control = AssetFactory.Instance().InstantiateComponent<PopupNoVideo>(POPUP_NOVIDEO_TID);
        if (control == null)
        {
            Platform.Logging.Logger.LogError("PopupNoVideo", "Create - Unable to create object using AssetPath - " + POPUP_NOVIDEO_TID);
            return null;
        }

        Instance = control;
        Instance.m_lootSpawnPosition = a_lootSpawnPosition;

        RectTransform controlRect = control.GetComponent<RectTransform>();
        EverUIUtils.SetParent(controlRect, GameScreen.Instance.transform);

        control.Init();
        return control;
    }
    #endregion

    #region Private Interface
    protected void Init()
    {
        m_loot = Game.instance.PrizeProgression.GetAdNotAvailableLoot();

        // The icon is set only when the sprite data is found; the loot name fills the Boost
        // argument.
        SpriteDisplayData sprite = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_loot.IconTID);
        if(sprite != null)
        {
            m_boostIcon.sprite = sprite.UISprite;
        }

        m_boostText.m_madLibs.AddArg<string>("Boost", m_loot.Name);
        m_boostText.RefreshText();
    }

    /// <summary>
    /// Marks the back-button event data complete, when present, before closing.
    /// </summary>
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }

        Close();
    }
   
    #endregion

    #region MonoBehaviour Functions
    /// <summary>
    /// Registered here and unregistered in OnDestroy, each only while a GameClient exists.
    /// </summary>
    private void Start()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    private void OnDestroy()
    {
        if(MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }
    #endregion

    #region Actions Binding

    private static void OnClose(EventParticipant a_participant, ClickerEvents a_event)
    {
        Destroy();
    }

    /// <summary>
    /// Posts SUCCESS when a Game exists, then closes the current Instance if there is one.
    /// </summary>
    public static void Destroy()
    {
        if ((bool)Game.instance)
        {
            Game.instance.StateMachine.Post(Game.Events.SUCCESS, null, true);
        }

        if (Instance != null)
        {
            Instance.Close();
        }
    }

    public void Close()
    {
        if ((bool)Game.instance)
        {
            Game.instance.StateMachine.Post(Game.Events.SUCCESS, null, true);
        }

        // Tags the loot grant as a reward with a details string for the ledger.
        PurchaseInfo purchaseInfo = new PurchaseInfo(Ledger.Reason.Reward);
        purchaseInfo.gameDetails = "Opt-in non-rewarded ad playback problem";
        InventoryManager.SpawnItem(m_loot, false, m_lootSpawnPosition, purchaseInfo);

        if (Instance == this)
        {
            Instance = null;
        }

        Destroy(gameObject);
    }

    public void OnCollectBtnClick()
    {
        Close();
    }
    #endregion
}
