/*
 * Shows users recommended as friends for the local player, with a counter of shown entries against
 * the recommendation limit. Start and OnDestroy subscribe and unsubscribe a reload handler on each
 * friend-related LocalPlayerHandle event. LoadUsers requests recommended friends, drops duplicates
 * and entries that are not KIWrapUser, and passes the rest to the inherited Refresh.
 */
using System;
using System.Collections.Generic;

using Platform;

using UnityEngine;
using UnityEngine.SocialPlatforms;

public class EverRecommendedFriendsGroup : EverFriendsGroup
{
	[SerializeField]
	protected LocalizedText m_totalFriendsText = null;

	protected override void Start()
	{
		base.Start();

		Platform.Login.LocalPlayerHandle.OnBlockListUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendRequestsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnAccountFriendsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendStatsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendListUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnPendingFriendsUpdated += this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnRecommendedFriendsUpdated += this.OnFriendsChanged;
	}

	protected override void OnDestroy()
	{
		Platform.Login.LocalPlayerHandle.OnBlockListUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendRequestsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnAccountFriendsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendStatsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnFriendListUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnPendingFriendsUpdated -= this.OnFriendsChanged;
		Platform.Login.LocalPlayerHandle.OnRecommendedFriendsUpdated -= this.OnFriendsChanged;

		base.OnDestroy();
	}

	protected override void LoadUsers()
	{
		Platform.Login.AuthV1.KIWrapLocalUser localUser = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;

		if (localUser.playerHandle != null && localUser.playerHandle.isValidHandle)
		{
			localUser.playerHandle.LoadUsersByRelationship(Platform.Login.LocalPlayerHandle.Relationship.RecommendedFriend, delegate(IUserProfile[] a_recommendedFriends) 
			{
				// The callback can arrive after destruction; Unity's overloaded == then reports
				// null and the result is dropped.
				if (this == null) { return; }

				List<Platform.Login.AuthV1.KIWrapUser> recommendedFriends = new List<Platform.Login.AuthV1.KIWrapUser>();

				int countAtStart = a_recommendedFriends.Length;
				// cnt walks the array and loop counts accepted users; because countAtStart equals
				// the length, loop never exceeds it, so the scan ends at the array's end. Example:
				// [A, B, A, null] yields [A, B].
				for (int loop = 0, cnt = 0; cnt < a_recommendedFriends.Length && loop < countAtStart; ++cnt)
				{
					Platform.Login.AuthV1.KIWrapUser user = a_recommendedFriends[cnt] as Platform.Login.AuthV1.KIWrapUser;
					// Only the first occurrence of each user is kept; the Contains check scans the
					// list on each step.
					if (user != null && !recommendedFriends.Contains(user))
					{
						recommendedFriends.Add(user);
						++loop;
					}
				}

				Refresh(recommendedFriends);
			});
		}
	}

	protected override void RefreshTitle()
	{
		Platform.Login.AuthV1.KIWrapLocalUser localUser = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;
		
		if (localUser == null) { return; }
		
		if (m_totalFriendsText != null)
		{
			m_totalFriendsText.m_madLibs.Clear();
			// TOTAL is the number of panels currently built, so it reflects the display limit and
			// the valid-handle filter rather than the raw recommendation count.
			m_totalFriendsText.m_madLibs.AddArg("TOTAL", m_entries.Count);
			m_totalFriendsText.m_madLibs.AddArg("MAX", Platform.Login.LocalPlayerHandle.RecommendedFriendLimit);
			m_totalFriendsText.RefreshText();
		}
	}

	void OnFriendsChanged()
	{
		// Events that arrive while disabled are ignored, since OnEnable reloads anyway.
		if (!this.isActiveAndEnabled) { return; }

		LoadUsers();
	}

	void OnFriendsChanged(Platform.Login.AuthenProvider a_provider)
	{
		OnFriendsChanged();
	}
}
