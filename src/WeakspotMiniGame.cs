/*
 * Pet weak spot minigame run as a cycle of three states. DoCooldown waits a randomized time in a
 * coroutine; then StartMinigame subscribes to the pet's weak spot events and spawns it. Each click
 * counts a hit and queues the next spawn after a short delay, until the required count runs
 * DoSuccessAction and the cycle returns to cooldown. A timeout also returns to cooldown, while
 * StopMinigame unsubscribes, cancels coroutines and goes inactive. Update stops the cycle when
 * IsValidCombat turns false and restarts it from Inactive when it turns true.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Platform;
using Platform.Utility;
using L10N;
using Logger = Platform.Logging.Logger;

public class WeakspotMiniGame : MonoBehaviour
{
    private const string SUBSYSTEM = "MINIGAME";
    
    //-------------------------------------------------------------------------------------------
    //                         External serialized attributes
    //
    public PetVisual        m_petVisual;

	public int				m_numWeakspotsRequired		= 3;
	public float			m_weakspotChainDelay		= 0.25f;
    public float            m_cooldownTime              = 10.0f;
    public float            m_cooldownTimeVariance      = 1.0f;
    
    //--------------------------------------------------------------------------------------------
    //                          Internal State
    //
    public enum MinigameStateType
    {
        Active,
        Cooldown,
        Inactive
    }
    /// <summary>
    /// Starts Inactive, so a component enabled outside valid combat stays idle until Update sees
    /// valid combat.
    /// </summary>
    private MinigameStateType          m_miniGameState      = MinigameStateType.Inactive;
    protected MinigameStateType         MinigameState
    {
        get { return m_miniGameState; }
        set { m_miniGameState = value; }
    }
    private int                        m_weakspotHitCount;
    protected int                       WeakSpotHitCount
    {
        get { return m_weakspotHitCount; }
        set { m_weakspotHitCount = value; }
    }
    private WeakSpotInstance            m_weakSpotInstance;
    public WeakSpotInstance             WeakSpotInstance
    {
        get
        {
            // Taken from m_petVisual on first use and cached once non-null, so m_petVisual must be
            // assigned before any state method runs.
            if (m_weakSpotInstance == null)
            {
                m_weakSpotInstance = m_petVisual.WeakSpotInstance;
            }
            return m_weakSpotInstance;
        }
    }
    //--------------------------------------------------------------------------------
    //                      Virtual functions - helper funcs
    //
    protected virtual bool IsValidCombat()
    {
        // Always true here, so a base instance begins a cooldown as soon as it is enabled.
        return true;
    }

    protected virtual void DoSuccessAction()
    {
        m_petVisual.PlayAttackAnimation(true);
        m_petVisual.DoAttack();
    }

    protected virtual float GetCooldownTime()
    {
        // Random.Range on floats includes both ends, so the defaults give 10 to 11 seconds.
        return (m_cooldownTime + UnityEngine.Random.Range(0.0f, m_cooldownTimeVariance));
    }

    //-------------------------------------------------------------------------------
    //                      Virtual Function - Minigame States
    //
    protected virtual void OnEnable()
    {
        if (IsValidCombat())
        {
            DoCooldown();
        }
    }

    protected virtual void OnDisable()
    {
        StopMinigame();
    }

    protected virtual void Update()
    {
        // Active and Cooldown both stop on invalid combat, and StopMinigame also cancels the
        // pending cooldown or chain coroutine.
        switch (MinigameState)
        {
            case MinigameStateType.Active:
                {
                    if (!IsValidCombat())
                    {
                        StopMinigame();
                    }
                    break;
                }
            case MinigameStateType.Cooldown:
                {
                    if (!IsValidCombat())
                    {
                        StopMinigame();
                    }
                    break;
                }
            case MinigameStateType.Inactive:
                {
                    if (IsValidCombat())
                    {
                        DoCooldown();
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    protected virtual void SpawnWeakSpot(WeakSpotInstance a_weakSpot)
    {
		// Starts the cached WeakSpotInstance; every caller in this class passes that same
		// instance.
		Platform.Utility.MonoSingleton<WeakSpotManager>.Instance.StartSingleWeakSpot(this.WeakSpotInstance);
    }

    protected virtual void StartMinigame()
    {
        Logger.LogWarning(SUBSYSTEM, "Registering weakspot hit handler.");
        // DoCooldown and StopMinigame remove these handlers first, so each round holds one
        // subscription. Removing a handler that is not subscribed does nothing.
        WeakSpotInstance.OnWeakspotClickedEvent += OnWeakspotHit;
        WeakSpotInstance.OnWeakspotTimedOutEvent += OnWeakSpotTimedOut;
        Logger.LogWarning(SUBSYSTEM, "Minigame sequence started!");        
        MinigameState = MinigameStateType.Active;
        WeakSpotHitCount = 0;
        SpawnWeakSpot(WeakSpotInstance);
    }

    protected virtual void StopMinigame()
    {
        Logger.LogWarning(SUBSYSTEM, "Un-Registering weakspot hit handler.");
        WeakSpotInstance.OnWeakspotClickedEvent -= OnWeakspotHit;
        WeakSpotInstance.OnWeakspotTimedOutEvent -= OnWeakSpotTimedOut;
        Logger.LogWarning(SUBSYSTEM, "Minigame stopped, going inactive.");        
        MinigameState = MinigameStateType.Inactive;
        WeakSpotHitCount = 0;
        // Cancels a pending cooldown or chain coroutine so nothing restarts the game after it goes
        // inactive.
        StopAllCoroutines();
    }

    //-------------------------------------------------------------------------------------
    //                     Virtual functions - state handling
    //
    protected virtual void OnWeakspotHit()
    {
        if (!IsValidCombat())
        {
            return;
        }
        WeakSpotHitCount += 1;
        Logger.LogWarning(SUBSYSTEM, "Weakspot hit number " + m_weakspotHitCount.ToString());

        // Example with 3 required: hits 1 and 2 queue the next spawn after m_weakspotChainDelay,
        // and hit 3 runs the success action and then the cooldown.
        if (m_weakspotHitCount >= m_numWeakspotsRequired)
        {
            Logger.LogWarning(SUBSYSTEM, "Minigame complete with " + m_weakspotHitCount.ToString() + " hits.");
            DoSuccessAction();
            DoCooldown();
        }
        else
        {
            StartCoroutine(ChainWeakSpotCR());
        }
    }

    protected virtual void OnWeakSpotTimedOut()
    {
        Logger.LogWarning(SUBSYSTEM, "Weakspot timed out, starting cooldown..");
        DoCooldown();
    }

    protected virtual void DoCooldown()
    {
        Logger.LogWarning(SUBSYSTEM, "Un-Registering weakspot hit handler.");
        // Unsubscribing here means clicks or timeouts during cooldown no longer reach this
        // minigame.
        WeakSpotInstance.OnWeakspotClickedEvent -= OnWeakspotHit;
        WeakSpotInstance.OnWeakspotTimedOutEvent -= OnWeakSpotTimedOut;
        Logger.LogWarning(SUBSYSTEM, "Starting Cooldown...");
        MinigameState = MinigameStateType.Cooldown;
        WeakSpotHitCount = 0;
        // Starts a new cooldown without stopping existing coroutines;
        // PolarBearMiniGame.OnTimeGateStart stops them before calling this.
        StartCoroutine(DoCooldownCR());
    }

    //------------------------------------------------------------------------
    //                      Coroutines
    //
    protected virtual IEnumerator DoCooldownCR()
    {
        yield return new WaitForSeconds(GetCooldownTime());
        Logger.LogWarning(SUBSYSTEM, "Resuming minigame!");
        StartMinigame();
    }

    private IEnumerator ChainWeakSpotCR()
    {
        Logger.LogWarning(SUBSYSTEM, "Queuing next weakspot..");
        yield return new WaitForSeconds(m_weakspotChainDelay);
        // Spawns the next weak spot after the chain delay. StopMinigame cancels this wait if
        // combat ends first.
        SpawnWeakSpot(WeakSpotInstance);
    }
}
