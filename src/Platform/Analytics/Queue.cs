using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

using Platform.Logging;
using Platform.Utility;

namespace Platform.Analytics
{
	/// <summary>
	/// Collects events, sends them in batches every SUBMIT_INTERVAL seconds, and writes them to
	/// BackupFile while offline or at shutdown.
	/// </summary>
	public class Queue : MonoBehaviour
	{
		#region Public

		public Queue() {}

		public void InitConnection(ServerConnection a_connection)
		{
			m_connection = a_connection;
			if (m_connection != null)
			{
				// Submission starts only after the connection reports its status.
				m_connection.CheckStatus(StartSubmission);
			}
			else
			{
				StartSubmission();
			}
		}

		public void InitFormats(EventFormats a_formats)
		{
			m_formats = a_formats;
		}

		// Shut down the event queue
		public void Shutdown()
		{
			// Set first so AddEvent stops accepting events before the queues are saved.
			m_quitting = true;

			this.StopSubmission();
			this.StopAllCoroutines();

			if (m_active.Count > 0)
			{
				m_backup.Save(m_active);
				m_active.Clear();
			}
			if (m_pending.Count > 0)
			{
				m_backup.Save(m_pending);
				m_pending.Clear();
			}
		}

		// this is fired when the app is quitting
		void OnApplicationQuit()
		{
			this.Shutdown();
		}

		// Add an event to the queue
		public void AddEvent(string a_type, params object[] a_params)
		{
			// The queue is shutting down, don't add any more events
			if (m_quitting)
			{
				return;
			}

			// check to see if the parameters match the format spec
			if (!m_formats.VerifyEvent(a_type, a_params))
			{
				Platform.Logging.Logger.LogError("Analytics", "Invalid Event Format: " + a_type);
				return;
			}

			Event evt = CreateEvent(a_type, m_formats[a_type], a_params);

			// While a send is in progress, m_active is being drained by SubmitQueue, so new events
			// go to m_pending and are swapped in afterwards.
			if (m_submitting)
			{
				m_pending.Add(evt);
			}
			else
			{
				m_active.Add(evt);
			}
		}

		#region Event Creation

		protected Event CreateEvent(string a_type)
		{
			return CreateEvent(a_type, null);
		}

		protected Event CreateEvent(
			string a_type,
			List<EventFormats.FieldDef> a_defs,
			params object[] a_params
		)
		{
			// construct the JSON event data
			JObject jo = new JObject();
			if (a_params != null && a_defs != null)
			{
				for (int i = 0; i < a_params.Length; ++i)
				{
					try
					{
						// Each value is converted to the type in its field definition; if the
						// conversion is not possible the raw value is stored. Relies on
						// VerifyEvent having matched the argument count to the definitions.
						jo.Add(new JProperty(a_defs[i].m_name, System.Convert.ChangeType(a_params[i], a_defs[i].m_type)));
					}
					catch (System.InvalidCastException)
					{
						jo.Add(new JProperty(a_defs[i].m_name, a_params[i]));
					}
				}

				// Note: Strings are sent as is.  They will contain escape characters and special characters will be unicode encoded.
			}

			string cid = LoginIDs.CID;
			// Without a contact id the sequence is 0, and no counter is stored.
			int sequence = !string.IsNullOrEmpty(cid) ? SequenceData.GetNextSequenceID(cid) : 0;

			return new Event(a_type, jo, sequence, Event.Source.InitialCreation);
		}

		protected Event CreateOfflineTransitionEvent(bool a_events_now_live)
		{
			return CreateEvent(OFFLINE_EVENT, m_formats[OFFLINE_EVENT], a_events_now_live);
		}

		#endregion Event Creation

		#region Submission

		// Submit queued events
		public void StartSubmission()
		{
			// Guarded so a second call does not start a second Submit loop.
			if (m_stopped)
			{
				m_stopped = false;
				StartCoroutine(this.Submit());
			}
		}

		// Stop submitting queued events
		public void StopSubmission()
		{
			m_stopped = true;
		}

		// Force submission
		public void SubmitImmediate()
		{
			// m_submitting is set here, before the coroutine starts, so only one SubmitQueue runs
			// at a time.
			if (m_active.Count > 0 && !m_submitting && !m_stopped)
			{
				m_submitting = true;
				StartCoroutine(this.SubmitQueue());
			}
		}

		// Deletes any queued events with out submitting
		private void Flush()
		{
			m_active.Clear();
			m_pending.Clear();
		}

		private void LogSubmission(List<Event> a_events, bool a_local)
		{
			string action = a_local ? "Saving event to local storage: " : "Submitted analytics event: ";
			foreach (Event e in a_events)
			{
			}
		}

		private System.Collections.IEnumerator Submit()
		{
			while (!m_stopped)
			{
				// block until submission in complete
				while (m_submitting)
				{
					yield return new WaitForSecondsRealtime(.5f);
				}

				// Reload any backups if we are online:
				//	* when we initially come online
				//	* each time we go from offline to online
				if (this.ConnectionStatus)
				{
					// Load deletes the file, so backed-up events are read once per online pass and
					// saved again if sending fails.
					List<Event> backups = m_backup.Load();
					if (backups != null && backups.Count > 0)
					{
						// The new batch is inserted at the front of the queue so that the server events will read in
						// chronological order.
						if (m_submitting)
						{
							m_pending.InsertRange(0, backups);
						}
						else
						{
							m_active.InsertRange(0, backups);
						}
					}
				}

				// submit any queued events
				this.SubmitImmediate();

				// now wait for the next batch
				if (!m_quitting)
				{
					yield return new WaitForSecondsRealtime(SUBMIT_INTERVAL);
				}
			}
		}

