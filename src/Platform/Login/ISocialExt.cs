using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	// Invite types supported.
	public enum InviteFilter
	{
		/// <summary>
		/// All is 0, so a defaulted filter covers both users and non-users. Users is 1 and NonUsers
		/// is 2.
		/// </summary>
		All=0,
		Users,
		NonUsers,
	}

	/// <summary>
	/// Every PostFeed argument is optional. Unused text fields default to empty strings rather than
	/// null, and a_properties and a_callback default to null.
	/// </summary>
	public interface ISocialPlatformExt
	{
	  	/// <summary>
		/// Post a feed to supported social services.
	  	/// Maximum Lengths : link - 2,048 characters, message - 63,206 characters
	  	/// </summary>
    void PostFeed(
      string a_toID = "",
      string a_link = "",
      string a_linkName = "",
      string a_linkCaption = "",
      string a_linkDescription = "",
      string a_imageURL = "",
      string a_mediaSource = "",
      string a_actionName = "",
      string a_actionLink = "",
      string a_reference = "",
      Dictionary<string, string[]> a_properties = null,
      Action<bool> a_callback = null
    );

    // display a widget and allow the user to select who to invite
    // Maximum Lengths : Recipients - 50 recipient values per invite, a_message - 255 characters
    void InviteFriends(
      string a_message,
      string a_title = "",
      InviteFilter a_types = InviteFilter.All,
      string[] a_toIDs = null,
      Action<bool> OnInvitationsSent = null);

		// let our social services know about app events
		void OnApplicationPause(bool a_paused);
	}
}
