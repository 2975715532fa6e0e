/*
 * Drives the countdown bar shown during boss and time gate fights, and the freeze effects laid
 * over it. Start hooks the combat system's fight events. A fight start makes the bar visible, but
 * only once the click-for-damage tutorial is done, and hooks the current timer's pause and freeze
 * events. A win, a loss or a finished time gate hides the bar, clears the camera's panic flag and
 * removes the freeze overlay. While the bar is visible, Update reads the timer each frame to set
 * its fill and colour.
 */
using Platform;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Controls the timer for the Boss when entering the Boss Transition Screen.
/// </summary>
public class BossTimerView : MonoBehaviour
{
  /// <summary>
  /// Tutorial id checked at fight start; the bar is only made visible when the tutorial manager
  /// reports this tutorial complete.
  /// </summary>
  private const int CLICK_FOR_DMG_TUT_ID = 3;

  [SerializeField]
  protected Image m_bossTimerFill;

  [SerializeField]
  protected Animator m_animator;

  [SerializeField]
  [TemplateIDField( typeof( GameObject ), "Freeze Timer Prefab",
    "Prefab to spawn for the Freeze Timer Interface" )]
  protected int m_freezeTimerPrefabID;

  /// <summary>
  /// Seconds left at or below which the camera panic flag is raised, and only in fights flagged
  /// TimeDevourer or Timescar.
  /// </summary>
  [SerializeField]
  protected float m_panicCameraTime;

  [SerializeField]
  protected Animator m_polarBearFreezeAnimator;

  [SerializeField]
  protected string m_showPolarBearFreezeTrigger = "StartFreeze";

  [SerializeField]
  protected string m_hidePolarBearFreezeTrigger = "StopFreeze";

  private float m_BossTimerStartTime;

  /// <summary>
  /// Overlay created on the first boss pause and shown again on later pauses, until
  /// DestroyFrozenTimerEffect destroys it and clears this field.
  /// </summary>
  private FreezeTimerView m_freezeTimer;

  /// <summary>
  /// Written only by SetAnimator; while it is false, Update returns at once and the bar is not
  /// refreshed.
  /// </summary>
  private bool m_visible;

  /// <summary>
  /// Makes BossTimerFrozenHandler ignore a freeze event while a freeze animation is running. The
  /// coroutine's end and DestroyFrozenTimerEffect both clear it.
  /// </summary>
  private bool isPolarBearFreezeActive;


  //------------------------------------------------------------------ Start
  void Start()
  {
    Game.instance.Combat.OnBeginBossFight += BeginBossFightHandler;
    Game.instance.Combat.OnWinBossFight += EndBossFightHandler;
    Game.instance.Combat.OnLoseBossFight += EndBossFightHandler;
    Game.instance.Combat.OnTimeGateFightStart += BeginBossFightHandler;
    Game.instance.Combat.OnTimeGateFinished += TimeGateFinishedHandler;
  }


  //----------------------------------------------------------------- Destroy
  void OnDestroy()
  {
    // Checks first so teardown does not touch a combat system that is already gone.
    if( Game.instance != null && Game.instance.Combat != null )
    {
      Game.instance.Combat.OnBeginBossFight -= BeginBossFightHandler;
      Game.instance.Combat.OnWinBossFight -= EndBossFightHandler;
      Game.instance.Combat.OnLoseBossFight -= EndBossFightHandler;
      Game.instance.Combat.OnTimeGateFightStart -= BeginBossFightHandler;
      Game.instance.Combat.OnTimeGateFinished -= TimeGateFinishedHandler;
    }
  }


  //------------------------------------------------------------------ Update
  void Update()
  {
    // If we are not visible, don't update
    if( !m_visible )
    {
      return;
    }

    if( Game.instance == null || Game.instance.Combat == null )
    {
      return;
    }

    FightData fightData = Game.instance.Combat.CurrentFight;
    if( fightData == null )
    {
      return;
    }

    BossTimer bossTimer = Game.instance.Combat.Timer;
    if( bossTimer == null )
    {
      return;
    }

    // Get the amount we should fill
    float perc = GetTimerPercent( fightData, bossTimer );
    // The fill runs from 1 down to 0 as time drains, because GetTimerPercent returns time left
    // over the total time.
    m_bossTimerFill.fillAmount = perc;

    // fade the slide based on the percentage
    if( perc > 0.5f )
    {
      // Above half, the colour blends from yellow to green. For example, 0.75 gives (0.75 - 0.5) *
      // 2 = 0.5, halfway between them.
      m_bossTimerFill.color = Color.Lerp( Color.yellow, Color.green,
                                          (perc - 0.5f) * 2 );
    }
    else
    {
      // At or below half, the colour blends from red to yellow, so the bar goes green, yellow, red
      // as time runs out.
      m_bossTimerFill.color = Color.Lerp( Color.red, Color.yellow,
                                          perc * 2 );
    }

    if( fightData.TimeDevourer || fightData.Timescar )
    {
      if( m_panicCameraTime >= bossTimer.TimeLeft )
      {
        Game.instance.GameCameraAnimator.SetBool( "Panic", true );
      }
    }
  }


  //--------------------------------------------------- Event Handlers
  protected void BeginBossFightHandler()
  {
    // If this tutorial is not complete, the bar stays hidden and Update skips all drawing for the
    // fight.
    bool clickForDmgTutComplete = EverClickerTutorialManager.Instance.IsTutorialComplete( CLICK_FOR_DMG_TUT_ID );
    SetAnimator( clickForDmgTutComplete );
    // The timer's events can only be hooked if a timer exists at fight start. EndBossFightHandler
    // removes this same set of handlers.
    if( Game.instance.Combat.Timer != null )
    {
      Game.instance.Combat.Timer.BossPauseStartedEvent += BossPauseStartedHandler;
      Game.instance.Combat.Timer.BossPauseExpiredEvent += BossPauseExpiredHandler;
      Game.instance.Combat.Timer.BossTimerFrozenEvent += BossTimerFrozenHandler;
      Game.instance.Combat.OnWinBossFight += OnBossFightOver;
      Game.instance.Combat.OnLoseBossFight += OnBossFightOver;
      Game.instance.Combat.OnTimeGateFinished += TimeGateFinishedHandler;
    }
  }

