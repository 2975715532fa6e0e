/*
 * Schedules and cancels the game's local notifications through the KIClientPN plugin, and keeps
 * two saved push-notification flags. The manager singleton cancels inactivity and passive-gold
 * notifications when the app resumes and schedules them again when it pauses, each time cloning a
 * template from the client constants. It also passes the plugin's push token to the login client.
 * A clone's Schedule(id, seconds) resolves the localized title and text, then Schedule(title,
 * text) runs its checks and calls the manager's CreateLocalNotification, which forwards to the
 * plugin. Every scheduled notification is recorded in a static dictionary keyed by id; duplicate
 * ids are refused, and so are notifications that would fire too close to another unless forced.
 * Cancel reverses this by calling the plugin and removing the dictionary entry.
 */
using System.Collections.Generic;
using Platform;
using Platform.Logging;
using Platform.Utility;
using Platform.Login.AuthV1;
using System;
using UnityEngine;

//
//--------------------
//  Create Your Own Notification:
// 
//  Create an instance of this class. 
//  create a new public static read-only int with your NotificationId.
//  Schedule the notification with the id;
//
//  inside OnApplicationPause() or OnApplicationQuit() check if your notification is scheduled
//  if not cancel and reschedule
//
//  Notifications can be copied with
//      Clone()
//      Constructor(oldNotification)
//  which basically just copies all data to the new notification.
//
//--------------------
public class EverClickerNotificationManager : MonoSingleton<EverClickerNotificationManager>
{
    /// <summary>
    /// Each id keys both the static dictionary in EverClickerNotification and the plugin's local
    /// notification, so ids must stay distinct: scheduling an id already in the dictionary is
    /// refused.
    /// </summary>
    public const int m_ShortInactivityID = 123456;
    public const int m_LongInactivityID = 234567;
    public const int m_WarNotificationID = 345678;
    public const int m_GuildActionRechargeID = 456789;
    public const int m_PassiveGoldMaxValueID = 5678910;

    /// <summary>
    /// Cached copies of the saved flags; ReadFromPersistence overwrites them directly and the
    /// property setters write them back.
    /// </summary>
    protected bool m_hasSeenPNSoftSell = false;
    protected bool m_canRegisterPN = true;

    protected override bool DestroyGameObjectOnQuit { get { return true; } }

    /// <summary>
    /// The setter saves only when the value actually changes, so assigning the same value costs no
    /// write.
    /// </summary>
    public bool HasSeenPNSoftSell { get { return m_hasSeenPNSoftSell; } set { if(m_hasSeenPNSoftSell != value) { m_hasSeenPNSoftSell = value; WriteToPersistence(); } } }
    public bool CanRegisterPN { get { return m_canRegisterPN; } set { if(m_canRegisterPN != value) { m_canRegisterPN = value; WriteToPersistence(); } } }
    //-------------------------------------------------
    private void OnApplicationPause(bool a_paused)
    {
        // On resume the pending notifications are cancelled; on pause they are scheduled again
        // with delays counted from the moment of pausing.
        if(!a_paused)
        {
            ClearNotifications();
        }
        else
        {
            // Each schedule method cancels its own ids first, so repeated pauses never hit
            // Schedule's duplicate-id refusal.
            ScheduleInactivityNotifications();
            SchedulePassiveGoldNotifications();
        }
    }

    //-------------------------------------------------
    private void ClearNotifications()
    {
        CancelInactivityNotifications();
        CancelPassiveGoldNotifications();
    }

    //-------------------------------------------------
    //--- Starts the KIClientPN plugin, calls Register
    //--- Registers the notification Handler
    //--- Clears local notifications
    public void Register()
    {
        //--- new persistent thingy ---
        KIClientPN.Instance().VerifyCreate();
        KIClientPN.Instance().name = "KIClientPN";

        //--- Register Events ---
        KIClientPN.Instance().OnRegistered += this.RegisterHandler;
        // RegisterHandler sends the plugin's token to the login client, and OnUnRegistered
        // replaces it with an empty token.
        KIClientPN.Instance().OnUnRegistered += this.OnUnRegistered;
        KIClientPN.Instance().OnHandleNotification += this.OnHandleNotification;

        //--- Start the Service ---
        KIClientPN.Instance().Register();

        //--- Clear Out Local notifications ---
        ClearNotifications();
        
        Platform.Logging.Logger.LogStatus("PushNotif", "Started KIClientPN");
    }

