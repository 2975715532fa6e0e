/*
 * Extends Unity's ISocialPlatform with access to each provider's own platform and with four
 * profile loaders, by account id, handle id, handle name or PlayerHandle, each of which answers
 * through a callback.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	public interface IActiveSocial : ISocialPlatform
	{
		ISocialPlatform GetInternalPlatform(AuthenProvider a_providerID);

		void LoadUsersByAccountID (
			AuthenProvider a_providerID, 
			string[] a_accountIDs, 
			Action<IUserProfile[]> OnLoadComplete);

		void LoadUsersByHandleID (
			string[] a_handleIDs, 
			Action<IUserProfile[]> OnLoadComplete);

		void LoadUsersByHandleName (
			string[] a_handleNames, 
			Action<IUserProfile[]> OnLoadComplete);

		void LoadUsersByPlayerHandle (
			PlayerHandle[] a_playerHandles, 
			Action<IUserProfile[]> OnLoadComplete);
	}
}
