/*
 * Shows the banner with a world's name and level number, choosing a boss or normal sound. It
 * counts planet transitions as interstitial blockers. OnTransitionStarted increments the marketing
 * manager's disabled count, and OnTransitionComplete waits until the game is RUNNING, then
 * redisplays the banner with re-enabling requested, which decrements the count.
 */
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class WorldBanner : MonoBehaviour
{
  private const string RUNNABLE_NAME = "WorldBannerDisplayWorldBanner";
  private const float DELAY_INTERSTITIALS_TIME = 3f;
  [SerializeField]
  protected Text m_textWorldName;
  [SerializeField]
  protected Text m_textWorldLevel;
  [SerializeField]
  protected LocalizationText m_levelNumberText;
  [SerializeField]
  protected Animator m_animator;

  private void Start()
  {
    if (this.m_animator == null)
      this.m_animator = this.GetComponent<Animator>();
    PlanetController planetController1 = MonoSingleton<GameClient>.Instance.PlanetController;
    planetController1.OnTransitionStarted = (System.Action) System.Delegate.Combine(planetController1.OnTransitionStarted, new System.Action(this.OnTransitionStarted));
    PlanetController planetController2 = MonoSingleton<GameClient>.Instance.PlanetController;
    planetController2.OnTransitionComplete = (System.Action) System.Delegate.Combine(planetController2.OnTransitionComplete, new System.Action(this.OnTransitionComplete));
  }

  private void OnDestroy()
  {
    // Unsubscribes only while the game client exists and is not shutting down; the pending reshow
    // is cancelled by its runnable name either way.
    if (MonoSingleton<GameClient>.HasInstance && !MonoSingleton<GameClient>.ShuttingDown)
    {
      PlanetController planetController1 = MonoSingleton<GameClient>.Instance.PlanetController;
      planetController1.OnTransitionStarted = (System.Action) System.Delegate.Remove(planetController1.OnTransitionStarted, new System.Action(this.OnTransitionStarted));
      PlanetController planetController2 = MonoSingleton<GameClient>.Instance.PlanetController;
      planetController2.OnTransitionComplete = (System.Action) System.Delegate.Remove(planetController2.OnTransitionComplete, new System.Action(this.OnTransitionComplete));
    }
    Runnable.Cancel("WorldBannerDisplayWorldBanner");
  }

  public void DisplayWorldBanner(long a_newlevel, string a_worldName, bool a_reeableInterstitals, bool a_reshow = false)
  {
    this.m_textWorldName.text = a_worldName;
    L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
    madlibBlock.AddArg<string>("Number", MonoSingleton<GameClient>.Instance.GetLevelDisplayValue(a_newlevel));
    this.m_textWorldLevel.text = this.m_levelNumberText.GetStringWithFormat(madlibBlock);
    bool isBoss = CombatHelpers.IsMainBossLevel(a_newlevel);
    // The boss sound and planet sound change happen only on a first showing of a main boss level;
    // a reshow always plays the normal sound.
    Game.PlaySoundByName(!isBoss || a_reshow ? "Banner_Normal" : "Banner_Boss");
    if (isBoss && !a_reshow)
      Game.instance.Combat.Planet.SetSound(new CombatPosition(a_newlevel, 0L));
    // The Play trigger is set only when the banner was already active; a hidden banner is
    // activated instead of triggered.
    bool wasActive = true;
    if (!this.gameObject.activeSelf)
    {
      this.gameObject.SetActive(true);
      wasActive = false;
    }
    if (this.m_animator != null)
    {
      if (wasActive)
        this.m_animator.SetTrigger("Play");
      if (!a_reeableInterstitals)
        return;
      // With an animator, interstitials are re-enabled after DELAY_INTERSTITIALS_TIME (3 s);
      // without one, at once.
      Runnable.Run(this.ReenableInterstitialsDelay(DELAY_INTERSTITIALS_TIME), "ReenableInterstitialsDelay");
    }
    else
    {
      if (!a_reeableInterstitals)
        return;
      this.ReenableInterstitials();
    }
  }

  private void OnTransitionStarted()
  {
    MonoSingleton<MarketingManager>.Instance.IncrementInstitalsDisabledCount();
  }

  private void OnTransitionComplete()
  {
    Runnable.Run(this.ReshowWorldBannerCR(), "WorldBannerDisplayWorldBanner");
  }

  private System.Collections.IEnumerator ReshowWorldBannerCR()
  {
    // Skips a frame, then polls every frame until the game state machine is RUNNING before reading
    // the current level.
    yield return null;
    while (!Game.instance.StateMachine.IsInState(Game.Keys.RUNNING))
      yield return null;
    long currentLevel = GlobalStats.CurrentLevel.Value;
    // Passes true for re-enabling, which balances the increment made in OnTransitionStarted.
    this.DisplayWorldBanner(currentLevel, Game.instance.Combat.GetWorldName(currentLevel), true, true);
  }

  private System.Collections.IEnumerator ReenableInterstitialsDelay(float a_waitTime)
  {
    yield return new WaitForSeconds(a_waitTime);
    this.ReenableInterstitials();
  }

  private void ReenableInterstitials()
  {
    // Decrements only while interstitials are reported disabled, so extra calls leave the count
    // unchanged.
    if (!MonoSingleton<MarketingManager>.Instance.AreInstitialsDisabled)
      return;
    MonoSingleton<MarketingManager>.Instance.DecrementInstitalsDisabledCount();
  }
}
