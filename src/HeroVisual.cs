using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Object responsible for Hero animations and Hero visuals in the Feast Hall and combat area.
public class HeroVisual : MonoBehaviour
{
    /// <summary>
    /// Legendary and LegendaryFull both use the legendary material; they differ only in that nodes
    /// flagged HideInFeastHall stay hidden unless the state is LegendaryFull.
    /// </summary>
    public enum HeroVisualState
    {
        /// <summary>
        /// Starting value of both cached states, so the first update after Init applies the
        /// material and nodes even without force.
        /// </summary>
        Uninitialized,
        Default,
        Legendary,
        LegendaryFull,
    }     

    public const string SUBSYSTEM = "HeroVisual";

    /// <summary>
    /// These strings must match Animator parameter names; SetBool/SetTrigger on a missing name does
    /// not change any state.
    /// </summary>
    public const string ANIM_MOVE = "Move";
    public const string ANIM_JUMP = "Jump";
    public const string ANIM_ATTACK_O1 = "Attack_01";
    public const string ANIM_ATTACK_O2 = "Attack_02";
    public const string ANIM_ATTACK_O3 = "Attack_03";
    public const string ANIM_CRITICAL = "CriticalStrike";
    public const string ANIM_ABILITY = "Ability";
    public const string ANIM_ABILITY_RETURN = "Ability_Return";
    public const string ANIM_CELEBRATE = "Celebrate";
    public const string ANIM_FEAST_HALL = "Feast";
    public const string ANIM_VICTORY = "Victory";

    [Serializable]
    public class LegendaryHeroNode
    {
        [Tooltip("Transform to turn on/off when in legendary form")][SerializeField]
        protected Transform m_nodeTransform;
        [Tooltip("Determines whether we display this node when in the Feast Hall")][SerializeField]
        protected bool m_hideInFeastHall;

        public Transform NodeTransform { get { return m_nodeTransform; } }
        public bool HideInFeastHall { get { return m_hideInFeastHall; } }
    }

    [Header("Internal References")]
    [SerializeField]
    [Tooltip("Transform of the model which is turned on/off")]
    protected Transform m_modelTransform;
    [SerializeField]
    [Tooltip("Animator of the hero for playing animations")]
    protected Animator m_animator;
    [SerializeField]
    [Tooltip("SkinnedMeshRenderer for the hero, used when in legendary form")]
    protected SkinnedMeshRenderer m_heroMeshRender;
    [SerializeField]
    [Tooltip("Determines if the hero's Relic should be displayed in the Feast Hall")]
    protected bool m_hideRelicFxInFeastHall;
    [SerializeField]
    [Tooltip("List of transforms to turn on/off when a Relic is applied")]
    protected List<Transform> m_relicFxNodes;
    [SerializeField]
    [Tooltip("List of legendary nodes to turn on/off when in legendary form")]
    protected List<LegendaryHeroNode> m_legendaryNodes;

    [Header("Hero Data")]
    [SerializeField]
    [Tooltip("Material to set the hero to when in legendary form")]
    protected Material m_legendaryMaterial;

    [SerializeField]
    [Tooltip("Animations to cache when in the feast hall")]
    protected List<AnimationEventAsset> m_feastHallAnimationsToCache = new List<AnimationEventAsset>();

    [SerializeField]
    protected GameActionBehavior m_gameActionBehavior;
    [SerializeField]
    protected AnimationEventManager m_animationEventManager;

    private Material m_defaultMaterial;
    /// <summary>
    /// Starts at -1 so the first non-critical attack can pick any of the three clips.
    /// </summary>
    private int m_lastAttackAnim = -1;
    /// <summary>
    /// Holds the pending delayed-victory timer; cancelled in Init, TurnOffGameObject, OnDestroy and
    /// before a new victory so SetVictory never fires on a stale or destroyed hero.
    /// </summary>
    private string m_setVictoryRunnableID;
    
    // We use this bool to determine when we need to remove the Feast Hall parameter from the Animator
    private bool m_inFeastHall;

    /// <summary>
    /// Material and node states are cached separately because SetLegendaryMaterial and the node
    /// loop each skip work when their own state is unchanged.
    /// </summary>
    private HeroVisualState m_heroMaterialState;
    private HeroVisualState m_legendaryNodeState;
    private bool m_isRelicActive;

