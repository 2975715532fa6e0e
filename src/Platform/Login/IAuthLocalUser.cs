using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform;
using Platform.Logging;

namespace Platform.Login
{
	public interface ILocalUserExt
	{
		bool Initialized { get; }
		/// <summary>
		/// A sequence of key/value pairs rather than a dictionary, so the same key may appear more
		/// than once.
		/// </summary>
		IEnumerable<KeyValuePair<string,string>> Credentials { get; }

		// Reset
		void Clear();

		// Delete friends
		void ClearFriends();

		// Map credentials into form data
		Newtonsoft.Json.Linq.JObject CredentialsToJSON();

		// Initialize user data
		void Initialize();

		// Load all friends
		void LoadFriends(Action<bool> OnLoaded);

		// Load all the friends specified by a_provider
		void LoadFriendsFromAccount(Action<bool> OnLoaded);

		// Pass credentials to REST API form
		void PopulateFormData(WWWForm a_formData);

		// Coroutine to initialize data
		IEnumerator InitializeInternal();
	}

	/// <summary>
	/// Its playerHandle, typed LocalPlayerHandle, hides IAuthUser.playerHandle. Code holding an
	/// IAuthUser reference reads the PlayerHandle one instead.
	/// </summary>
	public interface IAuthLocalUser : ILocalUser, IAuthUser
	{	
    /// <summary>
    /// Has a setter, unlike the other members, so callers can change it after sign-in.
    /// </summary>
    bool FirstLogin { get; set; }

		// Unique per user
		LocalPlayerHandle playerHandle { get; }

		// Load all the friends specified by a_provider
		void LoadAccountFriends(AuthenProvider a_providerID, Action<bool> callback);

		// List all friend user names
		IUserProfile[] GetAccountFriends(AuthenProvider a_providerID);
	}
}
