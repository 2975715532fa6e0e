using System;
using System.Globalization;
using System.IO;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Platform.Logging;
using Platform.Utility;

namespace Platform.Analytics
{
	/// <summary>
	/// One analytics event: type, JSON payload, millisecond UTC timestamp as text, and a
	/// per-contact sequence number.
	/// </summary>
	public class Event
	{
		public enum Source
		{
			InitialCreation,	// the event was created within the game
			BackupFile			// the event was loaded from the back up file
		}

		private Event() { }

		public Event(string a_formatType, JObject a_jsonData, int a_sequenceId, Event.Source a_source)
		{
			m_formatType = a_formatType;
			m_jsonData = a_jsonData;

			// compute the timestamp
			TimeSpan timeSpan = new TimeSpan(DateTime.UtcNow.Ticks - BASE_DATE);
			m_timeStamp = timeSpan.TotalMilliseconds.ToString("F0");

			m_sequenceId = a_sequenceId;
			m_source = a_source;
		}

		public JObject m_jsonData { get; private set; }
		public string m_formatType { get; private set; }
		public string m_timeStamp { get; set; }
		public int m_sequenceId { get; set; }
		public Source m_source { get; private set; }

		public string GetJsonDataString()
		{
			string data;
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				JsonWriter jsonWriter = new JsonTextWriter(writer);
				m_jsonData.WriteTo(jsonWriter);
				data = writer.ToString();
			}
			return data;
		}

		// the current format
		// v<Version>;<timestamp>;<eventtype>;<sequenceID>;<jsondata>
		//   Note: in old events there is no version
		// sequenceID - Simple incrementing value used to be able to sort events when the timestamps are the same.
		public string ToString()
		{
			return Event.VERSION_PREFIX + VERSION + FIELD_SEPARATOR + m_timeStamp + FIELD_SEPARATOR + m_formatType + FIELD_SEPARATOR + m_sequenceId + FIELD_SEPARATOR + GetJsonDataString();
		}

		/// <summary>
		/// Parses every stored layout. A leading "v" means versions 3 or later, a leading "{" means
		/// bare JSON (version 1), anything else is the plain timestamp layout (version 2). Returns
		/// null when a line cannot be used.
		/// </summary>
		public static Event FromString(string a_str, Source a_source)
		{
			if (string.IsNullOrEmpty(a_str))
			{
				return null;
			}
			
			ushort version = 0;
			if (a_str.StartsWith(VERSION_PREFIX))
			{
				// The version number sits between "v" and the first separator; a non-numeric value
				// throws here rather than returning null.
				version = Convert.ToUInt16(a_str.Substring(VERSION_PREFIX.Length, a_str.IndexOf(FIELD_SEPARATOR) - VERSION_PREFIX.Length));
			}
			else if (a_str.StartsWith("{"))
			{
				version = 1;
			}
			else
			{
				version = 2;
			}

			switch (version)
			{
				case (1):
				{
					// <event json>
					JObject jo = ParseLogged(a_str);
					if (jo == null)
					{
						break;
					}

					// extract the format type
					JToken formatToken = jo["event_type"];
					if (formatToken != null)
					{
						string format = formatToken.Convert<JToken, string>();

						// remove the format member
						jo.Remove("event_type");

						// Version 1 events carry no timestamp, so the constructor stamps them with
						// the load time and sequence 0.
						return new Event(format, jo, 0, a_source);
					}
					break;
				}
				case (2):
				{
					// <timestamp>;<event_type>;<eventData JSON string>
					string[] parts = a_str.Split(new string[] { FIELD_SEPARATOR }, 3, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == 3)
					{
						JObject jo = ParseLogged(parts[2]);
						if (jo == null)
						{
							break;
						}
						// In version 2 the payload is nested under a key equal to the event type,
						// and no sequence id is stored, so it stays 0.
						return new Event() { m_formatType = parts[1], m_jsonData = jo[parts[1]] as JObject, m_timeStamp = parts[0], m_source = a_source };
					}
					break;
				}
				case (3):
				case (Event.VERSION):
				{
					// v4: v<version>;<timestamp>;<event_type>;<sequenceID>;<eventData JSON string>
					// v3: v<version>;<timestamp>;<event_type>;<eventData JSON string>
					int partCount = version != Event.VERSION ? 4 : 5;
					string[] parts = a_str.Split(new string[] { FIELD_SEPARATOR }, partCount, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == partCount)
					{
						try
						{
							string eventData;
							int sequenceID = 0;

							// only v4 contains a sequenceID in the header
							if (version == Event.VERSION)
							{
								eventData = parts[4];
								// A bad sequence field leaves sequenceID at 0 instead of failing
								// the event.
								int.TryParse(parts[3], out sequenceID);
							}
							else
							{
								eventData = parts[3];
							}

							return new Event() { m_formatType = parts[2], m_jsonData = JObject.Parse(eventData), m_timeStamp = parts[1],
													m_sequenceId = sequenceID, m_source = a_source };
						}
						catch (System.Exception exc)
						{
							Logger.LogError("Analytics", exc.ToString());
						}
					}
					break;
				}
				default:
				{
					Logger.LogError("Analytics", "Invalid Event version (" + version + ")!");
					break;
				}
			}

			return null;
		}

		/// <summary>
		/// Parses a backed-up line's JSON; a line that cannot be parsed is logged and gives null.
		/// </summary>
		private static JObject ParseLogged(string a_json)
		{
			try
			{
				return JObject.Parse(a_json);
			}
			catch (System.Exception exc)
			{
				Logger.LogError("Analytics", exc.ToString());
				return null;
			}
		}

		/// <summary>
		/// Changing the format needs a new case in FromString so existing backup lines can still be
		/// read.
		/// </summary>
		private const ushort VERSION = 4;	// increment this each time the event format changes

		private static readonly long BASE_DATE = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
		private const string VERSION_PREFIX = "v";
		private static readonly string FIELD_SEPARATOR = ";";
	}
} // end namespace
