/*
 * Holds the runtime state of one hero or pet ability (an active effect timer, a cooldown and a
 * super-charge flag) and drives the visual action that plays it. ExecuteAbility checks a request
 * and hands it to StartAbility. StartAbility starts a GameActionContext on a hero or pet visual,
 * sets the cooldown and active time, and subscribes TickWorldHandler and the planet transition
 * handlers. While the effect runs, world ticks count down both timers, and they pause during
 * transitions; once the effect is over, Update counts the cooldown down each frame until
 * EndCoolDown raises the ready event. Cooldown and super-charge state are saved through
 * PersistenceManager under PersistID, with the cooldown stored as an absolute UTC end time so that
 * time spent with the app closed still counts on LoadFromPersistence.
 */
using System.Collections;
using System;
using UnityEngine;
using System.Linq;
using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Knows how to store state around the ability.
/// Connects the visual effects to the state data.
/// </summary>
[Serializable]
public class HeroAbilityTemplate : MonoBehaviour
{
  /// <summary>
  /// Tag passed to Logger.LogStatus when FireAudioEvents fires an audio trigger.
  /// </summary>
  private const string SUBSYSTEM = "ABILITYINSTANCE";

  /// <summary>
  /// Every event passes the template itself, so handlers can read its timers and owner.
  /// </summary>
  public delegate void HeroAbilityEvent(HeroAbilityTemplate a_template);

  /// <summary>
  /// These are plain delegate properties, fired by the private On* helpers only when non-null;
  /// assigning with = instead of += replaces every earlier subscriber.
  /// </summary>
  public HeroAbilityEvent OnAbilityStartedEvent { get; set; }
  public HeroAbilityEvent OnAbilityTriggeredEvent { get; set; }
  public HeroAbilityEvent OnAbilityActionCompleteEvent { get; set; }
  public HeroAbilityEvent OnAbilityCompleteEvent { get; set; }
  public HeroAbilityEvent OnAbilityReadyEvent { get; set; }
  public HeroAbilityEvent OnAbilityStopEvent { get; set; }

  public string AbilityName { get { return m_abilityName.Text; } }
  public float AbilityEffectTime { get { return m_fAbilityEffect; } set { m_fAbilityEffect = value; } }
  /// <summary>
  /// True only when the effect time is exactly zero, and the AbilityEffectTime setter can change it
  /// at runtime.
  /// </summary>
  public bool IsInstant { get { return m_fAbilityEffect == 0f; } }
  public GameAction AbilityAction { get { return m_AbilityAction; } }
  public AbilityCustomizer Ability { get { return m_abilityCustomizer; } }
  /// <summary>
  /// Set in StartAbility and cleared by Reset, StopAbility and AbilityActionCompleteHandler;
  /// ExecuteAbility refuses to start while it is set.
  /// </summary>
  public bool HasActiveContext { get { return (m_context != null); } }
  public bool IsOnCooldown { get; private set; }
  public float CooldownRemainingSeconds { get; private set; }
  /// <summary>
  /// Holds the final cooldown length computed at start; it is saved and restored but never counted
  /// down.
  /// </summary>
  public float CooldownRemainingTotal { get; private set; }
  /// <summary>
  /// Set to the effect time on each start; while it is nonzero, Update leaves the cooldown to
  /// TickActiveTime.
  /// </summary>
  public float ActiveTimeRemaining { get; set; }
  public HeroInstance Hero { get; private set; }
  public PetInstance Pet { get; private set; }
  public bool IsInstantUse { get { return m_isInstantUse; } }
  private bool SuperChargeEnabled { get; set; }
  /// <summary>
  /// Static, so one count of playing ability sounds is shared by all instances.
  /// </summary>
  private static int ActiveAbilitySounds { get; set; }

  public string AbilityDescription
  {
    get
    {
      // Without a customizer the raw description is returned; with one, its values fill a
      // MadlibBlock that formats the text.
      if(m_abilityCustomizer == null)
      {
        return m_abilityDescription.Text;
      }

      L10N.MadlibBlock madlibMap = new L10N.MadlibBlock();
      m_abilityCustomizer.PopulateMadlibBlock(madlibMap);
      return m_abilityDescription.GetStringWithFormat(madlibMap);
    }
  }

