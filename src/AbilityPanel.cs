/*
 * Drives one UI panel that shows a hero's or pet's ability: portrait, name, description and scaled
 * cooldown. While the owner is not awakened it also shows a mask and an unlock prompt. One of the
 * two Init overloads binds the panel to its owner, spawns an ability button under a parent object,
 * fills the text, and subscribes to game-wide events, locale changes and the owner's awaken, pet
 * and ability-ready events; OnDestroy removes those subscriptions. Many game events funnel into
 * AbilityUpdatedHandler, which refreshes the description at once when the panel is visible or
 * flags it dirty so OnEnable redraws it later. The background colour swaps between the colour
 * captured at Init and the active and inactive colours set in the inspector.
 */
using Platform.Logging;
using Platform.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AbilityPanel : MonoBehaviour
{
    /// <summary>
    /// Subsystem tag passed to the logger in AbilityUpdatedHandler.
    /// </summary>
    public const string SUBSYSTEM = "AbilityPanel";

    [SerializeField] Image m_heroIcon = null;
    [SerializeField] Image m_background = null;
    [SerializeField] Color m_activeBG;
    [SerializeField] Color m_inactiveBG;
    [SerializeField] GameObject m_useAbilityButtonParent = null;
    [SerializeField] Text m_abilityName = null;
    [SerializeField] Text m_description = null;
    [SerializeField] LocalizedText m_cooldown = null;
    [SerializeField] LocalizationText m_awakenToUnlockText = null;
    [SerializeField] LocalizationText m_cooldownText = null;
    /// <summary>
    /// Overlay that SetPanelUIDetails shows over the portrait while the owner is not awakened and
    /// hides once it is.
    /// </summary>
    [SerializeField] Image m_heroIconMask = null;
    [SerializeField] HeroAvatar m_heroAvatar = null;

    HeroInstance m_hero = null;
    PetInstance m_pet = null;
    /// <summary>
    /// Background colour read in Init before anything changes it; AbilityReady restores it.
    /// </summary>
    Color m_default;
    /// <summary>
    /// Set when a description update arrives while the panel is inactive in the hierarchy, so
    /// OnEnable knows to redraw; SetPanelUIDetails also sets it for an awakened owner.
    /// </summary>
    bool m_isAbilityDescDirty = false;
    AbilityButton m_abilityButton = null;

    HeroAbilityTemplate m_heroAbility = null;
    string m_displayName = null;

    public HeroInstance Hero { get { return m_hero; } }
    public PetInstance Pet { get { return m_pet; } }
    /// <summary>
    /// Hero takes precedence: a pet is consulted only when no hero is bound, and with neither bound
    /// the panel counts as not awakened.
    /// </summary>
    public bool IsAwakened
    {
        get
        {
            if (null != Hero)
                return Hero.IsAwakened;
            else if (null != Pet)
                return Pet.PetVisualActive;
            return false;
        }
    }

    /// <summary>
    /// Resolves the ability on first read and caches it; if both a hero and a pet were set, the
    /// pet's ability wins because it is assigned last. Once cached it is not read again, even if
    /// the owner changes.
    /// </summary>
    HeroAbilityTemplate HeroAbility
    {
        get
        {
            if (null == m_heroAbility)
            {
                if (null != m_hero)
                    m_heroAbility = m_hero.HeroAbility;
                if (null != m_pet)
                    m_heroAbility = m_pet.HeroAbility;
            }
            return m_heroAbility;
        }
    }

    /// <summary>
    /// The hero field is assigned before SetPanelUIDetails and SetAbilityDescription run because
    /// both read it through IsAwakened and HeroAbility.
    /// </summary>
    internal void Init(HeroInstance a_heroInstance, GameObject a_abilityButtonPrefabCache)
    {
        // Locale changes re-run SetPanelUIDetails and SetAbilityDescription through UpdateText;
        // when no locale singleton exists at this point, the panel never gets that callback.
        if (KILocale.HasInstance)
        {
            KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
        }
        m_hero = a_heroInstance;
        m_heroIcon.sprite = m_hero.HeroTemplate.PortraitIcon;
        // Captured before any background change, so this is the prefab's colour, which
        // AbilityReady later restores.
        m_default = m_background.color;
        if (m_heroAvatar != null)
            m_heroAvatar.SetHero(a_heroInstance);

        // The button is a fresh copy of the cached prefab; passing false to SetParent keeps its
        // local layout values instead of preserving its world position under the new parent.
        GameObject buttonObject = MonoBehaviour.Instantiate(a_abilityButtonPrefabCache);
        m_abilityButton = buttonObject.GetComponent<AbilityButton>();
        m_abilityButton.transform.SetParent(m_useAbilityButtonParent.transform, false);
        m_abilityButton.Initialize(a_heroInstance, this);
        SetPanelUIDetails();
        // Forced so the description and cooldown are drawn even though nothing is dirty yet.
        SetAbilityDescription(true);

        // set up notifications
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, AbilityUpdatedHandler);
        // All of these events route to one handler, so a new trigger for a description refresh
        // must be registered here and in the pet overload, and unregistered in OnDestroy.
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_ESSENCE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_NEW_GAME, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_SPEND_ESSENCE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, AbilityUpdatedHandler);
        // Owner-specific events: awakening redraws the whole panel, and the ability becoming ready
        // restores the default background.
        m_hero.OnAwakenHeroEvent += AwakenHeroHandler;

        m_hero.HeroAbility.OnAbilityReadyEvent += AbilityReadyHandler;
    }

    /// <summary>
    /// Pet counterpart of the hero Init: the portrait comes from the asset cache instead of a
    /// template, and the pet's active and inactive events both redraw the panel, since IsAwakened
    /// follows PetVisualActive for pets.
    /// </summary>
    internal void Init(PetInstance a_petInstance, GameObject a_abilityButtonPrefabCache)
    {
        if (KILocale.HasInstance)
        {
            KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
        }
        m_pet = a_petInstance;
        SpriteDisplayData sprite = AssetCacher.Instance.CacheAsset<SpriteDisplayData>(m_pet.PetAsset.IconTID, 1, AssetCacher.FlushMethod.Remove);
        // If the cache returns nothing, the prefab's existing sprite is left in place.
        if (null != sprite)
        {
            m_heroIcon.sprite = sprite.UISprite;
        }

        m_default = m_background.color;
        GameObject buttonObject = MonoBehaviour.Instantiate(a_abilityButtonPrefabCache);
        m_abilityButton = buttonObject.GetComponent<AbilityButton>();
        m_abilityButton.transform.SetParent(m_useAbilityButtonParent.transform, false);
        m_abilityButton.Initialize(a_petInstance, this);
        SetPanelUIDetails();
        SetAbilityDescription(true);

        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_ESSENCE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_NEW_GAME, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_SPEND_ESSENCE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, AbilityUpdatedHandler);
        m_pet.OnPetActive += AwakenPetHandler;
        m_pet.OnPetInActive += SleepingPetHandler;

        // Reads through the HeroAbility property, which caches the pet's ability here as a side
        // effect.
        HeroAbility.OnAbilityReadyEvent += AbilityReadyHandler;
    }

    /// <summary>
    /// Detaches the owner and locale handlers, clears references, then unregisters the game events.
    /// The early return covers teardown where the client or its event manager is already gone and
    /// skips only the game-event unregistration.
    /// </summary>
    private void OnDestroy()
    {
        if (KILocale.HasInstance)
        {
            KILocale.Instance().OnLocaleChanged -= OnLocaleChanged;
        }
        if (null != m_hero)
        {
            m_hero.OnAwakenHeroEvent -= AwakenHeroHandler;
            m_hero.HeroAbility.OnAbilityReadyEvent -= AbilityReadyHandler;
        }
        if (null != m_pet)
        {
            m_pet.OnPetActive -= AwakenPetHandler;
            m_pet.OnPetInActive -= SleepingPetHandler;
        }
        m_useAbilityButtonParent = null;
        m_hero = null;
        m_pet = null;
        if (!GameClient.HasInstance || null == GameClient.Instance || null == GameClient.Instance.ClientEventManager)
        {
            return;
        }
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_LEVEL_CHANGE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ACHIEVEMENT_AWARD, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ADD_ESSENCE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FEAST_HALL_TRANSITION, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_FINISH_SPELLCASTING, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_LEVELUP, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_NEW_GAME, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_QUEST_COLLECT, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_SPEND_ESSENCE, AbilityUpdatedHandler);
        GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_CURRENT_ENEMY_SET, AbilityUpdatedHandler);
    }

    /// <summary>
    /// The argument values are ignored; any locale change triggers a full text refresh.
    /// </summary>
    protected void OnLocaleChanged(System.Globalization.CultureInfo a_cultureInfo, string a_isoCode)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        SetPanelUIDetails();
        SetAbilityDescription(true);
    }

    private void OnEnable()
    {
        // Not forced, so it redraws only if an update arrived while the panel was hidden.
        SetAbilityDescription(false);
    }

    /// <summary>
    /// Redraws only for an awakened owner, and then only when forced or dirty, clearing the dirty
    /// flag. The cooldown shown is the base cooldown scaled by the feast hall stat clamped to 0..1:
    /// base 60 with stat 0.8 gives modifier 0.2 and 60 - 12 = 48; a stat of 1 or more leaves 60,
    /// and a stat of 0 or less gives 0.
    /// </summary>
    private void SetAbilityDescription(bool a_forceUpdate = false)
    {
        if (IsAwakened && (m_isAbilityDescDirty || a_forceUpdate))
        {
            m_description.text = HeroAbility.AbilityDescription;
            m_isAbilityDescDirty = false;

            float theCooldown = (float)HeroAbility.CalculateCooldown();
            float cooldownModifier = Mathf.Clamp(1f - (float)GlobalStats.FeastHallHeroCooldownModifier.Value, 0f, 1f);
            theCooldown -= theCooldown * cooldownModifier;
            m_cooldown.m_madLibs.AddArg("cooldown", EverUIUtils.FormatTime(theCooldown));
            m_cooldown.RefreshText();
        }
    }


    /// <summary>
    /// Not awakened: log and leave the unlock text from SetPanelUIDetails untouched. Visible: write
    /// the description now and clear the dirty flag. Hidden: skip the write and set the flag so
    /// OnEnable redraws.
    /// </summary>
    public void AbilityUpdatedHandler(EventParticipant a_participant, ClickerEvents a_event)
    {
        if (!IsAwakened)
        {
            Platform.Logging.Logger.LogStatus(SUBSYSTEM, "AbilityUpdatedHandler - hero is null or not awakened");
            return;
        }
        if (gameObject.activeInHierarchy)
        {
            m_description.text = HeroAbility.AbilityDescription;
            //button handles cooldown
        }
        m_isAbilityDescDirty = !gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Owner state changed, so both the mask or unlock layout and the description are rebuilt.
    /// </summary>
    protected void AwakenHeroHandler(HeroInstance a_hero)
    {
        SetPanelUIDetails();
        SetAbilityDescription(true);
    }
    protected void AwakenPetHandler(PetInstance a_hero)
    {
        SetPanelUIDetails();
        SetAbilityDescription(true);
    }
    /// <summary>
    /// Runs when the pet becomes inactive and rebuilds the panel in whichever layout IsAwakened now
    /// selects.
    /// </summary>
    protected void SleepingPetHandler(PetInstance a_hero)
    {
        SetPanelUIDetails();
        SetAbilityDescription(true);
    }
    protected void AbilityReadyHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        AbilityReady();
    }

    /// <summary>
    /// Cached on first read from the hero template or, when there is no hero, from the pet asset;
    /// it stays null while neither is bound.
    /// </summary>
    string DisplayName
    {
        get
        {
            if (null == m_displayName)
            {
                if (null != Hero)
                    m_displayName = Hero.HeroTemplate.DisplayName;
                else if (null != Pet)
                    m_displayName = Pet.PetAsset.Name;
            }
            return m_displayName;
        }
    }

    /// <summary>
    /// Awakened: hide the mask, restore the default background unless the ability is cooling down,
    /// and flag the description for the next SetAbilityDescription. Not awakened: show the mask,
    /// put the same scaled cooldown as SetAbilityDescription into the cooldown text, and replace
    /// the description with the awaken-to-unlock text filled with the owner's name and ability
    /// name.
    /// </summary>
    public void SetPanelUIDetails()
    {
        if (IsAwakened)
        {
            m_heroIconMask.gameObject.SetActive(false);
            if (!HeroAbility.IsOnCooldown)
            {
                AbilityReady();
            }
            m_isAbilityDescDirty = true;
        }
        else
        {
            m_heroIconMask.gameObject.SetActive(true);
            L10N.MadlibBlock madBlock = new L10N.MadlibBlock();
            madBlock.AddArg("Hero", DisplayName);
            madBlock.AddArg("Ability", HeroAbility.AbilityName);

            float theCooldown = (float)HeroAbility.CalculateCooldown();
            float cooldownModifier = Mathf.Clamp(1f - (float)GlobalStats.FeastHallHeroCooldownModifier.Value, 0f, 1f);
            theCooldown -= theCooldown * cooldownModifier;
            m_cooldown.m_madLibs.AddArg("cooldown", EverUIUtils.FormatTime(theCooldown));
            m_cooldown.RefreshText();

            m_description.text = m_awakenToUnlockText.GetStringWithFormat(madBlock);
        }
        // The ability name label is optional in the prefab, so it is set only when assigned, in
        // both states.
        if (null != m_abilityName)
            m_abilityName.text = HeroAbility.AbilityName;
    }

    public void SetBGactive()
    {
        m_background.color = m_activeBG;
    }

    /// <summary>
    /// Restores the colour captured in Init; the ability-ready event and SetPanelUIDetails both
    /// call this.
    /// </summary>
    public void AbilityReady()
    {
        if (null != m_background)
        {
            m_background.color = m_default;
        }
    }

    public void SetBGInactive()
    {
        m_background.color = m_inactiveBG;
    }

    /// <summary>
    /// Only heroes react to the click; on a pet panel Hero is null and nothing happens.
    /// </summary>
    public void HeroButtonClick()
    {
        if (null != Game.instance && Hero != null)
        {
            Game.instance.SetHeroAvatar(m_hero, true);
        }
    }
}
