/*
 * Gives an ability a temporary cooldown bonus. When the ability starts, the handler scales the
 * inspector modifier and hooks the game's cooldown-modifier query; while active, each query adds
 * that amount to the caller's accumulator. Triggering spawns one pooled lightning object if none
 * exists. Stop, completion or a consuming query clears the active state and unhooks the query. A
 * consuming query that has a target also plays the lightning's collect animation, returns it to
 * the pool and spawns consume FX on the target.
 */
using Platform;
using Platform.Utility;
using UnityEngine;

public class RobotCustomAbility : AbilityCustomizer
{
    // properties

    #region inspector properties

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Lighting Prefab", "Lighting Effect while the effect is active")]
    protected int m_lightningPrefabID;

    [SerializeField]
    [TemplateIDField(typeof(GameObject), "Consume FX", "FX to play when the effect is consumed")]
    protected int m_consumeFXPrefabID;

    /// <summary>
    /// Base cooldown bonus as a fraction, shown in text as a floored percent; for example 0.15
    /// displays as 15.
    /// </summary>
    [SerializeField]
    protected float m_cooldownModifier;

    #endregion

    #region protected properties

    private GameObject m_robotLightningObject;
    /// <summary>
    /// Gates both lightning spawning and the query handler, so a consumed or stopped effect adds
    /// nothing.
    /// </summary>
    private bool m_isActive = false;
    /// <summary>
    /// The amount added per query; it is reset to zero whenever the effect ends.
    /// </summary>
    private float m_activeModifier = 0f;
    
    #endregion

    // unity messages

    private void Start()
    {
        this.m_abilityTemplate.OnAbilityStartedEvent += this.AbilityStartedHandler;
        this.m_abilityTemplate.OnAbilityTriggeredEvent += this.AbilityTriggeredHandler;
        this.m_abilityTemplate.OnAbilityStopEvent += this.AbilityStoppedHandler;
        // Completion and an explicit stop share one handler, so either ending clears the bonus and
        // the lightning.
        this.m_abilityTemplate.OnAbilityCompleteEvent += this.AbilityStoppedHandler;
    }

    private void OnDestroy()
    {
        this.m_abilityTemplate.OnAbilityStartedEvent -= this.AbilityStartedHandler;
        this.m_abilityTemplate.OnAbilityTriggeredEvent -= this.AbilityTriggeredHandler;
        this.m_abilityTemplate.OnAbilityStopEvent -= this.AbilityStoppedHandler;
        this.m_abilityTemplate.OnAbilityCompleteEvent -= this.AbilityStoppedHandler;
        // Game.instance can be null during teardown, so the query unsubscription is guarded.
        if (Game.instance != null)
        {
            Game.instance.OnQueryCooldownModifiersEvent -= this.QueryCooldownModifiersHandler;
        }
    }

    // public overrides

    public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
    {
        a_madlibs.AddArg<int>("COOLDOWN_MODIFIER", Mathf.FloorToInt(this.m_cooldownModifier * 100f));
    }

    // protected functions

    protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        this.m_isActive = true;
        // Example: base 0.2, effect modifiers 1.5 and augmentation 1 give an active modifier of
        // 0.3.
        float modifier = Game.instance.QueryEffectModifiers();
        modifier *= this.AppliedAugmentation;
        this.m_activeModifier = this.m_cooldownModifier * modifier;
        // The subscription lasts until a stop, a completion or a consuming query removes it.
        Game.instance.OnQueryCooldownModifiersEvent += this.QueryCooldownModifiersHandler;
    }

    protected void AbilityTriggeredHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        // Spawns nothing when the effect is inactive or a lightning object already exists, so at
        // most one is tracked.
        if (!this.m_isActive || this.m_robotLightningObject != null)
        {
            return;
        }

        this.m_robotLightningObject = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_lightningPrefabID, null, Game.instance.m_heroPosition);
    }

    protected void AbilityStoppedHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        this.m_isActive = false;
        this.m_activeModifier = 0f;
        // Unsubscribes before checking for the lightning object, so the bonus ends even if no
        // lightning was spawned.
        Game.instance.OnQueryCooldownModifiersEvent -= this.QueryCooldownModifiersHandler;
        if (this.m_robotLightningObject == null)
        {
            return;
        }

        Animator robotLightningAnimator = this.m_robotLightningObject.GetComponentInChildren<Animator>();
        // The Unity bool test skips the trigger when the prefab has no Animator.
        if (robotLightningAnimator)
            robotLightningAnimator.SetTrigger("TimedOut");

        // The 2 second delay gives the TimedOut animation time to play before the object is
        // pooled.
        MonoSingleton<GameClient>.Instance.PoolManager.ReturnObjectDelayed(this.m_robotLightningObject, 2f);
        this.m_robotLightningObject = null;
        Game.instance.OnQueryCooldownModifiersEvent -= this.QueryCooldownModifiersHandler;
    }

    protected void QueryCooldownModifiersHandler(ref float a_modifierAccumulation, Transform a_consumeTarget, bool a_consume)
    {
        if (!this.m_isActive)
        {
            return;
        }

        // Additive accumulation; for example, an accumulator of 0.1 becomes 0.4 with an active
        // modifier of 0.3.
        a_modifierAccumulation += this.m_activeModifier;
        // A consuming query uses up the bonus. FX play only when a target is given, but the effect
        // ends either way.
        if (a_consume)
        {
            if (a_consumeTarget != null)
            {
                // Called before m_isActive is cleared, because ConsumeAbility returns early when
                // the effect is inactive.
                this.ConsumeAbility(a_consumeTarget);
            }
            this.m_isActive = false;
            this.m_activeModifier = 0f;
            Game.instance.OnQueryCooldownModifiersEvent -= this.QueryCooldownModifiersHandler;
        }
    }

    // private functions

    private void ConsumeAbility(Transform a_consumeTarget)
    {
        if (!this.m_isActive || this.m_robotLightningObject == null)
        {
            return;
        }

        Animator robotLightningAnimator = this.m_robotLightningObject.GetComponentInChildren<Animator>();
        if (robotLightningAnimator)
            robotLightningAnimator.SetTrigger("Collect");

        MonoSingleton<GameClient>.Instance.PoolManager.ReturnObjectDelayed(this.m_robotLightningObject, 2f);
        this.m_robotLightningObject = null;

        // The FX is parented to the target so it follows it, and it returns to the pool after 5
        // seconds.
        GameObject consumeFX = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_consumeFXPrefabID, null, a_consumeTarget.position);
        consumeFX.transform.SetParent(a_consumeTarget, true);
        new TimedReturnObject(consumeFX, 5f);
    }
}