  public uint AbilityTID
  {
    get
    {
      // The id is read lazily from a TemplateID component and cached; if there is no component, or
      // it reports tid.NULL, the lookup repeats on every get.
      if(m_abilityTID == tid.NULL)
      {
        TemplateID templateID = gameObject.GetComponent<TemplateID>();
        if(templateID != null)
        {
          m_abilityTID = templateID.UTID;
        }
      }
      return m_abilityTID;
    }
  }

  public bool CanAugment
  {
    get
    {
      return ((m_abilityCustomizer != null) && (m_abilityCustomizer.CanAugment));
    }
  }

  /// <summary>
  /// Base cooldown in whole seconds, before CalculateCooldown applies reductions.
  /// </summary>
  [SerializeField] private int m_iCoolDown = 10;
  [SerializeField] private float m_fAbilityEffect = 10f;
  [SerializeField] private LocalizationText m_abilityName = null;
  [SerializeField] private LocalizationText m_abilityDescription = null;
  [SerializeField] private GameAction m_AbilityAction = new GameAction();
  [SerializeField] private AbilityCustomizer m_abilityCustomizer = null;
  [SerializeField] private bool m_isInstantUse;

  private GameActionContext m_context;
  /// <summary>
  /// Seconds added up by UpdateCoolDownReduction and subtracted from the base cooldown; nothing in
  /// this class ever lowers it again.
  /// </summary>
  private float m_fCoolDownReduction = 0f;
  /// <summary>
  /// Set by Reset while the effect is still running, so that Update ends the cooldown on the first
  /// frame it counts after the effect.
  /// </summary>
  private bool m_reset = false;
  private HeroVisual m_heroVisualForAbility;
  private PetVisual m_petVisualForAbility;
  private String m_persistID = String.Empty;
  private PersistedData m_persistData;
  private DateTime m_pauseTime;
  /// <summary>
  /// True between a planet transition starting and completing; TickActiveTime does nothing
  /// meanwhile, so neither timer advances from world ticks.
  /// </summary>
  private bool m_transitionActive = false;
  private uint m_abilityTID;

  /// <summary>
  /// Saved shape of the state: the cooldown as a UTC end time, plus the super-charge flag and
  /// augmentation index (-1 when there is no customizer).
  /// </summary>
  [Serializable]
  private class PersistedData
  {
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_cooldownRemainingTotal;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public DateTime m_cooldownEndDateTime;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_superChargeEnabled;
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_superChargeIndex;
  }

  /// <summary>
  /// Reads only the customizer, not SuperChargeEnabled: it returns false with a multiplier of 1
  /// when there is no customizer or no active augmentation (-1), and otherwise true with
  /// AppliedAugmentation.
  /// </summary>
  public bool SuperChargeActive(out float a_augmentation)
  {
    a_augmentation = 1f;
    if(m_abilityCustomizer == null)
    {
      return false;
    }
    if(m_abilityCustomizer.ActiveAugmentation == -1)
    {
      return false;
    }
    else
    {
      a_augmentation = m_abilityCustomizer.AppliedAugmentation;
      return true;
    }
  }

  public string PersistID
  {
    get
    {
      // With no id set through Init, the key falls back to the type name, so every such template
      // shares one saved record.
      if(String.IsNullOrEmpty(m_persistID))
      {
        return typeof(PersistedData).FullName;
      }
      else
      {
        return m_persistID;
      }
    }
    set
    {
      m_persistID = value;
    }
  }

