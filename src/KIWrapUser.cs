/*
 * Wraps a Unity user profile, forwards its standard properties to the wrapped profile and adds an
 * optional player handle. Image calls given a width and height go to the profile's IUserProfileExt
 * side when it has one, while calls given an image type go to the player handle. SetPlayerHandle
 * keeps local handles on local users only.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;

public class KIWrapUser : IUserProfile, IUserProfileExt
{
	private IUserProfile m_internal;
	/// <summary>
	/// Null when the wrapped profile does not implement IUserProfileExt.
	/// </summary>
	private IUserProfileExt m_internalExt;
	private Platform.Login.PlayerHandle m_playerHandle;

	public KIWrapUser(IUserProfile a_user)
	{
		m_internal = a_user;
		m_internalExt = m_internal as IUserProfileExt;
	}

	protected IUserProfile Internal
	{
		get
		{
			return m_internal;
		}
	}
	
	// IUserProfile
	public virtual string id
	{
		get
		{
			return Internal.id;
		}
	}

	public virtual Texture2D image
	{
		get
		{
			return Internal.image;
		}
	}

	public virtual bool isFriend
	{
		get
		{
			return Internal.isFriend;
		}
	}

	public virtual UserState state
	{
		get
		{
			return Internal.state;
		}
	}
	
	public virtual string userName
	{
		get
		{
			return Internal.userName;
		}
	}
	
	// IUserProfileExt
	public void ClearImage()
	{
		if (m_internalExt != null)
		{
			m_internalExt.ClearImage();
		}
		if (playerHandle != null)
		{
			playerHandle.ClearImage();
		}
	}

	public void LoadImage(int a_width = 64, int a_height = 64, System.Action<bool> a_callback = null)
	{
		if (m_internalExt != null)
		{
			m_internalExt.LoadImage(
				a_width,
				a_height,
				a_callback);
		}
		else if (a_callback != null)
		{
			// Without the extended interface the load reports false at once.
			a_callback.Invoke(false);
		}
	}

	public void LoadImage(int a_type, System.Action<bool> a_callback = null)
	{
		if (playerHandle != null)
		{
			playerHandle.LoadImage(a_type, a_callback);
		}
		else if (a_callback != null)
		{
			a_callback.Invoke(false);
		}
	}

	public bool IsImageLoaded(int a_width, int a_height)
	{
		if (m_internalExt != null)
		{
			return m_internalExt.IsImageLoaded(a_width, a_height);
		}
		// Without the extended interface any image on the profile counts as loaded, whatever size
		// is asked.
		return Internal.image != null;
	}

	public bool IsImageLoaded(int a_type)
	{
		return playerHandle != null && playerHandle.IsImageLoaded(a_type);
	}

	// KIWrapUser
	public Platform.Login.PlayerHandle playerHandle
	{
		get
		{
			return m_playerHandle;
		}
	}
	
	public void UpdatePlayerHandle(Platform.Login.PlayerHandle a_playerHandle)
	{
		SetPlayerHandle(a_playerHandle, false);
	}

	public void ReplacePlayerHandle(Platform.Login.PlayerHandle a_playerHandle)
	{
		SetPlayerHandle(a_playerHandle, true);
	}
	
	/// <summary>
	/// A LocalPlayerHandle may only go on a KIWrapLocalUser, and a KIWrapLocalUser only takes a
	/// LocalPlayerHandle; null passes both checks.
	/// </summary>
	protected void SetPlayerHandle(Platform.Login.PlayerHandle a_playerHandle, bool a_replace)
	{
		if (a_playerHandle != null)
		{
			if (a_playerHandle is Platform.Login.LocalPlayerHandle)
			{
				if (!(this is KIWrapLocalUser))
				{
					throw new System.ArgumentException("KIWrapUser.SetPlayerHandle cannot set a LocalPlayerHandle");
				}
			}
			else if (this is KIWrapLocalUser)
			{
				throw new System.ArgumentException("KIWrapLocalUser.SetPlayerHandle must set a LocalPlayerHandle");
			}
		}
		// Replacing, setting a first handle or setting null swaps the reference. Otherwise the new
		// data is copied into the existing handle object, so other holders of that object see the
		// update. A newly set LocalPlayerHandle is polled at once.
		if (a_replace || m_playerHandle == null || a_playerHandle == null)
		{
			m_playerHandle = a_playerHandle;
			if (m_playerHandle is Platform.Login.LocalPlayerHandle)
			{
				((Platform.Login.LocalPlayerHandle)m_playerHandle).PollNow();
			}
		}
		else
		{
			m_playerHandle.CopyFrom(a_playerHandle);
		}
	}
}
