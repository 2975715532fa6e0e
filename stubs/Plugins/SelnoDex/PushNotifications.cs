// Stands in for the device's notification service as the game's Java class com.SelnoDex.player.PushNotifications offers
// it. Registering answers the listener with this device's push token, made once and kept in the run folder; local
// notifications are kept in the run folder (<run>/Device/notifications.json) until they fall due, so one scheduled
// before a quit is still there at the next start, and each is delivered once to the listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace com.SelnoDex.player
{
	public static class PushNotifications
	{
		public class Notification
		{
			public int Id { get; set; }
			public string Title { get; set; }
			public string Text { get; set; }
			public DateTime FireTime { get; set; }
		}

		private static string s_file;
		private static List<Notification> s_scheduled;

		/// <summary>Registers the device; the listener hears onRegistered with the token.</summary>
		public static void Register(AndroidJavaProxy a_listener)
		{
			string file = OS.DeviceFile("push-token.txt");
			if (!File.Exists(file))
			{
				File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			}
			a_listener.Invoke("onRegistered", new object[] { File.ReadAllText(file).Trim() });
		}

		public static bool IsScheduled(int a_id)
		{
			return Scheduled().Exists(n => n.Id == a_id);
		}

		/// <summary>Schedules a_seconds from now, in place of any notification of that id.</summary>
		public static void Schedule(int a_id, string a_title, string a_text, int a_seconds)
		{
			Scheduled().RemoveAll(n => n.Id == a_id);
			s_scheduled.Add(new Notification { Id = a_id, Title = a_title, Text = a_text, FireTime = DateTime.UtcNow.AddSeconds(a_seconds) });
			Save();
		}

		public static void Cancel(int a_id)
		{
			if (Scheduled().RemoveAll(n => n.Id == a_id) > 0)
			{
				Save();
			}
		}

		/// <summary>Hands each notification that has fallen due to the listener (onNotification), once.</summary>
		public static void DeliverDue(AndroidJavaProxy a_listener)
		{
			List<Notification> due = Scheduled().FindAll(n => n.FireTime <= DateTime.UtcNow);
			if (due.Count == 0)
			{
				return;
			}
			s_scheduled.RemoveAll(due.Contains);
			Save();
			foreach (Notification notification in due)
			{
				a_listener.Invoke("onNotification", new object[] { notification.Id, notification.Title, notification.Text, notification.FireTime });
			}
		}

		/// <summary>The notifications kept in this run folder, read when the run folder is first seen.</summary>
		private static List<Notification> Scheduled()
		{
			string file = OS.DeviceFile("notifications.json");
			if (file != s_file)
			{
				s_file = file;
				s_scheduled = File.Exists(file) ? JsonSerializer.Deserialize<List<Notification>>(File.ReadAllText(file)) : new List<Notification>();
			}
			return s_scheduled;
		}

		private static void Save()
		{
			File.WriteAllText(s_file, JsonSerializer.Serialize(s_scheduled));
		}
	}
}
