/*
 * Keeps an estimate of the current server UTC time by asking the login client for the server time
 * and adding the seconds elapsed since the last good reply. Update adds frame time to two timers
 * and, once 45 seconds pass since the last attempt, calls UpdateServerTime, whose callback
 * OnServerTime stores the reply and resets the timers. A busy flag allows one request in flight at
 * a time. OnApplicationPause adds the pause length to both timers, and GetServerTime joins the
 * stored time with the elapsed timer.
 */
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Utility;
using System;
using UnityEngine;

public class PelletixServerTime : MonoSingleton<PelletixServerTime>
{
    public bool TimeUpdatedAtLeastOnce { get; private set; }
    private bool UpdatingServerTime { get; set; }
    private float TimeSinceLastSuccessfulUpdate { get; set; }
    private float TimeSinceLastUpdateAttempt { get; set; }
    private System.DateTime TimeAppPaused { get; set; }
    protected override bool DestroyGameObjectOnQuit
    {
        get
        {
            return true;
        }
    }

    // Methods
    public void Start()
    {
        m_lastServerTime = System.DateTime.MinValue;
        this.TimeSinceLastSuccessfulUpdate = 45f;
        // Starting the attempt timer at the refresh interval makes the first Update send a request
        // at once.
        this.TimeSinceLastUpdateAttempt = REFRESH_TIME;
        this.TimeUpdatedAtLeastOnce = false;
        this.UpdatingServerTime = false;
        this.TimeAppPaused = System.DateTime.MinValue;
    }

    public void Update()
    {
        TimeSinceLastSuccessfulUpdate += UnityEngine.Time.deltaTime;
        TimeSinceLastUpdateAttempt += UnityEngine.Time.deltaTime;
        if (TimeSinceLastUpdateAttempt >= REFRESH_TIME)
        {
            this.UpdateServerTime();
        }
    }

    public void UpdateServerTime()
    {
        // A request is already in flight; the flag is cleared only in OnServerTime, so calls made
        // before a reply send nothing.
        if (this.UpdatingServerTime)
        {
            return;
        }
        this.UpdatingServerTime = true;
        Platform.Login.AuthV1.LoginClient.Instance().RequestServerTime(new Action<ServerTimeArgs>(this.OnServerTime));
    }

    private void OnServerTime(ServerTimeArgs a_serverTime)
    {
        // Reset on failure too, so a failed request is retried after another 45 seconds rather
        // than every frame.
        this.TimeSinceLastUpdateAttempt = 0f;
        if (a_serverTime.UTC == ServerTimeArgs.FAILED.UTC)
        {
            this.UpdatingServerTime = false;
            return;
        }
        Platform.Logging.Logger.LogStatus("PelletixServerTime", string.Format("OnServerTime - Response[{0}]", a_serverTime.ToString()));
        this.m_lastServerTime = a_serverTime.UTC;
        this.TimeSinceLastSuccessfulUpdate = 0f;
        this.TimeUpdatedAtLeastOnce = true;
        OBMELIO.CheckClientVersion(true, true, null, null);
        this.UpdatingServerTime = false;
    }

    /// Gets the server time UTC + Time Since Last Update
    public System.DateTime GetServerTime()
    {
        // Before any successful reply this is DateTime.MinValue, so the result is just elapsed
        // time added to that minimum.
        DateTime timeStamp = m_lastServerTime;

        int seconds = (int)TimeSinceLastSuccessfulUpdate;

        // compute the pieces to pass into timespan as Days, Hours, Minutes, Seconds and Milliseconds
        int deltaDays = (int)(TimeSinceLastSuccessfulUpdate / SECONDS_PER_DAY);
        int deltaHours = (int)(TimeSinceLastSuccessfulUpdate / SECONDS_PER_HOUR);
        int deltaMinutes = (int)(TimeSinceLastSuccessfulUpdate / SECONDS_PER_MINUTE);
        int deltaSeconds = (int)(TimeSinceLastSuccessfulUpdate);
        int deltaMilliseconds = (int)(TimeSinceLastSuccessfulUpdate * MILLISECONDS_PER_SECOND);

        // strip the counts that have already been accounted for 
        if (seconds > 0)
        {
            deltaMilliseconds -= seconds * MILLISECONDS_PER_SECOND;
        }
        if (deltaMinutes > 0)
        {
            deltaSeconds -= deltaMinutes * SECONDS_PER_MINUTE;
        }
        if (deltaHours > 0)
        {
            deltaMinutes -= deltaHours * MINUTES_PER_HOUR;
        }
        if (deltaDays > 0)
        {
            deltaHours -= deltaDays * HOURS_PER_DAY;
        }
        
        TimeSpan delta = new TimeSpan(deltaDays, deltaHours, deltaMinutes, deltaSeconds, deltaMilliseconds);
        timeStamp += delta;

        // Server time is UTC. ToLocalTime() will convert the time to local.
        // Since Server time already accounts for the actual "GMT/UTC/Server" offset, it will remove them and then add on local. 
        // We don't want to do this

        // the purpose of this function at the time of refactoring is to get the current server time
        return timeStamp.ToUniversalTime();
    }

    private void OnApplicationPause(bool a_paused)
    {
        if (a_paused)
        {
            this.TimeAppPaused = System.DateTime.UtcNow;
            return;
        }

        // MinValue marks that no pause time was recorded, so a resume without a matching pause
        // changes nothing.
        if (this.TimeAppPaused != System.DateTime.MinValue)
        {
            TimeSpan pausedFor = (System.DateTime.UtcNow - this.TimeAppPaused);
            // Unity's deltaTime does not count time spent paused, so the wall-clock pause length
            // is added to keep both timers in step; Abs keeps the added amount non-negative if the
            // system clock moved backwards.
            this.TimeSinceLastSuccessfulUpdate += UnityEngine.Mathf.Abs((float) pausedFor.TotalSeconds);
            this.TimeSinceLastUpdateAttempt += UnityEngine.Mathf.Abs((float) pausedFor.TotalSeconds);
            this.TimeAppPaused = System.DateTime.MinValue;
        }
    }

    // Fields
    private System.DateTime m_lastServerTime = System.DateTime.MinValue;

    private const string SUBSYSTEM = "PelletixServerTime";
    private const float REFRESH_TIME = 45f;
    private const int MILLISECONDS_PER_SECOND = 1000;
    private const int SECONDS_PER_MINUTE = 60;
    private const int MINUTES_PER_HOUR = 60;
    private const int HOURS_PER_DAY = 24;
    private const int SECONDS_PER_HOUR = 60 * 60;
    private const int SECONDS_PER_DAY = 60 * 60 * 24;
}
