/*
 * Drives one spirit's upgrade card. Initialize binds a spirit template, fills in the icon and
 * name, and subscribes to locale changes and to essence add and spend events, all of which lead
 * into UpdateInfo. UpdateInfo rewrites the level, description, next-level benefit and cost texts
 * from the template. It then calls ToggleSpiritButtonGameObjects, which shows either the
 * affordable or the unaffordable variant of each paired object and switches the title and cost for
 * a capped spirit. UpgradeLevel asks the spirit progression to level the spirit up, plays
 * feedback, updates lifetime stats and refreshes the card; OnDestroy removes the subscriptions
 * made in Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpiritDisplay : MonoBehaviour
{
    [SerializeField]
    private Image m_icon;
    [SerializeField]
    private Text m_nameText;
    [SerializeField]
    private Text m_levelText;
    [SerializeField]
    private Text m_descriptionText;
    [SerializeField]
    private Text m_nextLevelBenefitsText;
    [SerializeField]
    private Text m_levelCostText;
    [SerializeField]
    private Text m_levelCostInactiveText;
    [SerializeField]
    private Text m_titleText;

    [SerializeField]
    private GameObject m_essenceIcon;
    [SerializeField]
    private GameObject m_essenceInactiveIcon;
    [SerializeField]
    private GameObject m_activeObject;
    [SerializeField]
    private GameObject m_inactiveObject;
    [SerializeField]
    private LocalizationText m_levelCapText;
    [SerializeField]
    private LocalizationText m_levelCapCostText;
    [SerializeField]
    private LocalizationText m_nextLevelText;

    /// <summary>
    /// Set only by Initialize. Every refresh reads level, cap and cost from it, and the public
    /// getter lets the inventory view sort its cards by it.
    /// </summary>
    private SpiritTemplateAsset m_template;
    public SpiritTemplateAsset SpiritTemplate { get { return m_template; } }

    /// <summary>
    /// The subscriptions are made before the null-template check, so even a card with no template
    /// stays registered until OnDestroy removes it.
    /// </summary>
    public void Initialize(SpiritTemplateAsset a_template)
    {
        m_template = a_template;

        if (Singleton<KILocale>.HasInstance)
        {
            Singleton<KILocale>.Instance().OnLocaleChanged += OnLocaleChanged;
        }

        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_ESSENCE, OnEssenceChange);
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_SPEND_ESSENCE, OnEssenceChange);
        }

        if (m_template == null)
        {
            return;
        }

        if (m_icon != null && m_template.Icon != null)
        {
            m_icon.sprite = m_template.Icon;
        }
        if (m_nameText != null)
        {
            m_nameText.text = m_template.Name;
        }
        // The title starts as the next-level text; ToggleSpiritButtonGameObjects later replaces it
        // with the level-cap text for a capped spirit.
        if (m_titleText != null)
        {
            m_titleText.text = m_nextLevelText.Text;
        }

        // UpdateInfo fills in the remaining texts and the affordability state, so the card is
        // complete once this returns.
        UpdateInfo();
    }

    /// <summary>
    /// Raises the spirit by one level. The progression asset decides whether this succeeds, and a
    /// false result plays the error sound and leaves the card unchanged. The template's Level is
    /// advanced and the card refreshed only after success.
    /// </summary>
    public void UpgradeLevel()
    {
        if (m_template == null || Game.instance == null || Game.instance.SpiritProgression == null)
        {
            return;
        }

        int nextLevel = m_template.Level + 1;
        if (!Game.instance.SpiritProgression.LevelUpSpirit(m_template, nextLevel))
        {
            Game.PlayGenericErrorSound();
            return;
        }

        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager != null)
        {
            // Cache this value so we know whether we need to set highest achieved.
            BigInteger highestAchievedSpiritLevels = GlobalStats.LifetimeHighestAchievedSpiritLevel.Value;
            // Requests the level-up effect from the pool at the icon's x and y but at the prefab's
            // own z, and passes it to a TimedReturnObject with the configured lifetime.
            new TimedReturnObject(Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.LevelUpSpiritIconFXPrefab, null, new Vector3(m_icon.transform.position.x, m_icon.transform.position.y, Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.LevelUpSpiritIconFXPrefab.transform.position.z)), Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_levelUpSpiritIconFXLifetime);

            Game.PlaySoundByName("SpiritDisplay_LevelUp");
            GlobalStats.LifetimeSpiritLevels.Add(1);
            // Example: a stored highest of 4 and a nextLevel of 5 set the highest to 5, while a
            // stored 7 is left unchanged.
            if (highestAchievedSpiritLevels < nextLevel)
            {
                GlobalStats.LifetimeHighestAchievedSpiritLevel.Set(nextLevel);
            }
        }

        m_template.Level = nextLevel;
        UpdateInfo();
    }

    private void UpdateInfo()
    {
        if (m_template == null)
        {
            return;
        }

        // Shows "level / cap" when a cap exists, so Level 3 with LevelCap 10 gives "3 / 10"; a cap
        // of 0 or less shows just "3".
        if (m_levelText != null)
        {
            if (m_template.LevelCap > 0)
            {
                m_levelText.text = string.Format("{0} / {1}", m_template.Level, m_template.LevelCap);
            }
            else
            {
                m_levelText.text = m_template.Level.ToString();
            }
        }
        if (m_descriptionText != null)
        {
            m_descriptionText.text = m_template.FullDescription;
        }
        // A capped spirit has no next level, so its benefit text is emptied rather than left with
        // stale content.
        if (!m_template.IsAtLevelCap)
        {
            if (m_nextLevelBenefitsText != null)
            {
                m_nextLevelBenefitsText.text = m_template.NextLevelBenefitDescription;
            }
        }
        else
        {
            if (m_nextLevelBenefitsText != null)
            {
                m_nextLevelBenefitsText.text = string.Empty;
            }
        }

        // The cost is always computed for Level + 1, even at the cap. It is copied into the
        // inactive label so that both variants show the same abbreviated number.
        BigInteger nextLevelCost = m_template.GetLevelUpCost(m_template.Level + 1);
        if (m_levelCostText != null)
        {
            m_levelCostText.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(nextLevelCost);
            if (m_levelCostInactiveText != null)
            {
                m_levelCostInactiveText.text = m_levelCostText.text;
            }
        }

        // The card is active only when the spirit is affordable and uncapped; a cost of 500 with
        // 400 essence, for example, gives the inactive variant. Because this runs on every essence
        // add or spend event, the card follows spending that happens elsewhere.
        ToggleSpiritButtonGameObjects(nextLevelCost <= Platform.Utility.MonoSingleton<GameClient>.Instance.CurrentEssence && !m_template.IsAtLevelCap);

        if (m_template != null && m_template.IsAtLevelCap == true)
        {
            m_nextLevelBenefitsText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each active object has an inactive twin that is set to the opposite state, so one of each
    /// pair shows. At the cap, the cost texts and essence icons of both pairs are hidden afterwards
    /// and the title switches to the level-cap text.
    /// </summary>
    private void ToggleSpiritButtonGameObjects(bool a_active)
    {
        m_levelCostText.gameObject.SetActive(a_active);
        m_levelCostInactiveText.gameObject.SetActive(!a_active);

        m_essenceIcon.SetActive(a_active);
        m_essenceInactiveIcon.SetActive(!a_active);

        m_activeObject.SetActive(a_active);
        m_inactiveObject.SetActive(!a_active);

        if (m_template == null)
        {
            return;
        }

        if (m_template.IsAtLevelCap)
        {
            m_levelCostInactiveText.text = m_levelCapCostText.Text;
            m_titleText.text = m_levelCapText.Text;
            HideEssenceCostAndIcon();
        }
        else
        {
            m_titleText.text = m_nextLevelText.Text;
        }
    }

    private void HideEssenceCostAndIcon()
    {
        m_essenceIcon.SetActive(false);
        m_essenceInactiveIcon.SetActive(false);
        m_levelCostInactiveText.gameObject.SetActive(false);
        m_levelCostText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both add and spend events arrive here; the event arguments are ignored and the whole card is
    /// recomputed.
    /// </summary>
    private void OnEssenceChange(EventParticipant a_participant, ClickerEvents a_event)
    {
        UpdateInfo();
    }

    /// <summary>
    /// Undoes the registrations made in Initialize, so that events no longer reach a destroyed
    /// card.
    /// </summary>
    private void OnDestroy()
    {
        if (!Platform.Utility.MonoSingleton<GameClient>.HasInstance || !(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager))
        {
            return;
        }

        if (Singleton<KILocale>.HasInstance)
        {
            Singleton<KILocale>.Instance().OnLocaleChanged -= OnLocaleChanged;
        }

        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ADD_ESSENCE, OnEssenceChange);
        Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_SPEND_ESSENCE, OnEssenceChange);
    }

    /// <summary>
    /// Re-reads the name and all level info so that localized strings follow the new locale.
    /// </summary>
    protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        // Update the name text
        if (m_nameText != null)
        {
            m_nameText.text = m_template.Name;
        }
        // Update the level info
        UpdateInfo();
    }
}
