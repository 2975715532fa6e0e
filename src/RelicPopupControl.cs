/*
 * Keeps one popup that shows the relic the feast hall selected for its selected relic hero, lets
 * the player spend gems to reroll it, and confirms or cancels the enchantment. Create builds the
 * popup on first use, registers it for the gem-added event, and reparents it on every call. Show
 * is then called on the returned instance: it asks FeastHall to select a relic and fills icon,
 * name, description, hero, relic count and reroll button from the selected hero. The static
 * m_instance is shared state. ClickConfirm and ClickExit both end in the private Destroy, which
 * unregisters the gem event, destroys the object and clears m_instance so the next Create builds a
 * new popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

/// <summary>
/// Used for displaying confirmation pop-ups for enchanting weapons.
/// </summary>
public class RelicPopupControl : MonoBehaviour
{
    /// <summary>
    /// Template ID that Create passes to AssetFactory to build the popup.
    /// </summary>
    private const int RELIC_POPUP_TID = 2017680251;

    [SerializeField]
    private Image m_relicIcon = null;
    [SerializeField]
    private Text m_relicName = null;
    [SerializeField]
    private Text m_description = null;
    [SerializeField]
    private Image m_heroIcon = null;
    [SerializeField]
    private Text m_heroName = null;
    [SerializeField]
    private Button m_rerollButton = null;
    [SerializeField]
    private LocalizationText m_rerollGems = null;
    [SerializeField]
    private LocalizationText m_rerollText = null;
    [SerializeField]
    private LocalizationText m_noRerollText = null;
    [SerializeField]
    private LocalizationText m_effectsText = null;
    [SerializeField]
    private LocalizationText m_effectsClickDamText = null;
    [SerializeField]
    private LocalizationText m_GemPurchaseFail = new LocalizationText();
    [SerializeField]
    private LocalizedText m_relicsCount = null;

    [SerializeField]
    private Image m_buttonGemIcon = null;
    [SerializeField]
    private Image m_buttonGemRedIcon = null;
    [SerializeField]
    private Image m_buttonInactiveIcon = null;
    [SerializeField]
    private Text m_buttonRerollText = null;
    [SerializeField]
    private Text m_buttonAmtText = null;
    [SerializeField]
    private Text m_buttonAmtRedText = null;

    /// <summary>
    /// Spell whose recipe items are removed when a confirm succeeds. It outlives a reroll because
    /// the parameterless Show called after a reroll keeps the stored value.
    /// </summary>
    private SpellAsset m_spell;

    /// <summary>
    /// Only popup instance. It is null before the first Create and again after Destroy.
    /// </summary>
    private static RelicPopupControl m_instance = null;

    /// <summary>
    /// Which hero's relic to enchant.
    /// </summary>
    private HeroInstance SelectedHero
    {
        get
        {
            // Read fresh on every access, so after SelectRelic or RerollRelic it returns the feast
            // hall's current choice. It is null when no feast hall exists.
            return FeastHall.m_instance == null ? null : FeastHall.m_instance.SelectedRelicHero;
        }
    }

    /// <summary>
    /// Creates and instantiates a new instance of the popup and parents it to a_parent.
    /// </summary>
    /// <param name="a_parent">Transform to parent instance to.</param>
    /// <returns>New instance of the class, if there was already an instance non is created.</returns>
    public static RelicPopupControl Create(Transform a_parent)
    {
        // Instantiation and the event registration happen once per instance; Destroy undoes the
        // registration.
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<RelicPopupControl>(RELIC_POPUP_TID);
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_GEM, m_instance.UpdateGemCount);
        }

        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent);
        return m_instance;
    }

    /// <summary>
    /// Destroy(gameObject) takes an argument, so it resolves to Unity's Object.Destroy and not to
    /// this method. Clearing m_instance lets Create build a new popup right away.
    /// </summary>
    private void Destroy()
    {
        MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ADD_GEM, UpdateGemCount);
        Destroy(gameObject);
        m_instance = null;
    }

    /// <summary>
    /// Displays the relic upgrade dialog for the currently selected hero.
    /// </summary>
    public void Show(SpellAsset a_spell = null)
    {
        // A null argument keeps the previously stored spell, which the reroll path depends on.
        if(a_spell != null)
        {
            m_spell = a_spell;
        }
        // Without a feast hall the popup is neither activated nor filled in.
        if (FeastHall.m_instance == null)
        {
            return;
        }
        gameObject.SetActive(true);
        EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_RELIC_CONFIRMATION_MENU);
        // SelectRelic runs on every Show, including the one after a reroll, and SelectedHero is
        // read after it. If no hero is selected, ClickExit closes and destroys the popup.
        FeastHall.m_instance.SelectRelic();

        if (SelectedHero == null)
        {
            ClickExit();
            return;
        }

        if (m_relicIcon != null)
        {
            m_relicIcon.sprite = SelectedHero.HeroTemplate.RelicIcon;
        }

        if (m_relicName != null)
        {
            m_relicName.text = SelectedHero.HeroTemplate.RelicName;
        }

        if (m_description != null)
        {
            string text;
            // Click-damage relics use their own effect text; all other upgrade types use the
            // general one. Both fill "Amount" with UpgradeMultiplier as an int, so a multiplier of
            // 3 gives "Amount" = 3.
            if (SelectedHero.HeroTemplate.Relic.StatUpgrade.UpgradeType == HeroTemplateAsset.StatUpgradeType.ClickDamage)
            {
                L10N.MadlibBlock myMadLibs = new L10N.MadlibBlock();
                myMadLibs.AddArg<int>("Amount", SelectedHero.HeroTemplate.Relic.StatUpgrade.UpgradeMultiplier);
                text = m_effectsClickDamText.GetStringWithFormat(myMadLibs);
            }
            else
            {
                L10N.MadlibBlock myMadLibs = new L10N.MadlibBlock();
                myMadLibs.AddArg<int>("Amount", SelectedHero.HeroTemplate.Relic.StatUpgrade.UpgradeMultiplier);
                text = m_effectsText.GetStringWithFormat(myMadLibs);
            }
            m_description.text = text;
        }

        if (m_heroIcon != null)
        {
            m_heroIcon.sprite = SelectedHero.HeroTemplate.PortraitIcon;
        }

        if (m_heroName != null)
        {
            m_heroName.text = SelectedHero.HeroTemplate.DisplayName;
        }

        if (m_relicsCount != null)
        {
            // Relic level is passed as a string under "AMT", then the text is refreshed to apply
            // it.
            m_relicsCount.m_madLibs.AddArg("AMT", SelectedHero.HeroStats.HeroRelicLevel.Value.ToString());
            m_relicsCount.RefreshText();
        }

        // Done last because the button depends on CanReroll and on the current gem count.
        UpdateRerollButton();
    }

    /// <summary>
    /// Method called when the player clicks the reroll button.
    /// </summary>
    public void ClickReroll()
    {
        // Expects a ConditionalSounds component on the reroll button for both the success and the
        // failure sounds.
        ConditionalSounds conditionalSounds = m_rerollButton.GetComponent<ConditionalSounds>();

        // Affordability is checked first. Without enough gems only the failure sound and the store
        // offer happen.
        if (MonoSingleton<GameClient>.Instance.Gems.CanAfford(GlobalStats.RelicRerollCost.Value))
        {
            if (FeastHall.m_instance == null)
            {
                Game.PlaySoundByName(conditionalSounds.m_failureSound, conditionalSounds.m_failureSoundGroupID);
                return;
            }

            if (!FeastHall.m_instance.CanReroll())
            {
                Game.PlaySoundByName(conditionalSounds.m_failureSound, conditionalSounds.m_failureSoundGroupID);
                return;
            }

            // The success sound needs a selected hero, but the gems are spent and the relic
            // rerolled even without one.
            if (SelectedHero != null)
            {
                Game.PlaySoundByName(conditionalSounds.m_successSound, conditionalSounds.m_successSoundGroupID);
            }
            // Gems are spent before RerollRelic. Show then reselects and redraws everything,
            // including the button for the lower gem count.
            MonoSingleton<GameClient>.Instance.SpendGem(GlobalStats.RelicRerollCost.Value, GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Consume, "Reroll Enchant Weapon", GameClient.GameItemType.REROLL));
            FeastHall.m_instance.RerollRelic();
            Show();
        }
        else
        {
            Game.PlaySoundByName(conditionalSounds.m_failureSound, conditionalSounds.m_failureSoundGroupID);
            GenericPopupControl.DisplayWindow(null, m_GemPurchaseFail.Text, GenericPopupControl.ButtonType.YES_NO, OpenStore);
        }
    }

    private void OpenStore()
    {
        // Runs only as the yes callback of the failure popup, with the store parented next to the
        // feast hall screen.
        StoreScreen.Create(FeastHallScreen.Instance.gameObject.transform.parent, "Currency", null, false, false);
    }

    /// <summary>
    /// Confirm spell cast selected, and then clean up.
    /// </summary>
    public void ClickConfirm()
    {
        // With no hero or feast hall the click is ignored and the popup stays open.
        if (SelectedHero == null || FeastHall.m_instance == null)
        {
            return;
        }

        // On success the spell's recipe items are consumed, two lifetime counters are raised and
        // the relic-upgrade and tutorial events are sent. On failure only the casting flag is
        // cleared. The popup is destroyed in both cases.
        if (FeastHall.m_instance.ConjureRelicSelected())
        {
            if(m_spell!=null)
            {
                m_spell.RemoveRecipeItems();
            }

            GlobalStats.LifetimeCastSpells.Add(1);
            GlobalStats.LifetimeCastWeaponEnchantments.Add(1);
            MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_RELIC_UPGRADE);
            EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_CONFIRM_CAST_RELIC_SPELL);
        }
        else if (FeastHall.m_instance)
        {
            FeastHall.m_instance.IsCastingSpell = false;
        }

        Destroy();
    }

    /// <summary>
    /// Closes the popup without casting the spell.
    /// </summary>
    public void ClickExit()
    {
        if (FeastHall.m_instance)
        {
            FeastHall.m_instance.IsCastingSpell = false;
        }

        Destroy();
    }

    /// <summary>
    /// Updates the button for the reroll relic.
    /// </summary>
    private void UpdateRerollButton()
    {
        // Disabling the Button component stops it reacting to clicks.
        if (m_rerollButton != null && FeastHall.m_instance != null)
        {
            m_rerollButton.enabled = FeastHall.m_instance.CanReroll();

            // This null check guards all the button icons and texts below, which are not checked
            // themselves.
            if (m_buttonRerollText != null)
            {
                if (m_rerollButton.enabled)
                {
                    // Example: a cost of 50 puts "50" into "Amount" as a string.
                    string rerollCost = GlobalStats.RelicRerollCost.Value.ToString();
                    string rerollRelicButtonText;
                    L10N.MadlibBlock myMadLibs = new L10N.MadlibBlock();
                    myMadLibs.AddArg<string>("Amount", rerollCost);
                    rerollRelicButtonText = m_rerollGems.GetStringWithFormat(myMadLibs);
                    // Three states: rerollable and affordable shows the normal gem icon and
                    // amount; rerollable but unaffordable shows the red icon and amount with the
                    // inactive overlay; not rerollable hides every cost visual and shows the
                    // no-reroll label.
                    if (MonoSingleton<GameClient>.Instance.Gems.CanAfford(GlobalStats.RelicRerollCost.Value))
                    {
                        m_buttonGemIcon.gameObject.SetActive(true);
                        m_buttonGemRedIcon.gameObject.SetActive(false);
                        m_buttonAmtText.gameObject.SetActive(true);
                        m_buttonAmtRedText.gameObject.SetActive(false);
                        m_buttonRerollText.text = m_rerollText.Text;
                        m_buttonAmtText.text = rerollRelicButtonText;
                        m_buttonInactiveIcon.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_buttonGemIcon.gameObject.SetActive(false);
                        m_buttonGemRedIcon.gameObject.SetActive(true);
                        m_buttonAmtText.gameObject.SetActive(false);
                        m_buttonAmtRedText.gameObject.SetActive(true);
                        m_buttonRerollText.text = m_rerollText.Text;
                        m_buttonAmtRedText.text = rerollRelicButtonText;
                        m_buttonInactiveIcon.gameObject.SetActive(true);
                    }
                }
                else
                {
                    m_buttonGemIcon.gameObject.SetActive(false);
                    m_buttonGemRedIcon.gameObject.SetActive(false);
                    m_buttonAmtText.gameObject.SetActive(false);
                    m_buttonAmtRedText.gameObject.SetActive(false);
                    m_buttonInactiveIcon.gameObject.SetActive(true);
                    m_buttonRerollText.text = m_noRerollText.Text;
                }
            }
        }
    }

    private void UpdateGemCount(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Runs on each gem-added event, so the button can change from red to normal once the
        // player can afford a reroll.
        UpdateRerollButton();
    }

    /// <summary>
    /// Called when hardware back was clicked while the popup was open.
    /// Has to be added incase another popup was spawned without closing
    /// this one.
    /// </summary>
    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Marks the back-button event data complete when it is present, then closes the popup
        // through ClickExit.
        if(a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        ClickExit();
    }

    private void Start()
    {
        // The back-button handler is registered here and removed in OnDestroy. Both steps are
        // skipped when no GameClient exists.
        if(MonoSingleton<GameClient>.HasInstance)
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
}
