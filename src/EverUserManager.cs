/*
 * Wraps the social platform for user lookups: it reads the local player handle, builds display
 * names, loads users by handle, fetches avatar images and shows friend-related popups. Loading is
 * asynchronous; each method passes its result to a callback, with null or false meaning nothing
 * was found. Handle avatars try the Facebook provider first and fall back to the other provider,
 * and URL avatars are polled in a coroutine on this component. The singleton is built from the
 * core managers asset and refuses a second instance.
 */
using System.Collections;
using System.Linq;
using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using System;

public class EverUserManager : MonoSingleton<EverUserManager>, IUserManager
{
	public const string SUBSYSTEM = "EverUserManager";
	public const int DEFAULT_PROFILE_IMAGE_HEIGHT = 100;
	public const int DEFAULT_PROFILE_IMAGE_WIDTH = 100;


	[SerializeField]
	[Tooltip("The username to display for an unknown user.")]
	private LocalizationText m_anonymousUsername = new LocalizationText();

	public string AnonymousUsername { get { return m_anonymousUsername.Text; } }

	[SerializeField]
	[Tooltip("Shown when a friend request cannot be accepted: a friends list is full or the sender is gone.")]
	private LocalizationText m_tooManyFriendsMessage = new LocalizationText();

	[SerializeField]
	[Tooltip("Shown when a friend request has been accepted.")]
	private LocalizationText m_friendRequestAcceptedMessage = new LocalizationText();

	public LocalPlayerHandle LocalPlayerHandle
	{
		get
		{
			// Null when the active local user is not a KIWrapLocalUser, so callers get null
			// instead of an exception.
			KIWrapLocalUser playerHandle = Social.localUser as KIWrapLocalUser;
			return (playerHandle != null) ? playerHandle.playerHandle : null;
		}
	}