    //-------------------------------------------------
    // class to hold timestamps of pending notifications
    private class NotificationData
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<PersistentNotification> m_persistentNotifications = new List<PersistentNotification>();
    }

    //-------------------------------------------------
    [Serializable]
    private class PersistedData
    {
        /// <summary>
        /// Field names match the manager's two flags; the read and write methods copy them across
        /// one to one.
        /// </summary>
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool m_hasSeenPNSoftSell = true;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool m_canRegisterPN = true;
    }

    //--------------------------------------------------  
    public void ReadFromPersistence()
    {
        PersistenceManager persistenceManager = Singleton<PersistenceManager>.Instance();
        // Assigns the fields rather than the properties, so loading the flags never triggers a
        // save.
        PersistedData data = persistenceManager.GetObject<PersistedData>(null, true);
        m_hasSeenPNSoftSell = data.m_hasSeenPNSoftSell;
        m_canRegisterPN = data.m_canRegisterPN;
    }

    //--------------------------------------------------  
    public void WriteToPersistence()
    {
        // A fresh object is built from both current fields each time, so one save always stores
        // both flags together.
        PersistedData data = new PersistedData();
        data.m_hasSeenPNSoftSell = m_hasSeenPNSoftSell;
        data.m_canRegisterPN = m_canRegisterPN;
        PersistenceManager persistenceManager = Singleton<PersistenceManager>.Instance();
        persistenceManager.SaveObject<PersistedData>(data, null);
    }

    //--------------------------------------------------        
    public void ScheduleInactivityNotifications()
    {
        // Cancelling first frees both ids in the dictionary; otherwise Schedule would log an error
        // and refuse them.
        CancelInactivityNotifications();


        // Without client constants there are neither templates nor delays. The earlier cancel has
        // already run, so in that case nothing stays pending.
        if(!GameClient.HasInstance || !GameClient.Instance.ClientConstants)
            return;

        // schedule a copy so the notification from the client constants is left untouched
        EverClickerNotification notification = GameClient.Instance.ClientConstants.m_ShortInactivityNotification.Clone();
        // Schedule(id, seconds) reaches the madlib overload with no blocks, so the template's
        // plain localized title and text are used. The delay is in seconds from now.
        notification.Schedule(EverClickerNotificationManager.m_ShortInactivityID, 
                                GameClient.Instance.ClientConstants.m_iShortInactivityTime);

        // Unless forced, the long notification is checked against the short one in CanSchedule.
        // For example, with a short delay of 3600, a long delay of 3900 and m_iNotificationLimit
        // of 600, the gap is 300, so the long one is rejected.
        notification = GameClient.Instance.ClientConstants.m_LongInactivityNotification.Clone();
        notification.Schedule(EverClickerNotificationManager.m_LongInactivityID, 
                                GameClient.Instance.ClientConstants.m_iLongInactivityTime);
    }

    //--------------------------------------------------
    public void CancelInactivityNotifications()
    {
        // These guards return before anything is cancelled, so the dictionary entries also stay
        // when the constants or the plugin instance are missing.
        if(!GameClient.HasInstance || !GameClient.Instance.ClientConstants || !KIClientPN.HasInstance)
            return;
       
        EverClickerNotification.Cancel(EverClickerNotificationManager.m_LongInactivityID);
        EverClickerNotification.Cancel(EverClickerNotificationManager.m_ShortInactivityID);
    }

    //--------------------------------------------------
    public void SchedulePassiveGoldNotifications()
    {
        CancelPassiveGoldNotifications();
        // A max simulation time of zero gives no moment to notify about, so nothing is scheduled.
        // Otherwise that many seconds becomes the delay.
        if(Game.instance == null || !PassiveSimulator.HasInstance || PassiveSimulator.Instance().GetMaxSimulationSeconds() == 0 || 
            !GameClient.HasInstance || GameClient.Instance.ClientConstants == null)
            return;
       
        EverClickerNotification notification = GameClient.Instance.ClientConstants.m_PassiveGoldMaxValueNotification.Clone();
        notification.Schedule(EverClickerNotificationManager.m_PassiveGoldMaxValueID, 
                                (int)PassiveSimulator.Instance().GetMaxSimulationSeconds());
    }

    //--------------------------------------------------
    public void CancelPassiveGoldNotifications()
    {
        if(!GameClient.HasInstance || !GameClient.Instance.ClientConstants || !KIClientPN.HasInstance)
            return;
       
        EverClickerNotification.Cancel(EverClickerNotificationManager.m_PassiveGoldMaxValueID);
    }

    //--------------------------------------------------
    public void CancelLocalNotification(int id)
    {
        // Both plugin wrappers do nothing when no KIClientPN instance exists, so calls made before
        // Register are dropped.
        if(KIClientPN.HasInstance)
            KIClientPN.Instance().CancelLocalNotification(id);
    }

    //--------------------------------------------------    
    public void CreateLocalNotification(string a_sTitle, string a_sData, int a_iNotificationTime, int a_iNotificationID, bool a_bForceSchedule = false)
    {
        // Schedule never passes a_bForceSchedule, so on that path the plugin always receives
        // false; m_bForceNotification only affects CanSchedule.
        if(KIClientPN.HasInstance)
            KIClientPN.Instance().CreateLocalNotification(a_sTitle, a_sData, a_iNotificationTime, a_iNotificationID, a_bForceSchedule);
    }

    //---------------------------------------------------
    public void ScheduleGuildActionNotification()
    {

    }

    //---------------------------------------------------
    public void CancelGuildActionNotification()
    {

    }

    //---------------------------------------------------
    public void ScheduleWarNotification()
    {

    }

    //---------------------------------------------------
    public void CancelWarNotification()
    {

    }

    /// <summary>
    /// Hands the plugin's current token to LoginClient.RegisterPushToken and logs it.
    /// </summary>
    private void RegisterHandler(System.Object a_sender, System.EventArgs a_args)
    {
        LoginClient.Instance().RegisterPushToken(KIClientPN.Instance().Token);
        Platform.Logging.Logger.LogStatus("PushNotif Registered", "My Token:  " + KIClientPN.Instance().Token);
    }

    private void OnUnRegistered(System.Object a_sender, System.EventArgs a_args)
    {
        // Registers an empty token, replacing the one sent by RegisterHandler.
        LoginClient.Instance().RegisterPushToken(string.Empty);
    }

    private void OnHandleNotification(System.Object a_sender, System.EventArgs a_args)
    {
        // The as-cast yields null when the args are of another type; concatenating null then logs
        // only the prefix.
        PushNotificationArgs args = a_args as PushNotificationArgs;
        Platform.Logging.Logger.LogStatus("PushNotif", "Got notification: " + args);
    }
}

