using UnityEngine;

namespace Platform.Analytics
{
	/// <summary>
	/// The game's analytics: events named in the format files go into a Queue, which sends them in
	/// batches to the server set as "AnalyticsURL" in the ClientConfig (kept in a backup file while
	/// there is none or it cannot be reached). Events logged before Init are dropped.
	/// </summary>
	public class Analytics : Singleton<Analytics>
	{
		private Queue m_queue;

		public void Init()
		{
			if (m_queue != null)
			{
				return;
			}
			EventFormats formats = new EventFormats();
			formats.LoadAllFormats(EventFormats.GetAllFormatFiles());

			GameObject queueObject = new GameObject("_AnalyticsQueue");
			Object.DontDestroyOnLoad(queueObject);
			m_queue = queueObject.AddComponent<Queue>();
			m_queue.InitFormats(formats);

			ClientConfig config = ClientConfig.Instance();
			string url = config.Get<string>("AnalyticsURL", null);
			m_queue.InitConnection(string.IsNullOrEmpty(url) ? null : new ServerConnection(url, config.Get<string>("AppID", null), config.Get<string>("AppVersion", null)));
		}

		public void LogEvent(string a_type, params object[] a_params)
		{
			if (m_queue == null)
			{
				Platform.Logging.Logger.LogWarning("Analytics", "Event " + a_type + " logged before Init; dropped");
				return;
			}
			m_queue.AddEvent(a_type, a_params);
		}
	}
}
