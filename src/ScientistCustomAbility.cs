/*
 * Lets the scientist's ability copy the most recent qualifying ability used by another hero. A
 * game-wide ability-started hook records the last ability whose customizer type is in a static
 * table mapping it to a rule type. When the scientist's ability starts, a rule of the mapped type
 * is created and wired with both templates, and triggering the ability runs the mimic. The
 * duplicate rule makes a fresh copy of the source ability, runs it one frame later and copies its
 * timing onto the scientist's template. When the copy completes or stops, the rule destroys the
 * copy and clears the active rule. While a rule is active, other ability starts are not recorded.
 */
using Platform;
using Platform.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScientistCustomAbility : AbilityCustomizer
{
    #region Mimic Rules
    /// <summary>
    /// Base for copy behaviours. All four properties must be set before StartAbilityMimic, and
    /// m_visualCopy holds a temporary visual of the source hero that is shown in place of the
    /// scientist's.
    /// </summary>
    private abstract class AbilityMimicRule
    {
        protected HeroVisual m_visualCopy;

        protected AbilityMimicRule()
        {
        }

        public HeroAbilityTemplate ScientistAbilityTemplate { get; set; }
        public ScientistCustomAbility ScientistCustomAbility { get; set; }
        public HeroAbilityTemplate SourceAbilityTemplate { get; set; }
        public AbilityCustomizer SourceCustomAbility { get; set; }

        public virtual void StartAbilityMimic()
        {
            // The visual swap happens only when the scientist template reports an active context.
            if (this.ScientistAbilityTemplate.HasActiveContext)
            {
                this.SwapHeroVisuals();
            }
        }

        protected void SwapHeroVisuals()
        {
            this.PlaySwapFX();
            // Builds a new visual for the source hero. If the scientist's visual is active, the
            // copy takes its root pose and the scientist's visual is hidden.
            this.m_visualCopy = this.SourceAbilityTemplate.Hero.CreateHeroVisual();
            this.m_visualCopy.Init(this.SourceAbilityTemplate.Hero);
            this.m_visualCopy.ShowCombat();
            
            if (this.ScientistAbilityTemplate.Hero.HeroVisualActive)
            {
                this.m_visualCopy.transform.position = this.ScientistAbilityTemplate.Hero.VisualInstance.RootTrans.position;
                this.m_visualCopy.transform.rotation = this.ScientistAbilityTemplate.Hero.VisualInstance.RootTrans.rotation;
                this.ScientistAbilityTemplate.Hero.VisualInstance.TurnOffGameObject();
            }
        }

        protected void PlaySwapFX()
        {
            // spawn swap visuals
            if (this.ScientistAbilityTemplate.Hero.HeroVisualActive)
            {
                // The swap effect spawns at the scientist visual's root and is pooled again after
                // the client-constant lifetime.
                GameObject swapVisual = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(MonoSingleton<GameClient>.Instance.ClientConstants.MadScientistAbilitySwapVisual, null, this.ScientistAbilityTemplate.Hero.VisualInstance.RootTrans.position);
                new TimedReturnObject(swapVisual, MonoSingleton<GameClient>.Instance.ClientConstants.m_fMSASVisualLifetime);
            }
        }

        protected void ResetHeroVisuals()
        {
            // Returns early when no swap happened, so repeated calls do nothing.
            if (this.m_visualCopy == null)
            {
                return;
            }

            UnityEngine.Object.Destroy(this.m_visualCopy.gameObject);
            this.m_visualCopy = null;
            // if this is the current scientist and this is the current main visual
            if (this.ScientistAbilityTemplate.Hero == Game.instance.CurrentHero && this.ScientistAbilityTemplate.Hero.HeroVisualActive)
            {
                this.ScientistAbilityTemplate.Hero.VisualInstance.ShowCombat();
            }
        }
    }

    /// <summary>
    /// Mimics by running a real copy of the source ability, which this rule owns until the copy
    /// completes or stops.
    /// </summary>
    private class AbilityDuplicateRule : AbilityMimicRule
    {
        protected HeroAbilityTemplate m_abilityCopy;

        public AbilityDuplicateRule() : base()
        {
        }

        public override void StartAbilityMimic()
        {
            base.StartAbilityMimic();
            TemplateID templateId = this.SourceAbilityTemplate.GetComponent<TemplateID>();
            // Without a TemplateID the source cannot be instantiated again, so the visuals are
            // restored and no copy runs.
            if (templateId == null)
            {
                this.ResetHeroVisuals();
                return;
            }

            // The copy is built from the source's template id and initialised with the source
            // hero, not the scientist.
            this.m_abilityCopy = AssetFactory.Instance().InstantiateComponent<HeroAbilityTemplate>(templateId.TID);
            this.m_abilityCopy.Init(this.SourceAbilityTemplate.Hero);

            Runnable.Run(this.StartCopyAbilityCR(), "StartCopyAbilityCR");
        }

        protected virtual void CopyAbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
        {
            // The scientist's remaining and effect times are both set to the copy's remaining time
            // when the copy starts.
            this.ScientistAbilityTemplate.ActiveTimeRemaining = a_abilityTemplate.ActiveTimeRemaining;
            this.ScientistAbilityTemplate.AbilityEffectTime = this.ScientistAbilityTemplate.ActiveTimeRemaining;
        }

        protected virtual void CopyAbilityActionCompleteHandler(HeroAbilityTemplate a_abilityTemplate)
        {
            // The visuals are restored at action completion only when the copy ran with an active
            // context.
            if (a_abilityTemplate.HasActiveContext)
            {
                this.ResetHeroVisuals();
            }
        }

        protected virtual void CopyAbilityCompleteHandler(HeroAbilityTemplate a_abilityTemplate)
        {
            // Destroying the copy and clearing the active rule lets HeroAbilityStartedHandler
            // record a new source again.
            UnityEngine.Object.Destroy(this.m_abilityCopy.gameObject);
            this.m_abilityCopy = null;
            this.ScientistCustomAbility.MimicAbilityComplete();
        }

        protected virtual void CopyAbilityStoppedHandler(HeroAbilityTemplate a_abilityTemplate)
        {
            UnityEngine.Object.Destroy(this.m_abilityCopy.gameObject);
            this.m_abilityCopy = null;
            this.ScientistCustomAbility.MimicAbilityComplete();
        }

        private IEnumerator StartCopyAbilityCR()
        {
            // Handlers are attached one frame after instantiation, immediately before
            // ExecuteAbility, so the copy's start event is caught.
            yield return null;
            this.m_abilityCopy.OnAbilityStartedEvent += this.CopyAbilityStartedHandler;
            this.m_abilityCopy.OnAbilityActionCompleteEvent += this.CopyAbilityActionCompleteHandler;
            this.m_abilityCopy.OnAbilityCompleteEvent += this.CopyAbilityCompleteHandler;
            this.m_abilityCopy.OnAbilityStopEvent += this.CopyAbilityStoppedHandler;
            // The scientist's active-context flag is passed through to the copy.
            this.m_abilityCopy.ExecuteAbility(true, this.ScientistAbilityTemplate.HasActiveContext);
        }
    }

    /// <summary>
    /// Variant for auto-click sources that keeps the scientist's timer in step with the copy's auto
    /// clicker.
    /// </summary>
    private class AbilityAutoClickRule : AbilityDuplicateRule
    {
        private AutoClickerAbility m_autoClicker;

        public AbilityAutoClickRule()
            : base()
        {
        }

        public override void StartAbilityMimic()
        {
            base.StartAbilityMimic();
            // Base setup may have stopped early without a copy (no TemplateID), leaving nothing to
            // hook.
            if (this.m_abilityCopy == null)
            {
                return;
            }

            this.m_autoClicker = this.m_abilityCopy.GetComponent<AutoClickerAbility>();
            if (this.m_autoClicker != null)
            {
                this.m_autoClicker.AutoClickerStartedEvent += this.AutoClickStartedHandler;
            }
        }

        protected override void CopyAbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
        {
            // Uses the source template's values, not the copy's. Example: remaining 2, effect time
            // 10 and a global modifier of 3 give a remaining time of 15 and an effect time of 13.
            this.ScientistAbilityTemplate.ActiveTimeRemaining = this.SourceAbilityTemplate.ActiveTimeRemaining +
                this.SourceAbilityTemplate.AbilityEffectTime +
                (float)GlobalStats.AllAbilityDurationModifier.Value;
            this.ScientistAbilityTemplate.AbilityEffectTime = this.SourceAbilityTemplate.AbilityEffectTime +
                (float)GlobalStats.AllAbilityDurationModifier.Value;
        }

        protected void AutoClickStartedHandler()
        {
            // When the auto clicker starts, the remaining time is synced again from the copy.
            this.ScientistAbilityTemplate.ActiveTimeRemaining = this.m_abilityCopy.ActiveTimeRemaining;
        }
    }
    #endregion

    // properties

    #region inspector properties

    [SerializeField]
    protected LocalizationText m_noPreviousAbilityText;
    #endregion

    #region protected properties

    /// <summary>
    /// Static and shared by all instances, built lazily on first lookup. Keys are exact customizer
    /// types, so subclasses do not match.
    /// </summary>
    private static Dictionary<Type, Type> m_mimicRules;
    private HeroAbilityTemplate m_lastUsedAbility;
    private AbilityCustomizer m_lastUsedCustomizer;
    private AbilityMimicRule m_activeMimicRule;

    #endregion

    // unity messages

    private void Start()
    {
        Game.instance.OnHeroAbilityStartedEvent += this.HeroAbilityStartedHandler;

        this.m_abilityTemplate.OnAbilityStartedEvent += this.AbilityStartedHandler;
        this.m_abilityTemplate.OnAbilityTriggeredEvent += this.AbilityTriggeredHandler;
    }

    private void OnDestroy()
    {
        if (Game.instance != null)
        {
            Game.instance.OnHeroAbilityStartedEvent -= this.HeroAbilityStartedHandler;
        }

        this.m_abilityTemplate.OnAbilityStartedEvent -= this.AbilityStartedHandler;
        this.m_abilityTemplate.OnAbilityTriggeredEvent -= this.AbilityTriggeredHandler;
    }

    // public overrides

    public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
    {
        // Falls back to the localized placeholder until a source ability has been recorded.
        a_madlibs.AddArg<string>("COPY_POWER", this.m_lastUsedAbility != null ? this.m_lastUsedAbility.AbilityName : this.m_noPreviousAbilityText.Text);
    }

    // protected functions

    protected void HeroAbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        // The scientist's own ability starts are ignored, and so is any start while a mimic runs,
        // so the source cannot change mid-mimic.
        if (a_abilityTemplate == this.m_abilityTemplate)
        {
            return;
        }

        if (this.m_activeMimicRule != null)
        {
            return;
        }

        AbilityCustomizer customAbility = a_abilityTemplate.gameObject.GetComponent<AbilityCustomizer>();
        if (customAbility == null)
        {
            return;
        }

        // Abilities without a rule leave the previous record unchanged.
        if (ScientistCustomAbility.HasMimicRule(customAbility))
        {
            this.m_lastUsedAbility = a_abilityTemplate;
            this.m_lastUsedCustomizer = customAbility;
        }
    }

    protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        // With nothing recorded, the scientist's ability runs with no mimic rule.
        if (this.m_lastUsedAbility == null)
        {
            return;
        }

        this.m_activeMimicRule = ScientistCustomAbility.CreateMimicRule(this.m_lastUsedCustomizer);
        if (this.m_activeMimicRule == null)
        {
            return;
        }

        this.m_activeMimicRule.ScientistAbilityTemplate = a_abilityTemplate;
        this.m_activeMimicRule.ScientistCustomAbility = this;
        this.m_activeMimicRule.SourceAbilityTemplate = this.m_lastUsedAbility;
        this.m_activeMimicRule.SourceCustomAbility = this.m_lastUsedCustomizer;
        // The template's remaining time is zeroed here. The copy's start handler later sets the
        // real duration.
        this.m_abilityTemplate.ActiveTimeRemaining = 0f;
    }

    protected void AbilityTriggeredHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        if (this.m_activeMimicRule == null)
        {
            return;
        }

        // The rule stays set until the copy completes or stops and calls MimicAbilityComplete.
        this.m_activeMimicRule.StartAbilityMimic();
    }

    private void MimicAbilityComplete()
    {
        this.m_activeMimicRule = null;
    }

    /// <summary>
    /// Only called when the table is null or empty, so Add does not meet duplicate keys. Each
    /// listed customizer type maps to exactly one rule type.
    /// </summary>
    private static void BuildDuplicationRules()
    {
        ScientistCustomAbility.m_mimicRules = new Dictionary<Type, Type>();
        ScientistCustomAbility.m_mimicRules.Add(typeof(ApplyDamageAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(ApplyStatAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(ApplyStatListAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(AutoClickerAbility), typeof(AbilityAutoClickRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(FreezeEnemyAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(ModifyEnemyTypeAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(SpawnGoldValueAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(SpawnLootAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(SpawnResourceAbility), typeof(AbilityDuplicateRule));
        ScientistCustomAbility.m_mimicRules.Add(typeof(TreantCustomAbility), typeof(AbilityDuplicateRule));
    }

    private static bool HasMimicRule(AbilityCustomizer a_customAbility)
    {
        if (ScientistCustomAbility.m_mimicRules.IsNullOrEmpty())
        {
            ScientistCustomAbility.BuildDuplicationRules();
        }

        Type ruleType;
        // The out value is unused; only whether the key exists matters.
        return ScientistCustomAbility.m_mimicRules.TryGetValue(a_customAbility.GetType(), out ruleType);
    }

    private static AbilityMimicRule CreateMimicRule(AbilityCustomizer a_customAbility)
    {
        if (ScientistCustomAbility.m_mimicRules.IsNullOrEmpty())
        {
            ScientistCustomAbility.BuildDuplicationRules();
        }

        Type ruleType;
        if (!ScientistCustomAbility.m_mimicRules.TryGetValue(a_customAbility.GetType(), out ruleType))
        {
            return null;
        }

        // Every rule type in the table has a public parameterless constructor, which Activator
        // needs.
        AbilityMimicRule rule = (AbilityMimicRule)System.Activator.CreateInstance(ruleType);
        return rule;
    }
}