    public HeroInstance Hero { get; private set; }
    public Transform RootTrans { get; private set; }
    public Transform ModelTrans { get { return m_modelTransform; } }
    public bool Active {
        get { return m_modelTransform.gameObject.activeSelf; }
    }
    public bool AbilityAnimActive {
        get {
            // Without a controller GetBool would fail, so this only logs and reports false.
            if (m_animator.runtimeAnimatorController == null) {
                Platform.Logging.Logger.LogError(SUBSYSTEM,
                    string.Format("object {0} has an animator on it but no animation controller", m_animator.gameObject.name));
            } else {
                // Parameters are only read while the animator object is active; an inactive hero
                // reports no ability animation.
                if (m_animator.gameObject.activeInHierarchy) {                    
                    return m_animator.GetBool(ANIM_ABILITY);
                }
            }
            return false;
        }
    }

    private Vector3 m_savedPosition;
    private Vector3 m_desiredPosition;
    private float m_positionDuration;

    public void OnEnable()
    {
        // Resumes a move that was requested while the object was inactive, since coroutines cannot
        // start on an inactive object.
        CheckPosition();
    }

    public void OnDestroy()
    {
        if (!string.IsNullOrEmpty(m_setVictoryRunnableID))
        {
            Runnable.Cancel(m_setVictoryRunnableID);
            m_setVictoryRunnableID = null;
        }
    }

