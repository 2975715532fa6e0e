using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Linq;
using Platform.Login;
using Platform.Logging;

/// <summary>
/// Wraps the ILocalUser to default all friends to be implemented
/// </summary>
public class KIWrapLocalUser : KIWrapUser, ILocalUser
{
	#region Private Properties
	private bool m_authenticated = false;
	#endregion

	#region Public Variables
	#endregion

	#region Private Variables
	private bool m_friendsLoaded = false;
	private System.Action<bool> m_loadFriendsCallback;
	private bool m_loadingFriends = false;
	// List of friends
	private List<KIWrapUser> m_friends = new List<KIWrapUser>();
	#endregion

	#region Constructors
	public KIWrapLocalUser(ILocalUser a_localUser) : base(a_localUser) 
	{
		Status = LoginResult.LR_OK;
	}
	#endregion

	#region Override
	/// <summary>
	/// Public override of the isFriend property. As the local user is always a friend of themselves we need to
	/// always set it to true we can not change the variable as it is protected and we can not call the Base classes 
	/// property methods as they would only ever return false.
	/// </summary>
	/// <value><c>true</c> if this instance is friend; otherwise, <c>false</c>.</value>
	public override bool isFriend
	{
		get { return true; }   // You are always a friend of yourself.
	}

	#endregion

	#region Public Methods

	public LocalPlayerHandle playerHandle
	{
		get { return  base.playerHandle as LocalPlayerHandle; }
	}

	/// <summary>
	/// A_forms the data.
	/// </summary>
	/// <param name="a_formData">A_form data.</param>
	public void PopulateFormData(WWWForm a_formData)
	{
		// Reflection lets any wrapped platform supply PopulateFormData without a shared interface;
		// platforms lacking the method are silently skipped.
		System.Reflection.MethodInfo method = Internal.GetType().GetMethod("PopulateFormData");
		if(method != null)
		{
			object[] passed = {a_formData};
			method.Invoke(Internal, passed);
		}
	}

	/// <summary>
	/// Gets or sets the first login flag
	/// </summary>
	/// <value><c>true</c> if first login; otherwise, <c>false</c>.</value>
	public bool FirstLogin { get; set; }

	/// <summary>
	/// Get the password for the provider. Do not store these as they are not secure. This password is generated on a per login request.
	/// </summary>
	public string password
	{
		get 
		{ 
			// Read by reflection each call; null when the wrapped platform has no such property or
			// it is not a string.
			System.Reflection.PropertyInfo property = Internal.GetType().GetProperty("password");
			if(property != null)
			{
				return property.GetValue(Internal, null) as string;
			}
			return null;
		}
	}

	/// <summary>
	/// Get the auth_token for the provider. Do not store these as they are not secure. This auth_token is generated on a per login request.
	/// </summary>
	public string authToken
	{
		get 
		{ 
			System.Reflection.PropertyInfo property = Internal.GetType().GetProperty("authToken");
			if(property != null)
		{
			return property.GetValue(Internal, null) as string;
		}
		return null;
		}
	}

	public void LogFirstLogin()
	{
		System.Reflection.MethodInfo method = Internal.GetType().GetMethod("LogFirstLogin");
		if(method != null)
		{
			// No-op when the wrapped platform does not define LogFirstLogin.
			method.Invoke(Internal, null);
		}
	}



	public void SetAuthenticated(bool a_authenticated)
	{
		m_authenticated = a_authenticated;
	}

	public bool areFriendsLoaded { get { return m_friendsLoaded; } }

	// User Login Status
	public LoginResult Status { get; set; }

	#endregion


	#region Local Methods
	#endregion

	#region Internal Properties 
	public ILocalUser Internal { get { return base.Internal as ILocalUser; } }

	/// <summary>
	/// Current list of friends 
	/// </summary>
	/// <value>The friends.</value>
	public IUserProfile[] friends
	{
		// Returns a copy, so callers cannot alter the stored list.
		get { return m_friends.ToArray(); }
	}

	public bool authenticated
	{
		// Both the wrapped platform and this wrapper must agree; SetAuthenticated alone cannot
		// mark the user authenticated.
		get { return Internal.authenticated && m_authenticated; }
	}

	public bool underage
	{
		get { return Internal.underage; }
	}

	#endregion 

	#region Authenticate
	/// <summary>
	/// Authenticate the specified callback.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void Authenticate(System.Action<bool> callback)
	{
		Debug.Log("KIWrapLocalUser Authenticate");
		Internal.Authenticate(callback);
	}
	#endregion
	
	#region Load Friends

	/// <summary>
	/// Requests any friends the local user might have. This call checks to see if the friends have been loaded already. If they have then the argument is called.
	/// Otherwise the request is passed onto the current social provider.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void LoadFriends(System.Action<bool> callback)
	{
		// Once loaded, friends are never reloaded, even after a failed load, because
		// CompleteLoadFriends sets the flag in both cases.
		if (m_friendsLoaded)
		{
			if (callback != null)
				callback(m_friendsLoaded);
		}
		else
		{
			// Callers that arrive during a load are chained and all called together when it
			// completes.
			if(callback != null)
				m_loadFriendsCallback += callback;
			

			if (!m_loadingFriends)
			{
				m_loadingFriends = true;
				Internal.LoadFriends(LoadFriends_CB);
			}
		}
	}

	/// <summary>
	/// Handles the completion of the load friends request. Convert the IUserProfiles into KIWrapUser Profiles
	/// Then add them to the main social api friends profiles, which will then create smart profiles for use with KIWrapSocial.
	/// </summary>
	/// <param name="a_callback">A_callback.</param>
	private void LoadFriends_CB(bool a_callback)
	{
		if (a_callback)
		{
			// Turn all provider user profiles into KIWrapSocial user profiles so we can keep track of avatars etc.
			List<string> profileIDs = new List<string>(Internal.friends.Length);
			// Replaces the list, so friends from the platform always supersede earlier wrappers.
			m_friends = new List<KIWrapUser>(Internal.friends.Length);
			foreach (var profile in Internal.friends)
			{  
				// Convert profile to a KIWrapUser          
				m_friends.Add(new KIWrapUser(profile)); 
				profileIDs.Add(profile.id);
			}
			// Load and smart profiles into main social platform
			KIWrapSocial social = Social.Active as KIWrapSocial;

			social.AddFriends(m_friends);

			
			social.LoadUsersByAccountID(profileIDs.ToArray(), LoadUsers_CB);
		}
		else
		{
			CompleteLoadFriends(false);
		}		
	}

	// Callback for the Load User Request.
	private void LoadUsers_CB(IUserProfile[] a_users)
	{
		// A count mismatch is only logged; the load still completes as a success.
		if (a_users.CountOrZero() != m_friends.CountOrZero())
		{
			Platform.Logging.Logger.LogError("KIWrapLocalUser", string.Format("Received {0} users; expected {1}", a_users.CountOrZero(), m_friends.Count));
		}
		CompleteLoadFriends(true);
	}

	/// <summary>
	/// Handles the Completion of the Load Friends request.
	/// </summary>
	/// <param name="a_success">If set to <c>true</c> a_success.</param>
	private void CompleteLoadFriends(bool a_success)
	{
		// All friends have been setup for the user.
		m_friendsLoaded = true;
		
		// Call any waiting responsed
		if (m_loadFriendsCallback != null)
		{
			m_loadFriendsCallback(a_success);
			m_loadFriendsCallback = null; // Clear callback
		}
		// Cleared after the callbacks run, so a LoadFriends call from inside a callback sees the
		// friends as already loaded and never starts a second request.
		m_loadingFriends = false;
	}
	#endregion
}