  protected void EndBossFightHandler()
  {
    if( Game.instance.Combat.Timer != null )
    {
      Game.instance.Combat.Timer.BossPauseStartedEvent -= BossPauseStartedHandler;
      Game.instance.Combat.Timer.BossPauseExpiredEvent -= BossPauseExpiredHandler;
      Game.instance.Combat.Timer.BossTimerFrozenEvent -= BossTimerFrozenHandler;
      Game.instance.Combat.OnWinBossFight -= OnBossFightOver;
      Game.instance.Combat.OnLoseBossFight -= OnBossFightOver;
      Game.instance.Combat.OnTimeGateFinished -= TimeGateFinishedHandler;
    }
    // Panic is cleared on every fight end, whether or not Update ever set it.
    Game.instance.GameCameraAnimator.SetBool( "Panic", false );
    SetAnimator( false );
    DestroyFrozenTimerEffect();
  }


  /// <summary>
  /// Ends the display the same way as a win or a loss; the time gate argument is not read.
  /// </summary>
  protected void TimeGateFinishedHandler( TimeGateInstance a_timeGate )
  {
    EndBossFightHandler();
    DestroyFrozenTimerEffect();
  }


  //----------------------------------- Boss Pause & Timer Freeze Event Handlers
  protected void BossPauseStartedHandler()
  {
    // The first pause loads the prefab through the asset cache and instantiates it; later pauses
    // call Show on the existing overlay.
    if( m_freezeTimer == null )
    {
      GameObject freezeTimerPrefab =
        AssetCacher.Instance.CacheAsset<GameObject>
        (
        m_freezeTimerPrefabID,
        1,
        AssetCacher.FlushMethod.Remove
        );
      GameObject goPtr = GameObject.Instantiate( freezeTimerPrefab );
      m_freezeTimer = goPtr.GetComponent<FreezeTimerView>();
    }
    else
    {
      m_freezeTimer.Show();
    }

    RectTransform bossTimerRectTransform = GetComponent<RectTransform>();
    if( bossTimerRectTransform == null )
    {
      return;
    }
    RectTransform frozenTimerRectTransform = m_freezeTimer.GetComponent<RectTransform>();
    if( frozenTimerRectTransform == null )
    {
      return;
    }

    // Parents the overlay to the bar without keeping its world position. It then sets the
    // overlay's anchored x to bar width times fill, so a 400-wide bar at 0.25 fill gives x = 100.
    frozenTimerRectTransform.SetParent( bossTimerRectTransform, false );
    frozenTimerRectTransform.anchoredPosition =
      new Vector2( bossTimerRectTransform.GetWidth() *
                   GetTimerPercent( Game.instance.Combat.CurrentFight,
                   Game.instance.Combat.Timer ), 0.0f );
  }


  private void OnBossFightOver()
  {
    DestroyFrozenTimerEffect();
  }


  protected void BossPauseExpiredHandler()
  {
    DestroyFrozenTimerEffect();
  }


  protected void BossTimerFrozenHandler( float a_time )
  {
    if( isPolarBearFreezeActive )
      return;
    isPolarBearFreezeActive = true;
    // Stops any running coroutine so that only one freeze sequence drives the polar bear animator.
    StopAllCoroutines();
    StartCoroutine( TimerFrozenCR( a_time ) );
  }


  /// <summary>
  /// Fires the show trigger, waits a_time seconds of scaled time, then fires the hide trigger and
  /// clears the guard so that later freezes can play.
  /// </summary>
  private IEnumerator TimerFrozenCR( float a_time )
  {
    m_polarBearFreezeAnimator.SetTrigger( m_showPolarBearFreezeTrigger );
    yield return new WaitForSeconds( a_time );
    m_polarBearFreezeAnimator.SetTrigger( m_hidePolarBearFreezeTrigger );
    isPolarBearFreezeActive = false;
  }


  //----------------------------------------------------- Private Methods
  private void DestroyFrozenTimerEffect()
  {
    // Clears the freeze guard as well as destroying the overlay, so the next freeze event is
    // accepted.
    isPolarBearFreezeActive = false;
    if( m_freezeTimer != null )
    {
      Destroy( m_freezeTimer.gameObject );
      m_freezeTimer = null;
    }
  }


  private void SetAnimator( bool a_visible )
  {
    m_visible = a_visible;

    if( m_animator != null )
    {
      m_animator.SetBool( "Visible", m_visible );
    }
  }


  // Gets the percentage to display for the timer bar
  private float GetTimerPercent( FightData a_fightData, BossTimer a_bossTimer )
  {
    // A spent timer shows a full bar rather than an empty one.
    if( a_bossTimer.TimeLeft <= 0.0f )
    {
      return 1.0f;
    }
    else if( a_fightData.Boss )
    {
      // Boss fights divide by the game's boss timer length; for example, 15 seconds left of 30
      // gives 0.5.
      return a_bossTimer.TimeLeft / Game.instance.BossTimerSeconds;
    }
    else if( a_fightData.TimeGate )
    {
      // Time gate fights divide by the total time gate time; any other fight shows a full bar.
      return a_bossTimer.TimeLeft /
        Game.instance.Combat.TimeGates.TotalTimeGateTime;
    }
    else
    {
      return 1.0f;
    }
  }
}
