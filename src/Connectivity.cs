/*
 * Keeps a connection quality score from 0 to 30, where lower is better, and maps it to Strong,
 * Weak or None. Finished requests move the score down on success or up on failure. Reachability
 * changes force the score to the None threshold or lift it back to Weak. ChangeQuality is the only
 * writer: it clamps the score and raises OnConnectionStrengthChanged only when the mapped strength
 * changes.
 */
using Platform.Logging;
using System;

public class Connectivity : Singleton<Connectivity>
{
    private const string    SUBSYSTEM       = "CONNECTIVITY";
    /// <summary>
    /// Width of each strength band; the enum values are its multiples, so Strong covers 0–9, Weak
    /// 10–19 and None 20–30.
    /// </summary>
    private const int       QUALITY_LIMIT   = 10;

    public static Action<ConnectionStrength>    OnConnectionStrengthChanged;

    private int                         m_quality;

    //=============================================================================
    public ConnectionStrength Strength
    {
        get
        {
            if ( m_quality < QUALITY_LIMIT )
            {
                return ConnectionStrength.Strong;
            }
            if ( m_quality < (QUALITY_LIMIT*2) )
            {
                return ConnectionStrength.Weak;
            }
            return ConnectionStrength.None;
        }
    }
    protected PreferredNetwork  Network
    {
        get;
        private set;
    }

    //=============================================================================
    public void TrackWWWRequest( OBMELIO.Request a_request )
    {
        if ( a_request != null && a_request.isDone == true )
        {
            if ( IsSuccessful(a_request.Status) == true )
            {
                ChangeQuality(m_quality-1);
            }
            else
            {
                ChangeQuality(m_quality+1);
            }
        }
    }
    protected void ChangeQuality( int a_quality )
    {
        ConnectionStrength lPrev = this.Strength;
        // Clamps to 0–30, so after many failures the score sits at 30 and eleven successes are
        // needed to drop under 20 into Weak.
        m_quality = Math.Max(Math.Min(a_quality,30),0);

        // Example: a score of 9 that takes one failure becomes 10, so Strong turns Weak and
        // listeners are told; going from 12 to 13 stays Weak and raises nothing.
        if ( lPrev != this.Strength )
        {
            Logger.LogWarning ( SUBSYSTEM, string.Format ( "Connectivity is now {0}", this.Strength ) );
            if ( OnConnectionStrengthChanged != null )
            {
                OnConnectionStrengthChanged ( this.Strength );
            }
        }
    }
    private bool IsSuccessful( OBMELIO.Status a_status )
    {
        switch( a_status )
        {
            case OBMELIO.Status.Success:
            // These non-Success statuses still count as successful for connection quality and
            // lower the score.
            case OBMELIO.Status.DeviceBanned:
            case OBMELIO.Status.OutOfDate:
            case OBMELIO.Status.TransactionCanceled:
            case OBMELIO.Status.Invalid:
            case OBMELIO.Status.QueueFull:
                return true;
        }
        return false;
    }

    //=============================================================================
    void OnCreateInstance()
    {
        //react to the internet capability of the device
        Network = ApplicationSettings.Instance().GetValue<PreferredNetwork>("OBMELIO.Network");
        Reachability.Check( StatusChanged );
        Reachability.StatusChanged += StatusChanged;
    }
    private void StatusChanged( ReachabilityStatus a_status )
    {
        if( Network == PreferredNetwork.WiFiOnly && a_status != ReachabilityStatus.WiFi_Full )
        {
            // The guard keeps a score already above 20 from being pulled back down to 20.
            if ( Strength != ConnectionStrength.None )
            {
                ChangeQuality((int)ConnectionStrength.None);
            }
        }
        else
        if ( a_status != ReachabilityStatus.Mobile_Full && a_status != ReachabilityStatus.WiFi_Full )
        {
            if ( Strength != ConnectionStrength.None )
            {
                ChangeQuality((int)ConnectionStrength.None);
            }
        }
        else
        {
            if ( Strength == ConnectionStrength.None )
            {
                // Recovery starts at the bottom of the Weak band, not Strong, until requests
                // succeed.
                ChangeQuality(QUALITY_LIMIT);
            }
        }
    }

    //=============================================================================
    public enum ConnectionStrength
    {
        Strong  = 0,
        Weak    = QUALITY_LIMIT,
        None    = (2 * QUALITY_LIMIT)
    }
}
