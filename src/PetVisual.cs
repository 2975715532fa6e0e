/*
 * Drives one pet's on-screen model: showing and hiding it, walk and victory animations, and a
 * timed attack loop that turns into damage on the current fight. Once the pet stops walking or is
 * shown for combat, a coroutine waits for an alive enemy and picks a random cooldown.
 * TickWorldHandler, hooked to the game's world tick while enabled, counts that cooldown down, and
 * then an attack animation plays. DoAttack and a clicked weak spot lead to DealDamage, which
 * scales by the last cooldown for DPS pets or by enemy max health. Init must run first, because
 * the attack path reads Pet.PetAsset.
 */
using Platform;
using UnityEngine;
using System.Collections;
using Logger = Platform.Logging.Logger;


/// <summary>
/// For things within this GameObject:
///  1) Turn the pet model on/off
///  2) Allow for the pet to attack
///  3) Play victory animation
/// 
/// makes a Coroutine based attack system based on time
/// the coroutine loop:
///  A) calculate a random attack delay value, within the min/max interval for this pet
///  B) initialize our cooldown counter
///  C) wait until the cooldown counter reaches zero
///  D) if there is a valid target, play the attack animation
///  E) use a 'DeltaTime' Game Event counter to count down the cooldown counter
///  F) Repeat forever, destroying the Coroutine when this GameObject is deactivated.
/// </summary>
public class PetVisual : MonoBehaviour {
    // Constants
    public const string SUBSYSTEM = "PetVisual";
    public const string ANIM_MOVE = "Move";
    public const string ANIM_JUMP = "Jump";
    public const string ANIM_ATTACK_O1 = "Attack_01";
    public const string ANIM_ATTACK_O2 = "Attack_02";
    public const string ANIM_ATTACK_O3 = "Attack_03";
    public const string ANIM_VICTORY = "Victory";


    // Serialized Fields

    [Header("Internal References")]
    [Tooltip("Transform of the model which is turned on/off")]
    [SerializeField]
    protected Transform m_modelTransform;

    [Tooltip("Animator of the pet for playing animations")]
    [SerializeField]
    protected Animator m_animator;

    [TemplateIDField(typeof(WeakSpotData), "WeakSpotData", "Weak spot data")]
    [SerializeField]
    protected int m_weakSpotDataTID;

    [SerializeField]
    protected GameActionBehavior m_gameActionBehavior;

    /// <summary>
    /// Index of the last attack animation played; -1 means none yet, so the first roll is never
    /// shifted.
    /// </summary>
    private int m_lastAttackAnim = -1;
    /// <summary>
    /// StopAttacking only clears this flag, so the coroutine keeps running and polls until attacks
    /// are allowed again.
    /// </summary>
    private bool m_doProcessPetAttacks = false;
    /// <summary>
    /// Kept after the cooldown ends because DealDamage multiplies DPS damage by it, so longer waits
    /// hit harder.
    /// </summary>
    private float m_lastAttackDelay = 0.0f;
    private float m_cooldownRemaining = 0.0f;
    private Coroutine m_attackCoroutine = null;
    private WeakSpotInstance m_weakSpotInstance = null;

    public PetInstance Pet { get; private set; }
    public Transform RootTrans { get; private set; }
    public Transform ModelTrans { get { return m_modelTransform; } }
    public bool Active { get { return m_modelTransform.gameObject.activeSelf; } }
    /// <summary>
    /// True from StartAttacking until TurnOffGameObject stops the coroutine, even while the flag
    /// has paused attacks.
    /// </summary>
    public bool IsAttacking { get { return (m_attackCoroutine != null); } }
    public Animator PetAnimator { get { return m_animator; } }
    public WeakSpotInstance WeakSpotInstance {
        get {
            // Loaded on first access and then reused; if the asset cache returns no data, it stays
            // null and the next access tries again.
            if (m_weakSpotInstance == null) {
                WeakSpotData weakSpotData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<WeakSpotData>(m_weakSpotDataTID, 1, AssetCacher.FlushMethod.Remove);
                if (weakSpotData != null) {
                    m_weakSpotInstance = new WeakSpotInstance(weakSpotData);
                }
            }

            return m_weakSpotInstance;
        }
    }

    public void Init(PetInstance petInstance) {
        // On null input, Pet and RootTrans keep their earlier values.
        if(petInstance == null) {
            Logger.LogError(SUBSYSTEM, "Init() called with a null PetInstance - " + this);
            return;
        }

        Pet = petInstance;

        RootTrans = transform;
    }

    public void Reset() {
        if (m_gameActionBehavior != null) {
            m_gameActionBehavior.Stop();
        }
    }

