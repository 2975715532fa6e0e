/*
 * Declares extra social-platform operations: posting a feed item, inviting friends through an
 * InviteFilter, and reacting to an application pause. Every feed argument and callback is
 * optional, and each defaults to an empty string or null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public interface ISocialPlatformExt
{
	void PostFeed(string a_toID = "",string a_link = "",string a_linkName = "",string a_linkCaption = "",string a_linkDescription = "",string a_imageURL = "",string a_mediaSource = "",string a_actionName = "",string a_actionLink = "",string a_reference = "", Dictionary<string, string[]> a_properties = null, Action<bool> a_callback = null );
	void InviteFriends( string a_message , string a_title = "", InviteFilter a_types = InviteFilter.All, string[] a_toIDs = null, Action<bool> OnInvitationsSent = null);
	void OnApplicationPause(bool a_paused);
}
