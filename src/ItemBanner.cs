/*
 * Shows one pooled banner at a time for an item, a resource amount or a time-gate key, and tracks
 * its lifecycle in CurrentState. Each Display method hides the previous background, fills in the
 * text and sprites, picks the active background and calls Show. Show sets the state to Blocking
 * and restarts two coroutines: one moves it to OutOfTheWay after MaxBannerBlockingTime, and the
 * other calls Finish after MaxBannerLifetime. UI_StopBlocking and UI_Finished end these phases
 * early. Finish stops both coroutines, runs and clears the OnBannerFinished handlers, hides the
 * background and returns the object to the pool.
 */
#region

using System;
using System.Collections;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ItemBanner : MonoBehaviour
{
    /// <summary>
    /// The coroutine handles are kept so that Show and Finish can stop pending timers; otherwise a
    /// timer from an earlier display could unblock or finish a reused banner.
    /// </summary>
    private Coroutine m_autoFinisherCoroutine;

    private Coroutine m_autoUnblockerCoroutine;
    /// <summary>
    /// Handlers run once in Finish and are then cleared; DisplayItemBanner adds OnSpellCast here
    /// for casting items.
    /// </summary>
    private event Action OnBannerFinished;

    [SerializeField]
    private Image m_backroundImage;

    [SerializeField]
    private Image m_resouceBackroundImage;

    [SerializeField]
    private Text m_resourcePreText = null;

    [SerializeField]
    private Text m_resourceText = null;

    [SerializeField]
    private LocalizationText m_resourceString = null;

    [SerializeField]
    private Image m_resourceImage = null;

    [SerializeField]
    private Text m_text = null;

    [TemplateIDField(typeof(SpriteDisplayData), "Time Gate Sprite TID")]
    [SerializeField]
    private int m_timeGateSpriteTID = 0;

    [SerializeField]
    private LocalizationText m_timeGateText = null;

    [SerializeField]
    [TemplateIDField(typeof(SpriteDisplayData), "Gold Sprite TID")]
    private int m_goldSpriteTID = 0;

    [SerializeField]
    [TemplateIDField(typeof(SpriteDisplayData), "Gem Sprite TID")]
    private int m_gemSpriteTID = 0;

    [TemplateIDField(typeof(SpriteDisplayData), "Essence Sprite TID")]
    [SerializeField]
    private int m_essenceSpriteTID = 0;

    [TemplateIDField(typeof(SpriteDisplayData), "Skill Point Sprite TID")]
    [SerializeField]
    private int m_skillPointSpriteTID = 0;


    [SerializeField]
    private Image m_image;

    [SerializeField]
    private Image m_frameImage;

    /// <summary>
    /// Records which of the two backgrounds the current display uses, so the next display or Finish
    /// can hide it.
    /// </summary>
    private Image m_activeBackroundImage;


    [Serializable]
    public enum BannerState
    {
        Invalid,
        Blocking,
        OutOfTheWay,
        Finished
    }

    public BannerState CurrentState { get; private set; }

    public float MaxBannerBlockingTime
    {
        get { return 3f; }
    }

    public float MaxBannerLifetime
    {
        get { return 12f; }
    }

    /// <summary>
    /// Both backgrounds start hidden; Show turns on only the active one.
    /// </summary>
    private void Awake()
    {
        if (m_backroundImage != null)
        {
            m_backroundImage.gameObject.SetActive(false);
        }

        if (m_resouceBackroundImage != null)
        {
            m_resouceBackroundImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Alpha drops to zero at once, so the banner vanishes even though Finish returns it to the
    /// pool after a delay.
    /// </summary>
    public void Cleanup()
    {
        ImmediateFadeOut();
        Finish();
    }

    public void UI_StopBlocking()
    {
        if (m_autoUnblockerCoroutine != null)
        {
            StopCoroutine(m_autoUnblockerCoroutine);
            m_autoUnblockerCoroutine = null;
        }

        CurrentState = BannerState.OutOfTheWay;
    }

    public void UI_Finished()
    {
        Finish();
    }

    public void DisplayItemBanner(ItemBannerManager.ItemAssetData a_itemData)
    {
        if (m_activeBackroundImage != null)
        {
            m_activeBackroundImage.gameObject.SetActive(false);
        }

        // Empty text leaves the label showing whatever it held before.
        if (!String.IsNullOrEmpty(a_itemData.m_itemText))
        {
            m_text.text = a_itemData.m_itemText;
        }

        if (m_image != null && a_itemData.m_itemSprite != null)
        {
            m_image.sprite = a_itemData.m_itemSprite;
        }

        if (a_itemData.m_isCasting)
        {
            OnBannerFinished += OnSpellCast;
        }

        m_activeBackroundImage = m_backroundImage;
        Show();
    }

    public void DisplayResourceBanner(ItemBannerManager.ResourceData a_currentResource)
    {
        if (m_activeBackroundImage != null)
        {
            m_activeBackroundImage.gameObject.SetActive(false);
        }

        // Resource types outside these four cases leave sddTid at 0; the sprite is then loaded
        // only if tid.IsNull accepts that value.
        int sddTid = 0;
        switch (a_currentResource.m_resourceType)
        {
            case InventoryManager.ResourceType.GOLD:
                sddTid = m_goldSpriteTID;
                break;
            case InventoryManager.ResourceType.GEMS:
                sddTid = m_gemSpriteTID;
                break;
            case InventoryManager.ResourceType.ESSENCE:
                sddTid = m_essenceSpriteTID;
                break;
            case InventoryManager.ResourceType.SKILLPOINTS:
                sddTid = m_skillPointSpriteTID;
                break;
        }

        if (m_resourceImage != null && !tid.IsNull(sddTid))
        {
            var sprite = AssetCacher.Instance.CacheAsset<SpriteDisplayData>(sddTid);
            if (sprite != null)
            {
                m_resourceImage.sprite = sprite.UISprite;
            }
        }

        if (m_resourceText != null)
        {
            var madLibBlock = new L10N.MadlibBlock();
            // The amount is formatted with ToDisplayString and inserted as the AMOUNT argument of
            // the localized format string.
            madLibBlock.AddArg("AMOUNT", a_currentResource.m_amount.ToDisplayString());
            m_resourceText.text = m_resourceString.GetStringWithFormat(madLibBlock);
        }

        m_activeBackroundImage = m_resouceBackroundImage;
        Show();
    }

    public void DisplayTimeGateKeyBanner()
    {
        if (m_activeBackroundImage != null)
        {
            m_activeBackroundImage.gameObject.SetActive(false);
        }

        m_text.text = m_timeGateText.Text;

        if (m_resourceImage != null)
        {
            var sprite = AssetCacher.Instance.CacheAsset<SpriteDisplayData>(m_timeGateSpriteTID);
            if (sprite != null)
            {
                m_image.sprite = sprite.UISprite;
            }
        }

        m_activeBackroundImage = m_backroundImage;
        Show();
    }

    /// <summary>
    /// Restarting both coroutines resets both timers, so each display gets a full 3 s of blocking
    /// and 12 s of lifetime.
    /// </summary>
    private void Show()
    {
        CurrentState = BannerState.Blocking;

        if (m_activeBackroundImage != null)
        {
            m_activeBackroundImage.gameObject.SetActive(true);
        }

        gameObject.SetActive(true);

        if (m_autoUnblockerCoroutine != null)
        {
            StopCoroutine(m_autoUnblockerCoroutine);
            m_autoUnblockerCoroutine = null;
        }

        m_autoUnblockerCoroutine = StartCoroutine(DelayUnblock(MaxBannerBlockingTime));

        if (m_autoFinisherCoroutine != null)
        {
            StopCoroutine(m_autoFinisherCoroutine);
            m_autoFinisherCoroutine = null;
        }

        m_autoFinisherCoroutine = StartCoroutine(DelayFinish(MaxBannerLifetime));
    }

    /// <summary>
    /// The state changes only if it is still Blocking, so an earlier OutOfTheWay or Finished state
    /// is not overwritten.
    /// </summary>
    private IEnumerator DelayUnblock(float a_delayTime)
    {
        yield return new WaitForSeconds(a_delayTime);
        if (CurrentState == BannerState.Blocking)
        {
            CurrentState = BannerState.OutOfTheWay;
        }
    }

    private IEnumerator DelayFinish(float a_delayTime)
    {
        yield return new WaitForSeconds(a_delayTime);
        Finish();
    }

    /// <summary>
    /// Stopping the coroutines first keeps either of them from firing later on a reused instance.
    /// </summary>
    private void Finish()
    {
        if (m_autoUnblockerCoroutine != null)
        {
            StopCoroutine(m_autoUnblockerCoroutine);
            m_autoUnblockerCoroutine = null;
        }

        if (m_autoFinisherCoroutine != null)
        {
            StopCoroutine(m_autoFinisherCoroutine);
            m_autoFinisherCoroutine = null;
        }

        CurrentState = BannerState.Finished;
        // Clearing the handlers after invoking them keeps them from running again on the banner's
        // next use.
        if (OnBannerFinished != null)
        {
            OnBannerFinished();
            OnBannerFinished = null;
        }

        if (m_activeBackroundImage != null)
        {
            m_activeBackroundImage.gameObject.SetActive(false);
        }

        // The pool takes the object back after a 0.5 s delay.
        GameClient.Instance.PoolManager.ReturnObjectDelayed(gameObject, 0.5f);
    }

    private void ImmediateFadeOut()
    {
        var alphaComponent = gameObject.GetComponent<CanvasGroup>();
        if (alphaComponent != null)
        {
            alphaComponent.alpha = 0;
        }
    }

    private void OnSpellCast()
    {
        if (FeastHall.m_instance)
        {
            FeastHall.m_instance.IsCastingSpell = false;
        }
    }
}