/// <summary>
/// A saveable record of one notification. CompareTo orders records by trigger time, so sorting a
/// list puts the earliest first.
/// </summary>
[Serializable]
public class PersistentNotification : IComparable<PersistentNotification>
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_notificationTitle;
    
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_notificationText;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bForceNotification;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_notificationId;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public DateTime m_notificationTime;

    public PersistentNotification(int a_notificationId, DateTime a_notificationTime, string a_notificationTitle, string a_notificationText, bool a_bForceNotification)
    {
        m_notificationId = a_notificationId;
        m_notificationTime = a_notificationTime;
        m_notificationTitle = a_notificationTitle;
        m_notificationText = a_notificationText;
        m_bForceNotification = a_bForceNotification;
    }

    /// <summary>
    /// Lets a record be created empty and filled field by field.
    /// </summary>
    public PersistentNotification()
    {
        
    }

    public int CompareTo(PersistentNotification other)
    {
        // Compares only trigger times, so two records for the same moment count as equal. other
        // must not be null.
        return m_notificationTime.CompareTo(other.m_notificationTime);
    }

    public override string ToString()
    {
        // The "s" format writes the time in sortable ISO 8601 form, without fractions or time
        // zone.
        return m_notificationId + " " + m_notificationTime.ToString("s") + " " + m_notificationTitle + " " + m_notificationText;
    }
}

//-------------------------------------------------
[Serializable]
public class EverClickerNotification
{
    /// <summary>
    /// Localized templates. The madlib Schedule overload reads only the android title and text, and
    /// refuses to schedule if either is null.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_androidNotificationTitle;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_androidNotificationText;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_iosNotificationText;

    /// <summary>
    /// Forcing skips only the spacing check in CanSchedule; the duplicate-id and enabled checks
    /// still apply.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bForceNotification = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnabled = true;

    /// <summary>
    /// Set when scheduling to now plus m_iNotificationTime seconds; CanSchedule measures other
    /// notifications against the stored copies' values.
    /// </summary>
    protected DateTime m_triggerTime;
    protected int m_iNotificationId;
    protected int m_iNotificationTime;
    
    private static readonly string SUBSYSTEM = "EverClickerNotification";
    
    //static dictionary of ever clicker notifications so we can keep track of what is scheduled
    protected static Dictionary<int,EverClickerNotification> m_notifications = new Dictionary<int, EverClickerNotification>();

    //================
    //Properties
    //================
    public DateTime TriggerTime
    {
        get { return m_triggerTime; }
    }

