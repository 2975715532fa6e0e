using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	/// <summary>
	/// Loaded state is queried per SocialImageLoadParams. IAuthUser.LoadAccountImage instead takes
	/// SocialUser.ImageLoadParams, which is a separate type.
	/// </summary>
	public interface IUserProfileExt
	{		
		// clear our profile image
		void ClearImage();
		
		// load our profile image
		void LoadImage(SocialImageLoadParams a_params, Action<bool> a_callback);

		// determine if image has been loaded
		bool IsImageLoaded(SocialImageLoadParams a_params);
	}

	// interface specifying the basic methods on an authenticated user
	public interface IAuthUser : IUserProfile, IUserProfileExt
	{
		// Unique per user
		PlayerHandle playerHandle { get; }

	  // NOTE : Not all providers return accountIDs.
	  string GetAccountID(AuthenProvider a_providerID);

	  // NOTE : Not all providers return pictures.
		Texture2D GetAccountImage(AuthenProvider a_providerID);

	  // NOTE : Not all providers return user names.
	  string GetAccountUserName(AuthenProvider a_providerID);

	  // NOTE : Providers that do not support friends will always return false.
	  bool IsAccountFriend(AuthenProvider a_providerID);

	  // load this user's image for the given provider
	  void LoadAccountImage(AuthenProvider a_providerID, SocialUser.ImageLoadParams a_params, Action<bool> OnImageLoaded);

		// During provider switch, update with new handle.
		void UpdatePlayerHandle(PlayerHandle a_playerHandle);
	}
}
