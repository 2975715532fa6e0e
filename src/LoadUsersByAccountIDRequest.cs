/*
 * Queued request that turns account IDs or player handles into cached KIWrapUser objects and hands
 * them to a callback. OnProcess asks the wrapped platform for uncached profiles. LoadUsers_CB then
 * fetches player handles where needed, and StoreUsers adds profiles and handles to the shared
 * caches and calls OnComplete. OnComplete builds the result from the caches and sets the flag that
 * ends OnProcess's wait.
 */
using Platform.Login;
using System.Linq;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;

public class LoadUsersByAccountIDRequest : RequestQueue
{
	private string[] m_data;
	private PlayerHandle[] m_handles;
	private System.Action<IUserProfile[]> m_callback;
	private KIWrapSocial.SocialUserData m_social;
	/// <summary>
	/// Set by OnComplete; OnProcess yields each frame until it is true.
	/// </summary>
	private bool m_complete;

	public LoadUsersByAccountIDRequest(KIWrapSocial.SocialUserData a_social, string[] a_accountIDs, System.Action<IUserProfile[]> a_callback)
	{
		m_social = a_social;
		m_data = a_accountIDs;
		m_handles = null;
		m_callback = a_callback;
	}
	
	public LoadUsersByAccountIDRequest(KIWrapSocial.SocialUserData a_social, PlayerHandle[] a_handles, System.Action<IUserProfile[]> a_callback)
	{
		m_social = a_social;
		if (a_handles.IsNullOrEmpty())
		{
			m_data = null;
			m_handles = null;
		}
		else
		{
			// Null handles are dropped, and m_data holds their account IDs in the same order.
			m_handles = a_handles.Where(a_playerHandle => { return a_playerHandle != null; }).ToArray();
			m_data = m_handles.Select(a_playerHandle => { return a_playerHandle.accountID; }).ToArray();
		}
		m_callback = a_callback;
	}

	/// <summary>
	/// True when every valid ID is cached with a player handle, ignoring invalid IDs; a request
	/// built from handles never reports true here.
	/// </summary>
	protected override bool IsComplete()
	{
		if (m_data.IsNullOrEmpty() == false)
		{
			foreach (string id in m_data)
			{
				if (KIWrapSocial.IsValidAccountID(id))
				{
					KIWrapUser user;
					if (m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) == false || user.playerHandle == null)
					{
						return false;
					}
				}
			}
		}
		return m_handles.IsNullOrEmpty();
	}
	
	protected override IEnumerator OnProcess()
	{
		m_complete = false;
		bool anon = m_social.m_internalSocial is Anon;
		List<string> userIDs = new List<string>(m_data.Length);
		foreach (string id in m_data)
		{
			KIWrapUser user;
			// A profile is requested only for a valid, uncached ID whose anonymous kind, by
			// Anon.IsAnonymousUser, matches whether the wrapped platform is Anon.
			if (KIWrapSocial.IsValidAccountID(id) && anon == Anon.IsAnonymousUser(id) && m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) == false)
			{
				userIDs.Add(id);
			}
		}
		m_social.m_internalSocial.LoadUsers(userIDs.ToArray(), LoadUsers_CB);
		while (m_complete == false)
		{
			yield return null;
		}
	}
	
	protected override void OnComplete()
	{
		if (m_callback != null)
		{
			List<IUserProfile> users = new List<IUserProfile>();
			// Results follow handle order when handles were given, otherwise ID order; anything
			// not in the cache is left out, so the array can be shorter than the input.
			if (m_handles.IsNullOrEmpty() == false)
			{
				foreach (PlayerHandle playerHandle in m_handles)
				{
					KIWrapUser user;
					if (m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(playerHandle.handleID), out user))
					{
						users.Add(user);
					}
				}
			}
			else if (m_data.IsNullOrEmpty() == false)
			{
				foreach (string id in m_data)
				{
					KIWrapUser user;
					if (m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user))
					{
						users.Add(user);
					}
				}
			}
			
			m_callback(users.ToArray());
			// Cleared so a second OnComplete does not call the callback again.
			m_callback = null;
		}
		m_complete = true;
	}
	
	private void LoadUsers_CB(IUserProfile[] a_users)
	{
		if (m_handles != null)
		{
			StoreUsers(a_users, m_handles);
		}
		else
		{
			// Only IDs that still lack a cached user with a handle are sent for handle lookup.
			List<string> handleIDs = new List<string>(m_data.Length);
			foreach (string id in m_data)
			{
				if (KIWrapSocial.IsValidAccountID(id))
				{
					KIWrapUser user;
					if (m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) == false || user.playerHandle == null)
					{
						handleIDs.Add(id);
					}
				}
			}
			PlayerHandle.LoadPlayerHandlesByAccountID(handleIDs.ToArray(), delegate(PlayerHandle[] a_handles)
			{
				StoreUsers(a_users, a_handles);
			});
		}
	}

	private void StoreUsers(IUserProfile[] a_users, PlayerHandle[] a_handles)
	{
		if (a_users.IsNullOrEmpty() == false)
		{
			foreach(IUserProfile user in a_users)
			{
				int hash = KIWrapSocial.GetHashFromID(user.id);
				if (m_social.m_usersByAccountID.ContainsKey(hash) == false)
				{
					// The platform's local profile is cached as the global local user wrapper
					// instead of a new wrapper.
					if (user is ILocalUser)
					{
						m_social.m_usersByAccountID[hash] = UnityEngine.Social.localUser as KIWrapLocalUser;
					}
					else
					{
						m_social.m_usersByAccountID[hash] = new KIWrapUser(user);
					}
				}
			}
		}

		if (a_handles.IsNullOrEmpty() == false)
		{
			foreach (PlayerHandle playerHandle in a_handles)
			{
				KIWrapUser user;
				// The owner is looked up by account ID first, then by handle ID. Failing both, a
				// local handle goes to the local user and any other gets a wrapper around an
				// anonymous profile for its account ID; such a new user is cached by handle ID
				// only.
				if (KIWrapSocial.IsValidAccountID(playerHandle.accountID) == false || m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(playerHandle.accountID), out user) == false)
				{
					if (m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(playerHandle.handleID), out user) == false)
					{
						if (playerHandle is LocalPlayerHandle)
						{
							user = UnityEngine.Social.localUser as KIWrapLocalUser;
						}
						else
						{
							user = new KIWrapUser(Anon.CreateAnonymousUser(playerHandle.accountID));
						}
					}
				}
				// Copies into an existing handle rather than replacing it, so the user keeps its
				// handle object.
				user.UpdatePlayerHandle(playerHandle);
				m_social.m_usersByHandleID[KIWrapSocial.GetHashFromID(playerHandle.handleID)] = user;
			}
		}

		OnComplete();
	}
}
