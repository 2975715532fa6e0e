/*
 * Wraps a platform-specific ILocalUserExt, forwarding credentials, friend loading and
 * initialization to it while tracking state around those calls. Initialize runs the
 * implementation's initialization iterator as a coroutine and sets Initialized when it ends.
 * LoadFriends queues callbacks in OnFriendsLoaded and starts at most one load at a time, then
 * fires and empties the queue when the implementation reports back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Platform.Login
{
	public class LocalUserFramework : ILocalUserExt
	{
		/// <summary>
		/// Pending friend-load callbacks, combined as a multicast delegate and emptied each time a
		/// load completes.
		/// </summary>
		private Action<bool> OnFriendsLoaded;
		private ILocalUserExt m_userImpl;

		public bool Initialized { get; private set; }

		private bool Initializing { get; set; }

		private bool FriendsLoaded { get; set; }

		private bool LoadingFriends { get; set; }

		/// <summary>
		/// Casting this to the interface reaches the explicitly implemented members, which forward
		/// to m_userImpl.
		/// </summary>
		private ILocalUserExt Interface
		{
			get { return this; }
		}

		IEnumerable<KeyValuePair<string, string>> ILocalUserExt.Credentials
		{
			get { return m_userImpl.Credentials; }
		}

		void ILocalUserExt.LoadFriendsFromAccount(Action<bool> OnLoaded)
		{
			m_userImpl.LoadFriendsFromAccount(OnLoaded);
		}

		IEnumerator ILocalUserExt.InitializeInternal()
		{
			return m_userImpl.InitializeInternal();
		}

		public LocalUserFramework(ILocalUserExt a_userImpl)
		{
			this.m_userImpl = a_userImpl;
		}

		public void Clear()
		{
			Interface.ClearFriends();
		}

		public void ClearFriends()
		{
			FriendsLoaded = false;
			m_userImpl.ClearFriends();
			// A clear made during a load would be undone when that load finishes and sets
			// FriendsLoaded, so the clear is queued to run again after it.
			if (LoadingFriends)
			{
				OnFriendsLoaded += (a_succes) => ClearFriends();
			}
		}

		public JObject CredentialsToJSON()
		{
			var json = new JObject();
			foreach (var credential in Interface.Credentials)
			{
				json.Add(new JProperty(credential.Key, credential.Value));
			}
			return json;
		}

		public void Initialize()
		{
			if (Initialized || Initializing)
			{
				return;
			}

			Initialized = false;
			Initializing = true;

			Runnable.Run(WaitForInitialization(() =>
			                                   {
				Initialized = true;
				Initializing = false;
			}), "WaitForInitialization");
		}

		public void LoadFriends(Action<bool> OnLoaded)
		{
			// Before initialization no load starts; the callback waits in the queue until a later
			// call, made after Initialize completes, starts one.
			if (!Initialized)
			{
				if (OnLoaded != null)
				{
					OnFriendsLoaded += OnLoaded;
				}
				return;
			}

			if (FriendsLoaded && OnLoaded != null)
			{
				OnLoaded(true);
			}

			if (OnLoaded != null)
			{
				OnFriendsLoaded += OnLoaded;
			}

			// Only the first caller starts a load; later callers just join the queue and are
			// answered by that same load.
			if (!LoadingFriends)
			{
				LoadingFriends = true;
				Interface.LoadFriendsFromAccount((a_success) =>
				                                 {
					Action<bool> callbacks = OnFriendsLoaded;
					// Reset before firing so each callback runs once per load.
					OnFriendsLoaded = null;
					FriendsLoaded = a_success;
					LoadingFriends = false;
					if (callbacks != null)
					{
						callbacks(a_success);
					}
				});
			}
		}

		public void PopulateFormData(WWWForm a_formData)
		{
			foreach (KeyValuePair<string, string> credential in Interface.Credentials)
			{
				a_formData.AddField(credential.Key, credential.Value);
			}
		}

		private IEnumerator WaitForInitialization(Action OnInitComplete)
		{
			IEnumerator iterator = Interface.InitializeInternal();
			yield return While.True(() => iterator.MoveNext());
			OnInitComplete();
		}
	}
}
