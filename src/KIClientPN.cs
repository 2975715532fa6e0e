using System;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// The push notification client over the device's notification service (Java class
/// com.SelnoDex.player.PushNotifications): registers the device and raises OnRegistered with the
/// token the service gives, schedules and cancels the local notifications the service keeps on the
/// device by id, and hands each notification that falls due while the game runs to
/// OnHandleNotification.
/// </summary>
public class KIClientPN : MonoSingleton<KIClientPN>, IPushNotificationManager
{
	private const string SUBSYSTEM = "KIClientPN";

	private static AndroidJavaClass m_service = new AndroidJavaClass("com.SelnoDex.player.PushNotifications");

	private string m_token = string.Empty;
	private ServiceListener m_listener;

	// Raised when the service answers a registration, and when it drops it.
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

	private ServiceListener Listener
	{
		get { return m_listener ?? (m_listener = new ServiceListener(this)); }
	}

	public void Register()
	{
		Logger.LogStatus(SUBSYSTEM, "Register");
		m_service.CallStatic("Register", Listener);
	}

	/// <summary>
	/// Schedules a local notification a_iNotificationTime seconds from now. An id that is already
	/// scheduled keeps its notification unless a_bForceSchedule replaces it.
	/// </summary>
	public void CreateLocalNotification(string a_sTitle, string a_sData, int a_iNotificationTime, int a_iNotificationID, bool a_bForceSchedule = false)
	{
		if (!a_bForceSchedule && m_service.CallStatic<bool>("IsScheduled", a_iNotificationID))
		{
			Logger.LogWarning(SUBSYSTEM, "CreateLocalNotification - id " + a_iNotificationID + " is already scheduled");
			return;
		}
		m_service.CallStatic("Schedule", a_iNotificationID, a_sTitle, a_sData, a_iNotificationTime);
		Logger.LogStatus(SUBSYSTEM, "Scheduled local notification " + a_iNotificationID + " in " + a_iNotificationTime + " s: " + a_sTitle);
	}

	public void CancelLocalNotification(int a_iNotificationID)
	{
		m_service.CallStatic("Cancel", a_iNotificationID);
	}

	/// <summary>
	/// A local notification that has come due, while the game runs or since it last ran, is
	/// delivered to the game, once.
	/// </summary>
	private void Update()
	{
		m_service.CallStatic("DeliverDue", Listener);
	}

	/// <summary>The service's listener interface: the Java side calls these.</summary>
	private class ServiceListener : AndroidJavaProxy
	{
		private readonly KIClientPN m_client;

		public ServiceListener(KIClientPN a_client) : base("com.SelnoDex.player.PushNotifications$Listener")
		{
			m_client = a_client;
		}

		public void onRegistered(string a_token)
		{
			m_client.m_token = a_token;
			if (m_client.OnRegistered != null)
			{
				m_client.OnRegistered(m_client, EventArgs.Empty);
			}
		}

		public void onUnregistered()
		{
			m_client.m_token = string.Empty;
			if (m_client.OnUnRegistered != null)
			{
				m_client.OnUnRegistered(m_client, EventArgs.Empty);
			}
		}

		public void onNotification(int a_id, string a_title, string a_text, DateTime a_fireTime)
		{
			if (m_client.OnHandleNotification != null)
			{
				m_client.OnHandleNotification(m_client, new PushNotificationArgs(a_id, a_title, a_text, a_fireTime));
			}
		}
	}
}
