/*
 * Shows one pet entry: its name, icon and description and, for DPS-type pets, a damage line
 * derived from the global DPT stat. Init subscribes to locale and DPT change events, which
 * OnDestroy removes, and fills the text and icon. SetLocked and UpdateActiveState choose which
 * child roots are visible from PetManager ownership and the active pet. DPT change callbacks are
 * deferred by one frame through a coroutine, so the text is only refreshed on an object that still
 * exists.
 */
using System.Collections;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class PetDisplay : MonoBehaviour
{
    [SerializeField] public Button m_purchaseButton = null;
    public PetAsset Pet { get { return m_pet; } }
    public bool Locked { get; private set; }

    [SerializeField] private Text m_nameText = null;
    [SerializeField] private Image m_petIcon = null;
    [SerializeField] private Text m_dpsText = null;
    [SerializeField] private LocalizedText m_descriptionText = null;

    [SerializeField] private GameObject m_ownedRoot = null;
    [SerializeField] private GameObject m_activeRoot = null;
    [SerializeField] private GameObject m_inactiveRoot = null;
    [SerializeField] private GameObject m_inactiveOverlay = null;

    private PetAsset m_pet = null;
    /// <summary>
    /// Last DPT value the text was built from; UpdateText rebuilds the DPS line only when the value
    /// differs or a refresh is forced.
    /// </summary>
    private BigInteger m_lastTotalDPS = null;

    /// <summary>
    /// Non-null while a deferred refresh is pending, so several DPT changes before it runs start
    /// only one coroutine.
    /// </summary>
    private Coroutine m_goldUpdateCR = null;

    public void Init(PetAsset a_pet)
    {
        if (KILocale.HasInstance)
        {
            KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
        }

        // Both subscriptions happen before the null-pet return, so they are made on every Init
        // call and are removed in OnDestroy.
        GlobalStats.DPTFormula.Stat.OnStatValueChangedEvent += OnGlobalDPTChanged;

        m_pet = a_pet;
        if (m_pet == null)
        {
            return;
        }

        UpdateText(true);

        // If the lookup returns null, the icon keeps whatever sprite it already had.
        SpriteDisplayData sprite = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(a_pet.IconTID, 1, AssetCacher.FlushMethod.Remove);
        if (sprite != null)
        {
            m_petIcon.sprite = sprite.UISprite;
        }
    }

    private void OnDestroy()
    {
        if (KILocale.HasInstance)
        {
            KILocale.Instance().OnLocaleChanged -= OnLocaleChanged;
        }

        GlobalStats.DPTFormula.Stat.OnStatValueChangedEvent -= OnGlobalDPTChanged;
    }

    public void OnPurchaseClicked()
    {
        if (Pet == null)
        {
            return;
        }

        if (!StoreScreen.Instance)
        {
            StoreScreen.Create(Game.instance.uiManager.Canvas.transform, "Pets");
        }
        else
        {
            StoreScreen.Instance.SelectCategory("Pets");
        }
    }

    public void OnPetClicked()
    {
        PetManager.Instance.SetActivePet(Pet.TID);
    }

    public void SetLocked(bool a_lock)
    {
        // Returns early when the state is unchanged. A new display has Locked false, so calling
        // SetLocked(false) on it does nothing.
        if (Locked == a_lock)
        {
            return;
        }

        Locked = a_lock;
        // The purchase button shows only for locked pets, and the owned root only for unlocked
        // ones.
        m_purchaseButton.gameObject.SetActive(a_lock);
        UpdateText(true);

        if (m_ownedRoot != null)
        {
            m_ownedRoot.SetActive(!a_lock);
        }

        UpdateActiveState();
    }

    public void UpdateActiveState()
    {
        bool isActivePet = PetManager.Instance.ActivePetTID == Pet.TID;
        // Temporarily owned pets count as owned and get the active or inactive visuals. A pet that
        // is not owned in either way hides all three roots.
        bool isOwned = PetManager.Instance.IsPetOwned(Pet.TID) || PetManager.Instance.IsPetTemporarilyOwned(Pet.TID);

        if (m_activeRoot != null)
        {
            m_activeRoot.SetActive(isOwned && isActivePet);
        }

        if(m_inactiveRoot != null)
        {
            m_inactiveRoot.SetActive(isOwned && !isActivePet);
        }

        if (m_inactiveOverlay != null)
        {
            m_inactiveOverlay.SetActive(isOwned && !isActivePet);
        }
    }

    private void UpdateText(bool a_force = false)
    {
        if (m_pet == null || GameScreen.Instance == null || Game.instance == null)
        {
            return;
        }

        m_nameText.text = m_pet.LocalizationName.Text;

        m_descriptionText.m_text = m_pet.LocalizationDescription;

        bool showDps = m_pet.DamageType == PetAsset.PetDamageType.DPS;
        m_dpsText.gameObject.SetActive(showDps);
        if (showDps)
        {
            // a_force skips the change check, so locale changes and lock toggles rebuild the text
            // even when DPT has not moved.
            if (m_lastTotalDPS != GlobalStats.DPTFormula || a_force)
            {
                L10N.MadlibBlock dpsblock = new L10N.MadlibBlock();

                // Update last known dps
                m_lastTotalDPS = GlobalStats.DPTFormula;

                // The rate passed to GetPercent is DamageMultiplier times (1 + PetEffectBuff). For
                // example, a multiplier of 50 with a buff of 0.2 gives 50 * 1.2 = 60. A zero
                // global DPT skips the call and shows zero.
                BigInteger dpsApplied = !GlobalStats.DPTFormula.Value.IsZero()
                        ? BigInteger.GetPercent(m_lastTotalDPS, m_pet.DamageMultiplier * (1.0 + GlobalStats.PetEffectBuff))
                        : BigInteger.CreateWithValueZero;

                string dpsValueCombo = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(dpsApplied);

                dpsblock.AddArg("Amount", dpsValueCombo);
                // Bonus shows the raw multiplier, without PetEffectBuff applied.
                dpsblock.AddArg("Bonus", m_pet != null ? m_pet.DamageMultiplier : 0);
                m_dpsText.text = MonoSingleton<GameClient>.Instance.ClientConstants.m_dpsPetText.GetStringWithFormat(dpsblock);
            }
        }
    }

    private void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        UpdateText(true);
    }

    private void OnGlobalDPTChanged(BigInteger a_previousValue, BigInteger a_newValue)
    {
        StartGoldUpdateCR();
    }

    private void StartGoldUpdateCR()
    {
        if (m_goldUpdateCR == null)
        {
            m_goldUpdateCR = Runnable.Run(GoldUpdateCR(), "GoldUpdateCR");
        }
    }

    //Guard against callbacks from dying Monobehaviours
    private IEnumerator GoldUpdateCR()
    {
        yield return null; //Wait a frame so our contents can die
        // A destroyed MonoBehaviour compares equal to null in Unity, so the refresh stops if this
        // object was destroyed during the wait.
        if (this == null)
        {
            yield break;
        }

        UpdateText();
        // Clearing the handle lets the next DPT change schedule a new refresh.
        m_goldUpdateCR = null;
    }
}
