// Stand-in for the Unity engine: the plain user classes of UnityEngine.SocialPlatforms.Impl.
using System;

namespace UnityEngine.SocialPlatforms.Impl
{
	public class UserProfile : IUserProfile
	{
		string m_UserName = string.Empty;
		string m_ID = "0";

		public string userName { get { return m_UserName; } }
		public string id { get { return m_ID; } }
		/// <summary>
		/// Fixed in this stub, like state and image below; Unity's UserProfile stores all three and
		/// has setters for them.
		/// </summary>
		public bool isFriend { get { return false; } }
		public UserState state { get { return UserState.Offline; } }
		public Texture2D image { get { return null; } }

		public void SetUserName(string name)
		{
			m_UserName = name;
		}

		public void SetUserID(string id)
		{
			m_ID = id;
		}
	}

	public class LocalUser : UserProfile, ILocalUser
	{
		IUserProfile[] m_Friends = new IUserProfile[0];
		bool m_Authenticated;
		bool m_Underage;

		public IUserProfile[] friends { get { return m_Friends; } }
		public bool authenticated { get { return m_Authenticated; } }
		public bool underage { get { return m_Underage; } }

		public void Authenticate(Action<bool> callback)
		{
			Social.Active.Authenticate(this, callback);
		}

		public void LoadFriends(Action<bool> callback)
		{
			Social.Active.LoadFriends(this, callback);
		}

		public void SetAuthenticated(bool value)
		{
			m_Authenticated = value;
		}

		public void SetUnderage(bool value)
		{
			m_Underage = value;
		}
	}
}
