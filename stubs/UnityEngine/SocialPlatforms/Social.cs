// Stand-in for the Unity engine: UnityEngine.Social, the active social platform. Until the game sets
// Social.Active it is the local platform, whose user is never signed in.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform s_active;

		public static ISocialPlatform Active
		{
			get { return s_active ?? (s_active = new Local()); }
			set { s_active = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}
	}
}
