namespace Platform.Login
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.SocialPlatforms;

	/// <summary>
	/// Load Account Users Request
	/// </summary>
	public class LoadAccountUsersRequest<T> : RequestQueue where T : IUserProfile
	{
		/// <summary>
		/// All fields must be set except m_requestedUserIDs and OnLoadComplete; OnProcess calls the
		/// rest without null checks.
		/// </summary>
		public class LoadArgs
		{
			public System.Action<IUserProfile[]> OnLoadComplete; // Invoked when load is complete
			public System.Action<string, Action<T>> LoadUser;    // Invoked to load individual users
			public AuthenProvider m_providerID;                  // The provider to load for
			public Dictionary<string, T> m_users;                // Dictionary to hold users
			public System.Func<bool> IsProviderReady;            // Ready to process requests
			public string[] m_requestedUserIDs;                  // The ids being requested
		}
		private LoadArgs m_args = null;

		private int m_pendingRequests = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="Platform.Login.LoadAccountUsersRequest{T}"/> class.
		/// </summary>
		/// <param name="a_args">Arguments for the load request.</param>
		public LoadAccountUsersRequest(LoadArgs a_args)
		{
			m_args = a_args;

			if (m_args.m_requestedUserIDs != null)
			{
				// Duplicate IDs are removed so that each ID counts toward m_pendingRequests once.
				m_args.m_requestedUserIDs = m_args.m_requestedUserIDs.Distinct().ToArray();
			}
		}

		/// <summary>
		/// Static per closed generic type, so requests for each T share one queue.
		/// </summary>
		private static Queue<RequestQueue> sm_requestQueue = new Queue<RequestQueue>();
		protected override Queue<RequestQueue> InternalQueue
		{
			get { return sm_requestQueue; }
		}

		/// <summary>
		/// Determines whether this instance is complete.
		/// </summary>
		/// <returns><c>true</c> if this instance is complete; otherwise, <c>false</c>.</returns>
		protected override bool IsComplete()
		{
			// Logging out of the provider ends the request as complete, even with users still
			// missing.
			if (LoginClientFactory.LoginClient.IsLoggedIn(m_args.m_providerID) == false)
			{
				return true;
			}

			if (m_args.m_requestedUserIDs.IsNullOrEmpty() == false)
			{
				foreach(string id in m_args.m_requestedUserIDs)
				{
					if (m_args.m_users.ContainsKey(id) == false)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Reports the loaded users once.
		/// </summary>
		protected override void OnComplete()
		{
			if (m_args.OnLoadComplete != null)
			{
				List<IUserProfile> users = new List<IUserProfile>();
				// Results follow the requested order and leave out IDs that never loaded.
				if (m_args.m_requestedUserIDs.IsNullOrEmpty() == false)
				{
					foreach(string id in m_args.m_requestedUserIDs)
					{
						T user;
						if (m_args.m_users.TryGetValue(id, out user))
						{
							users.Add(user);
						}
					}
				}
				m_args.OnLoadComplete(users.ToArray());
				// Cleared so that a second OnComplete call does not report again.
				m_args.OnLoadComplete = null; // this is only called once.
			}
		}



		/// <summary>
		/// Process this instance.
		/// </summary>
		/// <returns>an enumerator</returns>
		protected override IEnumerator OnProcess()
		{
			// Wait for local player to be ready
			yield return 
				While.True(()=>
					{
						return (m_args.IsProviderReady() == false);
					});

			// request any players that are not available.
			m_pendingRequests = (m_args.m_requestedUserIDs != null) ? m_args.m_requestedUserIDs.Length : 0;
			foreach(string id in m_args.m_requestedUserIDs ?? new string[0])
			{
				if (m_args.m_users.ContainsKey(id) == false)
				{
					m_args.LoadUser(id, 
									(T a_user) =>
									{
										// A null user still counts as finished, so a failed load
										// cannot stall the wait.
										if (a_user != null)
										{
											// The first profile stored under an ID wins; later
											// arrivals are ignored.
											if (m_args.m_users.ContainsKey(a_user.id) == false)
											{
												m_args.m_users[a_user.id] = a_user;
											}
										}
										m_pendingRequests--;
									});
				}
				else 
				{
					m_pendingRequests--;
				}
			}

			// wait for all requests to complete
			yield return 
				While.True(()=> 
					{
						// Waits until every LoadUser callback has fired; a callback that never
						// comes keeps this waiting.
						return (m_pendingRequests > 0);
					});
		
			OnComplete();
		}
	}
}