	public bool HasLocalPlayerHandle
	{
		get
		{
			LocalPlayerHandle localPlayer = LocalPlayerHandle;
			return (localPlayer != null) ? localPlayer.isValidHandle : false;
		}
	}

	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	/// <summary>
	/// Logs and returns null when an instance already exists, so a second manager is not
	/// instantiated.
	/// </summary>
	private static EverUserManager CreateSingleton()
	{
		if (HasInstance)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "Attempt to create EverUserManager that already exists");
			return null;
		}

		return AssetFactory.Instance().InstantiateComponent<EverUserManager>(CoreGameData.CORE_MANAGERS_TID);
	}

	public void ShowPlayerHandleUI(Action OnPlayerHandleVerified)
	{
		PlayerHandleControl loginPanel = PlayerHandleControl.DisplayPlayerHandle();
		if (loginPanel != null)
		{
			loginPanel.OnPlayerHandleVerified += OnPlayerHandleVerified;
		}
	}

	/// <summary>
	/// With a valid handle, invokes the callback at once and returns true; otherwise opens the
	/// handle UI, which calls the callback later once verified, and returns false.
	/// </summary>
	public bool VerifyPlayerHandle(Action OnPlayerHandleVerified)
	{
		KIWrapLocalUser localPlayer = Social.localUser as KIWrapLocalUser;
		if (localPlayer.playerHandle == null || localPlayer.playerHandle.isValidHandle == false)
		{
			ShowPlayerHandleUI(OnPlayerHandleVerified);
			return false;
		}
		else
		{
			if (OnPlayerHandleVerified != null)
				OnPlayerHandleVerified();

			return true;
		}
	}

	public string GetUserName(KIWrapUser a_user)
	{
		if (a_user != null)
		{
			bool hasHandleName = HasHandleName(a_user);
			bool hasUserName = HasUserName(a_user);
			bool isUserFriend = IsUserFriend(a_user);

			// Example: a friend with handle name A and user name B shows as "A (B)"; a non-friend
			// with both shows only A; with neither, or a null user, the anonymous name.
			if (hasHandleName && hasUserName && isUserFriend)
			{
				return string.Format("{0} ({1})", a_user.playerHandle.userName, a_user.userName);
			}
			else if (hasHandleName)
			{
				return a_user.playerHandle.userName;
			}
			else if (hasUserName)
			{
				return a_user.userName;
			}
		}

		return AnonymousUsername;
	}

	private bool HasHandleName(KIWrapUser a_user)
	{
		return a_user.playerHandle != null && a_user.playerHandle.isValidHandle;
	}

	private bool HasUserName(KIWrapUser a_user)
	{
		return !string.IsNullOrEmpty(a_user.userName);
	}

	private bool IsUserFriend(KIWrapUser a_user)
	{
		return a_user.isFriend;
	}

	public void LoadUser(string a_playerHandle, Action<KIWrapUser> OnUserLoaded)
	{
		// An empty handle becomes a null array; the callback gets the first loaded user, or null
		// when none come back.
		string[] playerHandles = string.IsNullOrEmpty(a_playerHandle) ? null : new string[] { a_playerHandle };
		LoadUsers(playerHandles, (KIWrapUser[] a_users) =>
		{
			if (OnUserLoaded != null)
			{
				OnUserLoaded(!a_users.IsNullOrEmpty() ? a_users.First() : null);
			}
		});
	}

	public void LoadUsers(string[] a_playerHandles, Action<KIWrapUser[]> OnUsersLoaded)
	{
		KIWrapSocial social = Social.Active as KIWrapSocial;
		social.LoadUsersByHandleID(a_playerHandles, (IUserProfile[] a_usersByHandle) =>
		{
			if (OnUsersLoaded != null)
			{
				// Casts each profile to KIWrapUser; an empty or null result is passed on as null,
				// not as an empty array.
				var users = !a_usersByHandle.IsNullOrEmpty() ? a_usersByHandle.Cast<KIWrapUser>().ToArray() : null;
				OnUsersLoaded(users);
			}
		});
	}

	public void LoadUsers<T>(string[] a_playerHandles, Action<T[]> OnUsersLoaded)
	{
		LoadUsers(a_playerHandles, (KIWrapUser[] a_users) =>
		{
			if (OnUsersLoaded != null)
			{
				// Cast throws if a loaded user is not a T.
				OnUsersLoaded(a_users != null ? a_users.Cast<T>().ToArray() : null);
			}
		});
	}

	public void NotifyTooManyFriends()
	{
		GenericPopupControl.DisplayWindow(null, m_tooManyFriendsMessage.Text, GenericPopupControl.ButtonType.OK);
	}

	public void NotifyFriendRequestAccepted()
	{
		GenericPopupControl.DisplayWindow(null, m_friendRequestAcceptedMessage.Text, GenericPopupControl.ButtonType.OK);
	}

	/// <summary>
	/// A null user reports false at once; otherwise this delegates to the PlayerHandle overload.
	/// </summary>
	protected void LoadAvatarFromPlayerHandle(KIWrapUser a_user, AuthenProvider a_type, Action<bool> OnAvatarLoaded)
	{
		if (a_user == null)
		{
			if (OnAvatarLoaded != null)
			{
				OnAvatarLoaded(false);
			}

			return;
		}

		LoadAvatarFromPlayerHandle(a_user.playerHandle, a_type, OnAvatarLoaded);
	}

	public void LoadImage(PlayerHandle a_playerHandle, Action<Texture2D> OnImageLoaded = null)
	{
		// Tries Facebook first and AP_SELNODEX only if that fails; OnImageLoaded gets the handle's
		// image only when one succeeds, and is not called when both fail.
		LoadAvatarFromPlayerHandle(
			a_playerHandle,
			AuthenProvider.AP_FACEBOOK,
			(bool a_loadedFacebook) =>
			{
				if (a_loadedFacebook)
				{
					if (OnImageLoaded != null)
					{
						OnImageLoaded(a_playerHandle.image);
					}
				}
				else
				{
					LoadAvatarFromPlayerHandle(
						a_playerHandle,
						AuthenProvider.AP_SELNODEX,
						(bool a_loadedKI) =>
						{
							if (a_loadedKI && OnImageLoaded != null)
							{
								OnImageLoaded(a_playerHandle.image);
							}
						});
				}
			});
	}

	protected void LoadAvatarFromPlayerHandle(PlayerHandle a_playerHandle, AuthenProvider a_type, Action<bool> OnAvatarLoaded)
	{
		if (a_playerHandle == null)
		{
			if (OnAvatarLoaded != null)
			{
				OnAvatarLoaded(false);
			}
			return;
		}

		PlayerHandle.AvatarImageLoadParams loadParams;
		switch (a_type)
		{
			case AuthenProvider.AP_FACEBOOK:
				{
					// A Facebook avatar loads only when that avatar status is Active; otherwise
					// the callback gets false without a request.
					if (a_playerHandle.GetAvatarStatus(AuthenProvider.AP_FACEBOOK) != PlayerHandle.AvatarStatus.Active)
					{
						if (OnAvatarLoaded != null)
						{
							OnAvatarLoaded(false);
						}
						return;
					}
					loadParams = new PlayerHandle.AvatarImageLoadParams(a_type);
				}
				break;

			default:
				{
					loadParams = new PlayerHandle.AvatarImageLoadParams(a_type);
				}
				break;
		}

		a_playerHandle.LoadImage(loadParams, OnAvatarLoaded);
	}

	public void LoadAvatarFromURL(string a_URL, Action<Texture2D> a_callback)
	{
		// Runs on this component, so the coroutine stops if its object is disabled or destroyed.
		StartCoroutine(LoadAvatarFromURLCR(a_URL, a_callback));
	}

	private IEnumerator LoadAvatarFromURLCR(string a_URL, Action<Texture2D> a_callback)
	{
		var request = OBMELIO.RequestContents(a_URL);
		// Polls once per frame until the request completes.
		while (request.isDone == false)
		{
			yield return null;
		}

		// On failure the callback receives null.
		if (request.Status != OBMELIO.Status.Success)
		{
			if (a_callback != null)
			{
				a_callback(null);
			}
			yield break;
		}

		var avatarTexture = request.texture;
		if (a_callback != null)
		{
			a_callback(avatarTexture);
		}
	}
}
