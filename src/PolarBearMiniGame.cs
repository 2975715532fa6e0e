/*
 * Pet weak spot minigame whose reward is pausing the combat timer during boss fights and time
 * gates. Its running state follows combat events: a fight or gate start puts it into cooldown, and
 * a finish stops it. The base per-frame Update polling is switched off here. Completing the chain
 * pauses the timer, and after m_frostyTimerDelay a coroutine freezes the timer display. The
 * following cooldown is lengthened while that frozen display is showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using L10N;
using Platform;
using Platform.Utility;
using Logger = Platform.Logging.Logger;


//===============================================================================================
//
// PolarBearMiniGame pauses the boss/gate timer, using multiple weakspots in succession.
//
//===============================================================================================
public class PolarBearMiniGame : WeakspotMiniGame
{
	private const string		SUBSYSTEM = "PB_MINIGAME";

	[Tooltip("How long the boss timer should be suspended on a successful mini-game completion")]
	[SerializeField]
	public float				m_bossTimerSuspendDuration		= 5.0f;

	[SerializeField]
	[Tooltip("How long to wait between freezing the timer, and displaying the FX")]
	public float				m_frostyTimerDelay				= 1.0f;

	[SerializeField]
	public float				m_minTimerThreshold				= 0.5f;

	[SerializeField]
	public string				m_freezeTimerObjName	= "FrozenTimer";

	[Header("Animation Controller Triggers")]
	[SerializeField]
	public string				m_idleToSpinLoopTrigger			= "IdleToSpinLoopTrigger";

	[SerializeField]
	public string				m_attackTrigger					= "AttackTrigger";

	[SerializeField]
	public string				m_failToIdleTrigger				= "FailToIdleTrigger";

	private Animator			m_freezeTimerAnimator			= null;

	/// <summary>
	/// Full-path hash of the hidden freeze-timer state. It is compared against layer 0 of the
	/// freeze timer animator to tell whether the frozen display is showing.
	/// </summary>
	private int					FREEZE_TIMER_HIDDEN_STATE_HASH	= Animator.StringToHash("Base Layer.FrozenTimer_IdleHidden");

	//-----------------------------------------------------------------------------------------------
	//							Initialization
	//
	protected override void	OnEnable()
	{
		var combatManager			= Game.instance.Combat;
		if (combatManager != null)
		{
			combatManager.OnTimeGateStart		+= OnTimeGateStart;
			combatManager.OnTimeGateFinished	+= OnTimeGateFinished;
			combatManager.OnBeginBossFight		+= OnBossFightStarted;
			combatManager.OnWinBossFight		+= OnBossFightFinished;
			combatManager.OnLoseBossFight		+= OnBossFightFinished;
		}

		// The freeze timer object is looked up by name and may be absent; GetCooldownTime retries
		// the lookup later.
		var findObj                = GameObject.Find(m_freezeTimerObjName);

		if (findObj != null)
		{
			m_freezeTimerAnimator  = findObj.GetComponent<Animator>();
		}

		Logger.LogWarning(SUBSYSTEM, "Polar Bear enabled, checking to see if we're already in a valid combat..");
		// Clears any running coroutine before base.OnEnable starts a fresh cooldown, which it does
		// only when combat is already valid.
		if (IsValidCombat())
		{
			StopAllCoroutines();
		}

		base.OnEnable();
	}

	protected override void	OnDisable()
	{
		var combatManager			= Game.instance.Combat;
		if (combatManager != null)
		{
			combatManager.OnTimeGateStart		-= OnTimeGateStart;
			combatManager.OnTimeGateFinished	-= OnTimeGateFinished;
			combatManager.OnBeginBossFight		-= OnBossFightStarted;
			combatManager.OnWinBossFight		-= OnBossFightFinished;
			combatManager.OnLoseBossFight		-= OnBossFightFinished;
		}

		StopAllCoroutines();
		base.OnDisable();
	}

	protected void OnTimeGateStart()
	{
		Logger.LogWarning(SUBSYSTEM, "TimeGate/BossFight started!");
		// Stopping coroutines first keeps an older cooldown, chain or freeze coroutine from
		// running alongside the new cooldown.
		StopAllCoroutines();
		DoCooldown();
	}

	protected void OnTimeGateFinished(TimeGateInstance a_timeGate)
	{
		Logger.LogWarning(SUBSYSTEM, "TimeGate finished!");
		m_petVisual.PetAnimator.SetTrigger(m_failToIdleTrigger);
		StopMinigame();
	}

	protected void OnBossFightStarted()
	{
		OnTimeGateStart();
	}

	protected void OnBossFightFinished()
	{
		// OnTimeGateFinished never reads its time gate argument, so boss fights pass null.
		OnTimeGateFinished(null);
	}

	//-----------------------------------------------------------------------------------------------
	//						Override base class functions
	//
	protected override void Update()
	{
	}

	protected override void DoSuccessAction()
	{
		Logger.LogWarning(SUBSYSTEM, "Success Action being taken.");
		// Does nothing without a timer. Otherwise, instead of the base attack on PetVisual, the
		// timer is paused for m_bossTimerSuspendDuration seconds.
		if (Game.instance.Combat.Timer != null)
		{
			m_petVisual.PetAnimator.SetTrigger(m_attackTrigger);
			Game.instance.Combat.Timer.PauseFor(m_bossTimerSuspendDuration);
			// The DoCooldown that follows a success does not cancel this coroutine, since
			// DoCooldown stops none. A fight start or StopMinigame would cancel it.
			StartCoroutine(FrostyBossTimerCR());
		}
	}

	protected override void	StartMinigame()
	{
		// Clears triggers left from the previous round so a stale fail or attack trigger does not
		// fire after the spin starts.
		ResetAllAnimTriggers();

		m_petVisual.PetAnimator.SetTrigger(m_idleToSpinLoopTrigger);

		base.StartMinigame();
	}

	protected IEnumerator FrostyBossTimerCR()
	{
		yield return new WaitForSeconds(m_frostyTimerDelay);
		// Freezes the display for the rest of the pause, which with the defaults is 5 - 1 = 4
		// seconds.
		Game.instance.Combat.Timer.FreezeTimerDisplay(m_bossTimerSuspendDuration - m_frostyTimerDelay);
	}

	protected override IEnumerator DoCooldownCR()
	{
		// When a pause is running, waits the FX delay plus one frame before measuring the
		// cooldown. This lets the freeze display started by FrostyBossTimerCR be counted in
		// GetCooldownTime.
		if (	Game.instance != null &&
				Game.instance.Combat != null &&
				Game.instance.Combat.Timer != null &&
				Game.instance.Combat.Timer.PauseRemaining > 0.0f)
		{
			yield return new WaitForSeconds(m_frostyTimerDelay);
			yield return null;
		}

		float cd = GetCooldownTime();
		Logger.LogStatus(SUBSYSTEM, "Setting cooldown to " + cd);
		yield return new WaitForSeconds(cd);
		Logger.LogWarning(SUBSYSTEM, "Resuming minigame!");
		StartMinigame();
	}

	protected override bool	IsValidCombat()
	{
		if (Game.instance != null &&
			Game.instance.Combat != null &&
			Game.instance.Combat.Timer != null)
		{
			// Valid only while a timer exists with at least m_minTimerThreshold seconds left; with
			// 0.5, a timer at 0.4 seconds is invalid.
			bool result = Game.instance.Combat.Timer.TimeLeft >= m_minTimerThreshold;
			return result;
		}
		return false;
	}

	protected override float GetCooldownTime()
	{
		if (m_freezeTimerAnimator == null)
		{
			var findObj                = GameObject.Find(m_freezeTimerObjName);

			if (findObj != null)
			{
				m_freezeTimerAnimator  = findObj.GetComponent<Animator>();
			}
		}

		if (m_freezeTimerAnimator != null)
		{
			// While the frozen display is showing, the remaining pause is added to the base
			// cooldown, capped at the suspend duration minus the FX delay.
			if (m_freezeTimerAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != FREEZE_TIMER_HIDDEN_STATE_HASH)
			{
				float timeBeforeCooldown = m_bossTimerSuspendDuration - m_frostyTimerDelay;

				// Example: a base of 10 plus up to 1 of variance, a cap of 4 and 3 seconds of
				// pause left give a cooldown of 13 to 14 seconds.
				if (Game.instance.Combat.Timer.PauseRemaining < timeBeforeCooldown)
				{
					timeBeforeCooldown = Game.instance.Combat.Timer.PauseRemaining;
				}

				// This branch reads Game.instance.Combat.Timer without the null checks used
				// elsewhere, so it assumes a timer exists.
				return base.GetCooldownTime() + timeBeforeCooldown;
			}
		}

		return base.GetCooldownTime();
	}

	protected override void SpawnWeakSpot(WeakSpotInstance a_weakSpot)
	{
		Platform.Utility.MonoSingleton<WeakSpotManager>.Instance.StartSingleWeakSpot(a_weakSpot);
		GameObject a_weakSpotContext = a_weakSpot.WeakSpotContextObj;
		if (a_weakSpotContext != null)
		{
			var countText = a_weakSpotContext.GetComponent<UnityEngine.UI.Text>();
			if (countText != null)
			{
				// Shows the hits still needed: with 3 required and 1 hit, the text reads 2.
				countText.text = (m_numWeakspotsRequired - WeakSpotHitCount).ToString();
			}
		}
	}

    protected override void OnWeakspotHit()
	{
		// Outside valid combat the hit is not counted and no cooldown starts. Only the fail
		// animation plays and the state stays as it was.
		if (!IsValidCombat())
		{
			m_petVisual.PetAnimator.SetTrigger(m_failToIdleTrigger);
			return;
		}

		base.OnWeakspotHit();
	}

	protected override void	OnWeakSpotTimedOut()
	{
		m_petVisual.PetAnimator.SetTrigger(m_failToIdleTrigger);
		base.OnWeakSpotTimedOut();
	}

	//-----------------------------------------------------------------------------------------------
	//						Internal functions
	//

	private void ResetAllAnimTriggers()
	{
		m_petVisual.PetAnimator.ResetTrigger(m_failToIdleTrigger);
		m_petVisual.PetAnimator.ResetTrigger(m_idleToSpinLoopTrigger);
		m_petVisual.PetAnimator.ResetTrigger(m_attackTrigger);
	}
}