    public void OnDataReset() {
        EventActionBehavior eventBehavior = GetComponent<EventActionBehavior>();

        // Removes the handler StartSpawn may have added, so a later spawn does not notify twice.
        if (eventBehavior) {
            eventBehavior.OnStart -= OnSpawn;
        }
    }

    public void StartAction(GameActionContext context) {
        if (m_gameActionBehavior != null) {
            m_gameActionBehavior.StartAction(context);
        }
    }


    public void OnEnable() {
        // Without this tick subscription the cooldown never reaches zero and the attack loop
        // stalls after its first delay.
        Game.instance.OnTickWorldEvent += TickWorldHandler;

        if (WeakSpotInstance != null) {
            WeakSpotInstance.OnWeakspotClickedEvent += OnWeakspotClicked;
        }
    }

    public void OnDisable() {
        Game.instance.OnTickWorldEvent -= TickWorldHandler;

        if (WeakSpotInstance != null) {
            WeakSpotInstance.OnWeakspotClickedEvent -= OnWeakspotClicked;
        }
    }

    public void TurnOffGameObject() {
        // Only the model child is hidden and this component stays enabled, so the coroutine has to
        // be stopped by hand.
        ModelTrans.gameObject.SetActive(false);

        if (IsAttacking) {
            StopCoroutine(m_attackCoroutine);
            m_attackCoroutine = null;
        }
    }

    #region Attack logic
    private void StartAttacking() {
        // Passive type pets do not damage
        if(Pet.PetAsset.Type == PetAsset.PetType.Custom_Passive) {
            return;
        }

        m_doProcessPetAttacks = true;

        // Stops a second loop from starting on repeat calls; the flag alone resumes an existing
        // one.
        if (!IsAttacking) {
            m_attackCoroutine = StartCoroutine(ProcessPetAttacks());
        }
    }

    private void StopAttacking() {
        m_doProcessPetAttacks = false;
    }

    public void PlayAttackAnimation(bool a_playAudio) {
        int newAnim = 0;

        // The integer overload excludes the upper bound, so this yields only 0 or 1.
        newAnim = Random.Range(0, 2);

        if (newAnim == m_lastAttackAnim) {
            // A repeat is moved one step forward, so 0 becomes 1 and 1 becomes 2; Attack_03 plays
            // only after Attack_02 comes up twice in a row.
            newAnim = (newAnim + 1) % 3;
        }

        string animation;
        switch (newAnim) {
            case 0:
                animation = ANIM_ATTACK_O1;
                break;
            case 1:
                animation = ANIM_ATTACK_O2;
                break;
            case 2:
                animation = ANIM_ATTACK_O3;
                break;
            default:
                animation = ANIM_ATTACK_O1;
                Logger.LogError(SUBSYSTEM, string.Format("AttackAnimation random[{0}] is not a supported value", newAnim));
                break;
        }

        m_animator.SetTrigger(animation);
        m_lastAttackAnim = newAnim;

        var soundName = "GetHit_Generic_Basic";

        if (a_playAudio) {
            Game.PlaySoundByName(soundName);
        }
    }

    public void PlayWalkAnimation(bool a_walk, bool a_fwd, float a_scaler) {
        // Forward movement drives the Move bool and anything else drives Jump; only the selected
        // one is set to a_walk.
        m_animator.SetBool((a_fwd) ? ANIM_MOVE : ANIM_JUMP, a_walk);

        AnimatorStateInfo currentState = m_animator.GetCurrentAnimatorStateInfo(0);

        // The speed scaler applies only once the animator is already in a movement state, so
        // transitions and other states run at normal speed.
        if (a_walk && (currentState.IsName("Move_01") || currentState.IsName("Jump_In") || currentState.IsName("Jump_Loop") || currentState.IsName("Jump_Out"))) {
            m_animator.speed = a_scaler;
        } else {
            m_animator.speed = 1.0f;
        }

        // A pet that stops moving starts its attack loop, and one that moves pauses it.
        if (!a_walk) {
            StartAttacking();
        } else {
            StopAttacking();

        }
    }

    private IEnumerator ProcessPetAttacks() {
        for (;;) {
            // Polls every 0.2 seconds until attacks are allowed and Combat reports an alive enemy.
            while (!m_doProcessPetAttacks || !CanAttack()) {
                yield return new WaitForSeconds(0.2f);
            }

            m_lastAttackDelay = Random.Range(Pet.PetAsset.MinStrikeDelay, Pet.PetAsset.MaxStrikeDelay);
            m_cooldownRemaining = m_lastAttackDelay;

            // The 0.2 second poll means the attack may start up to that much after the cooldown
            // actually hits zero.
            while (m_cooldownRemaining > 0) {
                yield return new WaitForSeconds(0.2f);
            }

            // Checked again because the enemy may have died or walking may have resumed during the
            // cooldown.
            while (!m_doProcessPetAttacks || !CanAttack()) {
                yield return new WaitForSeconds(0.2f);
            }

            PlayAttackAnimation(false);
        }
    }