  public void LoadFromPersistence()
  {
    m_persistData = Singleton<PersistenceManager>.Instance().GetObject<PersistedData>(PersistID, false);
    // A missing record becomes a fresh one whose end time is the default DateTime, which is never
    // in the future, so no cooldown is restored.
    if(m_persistData == null)
    {
      m_persistData = new PersistedData();
    }

    var currentTime = System.DateTime.UtcNow;
    // Example: a saved end 90 s after now gives CooldownRemainingSeconds = 90 and IsOnCooldown =
    // true; if the end has already passed, neither field is touched.
    if(currentTime < m_persistData.m_cooldownEndDateTime)
    {
      TimeSpan remainingCooldown = m_persistData.m_cooldownEndDateTime - currentTime;
      CooldownRemainingSeconds = (float)remainingCooldown.TotalSeconds;
      if(IsOnCooldown == false)
      {
        IsOnCooldown = true;
      }
    }
    
    CooldownRemainingTotal = m_persistData.m_cooldownRemainingTotal;
    SuperChargeEnabled = m_persistData.m_superChargeEnabled;

    // The flag ends up as whatever EnableAugmentation returns for the saved index, so the super
    // charge is kept only if that augmentation can be reapplied.
    if(SuperChargeEnabled && (m_abilityCustomizer != null))
    {
      SuperChargeEnabled = m_abilityCustomizer.EnableAugmentation(m_persistData.m_superChargeIndex);
    }
  }

  /// <summary>
  /// With a_autoCreate false, nothing is written until a record has been loaded or written once;
  /// UpdateCoolDownReduction relies on this.
  /// </summary>
  private void WriteToPersistence(bool a_autoCreate = true)
  {
    if(m_persistData == null)
    {
      if(a_autoCreate)
      {
        m_persistData = new PersistedData();
      }
      else
      {
        return;
      }
    }

    m_persistData.m_cooldownRemainingTotal = CooldownRemainingTotal;
    if((CooldownRemainingSeconds > 0) && IsOnCooldown)
    {
      // Remaining seconds become an absolute end time: 30 s left at 12:00:00 UTC saves 12:00:30,
      // so time spent away still counts on load.
      var time = System.DateTime.UtcNow;
      time = time.AddSeconds(CooldownRemainingSeconds);
      m_persistData.m_cooldownEndDateTime = time;
    }
    else
    {
      // MinValue is what LoadFromPersistence reads as no cooldown.
      m_persistData.m_cooldownEndDateTime = System.DateTime.MinValue;
    }

    m_persistData.m_superChargeEnabled = SuperChargeEnabled;
    m_persistData.m_superChargeIndex = (m_abilityCustomizer != null) ? m_abilityCustomizer.ActiveAugmentation : -1;

    Singleton<PersistenceManager>.Instance().SaveObject<PersistedData>(m_persistData, PersistID);
  }

  /// <summary>
  /// Overwrites the saved record with defaults but leaves the in-memory timers and m_persistData as
  /// they are.
  /// </summary>
  public void ResetPersistence()
  {
    PersistedData data = new PersistedData();
    Singleton<PersistenceManager>.Instance().SaveObject<PersistedData>(data, PersistID);
  }
  
  private void Start()
  {
    if (m_AbilityAction != null)
    {
      m_AbilityAction.Initialize(gameObject);
    }
  }

  private void OnDestroy()
  {
    // Each unsubscription is guarded, so teardown works when Game, GameClient or its
    // PlanetController is absent.
    if(Game.instance != null)
    {
      Game.instance.OnTickWorldEvent -= TickWorldHandler;
    }

    if(MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.PlanetController != null)
    {
      MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted -= OnTransitionStarted;
      MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete -= OnTransitionComplete;
    }
  }

  private void OnApplicationPause(bool a_paused)
  {
    if(Game.instance.IsInTapjoyAd)
    {
      return;
    }

    // The wall-clock time is recorded only when a timer is running; on resume the elapsed seconds
    // go straight to TickActiveTime.
    if(a_paused)
    {
      if(ActiveTimeRemaining > 0f || CooldownRemainingSeconds > 0f)
      {
        m_pauseTime = System.DateTime.UtcNow;
      }
    }
    else
    {
      // Example: paused for 120 s with 5 s of effect left, the effect completes and the cooldown
      // drops by 120, clamped at zero.
      TickActiveTime((float)(System.DateTime.UtcNow - m_pauseTime).TotalSeconds);
    }
  }

