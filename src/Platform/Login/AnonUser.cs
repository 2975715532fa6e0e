/*
 * Profile holding id, name, image and state, changed only through the public setters. The getters
 * are virtual so AnonLocalUser can override isFriend. A plain user is never a friend.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	public class AnonUser : IUserProfile
	{
		private string m_id;
		private string m_userName;
		private Texture2D m_image;
		private UserState m_state;

		public virtual bool isFriend
		{
			get { return false; }
		}

		public virtual string id
		{
			get { return m_id; }
		}

		public virtual string userName
		{
			get { return m_userName; }
		}

		public virtual Texture2D image
		{
			get { return m_image; }
		}

		public virtual UserState state
		{
			get { return m_state; }
		}

		public void SetImage(Texture2D a_image)
		{
			m_image = a_image;
		}

		public void SetState(UserState a_state)
		{
			m_state = a_state;
		}

		public void SetUserID(string a_id)
		{
			m_id = a_id;
		}

		public void SetUserName(string a_userName)
		{
			m_userName = a_userName;
		}
	}
}
