/*
 * Runs a singleton that shows clickable weak spots at display locations on the game screen, either
 * once or on a repeating random timer. Start registers for popup and game-lifecycle events, then
 * Init fills a shared pool of free display locations from the screen's attack area and sets the
 * initialized flag that every waiting coroutine checks. Showing a weak spot takes a location out
 * of the pool and subscribes to its UI click and timeout events. Cleanup unsubscribes and puts the
 * location back. A click either fires the instance's clicked callback at once or launches a
 * projectile toward the enemy, and the callback fires when that projectile arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;

public class WeakSpotManager : MonoSingleton<WeakSpotManager>
{
    protected override bool DestroyGameObjectOnQuit { get { return true; }  }

    /// <summary>
    /// Set while a modal popup is open; CanShowWeakSpots refuses to show anything while it is true.
    /// </summary>
    private bool m_pause = false;
    /// <summary>
    /// Gates WaitForGameScreenInitCR and ProcessWeakSpot; Init sets it and OnNewGame clears it.
    /// </summary>
    private bool m_initialized = false;
    /// <summary>
    /// Pool of display locations not in use by any active weak spot.
    /// </summary>
    private List<RectTransform> m_weakspotList = new List<RectTransform>();
    /// <summary>
    /// Instances this manager is tracking, either repeating or pending and shown single spots.
    /// </summary>
    private List<WeakSpotInstance> m_weakSpotInstances = new List<WeakSpotInstance>();

    private IEnumerator Start()
    {
        // The event hookups and Init both need the game screen, so this waits frame by frame until
        // it exists.
        while (GameScreen.Instance == null)
        {
            yield return null;
        }

        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, PauseWeakSpots);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, ResumeWeakSpots);
        // Game unload shares the new-game teardown, and persistence load shares the re-init, so
        // both paths rebuild the location pool.
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_NEW_GAME, OnNewGame);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_NEW_GAME_INITIALIZED, OnNewGameInit);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, OnNewGame);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_PERSISTENCE_LOADED, OnNewGameInit);

        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        while (GameScreen.Instance == null)
        {
            yield return null;
        }

        // Clearing first lets Init run again after a new game without duplicating locations.
        if (m_weakspotList != null)
        {
            m_weakspotList.Clear();
        }

        m_weakspotList.AddRange(GameScreen.Instance.AttackArea.WeakSpots);
        m_pause = false;
        m_initialized = true;
    }

    public void StartRepeatingWeakSpot(WeakSpotInstance a_weakSpotInstance)
    {
        StartWeakSpot(a_weakSpotInstance);
        // The instance is tracked before its loop starts, so OnNewGame can stop it.
        m_weakSpotInstances.Add(a_weakSpotInstance);
        a_weakSpotInstance.WeakSpotCR = StartCoroutine(ProcessWeakSpot(a_weakSpotInstance));
    }

    /// <summary>
    /// CleanupWeakspot leaves instances with a running coroutine in the list, so this method
    /// removes them after stopping the loop.
    /// </summary>
    public void StopRepeatingWeakSpot(WeakSpotInstance a_weakSpotInstance)
    {
        CleanupWeakspot(a_weakSpotInstance);
        if (a_weakSpotInstance.WeakSpotCR != null)
        {
            StopCoroutine(a_weakSpotInstance.WeakSpotCR);
            m_weakSpotInstances.Remove(a_weakSpotInstance);
        }
    }

    public void StartSingleWeakSpot(WeakSpotInstance a_weakSpotInstance)
    {
        m_weakSpotInstances.Add(a_weakSpotInstance);
        StartCoroutine(StartSingleWeakSpotCR(a_weakSpotInstance));
    }

    /// <summary>
    /// Waits until the manager is initialized and has at least one location, then shows the spot
    /// once without a repeat loop.
    /// </summary>
    private IEnumerator StartSingleWeakSpotCR(WeakSpotInstance a_weakSpotInstance)
    {
        yield return StartCoroutine(WaitForGameScreenInitCR(a_weakSpotInstance));
        StartWeakpoint(a_weakSpotInstance);
    }

    /// <summary>
    /// The wait coroutine is not yielded on here; it only adds the fallback location once
    /// initialization finishes.
    /// </summary>
    private void StartWeakSpot(WeakSpotInstance a_weakSpotInstance)
    {
        StartCoroutine(WaitForGameScreenInitCR(a_weakSpotInstance));
    }

    private IEnumerator WaitForGameScreenInitCR(WeakSpotInstance a_weakSpotInstance)
    {
        while (GameScreen.Instance == null || m_initialized == false)
        {
            yield return null;
        }

        // With no configured locations, the manager's own transform becomes the only display
        // location, and a RectTransform is added if needed.
        if (m_weakspotList.Count == 0)
        {
            Platform.Logging.Logger.LogWarning("WeakSpot", "No weakspots display locations found. Using our parent object's.");
            var myTransform = transform as RectTransform;
            if (myTransform != null)
            {
                m_weakspotList.Add(myTransform);
            }
            else
            {
                var newTransform = gameObject.AddComponent<RectTransform>();
                m_weakspotList.Add(newTransform);
            }
        }
    }

    private void PauseWeakSpots(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_pause = true;
    }

    private void ResumeWeakSpots(EventParticipant a_participant, ClickerEvents a_event)
    {
        m_pause = false;
    }

    private void OnNewGame(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Iterating backwards keeps lower indices valid while StopRepeatingWeakSpot removes
        // entries; the bounds check covers a call that removes more than one.
        for (int i = m_weakSpotInstances.Count - 1; i >= 0; --i)
        {
            if (i < m_weakSpotInstances.Count)
            {
                StopRepeatingWeakSpot(m_weakSpotInstances[i]);
            }
        }
        m_initialized = false;
    }

    private void OnNewGameInit(EventParticipant a_participant, ClickerEvents a_event)
    {
        StartCoroutine(Init());
    }

    protected void OnDisable()
    {
        // This stops every loop on this object, but repeating instances keep their non-null
        // WeakSpotCR, so the cleanup below does not remove them from the list.
        StopAllCoroutines();
        for (int i = m_weakSpotInstances.Count - 1; i >= 0; --i)
        {
            CleanupWeakspot(m_weakSpotInstances[i]);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        for (int i = m_weakSpotInstances.Count - 1; i >= 0; --i)
        {
            CleanupWeakspot(m_weakSpotInstances[i]);
        }

        // The client may already be gone during shutdown, so handlers are only unregistered when
        // its event manager still exists.
        if (GameClient.Instance != null && GameClient.Instance.ClientEventManager != null)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, PauseWeakSpots);
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, ResumeWeakSpots);
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_NEW_GAME, OnNewGame);
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_NEW_GAME_INITIALIZED, OnNewGameInit);
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_UNLOAD, OnNewGame);
            GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_PERSISTENCE_LOADED, OnNewGameInit);
        }
    }

    protected virtual IEnumerator ProcessWeakSpot(WeakSpotInstance a_weakSpotInstance)
    {
        while (true)
        {
            // Game.instance must exist before CanShowWeakSpots dereferences it.
            while (GameScreen.Instance == null || Game.instance == null || m_initialized == false)
            {
                yield return null;
            }

            while (CanShowWeakSpots() == false)
            {
                yield return null;
            }

            // For example, limits of 5 and 10 might give 7, which means 7 seconds of time in which
            // spots can be shown before this one appears.
            float timeToWait = Random.Range(a_weakSpotInstance.WeakSpotData.SpawnMinTime, a_weakSpotInstance.WeakSpotData.SpawnMaxTime);
            float startTime = Time.time;

            // This holds while timeToWait is above zero. Time only counts down on frames where
            // showing is allowed, so pauses and the feast hall stretch the wait rather than skip
            // it.
            while (startTime - timeToWait < startTime)
            {
                yield return null;
                if (CanShowWeakSpots() == true)
                {
                    timeToWait -= Time.deltaTime;
                }
            }

            StartWeakpoint(a_weakSpotInstance);

            // The next countdown starts only after the shown spot stops being active, by click or
            // timeout.
            while (a_weakSpotInstance.IsActive == true)
            {
                yield return null;
            }
        }
    }

    private bool CanShowWeakSpots()
    {
        // All five conditions must hold: no popup, a feast hall instance that is not in use,
        // combat not paused, and a run that has started.
        return m_pause == false
                && FeastHall.m_instance != null
                && FeastHall.m_instance.InFeastHall == false
                && Game.instance.Combat.Paused == false
                && Game.instance.StartedRunning == true;
    }

    private void StartWeakpoint(WeakSpotInstance a_weakSpotInstance)
    {
        // A spot that is already showing is cleaned up first, so its location goes back to the
        // pool and its handlers are not added twice.
        if (a_weakSpotInstance.WeakSpot != null)
        {
            CleanupWeakspot(a_weakSpotInstance);
        }

        // The int Range excludes its upper bound, so this picks any index from 0 to Count-1. The
        // pool must hold at least one location here.
        var displayLocation = m_weakspotList[(Random.Range(0, m_weakspotList.Count))];
        // Removing the location keeps two weak spots from sharing it until CleanupWeakspot adds
        // the Parent back.
        m_weakspotList.Remove(displayLocation);
        a_weakSpotInstance.Activate(displayLocation);
        a_weakSpotInstance.WeakSpotUI.Init(a_weakSpotInstance, displayLocation.transform as RectTransform);
        a_weakSpotInstance.WeakSpotUI.OnWeakspotClickedEvent += OnWeakspotClicked;
        a_weakSpotInstance.WeakSpotUI.OnWeakspotTimeoutEvent += OnWeakspotTimedOut;
        
        var behavior = a_weakSpotInstance.OnWeakspotEnabledEvent;
        if (behavior != null)
        {
            behavior();
        }
    }

    private void OnWeakspotTimedOut(WeakSpotInstance a_weakSpotInstance)
    {
        CleanupWeakspot(a_weakSpotInstance);
        var behavior = a_weakSpotInstance.OnWeakspotTimedOutEvent;
        if (behavior != null)
        {
            behavior();
        }
    }

    private void CleanupWeakspot(WeakSpotInstance a_weakSpotInstance)
    {
        // Location return and unsubscribing happen only while a spot object exists, so a second
        // cleanup call does not add the location to the pool twice.
        if (a_weakSpotInstance.WeakSpot != null)
        {
            a_weakSpotInstance.WeakSpotUI.OnWeakspotClickedEvent -= OnWeakspotClicked;
            a_weakSpotInstance.WeakSpotUI.OnWeakspotTimeoutEvent -= OnWeakspotTimedOut;
            m_weakspotList.Add(a_weakSpotInstance.Parent);
            a_weakSpotInstance.Deactivate();
        }

        // Single spots have no coroutine, so they are dropped from tracking here; repeating ones
        // are removed by StopRepeatingWeakSpot.
        if (a_weakSpotInstance.WeakSpotCR == null)
        {
            m_weakSpotInstances.Remove(a_weakSpotInstance);
        }

        // The disabled callback runs on every cleanup call, even when nothing was showing.
        var behavior = a_weakSpotInstance.OnWeakspotDisabledEvent;
        if (behavior != null)
        {
            behavior();
        }
    }
    
    private void OnWeakspotClicked(WeakSpotInstance a_weakSpotInstance)
    {
        // With projectile effects, the clicked callback is deferred to OnProjectileHit. Without
        // them, it fires immediately.
        if (!tid.IsNull(a_weakSpotInstance.WeakSpotData.ProjectileFX))
        {
            // The start position is read before CleanupWeakspot deactivates the spot.
            new WeakSpotProjectileControl(a_weakSpotInstance, a_weakSpotInstance.WeakSpot.transform.position, a_weakSpotInstance.WeakSpotData.ProjectileFX, a_weakSpotInstance.WeakSpotData.ProjectileSpeed);
        }
        else
        {
            var behavior = a_weakSpotInstance.OnWeakspotClickedEvent;
            if (behavior != null)
            {
                behavior();
            }
        }
        a_weakSpotInstance.WeakSpotUI.OnWeakspotClickedEvent -= OnWeakspotClicked;
        CleanupWeakspot(a_weakSpotInstance);
    }

    public void OnProjectileHit(WeakSpotInstance a_weakSpotInstance)
    {
        // Impact effects spawn at the current hero's visual and return to the pool after
        // ImpactFXLifeSpan; they are skipped if there is no hero visual.
        if (!tid.IsNull(a_weakSpotInstance.WeakSpotData.ImpactFX) && Game.instance.CurrentHero != null && Game.instance.CurrentHero.VisualInstance != null)
        {
            var pos = Game.instance.CurrentHero.VisualInstance.transform.position;
            var obj = GameClient.Instance.PoolManager.RequestObject(a_weakSpotInstance.WeakSpotData.ImpactFX, null, pos, true);
            new TimedReturnObject(obj, a_weakSpotInstance.WeakSpotData.ImpactFXLifeSpan);
        }

        if (a_weakSpotInstance.WeakSpotData.ImpactSound != null)
        {
            a_weakSpotInstance.WeakSpotData.ImpactSound.Play(null);
        }

        var behavior = a_weakSpotInstance.OnWeakspotClickedEvent;
        if (behavior != null)
        {
            behavior();
        }
    }

    /// <summary>
    /// Moves a pooled projectile effect from the clicked spot toward the enemy, then reports the
    /// hit back to the manager.
    /// </summary>
    private class WeakSpotProjectileControl
    {
        public WeakSpotProjectileControl(WeakSpotInstance a_source, Vector3 a_startPos, int a_projectileTID, float a_projectileSpeed)
        {
            Runnable.Run(ProjectileCR(a_source, a_startPos, a_projectileTID, a_projectileSpeed), "WeakSpotProjectile");
        }

        protected IEnumerator ProjectileCR(WeakSpotInstance a_source, Vector3 a_startPos, int a_projectileTID, float a_projectileSpeed)
        {
            var projectileFX = GameClient.Instance.PoolManager.RequestObject(a_projectileTID, null, a_startPos, true);
            var projectileTrans = projectileFX.transform;
            // Without an enemy transform, the projectile flies toward the world origin.
            var goalPos = GameScreen.Instance.AttackArea.EnemyTransform != null ?
                GameScreen.Instance.AttackArea.EnemyTransform.position : Vector3.zero;
            // Flight time is distance divided by speed, so 10 units at speed 5 takes 2 seconds.
            // MoveTowards caps each step so the projectile does not overshoot the goal.
            float projectileTime = Vector3.Distance(projectileTrans.position, goalPos) / a_projectileSpeed;
            float startTime = Time.time;
            while (Time.time - startTime < projectileTime)
            {
                projectileTrans.position = Vector3.MoveTowards(projectileTrans.position, goalPos, a_projectileSpeed * Time.deltaTime);
                yield return null;
            }
            if(a_source != null)
            {
                WeakSpotManager.Instance.OnProjectileHit(a_source);
            }

            // The effect goes back to the pool only after the hit is reported.
            GameClient.Instance.PoolManager.ReturnObject(projectileFX);
        }
    }
}