  /// <summary>
  /// This uses time to tick down CoolDownRemaining. When the cooldown
  /// runs out it ends the cooldown. Uses Time for convenience, as dt
  /// is the same for every cooldown and already calculated, especially
  /// since time elapses between clicks anyway. It's just a quick and 
  /// dirty.
  /// </summary>
  private void Update()
  {
    // While the effect runs, TickActiveTime counts the cooldown, so Update skips it here to avoid
    // counting twice.
    if(ActiveTimeRemaining != 0f)
    {
      return;
    }

    if(!IsOnCooldown)
    {
      return;
    }

    if(CooldownRemainingSeconds > 0)
    {
      CooldownRemainingSeconds = Mathf.Max(
        CooldownRemainingSeconds - Time.deltaTime, 0);
      // m_reset ends the cooldown early on the first counted frame after a Reset that came during
      // the effect.
      if(m_reset || CooldownRemainingSeconds == 0)
      {
        EndCoolDown();
        m_reset = false;
      }
    }
    else
    {
      // Covers a count already at zero or below while IsOnCooldown is still true, such as after
      // TickActiveTime or UpdateCoolDownReduction.
      EndCoolDown();
    }
  }

  private void TickWorldHandler(float a_deltaTime)
  {
    if (ActiveTimeRemaining == 0f)
    {
      return;
    }

    TickActiveTime(a_deltaTime);
  }

  /// <summary>
  /// Example: 0.5 s of effect left and a tick of 0.7 s give 0, which unsubscribes, disables the
  /// augmentation and completes; the cooldown still loses the full 0.7 s, and Update ends it later.
  /// </summary>
  private void TickActiveTime(float a_deltaTime)
  {
    if(m_transitionActive)
    {
      return;
    }

    if(ActiveTimeRemaining > 0)
    {
      ActiveTimeRemaining = Mathf.Max(ActiveTimeRemaining - a_deltaTime, 0f);
      if(ActiveTimeRemaining == 0f)
      {
        Game.instance.OnTickWorldEvent -= TickWorldHandler;
        MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted -= OnTransitionStarted;
        MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete -= OnTransitionComplete;

        if(m_abilityCustomizer != null)
        {
          m_abilityCustomizer.DisableAugmentation();
        }
        OnAbilityComplete();
      }
    }
    CooldownRemainingSeconds = Mathf.Max(CooldownRemainingSeconds - a_deltaTime, 0f);
  }

  private void OnTransitionStarted()
  {
    m_transitionActive = true;
  }

  private void OnTransitionComplete()
  {
    m_transitionActive = false;
  }

  /// <summary>
  /// A copy that runs beside a hero's own ability: no persist id of its own, so its record never
  /// takes the place of the hero's.
  /// </summary>
  public void Init(HeroInstance a_heroInstance)
  {
    Hero = a_heroInstance;
  }

  public void Init(HeroInstance a_heroInstance, int a_heroID)
  {
    Hero = a_heroInstance;
    // Example: an id of 7 gives the key "Ability_7"; call this before LoadFromPersistence, which
    // reads by PersistID.
    m_persistID = "Ability_" + a_heroID;
  }

  public void Init(PetInstance a_petInstance, int a_petID)
  {
    Pet = a_petInstance;
    m_persistID = "Ability_" + a_petID;
  }

  private void OnAbilityStarted()
  {
    if (OnAbilityStartedEvent != null)
    {
      OnAbilityStartedEvent(this);
    }
  }

  private void OnAbilityTriggered()
  {
    if (OnAbilityTriggeredEvent != null)
    {
      OnAbilityTriggeredEvent(this);
    }
  }

  private void OnAbilityActionComplete()
  {
    if (OnAbilityActionCompleteEvent != null)
    {
      OnAbilityActionCompleteEvent(this);
    }
  }

