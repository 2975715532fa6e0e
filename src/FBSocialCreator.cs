using Platform.Logging;
using UnityEngine;
/// <summary>
/// Use this class to create Facebook social provide
/// by a callback pattern which fits KIWrapSocial.
/// </summary>
public class FBSocialCreator : LoginClient.ISocialCreator
{
    public FBSocialCreator()
    {
    }

    /// <summary>
    /// The argument is overwritten with false before use, so the wrapper is always built with
    /// a_resetId false whatever the caller passes.
    /// </summary>
    public KIWrapSocial Create(bool a_resetId)
    {
        a_resetId = false;
        Debug.Log("FBSocialCreator Create");
        KIWrapSocial authProvider = new KIWrapSocial(GetSocialProvider(), new FacebookSocial(), a_resetId);

        return authProvider;
    }

    public AuthenProvider GetSocialProvider()
    {
        return AuthenProvider.AP_FACEBOOK;
    }
}