    //-------------------------------------------------
    public int TimerId
    {
        get { return m_iNotificationId; }
		// Changing the id or delay after scheduling alters neither the stored clone nor the
		// plugin; Reschedule is the path that applies a new delay.
		set { m_iNotificationId = value; }
    }

    //-------------------------------------------------
    public int NotificationTime
    {
        get { return m_iNotificationTime; }		
        set { m_iNotificationTime = value; }
    }

    // Title
    public string Title { get; set; }

    // Text
    public string Text { get; set; }

    //--------------------
    //Normal Notification
    //--------------------
    public EverClickerNotification() 
    {
        // Empty Title and Text make Reschedule fall back to the localized templates.
        Title = string.Empty;
        Text = string.Empty;
    }
    //--------------------
    //deep copy effect
    //--------------------
    public EverClickerNotification(EverClickerNotification a_origNotification)
    {
        // Copies every field and both properties, including the id, delay and trigger time, so a
        // clone is immediately ready to schedule or compare.
        m_androidNotificationText = a_origNotification.m_androidNotificationText;
        m_androidNotificationTitle = a_origNotification.m_androidNotificationTitle;
        m_iosNotificationText = a_origNotification.m_iosNotificationText;
        m_bForceNotification = a_origNotification.m_bForceNotification;
        m_bEnabled = a_origNotification.m_bEnabled;
        m_iNotificationId = a_origNotification.m_iNotificationId;
        m_iNotificationTime = a_origNotification.m_iNotificationTime;
        m_triggerTime = a_origNotification.m_triggerTime;

        Title = a_origNotification.Title;
        Text = a_origNotification.Text;
        
    }

    //--------------------
    //Clone Notification
    //--------------------
    public EverClickerNotification Clone()
    {
        return new EverClickerNotification(this);
    }

    //-------------------------------------------------
    /// Rescheduled a Notifiation.
    /// 
    /// Reverse operation of cancel.  If a notification has been removed via 
    /// Cancel, then it can be added in again with this call.  
    /// 
    /// @param a_iNotificationTime -new delay_time
    /// 
    /// @see Cancel
    public void Reschedule(int a_iNotificationTime)
    {
        // Cancelling first frees the id in both the plugin and the dictionary, which Schedule
        // would otherwise refuse as a duplicate.
        Cancel();
        m_iNotificationTime = a_iNotificationTime;

        // Title and Text hold the strings from the last successful Schedule, so a notification
        // first built from madlibs is rescheduled with its already-formatted text.
        if(Title != string.Empty || Text != string.Empty)
        {
            // Reschedule the notification but without any madlibs
            Schedule(Title, Text);
        }
        else
        {
            // The cast selects the madlib overload, since a bare null would match both
            // two-argument overloads.
            Schedule((L10N.MadlibBlock)null, null);
        }
    }

    protected bool CanSchedule()
    {
        // Only entries with other ids are compared, so rescheduling an id never conflicts with its
        // own old entry.
        foreach (var notification in m_notifications)
        {
            if(notification.Value.m_iNotificationId != m_iNotificationId)
            {
                // The new trigger time is now plus this delay. For example, a stored entry due in
                // 3600 seconds and a new delay of 3300 give a 300-second difference.
                var timeDifference = notification.Value.m_triggerTime - DateTime.Now.AddSeconds(m_iNotificationTime); // Find the difference between notifications
                // Math.Abs makes earlier and later neighbours count alike, and the cast drops
                // fractions, so 600.9 seconds becomes 600.
                int totalSecondDifference = (int) Math.Abs(timeDifference.TotalSeconds);    // convert to seconds
                // if we are within a certain amount of time from another notification then skip
                if(totalSecondDifference <= GameClient.Instance.ClientConstants.m_iNotificationLimit)
                {
                    Platform.Logging.Logger.LogStatus(SUBSYSTEM, "Rejecting Notification ID " + m_iNotificationId + " due to time diff of " + totalSecondDifference + " seconds ");
                    return false;
                }
            }
        }
        return true;
    }

