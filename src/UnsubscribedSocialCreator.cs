using UnityEngine;

/// <summary>
/// Use this class to create a login request for Unsubscribed players. This will set us up a local user profile on the anonymous platform so we can log in as an unsubscribed player.
/// </summary>
public class UnsubscribedSocialCreator : LoginClient.ISocialCreator
{ 	
	#region Local Methods
	public UnsubscribedSocialCreator()
	{
	}
	#endregion

	#region LoginClient.ISocialCreator
	/// <summary>
	/// Uses the same Anon platform as anonymous play; only the provider value AP_UNSUBSCRIBED
	/// differs.
	/// </summary>
	public KIWrapSocial Create(bool a_resetId)
	{
		Debug.Log("UnsubscribedSocialCreator Create");
		var result = new KIWrapSocial(GetSocialProvider(), new Anon(), a_resetId);
		return result;
	}

	public AuthenProvider GetSocialProvider()
	{
		return AuthenProvider.AP_UNSUBSCRIBED;
	}
	#endregion
}
