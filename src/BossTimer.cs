/*
 * Counts down a boss fight's time budget, driven by a coroutine started in the constructor that
 * passes each frame's delta to Update until the timer expires. Each frame first drains any pause
 * time in PauseRemaining, and TimeLeft only falls once that reaches zero; Pause halts both until
 * Resume. Listeners subscribe to the public Action fields, which fire when a pause starts or ends,
 * when the low threshold is crossed, just before and at expiry, and when the display is frozen.
 * OnApplicationPause must be fed the app's suspend and resume so that time spent away is charged
 * against the pause first and then the timer.
 */
using Platform.Logging;
using System;
using System.Collections;
using UnityEngine;
using Logger = Platform.Logging.Logger;

// model of boss timer concept (handles the logic)
public class BossTimer
{
	// fudge factor to ensure timer is greater than zero after resuming
	private const float PAUSE_MIN_DELTA = 0.01f;
	/// <summary>
	/// Fraction of BossTimerSeconds below which the low event fires once, on the frame it is
	/// crossed; with 40 seconds, going from 10.1 to 9.9 left gives 0.2525 then 0.2475 and fires.
	/// </summary>
	private const float TIMER_LOW_THRESHOLD = 0.25f;

	#region Properties
	public Action BossPauseStartedEvent;
	public Action BossPauseExpiredEvent;
	public Action PreBossTimerExpiredEvent;
	public Action BossTimerExpiredEvent;
	public Action BossTimerLowEvent;
	public Action<float> BossTimerFrozenEvent;

	private DateTime TimeAppPaused;
	#endregion

	public BossTimer(float a_seconds)
	{
		TimeAppPaused = DateTime.MinValue;
		TimeLeft = a_seconds;
		TimeLeftPercent = TimeLeft / Game.instance.BossTimerSeconds;

		Runnable.Run( BossTimerUpdate(), "BossTimerUpdate" );
	}

	#region Accessors

	public float TimeLeft
	{
		get;
		private set;
	}

	public float TimeLeftPercent
	{
		get;
		private set;
	}

	public bool IsPaused
	{
		get;
		private set;
	}

	public float PauseRemaining
	{
		get;
		private set;
	}

	public bool Expired
	{
		get
		{
			if( IsPaused )
			{
				return false;
			}
			return TimeLeft == 0f;
		}
	}
	#endregion

	#region Interface
	public void Pause()
	{
		IsPaused = true;
	}

	public void PauseFor(float a_pauseSeconds)
	{
		PauseRemaining += a_pauseSeconds;
		// Only equal when PauseRemaining was zero before this call, so the start event fires for a
		// fresh pause but not for an extension: 0 plus 3 fires, while 1 plus 3 gives 4 and does
		// not.
		if (PauseRemaining == a_pauseSeconds)
		{
			OnBossPauseStarted();
		}
	}

	public void AddTime(float a_seconds)
	{
		TimeLeft += a_seconds;
		TimeLeftPercent = TimeLeft / Game.instance.BossTimerSeconds;
	}

	public void Resume()
	{
		if( !IsPaused || Expired ) return;

		IsPaused = false;
	}

	public void FreezeTimerDisplay( float a_time )
	{
		OnBossTimerFrozen( a_time );
	}
	#endregion

	#region Private / Protected
	/// <summary>
	/// Returns false only on the frame the timer expires, which ends the coroutine; later AddTime
	/// or Resume calls do not restart it.
	/// </summary>
	private bool Update( float a_deltaSeconds )
	{
		if( IsPaused )
		{
			return true;
		}
		else
		{
			if( PauseRemaining > 0f )
			{
				PauseRemaining -= a_deltaSeconds;
				if( PauseRemaining <= 0f )
				{
					PauseRemaining = 0f;
					OnBossPauseExpired();
				}
			}
			else if( TimeLeft > 0f )
			{
				var fractionPrev = TimeLeft / Game.instance.BossTimerSeconds;
				TimeLeft -= a_deltaSeconds;
				TimeLeftPercent = TimeLeft / Game.instance.BossTimerSeconds;
				// On the expiry frame PreBossTimerExpiredEvent is raised before
				// BossTimerExpiredEvent, so its listeners get the first turn.
				if( TimeLeft <= 0f )
				{
					TimeLeft = 0f;
					OnPreBossTimerExpired();
				}
				if( TimeLeft <= 0f )
				{
					TimeLeft = 0f;
					OnBossTimerExpired();
					return false;
				}
				else if( fractionPrev >= TIMER_LOW_THRESHOLD && TimeLeftPercent < TIMER_LOW_THRESHOLD )
				{
					OnBossTimerLow();
				}
			}
		}

		return true;
	}

	private void OnBossPauseExpired()
	{
		if (BossPauseExpiredEvent != null)
		{
			BossPauseExpiredEvent();
		}
	}

	private void OnBossPauseStarted()
	{
		if (BossPauseStartedEvent != null)
		{
			BossPauseStartedEvent();
		}
	}

	private void OnPreBossTimerExpired()
	{
		if (PreBossTimerExpiredEvent != null)
		{
			PreBossTimerExpiredEvent();
		}
	}

	private void OnBossTimerExpired()
	{
		if( BossTimerExpiredEvent != null )
		{
			BossTimerExpiredEvent();
		}
	}

	private void OnBossTimerLow()
	{
		if( BossTimerLowEvent != null )
		{
			BossTimerLowEvent();
		}
	}

	private void OnBossTimerFrozen( float a_time )
	{
		if( BossTimerFrozenEvent != null )
		{
			BossTimerFrozenEvent( a_time );
		}
	}

	protected IEnumerator BossTimerUpdate()
	{
		while( Update( Time.deltaTime ) )
		{
			yield return null;
		}
	}

	public void OnApplicationPause( bool a_paused )
	{
		Logger.LogStatus( "BossTimer", "AppPauseStateChanged - start " + a_paused );
		if( a_paused )
		{
			TimeAppPaused = DateTime.UtcNow;
		}
		else
		{
			if( TimeAppPaused != DateTime.MinValue )
			{
				DateTime now = DateTime.UtcNow;

				TimeSpan span = now - TimeAppPaused;
				float diffTime = (float)span.TotalSeconds;
				Logger.LogStatus( "BossTimer", string.Format( "times = {0} {1} diff = {2} preTimeLeft = {3}", now.ToString(), TimeAppPaused.ToString(), diffTime, TimeLeft ) );
				if( diffTime <= 0 )
				{
					TimeLeft = PAUSE_MIN_DELTA;
				}
				else if( PauseRemaining > diffTime )
				{
					PauseRemaining -= diffTime;
				}
				else
				{
					if( PauseRemaining > 0 )
					{
						OnBossPauseExpired();
					}
					// Time away beyond the remaining pause comes off the timer: 20 left, 5 paused
					// and 12 away gives 20 - 12 + 5 = 13; the floor keeps it above zero so the
					// next Update raises expiry through the normal path.
					TimeLeft = Mathf.Max( PAUSE_MIN_DELTA, TimeLeft - diffTime + PauseRemaining );
					PauseRemaining = 0;
				}
				Logger.LogStatus( "BossTimer", "AppPauseStateChanged - TimeLeft = " + TimeLeft );
				TimeAppPaused = DateTime.MinValue;
			}
		}
		Logger.LogStatus( "BossTimer", "AppPauseStateChanged - closed" );
	}
	#endregion
}