		private bool ConnectionStatus
		{
			get
			{
				// Uses UnityEngine.Object's implicit bool conversion, so this is true only when
				// the connection object exists and is still alive.
				return m_connection;
			}
		}

		[JsonObject]
		private class SequenceData
		{
			public static int GetNextSequenceID(string a_contactID)
			{
				SequenceData sd = null;
				// Creates and stores a fresh counter starting at 1 when none is cached for this
				// contact, then reads it again.
				while ((sd = JsonCache<SequenceData>.GetFromCID(PREFIX, a_contactID)) == null)
				{
					JsonCache<SequenceData>.SaveToStorage(new SequenceData(), PREFIX, a_contactID);
				}

				// Post-increment: returns the current value and stores the next one, so ids are 1,
				// 2, 3 per contact.
				int result = sd.m_sequence++;
				JsonCache<SequenceData>.SaveToStorage(sd, PREFIX, a_contactID);
				return result;
			}

			public int m_sequence = 1;
		}

		/// <summary>
		/// m_submissionBatch is what gets sent, including transition markers; m_originalBatch holds
		/// only the real events and is what gets backed up if sending fails.
		/// </summary>
		private class Batch
		{
			public List<Event> m_submissionBatch = new List<Event>();
			public List<Event> m_originalBatch = new List<Event>();
		}

		/// <summary>
		/// Takes up to BATCH_SIZE events from the front of m_active, e.g. 60 queued events give
		/// batches of 25, 25 and 10.
		/// </summary>
		private Batch GetBatch()
		{
			// gather events from the active queue
			int batchNum = m_active.Count < BATCH_SIZE ? m_active.Count : BATCH_SIZE;
			Batch batch = new Batch();
			batch.m_originalBatch = m_active.GetRange(0, batchNum);
			m_active.RemoveRange(0, batchNum);

			int lastSeqId = -1;
			string lastTimeStamp = string.Empty;
			bool lastSource = false;

			// determine if we need to insert a change of state event
			foreach (Event evt in batch.m_originalBatch)
			{
				bool currentSource = evt.m_source == Event.Source.BackupFile;
				Event offlineTransEvent = null;

				// A marker is inserted each time events switch between loaded-from-backup and
				// live, so the server can tell offline periods apart.
				if (currentSource != lastSource)
				{
					offlineTransEvent = CreateOfflineTransitionEvent(!currentSource);
					// Going back to live, the marker takes the time and sequence of the last
					// backup event; going offline, it takes those of the first backup event.
					offlineTransEvent.m_timeStamp = !currentSource ? lastTimeStamp : evt.m_timeStamp;
					offlineTransEvent.m_sequenceId = !currentSource ? lastSeqId : evt.m_sequenceId;
				}

				lastTimeStamp = !currentSource ? string.Empty : evt.m_timeStamp;
				lastSeqId = !currentSource ? -1 : evt.m_sequenceId;
				lastSource = currentSource;

				if (offlineTransEvent != null)
				{
					batch.m_submissionBatch.Add(offlineTransEvent);
				}
				batch.m_submissionBatch.Add(evt);
			}

			// add an offline transition event at the end of the batch if necessary
			if (lastSource)
			{
				Event offlineTransEvent = CreateOfflineTransitionEvent( /* events_now_live: */ true);
				offlineTransEvent.m_timeStamp = lastTimeStamp;
				batch.m_submissionBatch.Add(offlineTransEvent);
			}

			return batch;
		}

		private System.Collections.IEnumerator SubmitQueue()
		{
			// submit events one batch at a time
			while (m_active.Count > 0)
			{
				Batch batch = this.GetBatch();

				if (this.ConnectionStatus)
				{
					// submit the event immediately
					OBMELIO.Request www = m_connection.CreateRequest(batch.m_submissionBatch);
					if (www != null)
					{
						// wait for the response
						while (!www.isDone)
						{
							yield return null;
						}

						if (m_connection.HandleResponse(www))
						{
							this.LogSubmission(batch.m_submissionBatch, /* a_local: */ false);
						}
					}
				}
				// Checked again, not used as an else, so events are also saved when the connection
				// drops during the request.
				if (!this.ConnectionStatus)
				{
					// queue the events to the local store if we could not connect to the server
					if (m_backup.Save(batch.m_originalBatch))
					{
						this.LogSubmission(batch.m_originalBatch, /* a_local: */ true);
					}

					if (!m_quitting)
					{
						yield return null;  // offline event saving performance hack --- let the CPU rest a bit before trying the next batch
					}
				}
			}

			// done submitting, go back to waiting
			m_active = m_pending;
			m_pending = new List<Event>();
			m_submitting = false;

			// When shutting down with nothing left, the Submit loop is stopped.
			if (m_quitting && m_active.Count == 0)
			{
				StopSubmission();
			}
		}

		#endregion Submission

		#endregion
		#region Static Data

		private const float SUBMIT_INTERVAL = 60.0f;
		private const int BATCH_SIZE = 25;

		private const string OFFLINE_EVENT = "OFFLINETRANSITION";
		private const string PREFIX = "AnalyticsSequence_";

		#endregion Static Data

		#region Instance Data

		private EventFormats m_formats;
		private List<Event> m_active = new List<Event>();
		private List<Event> m_pending = new List<Event>();

		private bool m_quitting;
		private bool m_submitting = false;
		private bool m_stopped = true;

		private BackupFile m_backup = new BackupFile();

		private ServerConnection m_connection;

		#endregion Instance Data
	} // end class Queue
} // end namespace