    //-------------------------------------------------
    public bool Schedule(string a_title, string a_text)
    {
        // Disabled notifications, and calls made before GameClient exists, return false before
        // anything else is checked.
        if(m_notifications == null || !m_bEnabled || !GameClient.Instance)
            return false;
        // already scheduled
        if(m_notifications.ContainsKey(m_iNotificationId))
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "A notification with id " + m_iNotificationId + " is already scheduled.  Cancel this notification first or reschedule it.");
            return false;
        }

        //when it should trigger
        m_triggerTime = DateTime.Now.AddSeconds(m_iNotificationTime);

        //if not forced, check to see if notifications are too close together
        if(!m_bForceNotification)
        {
            // check if OK to schedule the notification
            // within a certain amount of delta
            if(!CanSchedule())
            {
                // A rejected notification keeps its new m_triggerTime but is neither recorded nor
                // passed to the plugin.
                return false;
            }
        }
       
        if(GameClient.Instance && EverClickerNotificationManager.HasInstance)
        {
            // Title and Text are set before cloning, so the stored copy carries the resolved
            // strings that Reschedule reuses.
            Title = a_title;
            Text = a_text;
            // The dictionary holds a copy, so later changes to this instance don't alter what
            // CanSchedule and GetNotificationById read.
            m_notifications.Add(m_iNotificationId, this.Clone());

            //schedule notification
            EverClickerNotificationManager.Instance.CreateLocalNotification(a_title, a_text, m_iNotificationTime, m_iNotificationId);
            return true;
        }
        // Without the manager singleton the method returns false and records nothing.
        return false;
    }

    //-------------------------------------------------
    public bool Schedule(L10N.MadlibBlock a_titleMadlibBlock = null, L10N.MadlibBlock a_textMadlibBlock = null)
    {
        string notificationTitle = string.Empty;
        string notificationText = string.Empty;
        
        // Both android templates must exist, even when madlib blocks are supplied.
        if(m_androidNotificationText == null || m_androidNotificationTitle == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Failed to schedule notification because Notification Text or Title is null!");
            return false;
        }

        if(a_titleMadlibBlock != null)
        {
            // With a block, GetStringWithFormat fills the template's placeholders; without one the
            // template's plain Text is used.
            notificationTitle = m_androidNotificationTitle.GetStringWithFormat(a_titleMadlibBlock);
        }
        else
        {
            notificationTitle = m_androidNotificationTitle.Text;
        }

        if(a_textMadlibBlock != null)
        {
            notificationText = m_androidNotificationText.GetStringWithFormat(a_textMadlibBlock);
        }
        else
        {
            notificationText = m_androidNotificationText.Text;
        }

        return Schedule(notificationTitle, notificationText);
    }

    //-------------------------------------------------
    public bool Schedule( int a_iTimerId, int a_iNotificationTime, string a_title, string a_text)
    {
        // The id and delay stay set on this instance even if scheduling is then refused.
        m_iNotificationId = a_iTimerId;
        m_iNotificationTime = a_iNotificationTime;
        return Schedule(a_title, a_text);
    }

    //-------------------------------------------------
    public bool Schedule(int a_iTimerId, int a_iNotificationTime, L10N.MadlibBlock a_titleMadlibBlock = null, L10N.MadlibBlock a_textMadlibBlock = null)
    {
        m_iNotificationId = a_iTimerId;
        m_iNotificationTime = a_iNotificationTime;
        return Schedule(a_titleMadlibBlock, a_textMadlibBlock);
    }
    //-------------------------------------------------
    public void Cancel()
    {
        // Without the manager singleton nothing is cancelled, and the dictionary entry stays.
        if(EverClickerNotificationManager.HasInstance)
        {
            EverClickerNotificationManager.Instance.CancelLocalNotification(m_iNotificationId);
            // TimerId reads the same field as m_iNotificationId.
            m_notifications.Remove(TimerId);
        }
    }

    public static EverClickerNotification GetNotificationById(int a_iNotificationID)
    {
        // Returns the stored clone, not the instance Schedule was called on, or null when the id
        // isn't recorded.
        if(m_notifications.ContainsKey(a_iNotificationID))
            return m_notifications[a_iNotificationID];
        else 
            return null;
    }
    //-------------------------------------------------
    public static void Cancel(int a_iNotificationId)
    {
        if(EverClickerNotificationManager.HasInstance)
        {
            EverClickerNotificationManager.Instance.CancelLocalNotification(a_iNotificationId);
            m_notifications.Remove(a_iNotificationId);
        }
    }

    public static bool IsScheduled(int a_iNotificationId)
    {
        // Answers from the dictionary alone; the plugin itself isn't asked.
        return m_notifications.ContainsKey(a_iNotificationId);
    }
}

/// <summary>
/// Derived classes must supply Clear, while the load and save hooks are optional overrides.
/// </summary>
[Serializable]
public abstract class PersistDataHooks
{
    // This is run after the data was loaded, use for validation and to 'reset' the data like the avatar dictionary
    virtual public void PostLoad() { }
    
    // This is run before the data gets saved, reset things here if you have a nonserilaizable dictionary
    virtual public void PreSave() { }
    
    // This is run to clear all values when you make a new player
    abstract public PersistDataHooks Clear();
}