  private void OnAbilityComplete()
  {
    // Runs on natural expiry and on StopAbility with time left: Game is told first, then the
    // client event, then local listeners.
    Game.instance.OnHeroAbilityStopped(this);
    MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, null);
    if (OnAbilityCompleteEvent != null)
    {
      OnAbilityCompleteEvent(this);
    }
  }

  private void OnAbilityReady()
  {
    if (OnAbilityReadyEvent != null)
    {
      OnAbilityReadyEvent(this);
    }
  }

  private void OnAbilityStopped()
  {
    // On a stop with time left, Game.OnHeroAbilityStopped is reached twice, once through
    // OnAbilityComplete and once here.
    Game.instance.OnHeroAbilityStopped(this);
    if (OnAbilityStopEvent != null)
    {
      OnAbilityStopEvent(this);
    }
  }

  public void Reset()
  {
    if (m_heroVisualForAbility != null)
    {
      m_heroVisualForAbility.Reset();
    }

    if(m_petVisualForAbility != null)
    {
      m_petVisualForAbility.Reset();
    }

    m_context = null;
    // Only visuals and the context are cleared here; ActiveTimeRemaining and the tick
    // subscriptions stay as they are.
    if (this.ActiveTimeRemaining <= 0)
    {
      EndCoolDown();
    }
    else
    {
      m_reset = true;
    }
  }

  public void SuperCharge()
  {
    if(m_abilityCustomizer != null)
    {
      // The saved index is whichever augmentation the customizer picked at random.
      m_abilityCustomizer.EnableRandomAugmentation();
    }
    SuperChargeEnabled = true;
    MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_SUPERCHARGED, null);
    WriteToPersistence(true);
  }

  public void TriggerAbility()
  {
    OnAbilityTriggered();
  }

  public void StopAbility()
  {
    if(m_heroVisualForAbility != null)
    {
      m_heroVisualForAbility.Reset();
    }

    m_context = null;
    // Order matters: completion fires first, then the stop, then unsubscription and the save of
    // the now-idle state; only the hero visual is reset.
    if (ActiveTimeRemaining > 0)
    {
      ActiveTimeRemaining = 0f;
      if(m_abilityCustomizer != null)
      {
        m_abilityCustomizer.DisableAugmentation();
      }
      OnAbilityComplete();
    }
    OnAbilityStopped();
    Game.instance.OnTickWorldEvent -= TickWorldHandler;
    MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted -= OnTransitionStarted;
    MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete -= OnTransitionComplete;
    WriteToPersistence(true);
  }

  /// <summary>
  /// Clears the cooldown without OnAbilityReady, unlike EndCoolDown, and leaves
  /// CooldownRemainingTotal and ActiveTimeRemaining unchanged.
  /// </summary>
  public void ResetData()
  {
    CooldownRemainingSeconds = 0;
    IsOnCooldown = false;
    SuperChargeEnabled = false;
    if(m_abilityCustomizer != null)
    {
      m_abilityCustomizer.DisableAugmentation();
    }
    WriteToPersistence(true);
  }

  public bool ExecuteAbility(bool a_isDuplicate, bool a_forceAction)
  {
    if (Hero == null && Pet == null)
    {
      return false;
    }
    // Duplicates skip the cooldown check but not the running-context check.
    if ((!a_isDuplicate && IsOnCooldown) || HasActiveContext) return false;

    if(StartAbility(a_isDuplicate, a_forceAction))
    {
      MonoSingleton<GameClient>.Instance.ClientEventManager.NotifyEvent(ClickerEvents.EVENT_ON_ABILITY_UPDATE, null);
    }
    // Returns true even when StartAbility fails, for example when no hero visual can be made; only
    // the update event is skipped then.
    return true;
  }

  private bool StartAbility(bool a_isDuplicate, bool a_forceAction)
  {
    AbilityNode node = a_isDuplicate ? null : Game.instance.GetNextAbilityNode();
    // Duplicates get no node; the action plays when forced, for the current hero, for a pet, or
    // when a free node exists, and otherwise only the trigger fires a frame later.
    bool hasNode = a_forceAction || Hero == Game.instance.CurrentHero || Pet != null || node != null;
    HeroVisual visual = null;
    PetVisual petVisual = null;
    if (hasNode == true)
    {
      //If this is the current hero, use the current hero visual - otherwise 
      //create a visual representation for this non-hero.
      if (Hero == Game.instance.CurrentHero)
      {
        visual = Hero.VisualInstance;
      }
      else if (Hero != null)
      {
        // A non-current hero gets a temporary visual, placed at the node if there is one and
        // destroyed in AbilityActionCompleteHandler.
        m_heroVisualForAbility = Hero.CreateHeroVisual();
        if (m_heroVisualForAbility == null)
        {
          return false;
        }
        if (node != null)
        {
          var t = m_heroVisualForAbility.transform;
          t.localPosition = node.Position;
          t.eulerAngles = node.Rotation;
          m_heroVisualForAbility.ShowCombat();
          Game.instance.PlayAbilitySwapAnim(node.Position);
          node.Hero = Hero;
        }
        visual = m_heroVisualForAbility;

      }
      else if (Pet != null)
      {
        petVisual = Pet.VisualInstance;
      }

      // May be null when no visual exists; the context is still created.
      GameObject actionObj = (visual != null) ? visual.gameObject : ((petVisual != null) ? petVisual.gameObject : null);

      AbilityData data = new AbilityData();
      data.AbilityTemplate = this;
      m_context = new GameActionContext(actionObj, m_AbilityAction, data, AbilityActionCompleteHandler);

      if (visual != null)
      {
        visual.StartAction(m_context);
      }
      else if (petVisual != null)
      {
        petVisual.StartAction(m_context);
      }
    }
    else
    {
      StartCoroutine(ForceTriggerDelayCR());
    }

    if (!a_isDuplicate)
    {
      m_reset = false;
      SuperChargeEnabled = false;
      float cooldownReduction = Game.instance.QueryCooldownModifiers((visual != null) ? visual.transform : null, true);
      // Example: a query result of 0.1 and a stat of 1 give 0.1, so a 60 s cooldown becomes 54 s;
      // a stat of 0.8 with a query of 0 gives 0.2 and 48 s.
      cooldownReduction = Mathf.Clamp(cooldownReduction + 1f - (float)GlobalStats.FeastHallHeroCooldownModifier.Value, 0f, 1f);
      float cooldown = CalculateCooldown();
      float finalCooldown = cooldown - (cooldown * cooldownReduction);
      CooldownRemainingSeconds = finalCooldown;
      CooldownRemainingTotal = finalCooldown;
      IsOnCooldown = true;
      WriteToPersistence(true);
    }

    // Runs for duplicates too; for instant abilities this is 0, so world ticks are ignored and
    // Update starts counting the cooldown at once.
    ActiveTimeRemaining = m_fAbilityEffect;
    Game.instance.OnHeroAbilityPreStart(this);
    OnAbilityStarted();
    Game.instance.OnHeroAbilityStarted(this);
    // Removing before adding keeps repeated starts from subscribing the handlers twice.
    Game.instance.OnTickWorldEvent -= TickWorldHandler;
    MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted -= OnTransitionStarted;
    MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete -= OnTransitionComplete;
    Game.instance.OnTickWorldEvent += TickWorldHandler;
    MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted += OnTransitionStarted;
    MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete += OnTransitionComplete;
    return true;
  }

  private static void FireAudioEvents()
  {
    foreach(var audioTrigger in MonoSingleton<GameClient>.Instance.ClientConstants.AbilityAudioTriggers)
    {
      // Fires each trigger configured for the current count, for example those set for 2 when the
      // second ability sound starts.
      if(audioTrigger.NumActiveAbilitySounds == ActiveAbilitySounds)
      {
        Logger.LogStatus(SUBSYSTEM, String.Format("Firing Audio Ability Trigger Event '{0}'", audioTrigger.AudioTriggerEvent));
        MonoSingleton<AudioManager>.Instance.FireEvent(audioTrigger.AudioTriggerEvent);
      }
    }
  }

  private static void TrackAbilitySound(string a_soundGroup, PlayTrackedSoundAnimAction.SoundStatus a_status)
  {
    // Only sound groups ending in "_Ability" are counted, and statuses other than Started and
    // Stopped are ignored.
    if(a_soundGroup.EndsWith("_Ability"))
    {
      switch(a_status)
      {
        case PlayTrackedSoundAnimAction.SoundStatus.Started:
          ActiveAbilitySounds++;
          FireAudioEvents();
          break;
        case PlayTrackedSoundAnimAction.SoundStatus.Stopped:
          ActiveAbilitySounds--;
          break;          
      }
    }
  }

  static HeroAbilityTemplate()
  {
    // Runs once per type, so all instances share this one subscription, which is never removed.
    PlayTrackedSoundAnimAction.TrackSound += TrackAbilitySound;
  }

  /// <summary>
  /// Called when all visual effects have completed.
  /// </summary>
  /// <param name="a_context"></param>
  private void AbilityActionCompleteHandler(GameActionContext a_context)
  {
    OnAbilityActionComplete();
    // Only the temporary hero visual is destroyed; the current hero's and a pet's visuals are left
    // in place.
    if (m_heroVisualForAbility != null)
    {
      //This is a hack since 'FullReset' hides it on the next round.
      //Would be better to have just 'reset' visual imemdiately.
      Game.instance.PlayAbilitySwapAnim(m_heroVisualForAbility.transform.localPosition);
      UnityEngine.Object.Destroy(m_heroVisualForAbility.gameObject);
      m_heroVisualForAbility = null;
    }
    
    m_context = null;
  }

  IEnumerator ForceTriggerDelayCR()
  {
    // Waits one frame, then raises only the triggered event, with no visual action.
    yield return null;
    TriggerAbility();
  }

  public void UpdateCoolDownReduction(float a_seconds)
  {
    // Lowers the base cooldown for every later start as well as the current count, which may go
    // below zero until Update ends it.
    m_fCoolDownReduction += a_seconds;
    CooldownRemainingSeconds -= a_seconds;
    WriteToPersistence(false);
  }

  /// <summary>
  /// Calculate the number of seconds for the cool down based on
  /// the base cooldown and the talent modifiers.
  /// </summary>
  public float CalculateCooldown()
  {
    float cooldown = (m_iCoolDown - m_fCoolDownReduction);
    // Example: base 20, no reduction, the first stat at 0.25 and the second contributing nothing
    // gives 15; nothing here stops the result from going negative.
    cooldown = cooldown - (cooldown * ((float)GlobalStats.HeroTalentCoolDownModifier.Value + (float)(GlobalStats.TalentCooldownPercentDecrease.Value/100)));
    return cooldown;
  }

  /// We need this method to reduce the amount of cooldown time but at the same time guarantee that the reduced amount will not
  /// goes below ability's normal cooldown time thus invalidating the effect of our perk.
  public void ReduceCoolDown(float a_perc)
  {
    // The cut is a fraction of the full cooldown, not of what remains.
    if (a_perc >= 1f)
    {
      // no cooldown ability
      EndCoolDown();
      return;
    }
    
    float cooldown = CalculateCooldown();
    if (cooldown <= 0f)
    {
      // perk already have no cooldown ability
      EndCoolDown();
      return;
    }
    
    // Example: a 60 s cooldown with 40 s left and a_perc 0.25 leaves 25 s; a_perc 0.75 gives -5,
    // which becomes 0 and ends the cooldown.
    CooldownRemainingSeconds = CooldownRemainingSeconds - (cooldown * a_perc);

    if (CooldownRemainingSeconds <= 0)
    {
      CooldownRemainingSeconds = 0;
      EndCoolDown();
      return;
    }
    
    WriteToPersistence(true);
  }
  
  private void EndCoolDown()
  {
    // Returns early when not on cooldown, so the ready event fires once per cooldown.
    if(IsOnCooldown == false)
    {
      return;
    }

    CooldownRemainingSeconds = 0;
    IsOnCooldown = false;
    OnAbilityReady();
    WriteToPersistence(true);
  }

}
