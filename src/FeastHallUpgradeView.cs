/*
 * Displays the Feast Hall upgrade screen: current bonuses, progress through the upgrade levels,
 * and the ingredients of the next upgrade spell. ShowView subscribes to locale changes and to
 * inventory item added or removed events, then activates the view and rebuilds it. HideView and
 * OnDestroy remove those subscriptions. UpdateUI is the single rebuild path. It returns the old
 * ingredient rows to the pool, writes the bonus texts, and then shows either the fully upgraded
 * state or the next spell's rows, description and cast button. It finishes by setting the progress
 * bar and the level text. CastButtonPushed casts the spell for the current level and rebuilds the
 * view. It does nothing while the Feast Hall reports a cast in progress.
 */
using System;
using Platform.Utility;
using UnityEngine;
using Platform.Logging;


#pragma warning disable 0618 //This disables all warnings of deprecated functions

public class FeastHallUpgradeView : MonoBehaviour 
{
    #region statics
    private const string SUBSYSTEM = "FeastHallUpgradeView";
    #endregion

    #region inspector exposed variables
    /// <summary>
    /// Template ID of the ingredient-row prefab, passed to the pool manager whenever
    /// FillSpellComponents needs a row.
    /// </summary>
    [TemplateIDField(typeof(GameObject), "Component Prefab", "Prefab to use for the spell components")]
    [SerializeField] private int m_componentPrefabID;

    [SerializeField] private GameObject m_fullUpgradeTextAnchor = null;
    [SerializeField] private GameObject m_spellComponentListAnchor = null;

    [SerializeField] private GameObject m_spellComponentsAddPoint = null;

    [SerializeField] private GameObject m_castButton = null;
    // xp bar
    [SerializeField] private UnityEngine.UI.Image m_xpFillImage = null;
    [SerializeField] private LocalizedText m_xpText = null;
    [SerializeField] private LocalizedText m_xpCompletedText = null;


    [SerializeField] private LocalizedText m_powerCooldownText = null;
    [SerializeField] private LocalizedText m_boostDurationText = null;
    [SerializeField] private LocalizedText m_critBonusText = null;

    [SerializeField] private UnityEngine.UI.Text m_spellDescText = null;

    #endregion

    #region LifeCycle

	private void Start () 
    {
	}

    /// <summary>
    /// Repeats HideView's unsubscriptions so a view destroyed while shown leaves no handlers on the
    /// locale or the event manager. Each step is skipped when its singleton or event manager is
    /// absent.
    /// </summary>
    private void OnDestroy()
    {
        if (Singleton<KILocale>.HasInstance)
        {
            Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        }

        if (MonoSingleton<GameClient>.HasInstance
            && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }
    }


    #endregion

    #region public methods

    /// <summary>
    /// Shows the view if it is hidden.
    /// </summary>
    public void ShowView()
    {
        // The subscriptions are added before the first UpdateUI so that locale or inventory
        // changes while the view is open refresh it.
        if (Singleton<KILocale>.HasInstance)
        {
            Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
        }

        if (MonoSingleton<GameClient>.HasInstance
            && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }

        // The view is activated before UpdateUI so the rebuild works on an active hierarchy.
        gameObject.SetActive(true);
        UpdateUI();
    }

