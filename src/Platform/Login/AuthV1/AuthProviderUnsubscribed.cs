/*
 * Reports the unsubscribed provider ID. Each Create call builds a new KIWrapSocial around a fresh
 * Anon.
 */
namespace Platform.Login.AuthV1 {
	public class AuthProviderUnsubscribed : ISocialCreator {
		//
		// CONSTRUCTORS
		//
		public AuthProviderUnsubscribed() {
		}
		
		
		
		//
		// ISocialCreator METHODS
		//
		public AuthenProvider ProviderID {
			get { return( AuthenProvider.AP_UNSUBSCRIBED ); }
		}
		
		public UnityEngine.SocialPlatforms.ISocialPlatform Create() {
			return( new KIWrapSocial( ProviderID, new Anon() ) );
		}
	}
}