    /// <summary>
    /// Audit the script attached to this game object to make sure that all of its data is set.
    /// </summary>    
    public bool RunDataAudit()
    {
        bool isValid = true;

        // Model Transform.        
        if (m_modelTransform == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Model Transform field not set for - " + this);            
            // Fallback lookups run even though the audit still returns false, so a missing
            // reference is both reported and patched for this session.
            m_modelTransform = gameObject.GetComponentWithName<Transform>("Model");
          
            if (m_modelTransform == null)
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "No Model Transform found for - " + this);
            }
            isValid = false;
        }        

        // Hero animator.
        if (m_animator == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Animator field not set for - " + this);            
            m_animator = gameObject.GetComponentInChildren<Animator>();

            if (m_animator == null)
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "No Animator found for - " + this);
            }
            isValid = false;
        }

        // Hero mesh.
        if (m_heroMeshRender == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Hero Mesh Renderer field not set for - " + this);            
            // Hero must already be set by Init here, or reading DebugName fails.
            m_heroMeshRender = gameObject.GetComponentWithName<SkinnedMeshRenderer>(Hero.DebugName);

            if (m_heroMeshRender == null)
            {
                Platform.Logging.Logger.LogError(SUBSYSTEM, "No SkinnedMeshRenderer found for - " + this);
            }
            isValid = false;
        }

        // Check if the Relic array is set.
        if (m_relicFxNodes == null || m_relicFxNodes.Count <= 0)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Relic FX Nodes for hero[" + this + "] are not set.");
            isValid = false;
        }

        // Check if the Legendary array is set.
        if (m_legendaryNodes == null || m_legendaryNodes.Count <= 0)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Legendary Nodes for hero[" + this + "] are not set.");
            isValid = false;
        }
        else
        {
            foreach (LegendaryHeroNode node in m_legendaryNodes)
            {
                if (node == null || node.NodeTransform == null)
                {
                    Platform.Logging.Logger.LogError(SUBSYSTEM, "Legendary Nodes for hero[" + this + "] is null OR has an null NodeTransform reference.");
                    isValid = false;
                }
            }
        }

        return isValid;
    }

    /// <summary>
    /// Sets the Hero to this game object.
    /// </summary>
    public void Init(HeroInstance a_heroInstance)
    {
        if (a_heroInstance == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Init() called with a null HeroInstance - " + this);
            return;
        }

        if (!string.IsNullOrEmpty(m_setVictoryRunnableID))
        {
            Runnable.Cancel(m_setVictoryRunnableID);
            m_setVictoryRunnableID = null;
        }

        Hero = a_heroInstance;
        RootTrans = transform;
        // Captures the default material before any legendary swap; calling Init after the
        // legendary material is applied would store that one as the default.
        m_defaultMaterial = m_heroMeshRender.material;
        // Forced so the material, nodes and relic FX are applied even when the cached states
        // already match.
        UpdateHeroVisual(false, true);
    }

    /// <summary>
    /// Responsible for checking if a EventActionBehavior is attached and start any actions, 
    /// if not we just call OnSpawn() directly.
    /// </summary>
    public void StartSpawn()
    {
        EventActionBehavior eventActionBehavior = GetComponent<EventActionBehavior>();
        // If the action behaviour has not started yet, OnSpawn waits for its OnStart; otherwise
        // spawn is notified at once.
        if (eventActionBehavior && !eventActionBehavior.HasStarted)
        {
            eventActionBehavior.OnStart += OnSpawn;            
        }
        else
        {
            OnSpawn();
        }
    }

    /// <summary>
    /// Called when any GameActions have finished.
    /// </summary>
    public void OnSpawn()
    {
        // The spawn event only goes out while the model is visible.
        if (ModelTrans.gameObject.activeInHierarchy)
        {
            EventManager.NotifyEvent(gameObject, ClickerEvents.EVENT_ON_SPAWN);
        }
    }

    /// <summary>
    /// Is called whenever the clicker data is reset.
    /// This method will reset any data/state that the object has.
    /// </summary>
    public void OnDataReset()
    {        
        // Forced reset to the default look with relic FX off; also unhooks OnSpawn so a reset
        // before the behaviour starts leaves no stale handler.
        UpdateHeroVisual(HeroVisualState.Default, false, true);
        EventActionBehavior eventActionBehavior = GetComponent<EventActionBehavior>();
        if (eventActionBehavior)
        {
            eventActionBehavior.OnStart -= OnSpawn;            
        }
    }

    /// <summary>
    /// Shows this hero visual in combat.
    /// </summary>    
    public void ShowCombat()
    {
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Turning on hero model " + Hero.DebugName);
        ModelTrans.gameObject.SetActive(true);
        UpdateHeroVisual(false, false);
    }
    
    /// <summary>
    /// Shows this hero visual in the feast hall.
    /// </summary>
    public void ShowFeastHall()
    {
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Turning on hero model " + Hero.DebugName);
        ModelTrans.gameObject.SetActive(true);
        UpdateHeroVisual(true, false);

        if (m_animationEventManager != null)
        {
            // Replaces, rather than appends to, the event manager's cache list so repeated
            // feast-hall visits do not grow it.
            m_animationEventManager.m_cacheEvents.Clear();
            m_animationEventManager.m_cacheEvents.AddRange(m_feastHallAnimationsToCache);
        }
    }

    /// <summary>
    /// Turns off the hero visual.
    /// </summary>    
    public void TurnOffGameObject()
    {
        ModelTrans.gameObject.SetActive(false);
        Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Turning off hero model " + Hero.DebugName);

        if (!string.IsNullOrEmpty(m_setVictoryRunnableID))
        {
            Runnable.Cancel(m_setVictoryRunnableID);
            m_setVictoryRunnableID = null;
        }
    }

    /// <summary>
    /// Updates this hero visual with the appropriate visual effects
    /// </summary>
    /// <param name="a_isFeastHall">Is the hero visual in the feast hall?</param>
    public void UpdateHeroVisual(bool a_isFeastHall, bool a_force = false)
    {
        HeroInstance heroInstance = Hero;
        HeroVisualState legendaryState;

        // Legendary heroes get the reduced Legendary state in the feast hall and LegendaryFull in
        // combat.
        if (heroInstance.IsLegendaryUnlocked)
        {
            legendaryState = a_isFeastHall ? HeroVisualState.Legendary : HeroVisualState.LegendaryFull;
        }
        else
        {
            legendaryState = HeroVisualState.Default;
        }

        // Show the Relic FX when the Relic is upgraded and the hero is not in the feast hall 
        // or the hero is in the Feast Hall and the Relic FX should be visible in Feast Hall.
        bool showRelic = heroInstance.IsRelicUpgraded && (!a_isFeastHall || (a_isFeastHall && !m_hideRelicFxInFeastHall));

        // Check if we are going from the Feast Hall to Combat mode.
        if (m_inFeastHall != a_isFeastHall)
        {
            ResetAnimator();
            m_inFeastHall = a_isFeastHall;
        }

        // Flag to go into Feast Hall state
        if (a_isFeastHall)
        {
            // Set after any reset so entering the feast hall always ends with the flag true.
            m_animator.SetBool(ANIM_FEAST_HALL, true);
        }

        UpdateHeroVisual(legendaryState, showRelic, a_force);
    }

    /// <summary>
    /// Updates this hero visual with the appropriate visual effects.
    /// </summary>
    /// <param name="a_legendaryState">Legendary state of the Hero</param>
    /// <param name="a_displayRelic">(Optional) Determines whether the Relic should be displayed or not.</param>
    /// <param name="a_force">(Debug) Force the template update</param>
    public void UpdateHeroVisual(HeroVisualState a_legendaryState, bool? a_displayRelic = null, bool a_force = false)
    {
        ShowLegendaryForm(a_legendaryState, a_force);
        
        // Display Relic if not null
        if (a_displayRelic != null)
        {
            ShowRelicUpgrade((bool)a_displayRelic, a_force);
        }        
    }

    /// <summary>
    /// Updates this visual object with the appropriate visual effects for the legendary state.
    /// </summary>	
    /// <param name="a_visualState">Display Legendary Form of Hero</param>
    /// <param name="a_force">(Debug) Force the template update.</param>
    private void ShowLegendaryForm(HeroVisualState a_visualState, bool a_force = false)
    {        
        // The material is updated before the node early-out because it tracks its own cached
        // state.
        SetLegendaryMaterial(a_visualState, a_force);

        // Check for a state change.
        if (!a_force && m_legendaryNodeState == a_visualState)
        {
            return;
        }

        bool showLegendaryNodes = (a_visualState == HeroVisualState.Legendary || a_visualState == HeroVisualState.LegendaryFull);
        
        for (int i = 0; i < m_legendaryNodes.Count; ++i)
        {
            LegendaryHeroNode node = m_legendaryNodes[i];
            if (node != null && node.NodeTransform != null)
            {
                // Check if this node should be hidden on LegendaryState.Legendary 
                // (i.e. Hide these nodes when the hero is in the Feast Hall).
                if (a_visualState != HeroVisualState.LegendaryFull && node.HideInFeastHall)
                {
                    node.NodeTransform.gameObject.SetActive(false);
                }
                else
                {
                    node.NodeTransform.gameObject.SetActive(showLegendaryNodes);
                }
            }
        }        
        m_legendaryNodeState = a_visualState;
    }

    /// <summary>
    /// Updates this visual object with the appropriate visual effects for the legendary state.
    /// </summary>	
    /// <param name="a_visualState">Display Legendary Form of Hero</param>
    /// <param name="a_force">(Debug) Force the template update.</param>
    private void SetLegendaryMaterial(HeroVisualState a_visualState, bool a_force = false)
    {
        // Check for a state change.
        if (!a_force && m_heroMaterialState == a_visualState)
        {
            return;
        }

        switch (a_visualState)
        {
            case HeroVisualState.Legendary:
            case HeroVisualState.LegendaryFull:
                m_heroMeshRender.material = m_legendaryMaterial;
                break;
            case HeroVisualState.Default:
            default:
                m_heroMeshRender.material = m_defaultMaterial;
                break;
        }
        
        m_heroMaterialState = a_visualState;
    }

    /// <summary>
    /// Updates this visual object with the appropriate visual effects for the relic upgrade.
    /// </summary>
    /// <param name="a_enable">Enable(True) or Disable(False)</param>
    /// <param name="a_force">(Debug) Force the template update</param>
    private void ShowRelicUpgrade(bool a_enable, bool a_force = false)
    {
        // Check for a state change.
        if (!a_force && m_isRelicActive == a_enable)
        {
            return;
        }

        // Turn on/off the Relic FX.
        for (int i = 0; i < m_relicFxNodes.Count; ++i)
        {
            Transform node = m_relicFxNodes[i];
            if (node != null)
            {
                node.gameObject.SetActive(a_enable);
            }
        }

        m_isRelicActive = a_enable;
    }

    public void PlayAttackAnimation(bool a_isCrit, bool a_playAudio)
    {
        string audio;

        if (a_isCrit)
        {
            m_animator.SetTrigger(ANIM_CRITICAL);
            audio = "GetHit_Generic_Critical";
        }
        else
        {
            int randomAnim = 0;
            for (int i = 0; i < 3; ++i)
            {
                // Pick a range and try to get a new random number other than the last attack.
                randomAnim = UnityEngine.Random.Range(1, 4);
                if (randomAnim != m_lastAttackAnim)
                {
                    break;
                }
            }

            string animName;
            switch (randomAnim)
            {
                case 1:
                    animName = ANIM_ATTACK_O1;
                    break;
                case 2:
                    animName = ANIM_ATTACK_O2;
                    break;
                case 3:
                    animName = ANIM_ATTACK_O3;
                    break;
                default:
                    animName = ANIM_ATTACK_O1;
                    Platform.Logging.Logger.LogError(SUBSYSTEM, string.Format("AttackAnimation random[{0}] is not a supported value", randomAnim));
                    break;
            }
            m_animator.SetTrigger(animName);
            m_lastAttackAnim = randomAnim;

            audio = "GetHit_Generic_Basic";
        }

        if (a_playAudio)
        {
            Game.PlaySoundByName(audio, EnemyVisual.GENERIC_GETHIT_SFX_ID);
        }
    }

    public void StartAction(GameActionContext a_context)
    {
        if (m_gameActionBehavior != null)
        {
            m_gameActionBehavior.StartAction(a_context);
        }
    }

    public void PlayWalkAnimation(bool a_walk, bool a_fwd, float a_scaler)
    {
        // Forward movement drives Move, otherwise Jump; only that one flag is changed.
        m_animator.SetBool(a_fwd ? ANIM_MOVE : ANIM_JUMP, a_walk);
        AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        // The speed scale applies only while walking inside a move or jump state; any other state
        // plays at normal speed.
        if (a_walk && (stateInfo.IsName("Move_01") || stateInfo.IsName("Jump_In") || stateInfo.IsName("Jump_Loop") || stateInfo.IsName("Jump_Out")))
        {
            m_animator.speed = a_scaler;
        }
        else
        {
            m_animator.speed = 1.0f;
        }
    }

    public void PlayJumpAnimation()
    {
        if (m_animator != null && m_animator.gameObject.activeInHierarchy)
        {
            m_animator.SetBool(ANIM_JUMP, true);
        }
    }

    public void PlayCelebrateAnimation()
    {
        if (m_animator != null && m_animator.gameObject.activeInHierarchy)
        {
            AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
            // Celebrate only fires from the feast idle state, so calls made during other clips are
            // ignored.
            if (stateInfo.IsName("FeastIdle"))
            {
                m_animator.SetTrigger(ANIM_CELEBRATE);
            }
        }
    }

    public void PlayAbilityReturnAnimation()
    {
        if (m_animator != null && m_animator.gameObject.activeInHierarchy)
        {
            // Restarts the return clip from its start on layer 0 even if it is already playing.
            m_animator.Play(ANIM_ABILITY_RETURN, 0, 0f);
        }
    }

    public void PlayVictoryAnimation(bool a_useDelay = false)
    {
        if (!string.IsNullOrEmpty(m_setVictoryRunnableID))
        {
            Runnable.Cancel(m_setVictoryRunnableID);
            m_setVictoryRunnableID = null;
        }

        if (a_useDelay)
        {
            m_setVictoryRunnableID = GameUtils.AddTimer(SetVictory, "HV:SetVictory", Game.instance.m_VictoryDelay);
        }
        else
        {
            SetVictory();
        }
    }

    private void SetVictory()
    {
        m_animator.SetBool(ANIM_VICTORY, true);
        EventManager.NotifyEvent(gameObject, ClickerEvents.EVENT_ON_VICTORY);
    }

    public void ResetAnimator()
    {
        m_animator.SetBool(ANIM_JUMP, false);
        m_animator.SetBool(ANIM_MOVE, false);
        m_animator.SetBool(ANIM_ABILITY, false);
        m_animator.SetBool(ANIM_FEAST_HALL, false);
        m_animator.SetBool(ANIM_VICTORY, false);
        m_animator.SetBool(ANIM_CELEBRATE, false);
        m_inFeastHall = false;
    }

    public void Reset()
    {
        if (m_gameActionBehavior != null)
        {
            m_gameActionBehavior.Stop();
        }
    }

    public void Translate(Vector3 a_target, float a_duration)
    {
        m_desiredPosition = a_target;
        // Clamped to at least 0.01 seconds so the interpolation below never divides by zero.
        m_positionDuration = Math.Max(a_duration, 0.01f);
        if (gameObject.activeInHierarchy)
        {
            CheckPosition();
        }
    }

    public Vector3 GetSavedPosition()
    {
        return m_savedPosition;
    }

    public void SavePosition()
    {
        m_savedPosition = transform.position;
    }

    private void CheckPosition()
    {
        if (m_desiredPosition == transform.position)
        {
            return;
        }

        // Zero only before any Translate call, so OnEnable does nothing until a target is set.
        if (m_positionDuration == 0f)
        {
            return;
        }

        StartCoroutine(UpdatePositionCR());
    }

    private IEnumerator UpdatePositionCR()
    {
        // Need to delay for one frame because if we translate during a LateUpdate() call, 
        // the next Update() call will (by design) overwrite the position to what it expects to be.
        yield return null;

        // Starts at one frame of elapsed time so the first step already moves.
        float totalTime = Time.deltaTime;
        Vector3 startPosition = transform.position;

        // The duration and target are re-read each frame, so a later Translate changes this move
        // too, and each call starts another coroutine.
        while (totalTime < m_positionDuration)
        {
            // Example: duration 0.5 with 0.2 seconds elapsed gives t = 0.4 of the way from start
            // to target.
            transform.position = Vector3.Lerp(startPosition, m_desiredPosition, Mathf.Clamp01(totalTime / m_positionDuration));
            yield return null;
            totalTime += Time.deltaTime;
        }

        // Snaps exactly to the target to remove any remaining interpolation error.
        transform.position = m_desiredPosition;
    }
}
