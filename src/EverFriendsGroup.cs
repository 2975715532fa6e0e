/*
 * Base for a UI list that shows one FriendPanel per user, kept in m_entries keyed by user.
 * Subclasses supply LoadUsers, which fetches users asynchronously and hands them to Refresh(List).
 * They may also override the empty-message, title and sort hooks. Refresh(List) reconciles the
 * dictionary with the incoming users: it destroys panels for users no longer present, refreshes
 * existing ones, and creates new ones up to an optional display limit. It then sorts sibling order
 * and refreshes the title. OnEnable resets the limit and rebuilds from scratch, and panel data or
 * gift-stat updates trigger the parameterless Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Platform;
using Platform.Utility;

using UnityEngine;
using UnityEngine.UI;

public abstract class EverFriendsGroup : MonoBehaviour
{
	public const string SUBSYSTEM = "EverFriendsGroup";

	[SerializeField]
	[Tooltip("Prefab to use for each friend list entry displayed.")]
	protected FriendPanel m_entryPrefab = null;

	[Tooltip("Prefab to use for the local player")]
	[SerializeField]
	protected FriendPanel m_playerEntryPrefab = null;

	[SerializeField]
	[Tooltip("Transform to Parent each entry Prefab under")]
	protected Transform m_entryParent = null;
	
	[Tooltip("Animator for the toggle UI")]
	[SerializeField]
	protected Animator m_toggleAnimator = null;

	/// <summary>
	/// Maps each shown user to its panel; every stored panel is subscribed to OnFriendDataUpdated
	/// and must be unsubscribed before it is destroyed.
	/// </summary>
	protected Dictionary<Platform.Login.AuthV1.KIWrapUser, FriendPanel> m_entries = new Dictionary<Platform.Login.AuthV1.KIWrapUser, FriendPanel>();

	[Tooltip("Shows the Local Player in the display")]
	[SerializeField]
	protected bool m_showLocalPlayer = false;

	public bool EntriesVisible
	{
		get
		{
			return m_entryParent != null && m_entryParent.gameObject.activeSelf;
		}
	}

	[SerializeField]
	[Tooltip("Button to increase the limit and display more friends.")]
	private Button m_loadMoreButton = null;
	[Tooltip("Soft limit on number of friends to display.")]
	[SerializeField]
	private int m_initialFriendLimit = 0;
	/// <summary>
	/// Limiting applies only when a positive initial limit and a load-more button are both set.
	/// </summary>
	public bool LimitFriends
	{
		get
		{
			return m_initialFriendLimit > 0 && m_loadMoreButton != null;
		}
	}
	
	/// <summary>
	/// Current cap on panels; it starts at m_initialFriendLimit in OnEnable and grows by that
	/// amount on each load-more click.
	/// </summary>
	protected int NumFriendsToDisplay
	{
		get; set;
	}
	
	protected virtual void Start()
	{
		Platform.Login.LocalPlayerHandle.OnGiftStatsUpdated += this.OnGiftStatsUpdated;
	}

	protected virtual void OnEnable()
	{
		NumFriendsToDisplay = m_initialFriendLimit;

		// Panels are rebuilt on every enable: the old ones are destroyed, Refresh then only
		// updates the title, and LoadUsers fills the list again when its callback arrives.
		ClearData();
		Refresh();
		LoadUsers();
		SetFriendsVisible(true, true);
	}

	protected virtual void OnDestroy()
	{
		Platform.Login.LocalPlayerHandle.OnGiftStatsUpdated -= this.OnGiftStatsUpdated;

		ClearData();
	}

	protected void ClearData()
	{
		foreach(KeyValuePair<Platform.Login.AuthV1.KIWrapUser, FriendPanel> kvp in m_entries)
		{
			FriendPanel panel = kvp.Value;
			// These checks use Unity's overloaded ==, so panels already destroyed elsewhere are
			// skipped here but still dropped by Clear below.
			if (panel != null && panel.gameObject != null)
			{
				panel.OnFriendDataUpdated -= OnFriendDataUpdated;
				
				GameObject.Destroy(panel.gameObject);
			}
		}

		m_entries.Clear();
	}

	protected abstract void LoadUsers();

	protected virtual void DisplayEmptyMessage(bool a_empty)
	{

	}

	public void Refresh()
	{
		// Only re-sorts and refreshes existing panels; adding or removing users happens in
		// Refresh(List).
		if (!this.isActiveAndEnabled) { return; }

		RefreshTitle();
		SortList();

		foreach (FriendPanel entry in m_entries.Values)
		{
			if (entry != null)
			{
				entry.Refresh();
			}
		}
	}

	protected void Refresh(List<Platform.Login.AuthV1.KIWrapUser> a_users)
	{
		// Where is deferred and re-evaluated on each later use, so the local user added to a_users
		// just below is included when its handle is valid.
		IEnumerable<Platform.Login.AuthV1.KIWrapUser> friends = a_users.Where(a_user => { return (a_user.playerHandle != null && a_user.playerHandle.isValidHandle); });

		if (m_showLocalPlayer)
		{
			Platform.Login.AuthV1.KIWrapLocalUser localUser = Social.localUser as Platform.Login.AuthV1.KIWrapLocalUser;
			if (localUser != null)
			{
				a_users.Add(localUser);
			}
		}
		
		// Emptiness is judged on the filtered users, so input holding only invalid handles counts
		// as empty and clears every panel.
		bool empty = m_entries == null || friends.IsNullOrEmpty();
		DisplayEmptyMessage(empty);

		if (empty)
		{
			ClearData();
			if (m_loadMoreButton != null)
			{
				m_loadMoreButton.gameObject.SetActive(false);
			}
			RefreshTitle();
			return;
		}
		
		if (!this.isActiveAndEnabled) 
		{
			RefreshTitle();
			return; 
		}
		
		if (m_loadMoreButton != null)
		{
			// Example: with a limit of 10 and 25 valid users, a cap of 10 shows the button; after
			// two load-more clicks the cap is 30 and the button hides.
			m_loadMoreButton.gameObject.SetActive( LimitFriends && friends.CountOrZero() > NumFriendsToDisplay);
		}
		
		// Keys are copied to an array so entries can be removed from the dictionary while looping.
		foreach (Platform.Login.AuthV1.KIWrapUser user in m_entries.Keys.ToArray())
		{
			if (!friends.Contains(user))
			{
				//Remove from existing content area.
				FriendPanel panel = m_entries[user];
				if (panel != null && panel.gameObject != null)
				{
					panel.OnFriendDataUpdated -= OnFriendDataUpdated;
					
					GameObject.Destroy(panel.gameObject);
				}
				
				m_entries.Remove(user);
				continue;
			}
		}
		
		foreach (Platform.Login.AuthV1.KIWrapUser user in friends)
		{
			FriendPanel friend = null;
			if (m_entries.TryGetValue(user, out friend) && friend != null)
			{
				friend.Refresh();
				continue;
			}
			
			// Existing panels are refreshed even past the cap; only new panels are held back once
			// the entry count reaches NumFriendsToDisplay.
			if (LimitFriends && m_entries.Count >= NumFriendsToDisplay) { continue; }
			
			bool localUser = user is Platform.Login.AuthV1.KIWrapLocalUser;
			// The local user gets the player prefab and everyone else the entry prefab.
			GameObject prefab = !localUser ? m_entryPrefab.gameObject : m_playerEntryPrefab.gameObject;
			
			GameObject spawn = GameObject.Instantiate(prefab);
			if (spawn == null) { continue; }
			
			friend = spawn.GetComponent<FriendPanel>();
			if (friend == null)
			{
				GameObject.Destroy(spawn);
				continue;
			}
			
			// Subscribing before the panel is stored lets ClearData and the removal loop
			// unsubscribe it later.
			FriendManager.EverFriendData friendData = MonoSingleton<FriendManager>.Instance.GetEverFriendData(user);
			friend.SetUser(user, friendData, this);
			friend.OnFriendDataUpdated += OnFriendDataUpdated;
			
			m_entries[user] = friend;
			
			EverUIUtils.SetParent(friend.GetComponent<RectTransform>(), m_entryParent);
		}
		
		SortList();
		RefreshTitle();
	}

	protected virtual void RefreshTitle()
	{

	}

	protected void SortList()
	{
		List<FriendPanel> panelList = new List<FriendPanel>();

		foreach (KeyValuePair<Platform.Login.AuthV1.KIWrapUser, FriendPanel> friendEntry in m_entries)
		{
			panelList.Add(friendEntry.Value);
		}

		SortPanels(panelList);

		// Sibling index follows the sorted order, so the layout under m_entryParent displays
		// entries in that order.
		int siblingIndex = 0;
		foreach (FriendPanel entry in panelList)
		{
			RectTransform entryTransform = entry.GetComponent<RectTransform>();
			if (entryTransform != null)
			{
				entryTransform.SetSiblingIndex(siblingIndex);
				++siblingIndex;
			};
		}

		if (m_loadMoreButton != null && m_loadMoreButton.gameObject.activeSelf)
		{
			// A visible load-more button is kept after all entries.
			m_loadMoreButton.transform.SetAsLastSibling();
		}
	}

	protected virtual void SortPanels(List<FriendPanel> a_panelList)
	{
		if (a_panelList.IsNullOrEmpty())
			return;
		a_panelList.Sort(
			delegate(FriendPanel lhs, FriendPanel rhs)
			{
				// false sorts before true, so panels with FriendData come first. Two panels with
				// data are ordered by rhs.CompareTo(lhs), which is descending. Remaining ties are
				// ordered by user name, ascending.
				int cmp = (lhs.FriendData == null).CompareTo(rhs.FriendData == null);
				if (cmp != 0)
				{
					return cmp;
				}

				if (rhs.FriendData != null && lhs.FriendData != null)
				{
					cmp = rhs.FriendData.CompareTo(lhs.FriendData);
					if (cmp != 0)
					{
						return cmp;
					}
				}

				return lhs.User.userName.CompareTo(rhs.User.userName);
			}
			);

	}
		
	public virtual void SetFriendsVisible(bool a_enabled, bool a_force = false)
	{
		// A call with the current state does nothing unless forced; OnEnable forces it so the
		// animator matches the parent's state.
		if (EntriesVisible == a_enabled && !a_force) { return; }

		if (m_entryParent != null)
		{
			m_entryParent.gameObject.SetActive(a_enabled);
		}

		if (m_toggleAnimator != null)
		{
			m_toggleAnimator.SetBool("bOpen", a_enabled);
		}
	}

	protected virtual void OnFriendDataUpdated()
	{
		Refresh();
	}

	private void OnGiftStatsUpdated()
	{
		Refresh();
	}

	public void OnToggleDisplayClicked()
	{
		SetFriendsVisible(!(EntriesVisible), false);
	}
	
	public void OnClickLoadMore()
	{
		// Raising the cap needs a reload, because only Refresh(List) adds panels from fetched
		// users.
		this.NumFriendsToDisplay += m_initialFriendLimit;
		LoadUsers();
		
		MonoSingleton<FriendManager>.Instance.UpdateFriends();
	}
}
