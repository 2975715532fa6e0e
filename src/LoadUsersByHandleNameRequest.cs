/*
 * Resolves player handle names into user profiles, using the same SocialUserData caches as the
 * handle-ID lookup. Names are matched case-insensitively against the userName of each user cached
 * by handle ID. IsComplete reports whether every requested name already matches a cached user.
 * OnProcess requests handles only for unmatched names and yields each frame until m_complete is
 * set. LoadHandles_CB caches the account users behind the returned handles and stores each
 * handle's user under its hashed handle ID. It then calls OnComplete, which collects the matches
 * for the callback and ends the wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Platform.Login;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LoadUsersByHandleNameRequest : RequestQueue
{
	private string[] m_data;
	private Action <IUserProfile[]> m_callback;
	private KIWrapSocial.SocialUserData m_social;
	private bool m_complete;
	
	public LoadUsersByHandleNameRequest(KIWrapSocial.SocialUserData a_social, [NotNull] string[] a_handleNames, [CanBeNull] Action <IUserProfile[]> a_callback)
	{
		m_data = a_handleNames;
		m_callback = a_callback;
		m_social = a_social;
	}

	protected override bool IsComplete()
	{
		if(m_data.IsNullOrEmpty() == false)
		{
			foreach(string name in m_data)
			{
				bool found = false;
				// Each name lookup is a linear scan of all users cached by handle ID, repeated
				// once per requested name.
				foreach(var user in m_social.m_usersByHandleID.Values)
				{
					// The ignoreCase argument is true, so "Alice" and "alice" match.
					if(string.Compare(user.playerHandle.userName, name, true) == 0)
					{
						found = true;
						break;
					}
				}
				if(found == false)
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
		var userNames = new List <string>(m_data.Length);
		foreach(var name in m_data)
		{
			bool found = false;
			foreach(var user in m_social.m_usersByHandleID.Values)
			{
				if(string.Compare(user.playerHandle.userName, name, true) == 0)
				{
					found = true;
					break;
				}
			}
			if(found == false)
			{
				userNames.Add(name);
			}
		}
		PlayerHandle.LoadPlayerHandlesByHandleName(userNames.ToArray(), LoadHandles_CB);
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
				foreach(var name in m_data)
				{
					foreach(var user in m_social.m_usersByHandleID.Values)
					{
						if(string.Compare(user.playerHandle.userName, name, true) == 0)
						{
							users.Add(user);
							// Only the first match is taken, so a name shared by two cached users
							// still gives one profile, and an unmatched name adds nothing.
							break;
						}
					}
				}
			}
			m_callback(users.ToArray());
			m_callback = null;
		}
		m_complete = true;
	}
	
	private void LoadHandles_CB(PlayerHandle[] a_handles)
	{
		if(a_handles.IsNullOrEmpty() == false)
		{
			var userIDs = new List<string>(a_handles.Length);
			foreach(var handle in a_handles)
			{
				// Anonymous, invalid or already cached account IDs are skipped, so LoadUsers
				// fetches only unknown real accounts.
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
							// For the local user, the existing Social.localUser cast to
							// KIWrapLocalUser is stored instead of a new wrapper.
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
					// Here user comes from one of the fallbacks above: the cached account user, a
					// user cached by handle ID, the local user, or a new anonymous user.
					user.UpdatePlayerHandle(playerHandle);
					m_social.m_usersByHandleID[KIWrapSocial.GetHashFromID(playerHandle.handleID)] = user;
				}
				OnComplete();
			});
		}
		else
		{
			// When no handles come back, OnComplete still runs, so OnProcess stops waiting and the
			// callback receives whatever names already match.
			OnComplete();
		}
	}
}
