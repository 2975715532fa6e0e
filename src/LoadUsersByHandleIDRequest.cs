/*
 * Resolves player handle IDs into user profiles and fills the shared handle-ID and account-ID
 * caches in SocialUserData, which are keyed by hashes from KIWrapSocial.GetHashFromID. IsComplete
 * reports whether every requested ID already maps to a cached user with a handle. OnProcess asks
 * PlayerHandle for the IDs not yet cached, then yields each frame until m_complete is set.
 * LoadHandles_CB loads the account users behind the returned handles and links each handle to a
 * user. It then calls OnComplete, which passes the cached users to the callback and releases
 * OnProcess.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Platform.Login;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LoadUsersByHandleIDRequest : RequestQueue
{
	private string[] m_data;
	private Action <IUserProfile[]> m_callback;
	private KIWrapSocial.SocialUserData m_social;
	private bool m_complete;
	
	public LoadUsersByHandleIDRequest(KIWrapSocial.SocialUserData a_social, [NotNull] string[] a_handleIDs, [CanBeNull] Action <IUserProfile[]> a_callback)
	{
		m_data = a_handleIDs;
		m_callback = a_callback;
		m_social = a_social;
	}
	
	protected override bool IsComplete()
	{
		if(m_data != null && m_data.Length > 0)
		{
			foreach(string id in m_data)
			{
				KIWrapUser user;
				if(m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(id), out user) == false || user.playerHandle == null)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	protected override IEnumerator OnProcess()
	{
		m_complete = false;
		var userIDs = new List <string>(m_data.Length);
		foreach(var id in m_data)
		{
			// Only IDs with no cached entry at all are requested; an entry whose playerHandle is
			// null is not requested again.
			if(m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(id), out KIWrapUser user) == false)
			{
				userIDs.Add(id);
			}
		}
		PlayerHandle.LoadPlayerHandlesByHandleID(userIDs.ToArray(), LoadHandles_CB);
		// Only OnComplete sets m_complete, and LoadHandles_CB reaches it on both of its branches.
		while(m_complete == false)
		{
			yield return null;
		}
	}
	
	protected override void OnComplete()
	{
		if(m_callback != null)
		{
			var users = new List <IUserProfile>();
			if(m_data.IsNullOrEmpty() == false)
			{
				foreach(var id in m_data)
				{
					if(m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(id), out KIWrapUser user))
					{
						users.Add(user);
					}
				}
			}
			// Profiles come back in request order and unresolved IDs are dropped, so three IDs
			// with one unresolved give two profiles.
			m_callback(users.ToArray());
			// Clearing the callback means a repeated OnComplete call does not notify the caller
			// twice.
			m_callback = null;
		}
		m_complete = true;
	}
	
	private void LoadHandles_CB(PlayerHandle[] a_handles)
	{
		if(a_handles.IsNullOrEmpty() == false)
		{
			var userIDs = new List <string>(a_handles.Length);
			foreach(var handle in a_handles)
			{
				// LoadUsers is sent only valid, non-anonymous account IDs that are not yet cached
				// by account.
				if(KIWrapSocial.IsValidAccountID(handle.accountID) && Anon.IsAnonymousUser(handle.accountID) == false && m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(handle.accountID), out KIWrapUser user) == false)
				{
					userIDs.Add(handle.accountID);
				}
			}
			m_social.m_internalSocial.LoadUsers(userIDs.ToArray(), a_users =>
			{
				if(a_users.IsNullOrEmpty() == false)
				{
					foreach(var user in a_users)
					{
						int hash = KIWrapSocial.GetHashFromID(user.id);
						if(m_social.m_usersByAccountID.ContainsKey(hash) == false)
						{
							if(user is ILocalUser)
							{
								m_social.m_usersByAccountID[hash] = Social.localUser as KIWrapLocalUser;
							}
							else
							{
								m_social.m_usersByAccountID[hash] = new KIWrapUser(user);
							}
						}
					}
				}
				foreach(var playerHandle in a_handles)
				{
					// Each handle takes the first user found in this order: the cached account
					// user, then a user already cached under the handle ID, then the local user
					// for a LocalPlayerHandle, and otherwise a new anonymous user built from the
					// account ID.
					if(KIWrapSocial.IsValidAccountID(playerHandle.accountID) == false || m_social.m_usersByAccountID.TryGetValue(KIWrapSocial.GetHashFromID(playerHandle.accountID), out KIWrapUser user) == false)
					{
						if(m_social.m_usersByHandleID.TryGetValue(KIWrapSocial.GetHashFromID(playerHandle.handleID), out user) == false)
						{
							if(playerHandle is LocalPlayerHandle)
							{
								user = Social.localUser as KIWrapLocalUser;
							}
							else
							{
								user = new KIWrapUser(Anon.CreateAnonymousUser(playerHandle.accountID));
							}
						}
					}
					user.UpdatePlayerHandle(playerHandle);
					m_social.m_usersByHandleID[KIWrapSocial.GetHashFromID(playerHandle.handleID)] = user;
				}
				OnComplete();
			});
		}
		else
		{
			OnComplete();
		}
	}
}
