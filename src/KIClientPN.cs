using System;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// The push notification client: registers the device with the push service, keeps the local
/// notifications scheduled on the device by id, and hands each notification that reaches the
/// running game to OnHandleNotification. This player has no push service, so Register leaves the
/// device unregistered and Token empty.
/// </summary>
public class KIClientPN : MonoSingleton<KIClientPN>, IPushNotificationManager
{
	private const string SUBSYSTEM = "KIClientPN";

	private Dictionary<int, PushNotificationArgs> m_localNotifications = new Dictionary<int, PushNotificationArgs>();
	private string m_token = string.Empty;

	// Raised by the push service when the device's registration changes; none here raises them.
	public event EventHandler OnRegistered;
	public event EventHandler OnUnRegistered;
	public event EventHandler OnHandleNotification;

	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	public static KIClientPN Instance()
	{
		return MonoSingleton<KIClientPN>.Instance;
	}

	/// <summary>
	/// The token the push service gave this device; empty while it is not registered.
	/// </summary>
	public string Token
	{
		get { return m_token; }
	}

	public void Register()
	{
		Logger.LogStatus(SUBSYSTEM, "Register - no push service on this player; the device stays unregistered");
	}

	/// <summary>
	/// Schedules a local notification a_iNotificationTime seconds from now. An id that is already
	/// scheduled keeps its notification unless a_bForceSchedule replaces it.
	/// </summary>
	public void CreateLocalNotification(string a_sTitle, string a_sData, int a_iNotificationTime, int a_iNotificationID, bool a_bForceSchedule = false)
	{
		if (!a_bForceSchedule && m_localNotifications.ContainsKey(a_iNotificationID))
		{
			Logger.LogWarning(SUBSYSTEM, "CreateLocalNotification - id " + a_iNotificationID + " is already scheduled");
			return;
		}
		m_localNotifications[a_iNotificationID] = new PushNotificationArgs(a_iNotificationID, a_sTitle, a_sData, DateTime.UtcNow.AddSeconds(a_iNotificationTime));
	}

	public void CancelLocalNotification(int a_iNotificationID)
	{
		m_localNotifications.Remove(a_iNotificationID);
	}

	/// <summary>
	/// A local notification that comes due while the game runs is delivered to the game, once.
	/// </summary>
	private void Update()
	{
		if (m_localNotifications.Count == 0)
		{
			return;
		}

		List<PushNotificationArgs> due = new List<PushNotificationArgs>();
		foreach (PushNotificationArgs notification in m_localNotifications.Values)
		{
			if (notification.FireTime <= DateTime.UtcNow)
			{
				due.Add(notification);
			}
		}

		foreach (PushNotificationArgs notification in due)
		{
			m_localNotifications.Remove(notification.ID);
			if (OnHandleNotification != null)
			{
				OnHandleNotification(this, notification);
			}
		}
	}
}
