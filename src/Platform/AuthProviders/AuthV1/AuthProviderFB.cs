/*
 * Supplies the Facebook login provider: it reports AP_FACEBOOK as its ID and creates a
 * FacebookSocial wrapped in KIWrapSocial under that ID.
 */
using Platform;
using Platform.Login;
using Platform.Login.AuthV1;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Platform.AuthProviders.AuthV1
{
    public class AuthProviderFB : ISocialCreator
    {
        public AuthProviderFB()
        {
        }

        #region ISocialCreator implementation - Login
        public AuthenProvider ProviderID { get { return AuthenProvider.AP_FACEBOOK; } }

        public ISocialPlatform Create()
        {
            return new KIWrapSocial(ProviderID, new FacebookSocial());
        }
        #endregion
    }
}