    public void DoAttack() {
        // Pet types other than Normal and WeakSpot do nothing here.
        switch (Pet.PetAsset.Type) {

            case PetAsset.PetType.Normal:
                DealDamage();
            break;
            case PetAsset.PetType.WeakSpot:
                if (Platform.Utility.MonoSingleton<WeakSpotManager>.Instance != null) {
                    Platform.Utility.MonoSingleton<WeakSpotManager>.Instance.StartSingleWeakSpot(WeakSpotInstance);
                }
            break;
        }
    }

    public void OnWeakspotClicked() {
        // Pets with damage type None react to the click but deal no damage.
        if (Pet.PetAsset.DamageType != PetAsset.PetDamageType.None) {
            DealDamage();
        }
    }

    public void DealDamage() {
        FightData fight = Game.instance.CurrentFight;

        if (fight == null) {
            return;
        }

        //Apply Pet damage
        BigInteger totalDamage = BigInteger.CreateWithValueZero;

        // Boss fights use a separate multiplier from the asset.
        var baseDmg = (fight.Boss) ? Pet.PetAsset.BossDamageMultiplier : Pet.PetAsset.DamageMultiplier;

        switch (Pet.PetAsset.DamageType) {
            case (PetAsset.PetDamageType.DPS):
                // Example: multiplier 2, DPT value 10 and a last delay of 1.5 give 30 damage,
                // rounded up to a whole number.
                BigFloat petDamage = baseDmg * new BigFloat(GlobalStats.DPTFormula.Value) * m_lastAttackDelay;
                totalDamage = petDamage.ToBigInteger(BigInteger.RoundingModeType.RoundUp);
                break;
            case (PetAsset.PetDamageType.EnemyHealth):
                // If any of these checks fail, damage stays zero and nothing is sent.
                if (baseDmg > 0 && fight.Visual != null && fight.Visual.Enemy != null) {

                    totalDamage = BigInteger.GetPercent(fight.Visual.Enemy.maxHealth, baseDmg);
                }
                break;
        }

        // The pet effect buff adds a multiple of the base damage, rounded up; for example a 0.5
        // buff turns 30 into 45.
        totalDamage += BigInteger.Multiply(totalDamage, GlobalStats.PetEffectBuff.Value, BigInteger.RoundingModeType.RoundUp);

        if (!totalDamage.IsZero()) {
            Game.instance.DealPetDamage(totalDamage);
        }
    }

    // Decrement the cooldown timer
    void TickWorldHandler(float deltaTime) {
        // Clamped at zero so the coroutine's greater-than-zero test ends cleanly.
        m_cooldownRemaining = Mathf.Max(m_cooldownRemaining - deltaTime, 0f);
    }

    #endregion


    #region Victory Animation
    public void PlayVictoryAnimation(bool useDelay = false) {
        if (useDelay) {
            // The delayed path waits the game's configured victory delay before setting the
            // Victory bool.
            GameUtils.AddTimer(SetVictory, "PV:SetVictory", Game.instance.m_VictoryDelay);
        } else {
            SetVictory();
        }

    }

    private void SetVictory() {
        m_animator.SetBool(ANIM_VICTORY, true);
    }
    #endregion

    #region Spawn Event

    /// <summary>
    /// Shows the model and restarts the attack loop, which TurnOffGameObject had stopped.
    /// </summary>
    public void ShowCombat() {
        ModelTrans.gameObject.SetActive(true);

        StartAttacking();
    }

    public void StartSpawn() {
        EventActionBehavior eventBehavior = GetComponent<EventActionBehavior>();

        // If the event behaviour has not started yet, spawning waits for its OnStart; with no such
        // behaviour, or one already started, it happens at once.
        if (eventBehavior && !eventBehavior.HasStarted) {
            eventBehavior.OnStart += OnSpawn;
        } else {
            OnSpawn();
        }
    }

    public void OnSpawn() {
        // No spawn event is sent while the model or a parent is inactive.
        if (ModelTrans.gameObject.activeInHierarchy) {
            EventManager.NotifyEvent(gameObject, ClickerEvents.EVENT_ON_SPAWN);
        }
    }
    #endregion

    #region Utility
    private bool CanAttack() {
        return Game.instance.Combat.HasAliveEnemy();
    }
    #endregion
}
