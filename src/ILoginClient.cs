/*
 * Declares the authentication providers, each tagged with a Description text, and the interface a
 * login client exposes for opening, logging in and off, reading identifiers and requesting server
 * time.
 */
using System;
using System.ComponentModel;

public enum AuthenProvider
{
	/// <summary>
	/// Starting at -1 makes AP_ANON equal 0, and each later member counts up by one, so
	/// AP_UNSUBSCRIBED is 4.
	/// </summary>
	[Description("UNSUPPORTED")]
	AP_UNSUPPORTED = -1,
	[Description("ANONYMOUS")]
	AP_ANON,
	[Description("SELNODEX")]
	AP_SELNODEX,
	/// <summary>
	/// The Description text here is shorter than the member name.
	/// </summary>
	[Description("GOOGLE")]
	AP_GOOGLE_PLAY,
	[Description("FACEBOOK")]
	AP_FACEBOOK,
	[Description("UNSUBSCRIBED")]
	AP_UNSUBSCRIBED
}

public interface ILoginClient
{
	bool Open(bool a_bAutoLogin = true);

	bool Close();

	bool CanLogin(AuthenProvider a_eProvider);

	void Login(AuthenProvider a_eAuthenProvider, bool a_bForceLogin = false, bool a_bResetId = false);

	bool IsLoggedIn();

	void Logoff(bool a_useUnsubscribed, bool a_resetId, bool a_usePreviousIDs);

	AuthenProvider GetAuthenProvider();

	LoginResult GetLoginState();

	string GetCID();

	string GetPID();

	void RegisterPushToken(string a_sPushToken, bool a_unregister);

	DateTime GetLastServerTime();

	void RequestServerTime(OnServerTime a_dOnServerTime);
}
