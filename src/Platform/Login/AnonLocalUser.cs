/*
 * Local user for anonymous play. It extends AnonUser with authenticated and underage flags, which
 * change only through the setters that Anon's Authenticate calls. It always counts as a friend,
 * has a null friends list, and LoadFriends reports success without loading anything.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	public class AnonLocalUser : AnonUser, ILocalUser
	{
		private bool m_authenticated;
		private bool m_underage;

		public bool authenticated
		{
			get { return m_authenticated; }
		}

		public bool underage
		{
			get { return m_underage; }
		}

		public IUserProfile[] friends
		{
			get { return null; }
		}

		public override bool isFriend
		{
			get { return true; }
		}

		public void Authenticate(Action<bool> callback)
		{
			// Delegates to whatever platform is active, so the flags are set only if that platform
			// handles this user.
			Social.Active.Authenticate(this, callback);
		}

		public void Authenticate(Action<bool, string> callback)
		{
			Authenticate((bool a_success) => {
				if (callback != null)
				{
					callback(a_success, string.Empty);
				}
			});
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(true);
			}
		}

		public void SetAuthenticated(bool a_authenticated)
		{
			m_authenticated = a_authenticated;
		}

		public void SetUnderage(bool a_underage)
		{
			m_underage = a_underage;
		}
	}
}
