using UnityEngine;

/// <summary>
/// Use this class to create a login request for Anonymous players. This will set us up a local user profile so we can log in as an anonymous player.
/// </summary>
public class AnonSocialCreator : LoginClient.ISocialCreator
{ 	
	#region Local Methods
	public AnonSocialCreator()
	{
	}
	#endregion

	#region LoginClient.ISocialCreator
	/// <summary>
	/// Builds the anonymous social wrapper; a_resetId is passed straight to KIWrapSocial.
	/// </summary>
	public KIWrapSocial Create(bool a_resetId)
	{
		Debug.Log("AnonSocialCreator Create");
		var result = new KIWrapSocial(GetSocialProvider(), new Anon(), a_resetId);
		return result;
	}

	public AuthenProvider GetSocialProvider()
	{
		return AuthenProvider.AP_ANON;
	}
	#endregion
}
