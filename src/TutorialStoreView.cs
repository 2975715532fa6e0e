/*
 * Runs a scripted store tutorial. A single shared view is instantiated from an asset template and
 * parented on demand; when it starts, it grants the boost item and animates a displayed premium
 * currency count rising by m_costAmount. Only the text changes during the animation, and the buy
 * handler re-reads the real balance before destroying the view.
 */
using Platform;
using UnityEngine;
using UnityEngine.UI;

#region Tutorial

public class TutorialStoreButtonView : MonoBehaviour {
    public void ButtonClickedHandler() {
        TutorialStoreView.Create(GameScreen.Instance.gameObject.transform.parent);
    }
}


public class TutorialStoreView : MonoBehaviour {
    private const int TUTORIAL_STORE_TID = 348150208;
    [SerializeField]
    protected int m_costAmount;
    [SerializeField]
    protected BoostAsset m_boostAsset;
    [SerializeField]
    protected Text m_premCurrencyText;
    [SerializeField]
    protected LocalizedText m_bannerText;
    [SerializeField]
    protected Text m_costText;
    [SerializeField]
    protected Button m_buyGoldSplosionButton;
    [SerializeField]
    protected float m_currencyDelay;
    [SerializeField]
    protected float m_currencyInterval;
    [SerializeField]
    protected float m_currencyDuration;
    [SerializeField]
    protected ParticleSystem m_currencyParticleSystem;
    [SerializeField]
    protected SpecificSoundGroup m_currencyUpdatedSound;
    private float m_currencyTotalTime = 0.0f;
    private static TutorialStoreView m_instance;
    private int m_currencyValue;
    private int m_startCurrencyValue;

    /// <summary>
    /// Reuses the existing instance, so repeated clicks only re-parent it.
    /// </summary>
    public static void Create(Transform a_parent) {
        if (m_instance == null) {
            m_instance = AssetFactory.Instance().InstantiateComponent<TutorialStoreView>(TUTORIAL_STORE_TID);
        }
        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent, 1, true);
    }

    /// <summary>
    /// Clears m_instance even when it was already null, so the next Create instantiates a fresh
    /// view.
    /// </summary>
    public static void Destroy() {
        if (m_instance != null) {
            Destroy(m_instance.gameObject);
        }
        m_instance = null;
    }

    /// <summary>
    /// The starting balance is captured before the boost is granted and the animation begins.
    /// </summary>
    private void Start() {
        UpdateCurrency();
        var purchaseInfo = new Accounting.PurchaseInfo(Accounting.Ledger.Reason.Other) {
            gameDetails = "Store Tutorial",
            transactionReferenceNumber = string.Empty,
            templateId = m_boostAsset.UTID
        };
        InventoryManager.AddItem(m_boostAsset, 1, true, purchaseInfo, true);
        StartCoroutine(UpdateFakeCurrency());
    }

    /// <summary>
    /// Reads the real premium balance into both the current and the starting value, and shows it
    /// alongside the cost.
    /// </summary>
    private void UpdateCurrency() {
        EverCurrencyType currency = Singleton<EverCurrencyManager>.Instance().GetCurrency("KI-EVER-PREMIUM-1");
        m_currencyValue = currency.Get().IntValue();
        m_startCurrencyValue = m_currencyValue;
        m_premCurrencyText.text = m_currencyValue.ToString();
        m_costText.text = m_costAmount.ToString();
    }

    /// <summary>
    /// The buy button is interactable only while the tutorial highlights it.
    /// </summary>
    public void TutorialBuyButtonHighlightStartedHandler() {
        m_buyGoldSplosionButton.interactable = true;
    }

    public void TutorialBuyButtonHighlightEndedHandler() {
        m_buyGoldSplosionButton.interactable = false;
    }

    protected void BuyButtonClickedHandler() {
        UpdateCurrency();
        Destroy();
    }

    private System.Collections.IEnumerator UpdateFakeCurrency() {
        if (m_currencyUpdatedSound != null && m_currencyUpdatedSound.BankID != 0 && !string.IsNullOrEmpty(m_currencyUpdatedSound.GroupName)) {
            m_currencyUpdatedSound.Play(null);
        }
        yield return new WaitForSeconds(m_currencyDelay);
        // Advances in m_currencyInterval steps. For example, with a cost of 100, a duration of 2
        // and an interval of 0.5, the text shows +25, +50, +75 and +100. Mathf.Lerp clamps t, so
        // an overshooting last step still adds exactly m_costAmount.
        while (m_currencyTotalTime < m_currencyDuration) {
            m_currencyTotalTime += m_currencyInterval;
            int addAmount = (int)Mathf.Lerp(0, m_costAmount, (m_currencyTotalTime / m_currencyDuration));
            m_premCurrencyText.text = (m_startCurrencyValue + addAmount).ToString();
            yield return new WaitForSeconds(m_currencyInterval);
        }
        // Also sets the final total when m_currencyDuration is zero or less and the loop never
        // runs.
        m_premCurrencyText.text = (m_startCurrencyValue + m_costAmount).ToString();
    }
}

#endregion