    /// <summary>
    /// Hides the view if it is visible.
    /// </summary>
    public void HideView()
    {
        if (Singleton<KILocale>.HasInstance)
        {
            Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        }

        if (MonoSingleton<GameClient>.HasInstance
            && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_ADDED, OnInventoryUpdated);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_REMOVED, OnInventoryUpdated);
        }

        gameObject.SetActive(false);
    }


    private void RemoveAllSpellComponents()
    {
        // Collects every ingredient row under the add point, including rows built by earlier
        // refreshes.
        SpellComponentControl[] allComponents = m_spellComponentsAddPoint.GetComponentsInChildren<SpellComponentControl>();
        foreach (SpellComponentControl component in allComponents)
        {
            //need to remove the newly instantiated object from parent so it will not be included in future GetComponentsInChildren() call
            component.gameObject.transform.SetParent(null);
            // Rows go back to the pool so that FillSpellComponents can request them again on the
            // next rebuild.
            MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(component.gameObject);
        }
    }


    private void UpdateUI()
    {
        // Old rows are cleared first because UpdateUI runs again on every locale or inventory
        // change, and rows would otherwise pile up.
        RemoveAllSpellComponents();

        FeastHallProgression feastHallDB = FeastHall.m_instance.FeastHallProgression;
        

        double durationMultiplier = GlobalStats.GetStat<double>("FeastHallBoostDurationModifier").Value;
        double critMultiplier = GlobalStats.GetStat<double>("FeastHallCriticalChanceBonus").Value;
        double heroReductionMultiplier = GlobalStats.GetStat<double>("FeastHallHeroCooldownModifier").Value;

        // The (int) casts truncate. A crit bonus of 0.15 becomes Amount 15 with sign plus.
        UpdateLocalizationText(m_boostDurationText, "+", (int)durationMultiplier);
        UpdateLocalizationText(m_critBonusText, "+", (int)(critMultiplier * 100));
        // The cooldown modifier is shown as a percentage reduction. A modifier of 0.75 gives (1 -
        // 0.75) * 100 = 25 with sign minus.
        UpdateLocalizationText(m_powerCooldownText, "-", (int)((1 - heroReductionMultiplier) * 100));

        // The current level is also the index of the next upgrade spell. Level 2 selects entry 2,
        // the third spell.
        int currUpgradeLevel = FeastHall.m_instance.GetFeastHallCurrentLevel();

        // A level at or past the list length means every upgrade has been cast, so the view swaps
        // to the completed texts.
        if (currUpgradeLevel >= feastHallDB.FeastHallUpgradeLevels.Count)
        {
            // no more upgradelevels left. show special end text.
            m_fullUpgradeTextAnchor.SetActive(true);
            m_spellComponentListAnchor.SetActive(false);
            m_castButton.SetActive(false);
            m_xpText.gameObject.SetActive(false);
            m_xpCompletedText.gameObject.SetActive(true);
        }
        else
        {
            m_spellComponentListAnchor.SetActive(true);

            SpellAsset nextUpgradeSpell = feastHallDB.FeastHallUpgradeLevels[currUpgradeLevel];

            // show cast button only if there are enough necessary items to cast spell
            if (nextUpgradeSpell == null || !nextUpgradeSpell.CanCast())
            {
                m_castButton.SetActive(false);
            }
            else
            {
                m_castButton.SetActive(true);
            }

            if (nextUpgradeSpell != null)
            {
                m_spellDescText.text = nextUpgradeSpell.Description;
            }

            // FillSpellComponents returns straight away for a null spell, so that case builds no
            // rows.
            FillSpellComponents(nextUpgradeSpell);
            m_xpText.gameObject.SetActive(true);
            m_xpCompletedText.gameObject.SetActive(false);
        }

        // fill the xp bar according to current level
        float fillAmount = FeastHall.m_instance.GetFeastHallCurrentLevel() / (float)feastHallDB.FeastHallUpgradeLevels.Count;

        m_xpFillImage.fillAmount = fillAmount;
        UpdateLevelText(currUpgradeLevel, feastHallDB.FeastHallUpgradeLevels.Count);
    }

    /// <summary>
    /// Fills the spell components.
    /// </summary>
    private void FillSpellComponents(SpellAsset a_spell)
    {
        if (a_spell == null)
        {
            return;
        }

        foreach (ItemQuantityAsset itemQA in a_spell.RecipeItems)
        {
            // Recipe entries with no item, and pooled objects without a SpellComponentControl,
            // produce no row.
            if (itemQA.Item == null) continue;
            var componentObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_componentPrefabID);
            SpellComponentControl componentControl = componentObject.GetComponent<SpellComponentControl>();

            if (componentControl == null) continue;

            componentControl.Initialize(m_spellComponentsAddPoint.transform, itemQA.Item, a_spell);

            // make the appropriate component available if the player has the necessary items for the spell
            int itemAmount = InventoryManager.GetQuantity(itemQA.Item.TID);
            // Owning 3 of a required 5 marks the row unavailable, and the counts 3 and 5 are still
            // passed to it.
            componentControl.SetAvailable(itemAmount >= itemQA.Quantity, itemAmount, itemQA.Quantity);
        }
    }
    

    private void UpdateLocalizationText(LocalizedText a_text, string a_sign, int a_val)
    {
        // A new MadlibBlock replaces the previous arguments, so repeated refreshes do not stack
        // Sign or Amount values.
        a_text.m_madLibs = new L10N.MadlibBlock();
        a_text.m_madLibs.AddArg("Sign", a_sign);
        a_text.m_madLibs.AddArg("Amount", a_val);
        a_text.RefreshText();
    }

    private void UpdateLevelText(int a_currLevel, int a_maxLevel)
    {
        m_xpText.m_madLibs = new L10N.MadlibBlock();
        m_xpText.m_madLibs.AddArg("Level", a_currLevel);
        m_xpText.m_madLibs.AddArg("MaxLevel", a_maxLevel);
        m_xpText.RefreshText();
    }

    /// <summary>
    /// Gets invoked when Cast Button is pushed.
    /// </summary>
    public void CastButtonPushed()
    {

        // Extra presses are ignored while a cast is in progress. The upgrade banner's FadeOut
        // clears this flag.
        if (FeastHall.m_instance.IsCastingSpell)
        {
            return;
        }

        int levelIndex = FeastHall.m_instance.GetFeastHallCurrentLevel();
        FeastHallProgression feastHallDB = FeastHall.m_instance.FeastHallProgression;

        // With no level left there is no spell to cast, so the press is ignored.
        if (levelIndex >= feastHallDB.FeastHallUpgradeLevels.Count)
        {
            return;
        }

        SpellAsset nextUpgradeSpell = feastHallDB.FeastHallUpgradeLevels[levelIndex];

        nextUpgradeSpell.Cast();
        // Rebuilding right after the cast updates the rows, button and bar to match the new level
        // and inventory.
        UpdateUI();
    }

    #endregion

    #region delegate callbacks

    /// <summary>
    /// Called when locale has changed.
    /// </summary>
    protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        // Rebuilds everything so all texts pick up the new locale.
        UpdateUI();
    }

    /// <summary>
    /// Called when inventory is updated
    /// </summary>
    protected void OnInventoryUpdated(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Rebuilds so ingredient availability and the cast button match the new inventory.
        UpdateUI();
    }

    #endregion
}
