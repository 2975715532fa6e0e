/*
 * Builds a new KIWrapSocial around a fresh Anon on each Create call, tagged with the anonymous
 * provider ID.
 */
namespace Platform.Login.AuthV1 {
	public class AuthProviderAnon : ISocialCreator {
		//
		// CONSTRUCTORS
		//
		public AuthProviderAnon() {
		}
		
		
		
		//
		// ISocialCreator METHODS
		//
		public AuthenProvider ProviderID {
			get { return( AuthenProvider.AP_ANON ); }
		}
		
		public UnityEngine.SocialPlatforms.ISocialPlatform Create() {
			return( new KIWrapSocial( ProviderID, new Anon() ) );
		}
	}
}
