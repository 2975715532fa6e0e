/*
 * Wraps a platform local user and forwards authentication, credentials and underage to the wrapped
 * Internal user. It reaches password, authToken and LogFirstLogin by reflection, so they yield
 * null or do nothing when the wrapped type lacks them. Friend loading is shared: callbacks collect
 * in one delegate while a single Internal.LoadFriends runs. On success the friends are wrapped,
 * added to the active KIWrapSocial and looked up by account ID, and then every queued callback
 * fires once.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.Login.AuthV1 {
public class KIWrapLocalUser : KIWrapUser, ILocalUser, IAuthLocalUser, IAuthUser, IUserProfileExt {
	//
	// MEMBERS
	//
	private List<KIWrapUser> m_friends = new List<KIWrapUser>();
	
	/// <summary>
	/// Set only through SetAuthenticated and combined with Internal.authenticated in the
	/// authenticated property.
	/// </summary>
	private bool m_authenticated;
	
	private bool m_friendsLoaded;
	/// <summary>
	/// Collects callbacks from every call made while a load is pending; it is invoked once and then
	/// cleared.
	/// </summary>
	private System.Action<bool> m_loadFriendsCallback;
	
	/// <summary>
	/// Stops a second Internal.LoadFriends from starting while one is still pending.
	/// </summary>
	private bool m_loadingFriends;
	
	
	
	//
	// CONSTRUCTORS
	//
	public KIWrapLocalUser( ILocalUser a_localUser ) : base( a_localUser ) {
		Status = Platform.Login.LoginResult.LR_OK;
	}
	
	
	
	//
	// IUserProfile PROPERTIES
	//
	public override bool isFriend {
		// Always true for the local user.
		get { return( true ); }
	}
	
	public Platform.Login.LocalPlayerHandle playerHandle {
		get {
			// Null when the base handle is not a LocalPlayerHandle.
			return( base.playerHandle as Platform.Login.LocalPlayerHandle );
		}
	}



	//
	// SocialCachedAccount METHODS
	//
	public void PopulateFormData( WWWForm a_formData ) {
		// Only wrapped users that implement ILocalUserExt add fields; any other user leaves the
		// form unchanged.
		var userExt	= Internal as ILocalUserExt;
		if( userExt != null ) {
			userExt.PopulateFormData( a_formData );
		}
	}
	
	public JObject CredentialsToJSON() {
		var		userExt	= Internal as ILocalUserExt;
		if( userExt != null ) {
			return( userExt.CredentialsToJSON() );
		}
		
		return( null );
	}



	//
	// IAuthLocalUser METHODS
	//
	public bool FirstLogin {get; set;}
	public string password {
		get {
			// Looks up a public property by name; the result is null if the property is missing or
			// its value is not a string.
			var		property	= Internal.GetType().GetProperty( "password" );
			if( property != null ) {
				return( property.GetValue( Internal, null ) as string );
			}
			else {
				return( null );
			}
		}
	}
	
	public string authToken {
		get {
			var		property	= Internal.GetType().GetProperty( "authToken" );
			if( property != null ) {
				return( property.GetValue( Internal, null ) as string );
			}
			else {
				return( null );
			}
		}
	}
	
	public void LogFirstLogin() {
		// Does nothing when the wrapped type has no public LogFirstLogin method.
		var method = Internal.GetType().GetMethod( "LogFirstLogin" );
		if( method != null ) {
			method.Invoke( Internal, null );
		}
	}
	
	public void SetAuthenticated( bool a_authenticated ) {
		m_authenticated = a_authenticated;
	}
	
	
	
	//
	// ILocalUser PROPERTIES
	//
	public bool areFriendsLoaded {
		get { return( m_friendsLoaded ); }
	}
	
	public Platform.Login.LoginResult Status {get; set;}
	
	
	
	//
	// ILocalUser PROPERTIES
	//
	public ILocalUser Internal {
		get { return( base.Internal as ILocalUser ); }
	}
	
	public IUserProfile[] friends {
		get { return( m_friends.ToArray() ); }
	}
	
	public bool authenticated {
		// Both flags must hold: if the wrapped user is authenticated but SetAuthenticated(false)
		// was called, this reports false.
		get { return( Internal.authenticated && m_authenticated ); }
	}
	
	public bool underage {
		get { return( Internal.underage ); }
	}
	
	
	
	//
	// ILocalUser METHODS
	//
	public void Authenticate( System.Action<bool> callback ) {
		Internal.Authenticate( callback );
	}
	
	public void Authenticate( System.Action<bool, string> callback ) {
		// Adapts to the one-argument overload, and the message passed on is always empty.
		Authenticate( ( bool a_success ) => {
			if( callback != null ) {
				callback( a_success, string.Empty );
			}
		} );
	}
	
	public void LoadFriends( System.Action<bool> callback ) {
		// After a successful load, later calls answer at once and never reload.
		if( m_friendsLoaded ) {
			if( callback != null ) {
				callback( m_friendsLoaded );
			}
			
			return;
		}
		
		if( callback != null ) {
			m_loadFriendsCallback  += callback;
		}
		
		// Two calls made before completion start only one Internal.LoadFriends, and both callbacks
		// fire when it finishes.
		if( !m_loadingFriends ) {
			m_loadingFriends = true;
			Internal.LoadFriends( LoadFriends_CB );
		}
	}
	
	public IUserProfile[] GetAccountFriends( AuthenProvider a_providerID ) {
		var		social	= Social.Active as KIWrapSocial;
		// Expects Social.Active to be a KIWrapSocial; any other provider ID gets null.
		if( a_providerID == social.ProviderID ) {
			return( friends );
		}
		
		return( null );
	}
	
	public void LoadAccountFriends( AuthenProvider a_providerID, System.Action<bool> callback ) {
		var		social	= Social.Active as KIWrapSocial;
		if( a_providerID == social.ProviderID ) {
			LoadFriends( callback );
		}
		else if( callback != null ) {
			// A provider that is not the active one reports failure at once.
			callback( false );
		}
	}
	
	void LoadFriends_CB( bool a_success ) {
		if( a_success ) {
			// With no friends, the load succeeds at once and no user lookup is made.
			if( !Internal.friends.IsNullOrEmpty() ) {
				var				userIDs		= new List<string>( Internal.friends.Length );
				// Replaces the list rather than appending to it, so a reload does not duplicate
				// entries.
				m_friends	= new List<KIWrapUser>( Internal.friends.Length );
				 
				foreach( var uP in Internal.friends ) {
					m_friends.Add( new KIWrapUser( uP ) );
					userIDs.Add( uP.id );
				}
				
				var		social	= Social.Active as KIWrapSocial;
				social.AddFriends( m_friends );
				// Completion waits for this lookup, which ends in LoadUsers_CB.
				social.LoadUsersByAccountID( social.ProviderID, userIDs.ToArray(), LoadUsers_CB );
			}
			else {
				CompleteLoadFriends( true );
			}
		}
		else {
			CompleteLoadFriends( false );
		}
	}
	
	void LoadUsers_CB( IUserProfile[] a_users ) {
		// A count mismatch is only logged, and the load still counts as a success.
		if( a_users.CountOrZero() != m_friends.CountOrZero() ) {
			Platform.Logging.Logger.LogError( "KIWrapLocalUser", string.Format( "Received {0} users; expected {1}", a_users.CountOrZero(), m_friends.CountOrZero() ) );
		}
		
		CompleteLoadFriends( true );
	}
	
	private void CompleteLoadFriends( bool a_success ) {
		// A failure leaves this false, so a later LoadFriends call tries the load again.
		m_friendsLoaded		= a_success;
		
		if( m_loadFriendsCallback != null ) {
			m_loadFriendsCallback( a_success );
			// Cleared after it is invoked, so each queued callback fires exactly once.
			m_loadFriendsCallback = null;
		}
		
		m_loadingFriends = false;
	}
}
}
