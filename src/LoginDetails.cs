/*
 * Holds the outcome of a login as values set once in the constructor. With no arguments it
 * describes a successful anonymous login with no pending data and null CID and PID.
 */
using Platform;


public class LoginDetails
{
	public LoginDetails(AuthenProvider a_provider = AuthenProvider.AP_ANON,
	                    LoginResult a_result = LoginResult.LR_OK,
	                    string a_cid = null,
	                    string a_pid = null,
	                    bool a_pendingData = false)
	{
		Provider = a_provider;
		PendingData = a_pendingData;
		Result = a_result;
		CID = a_cid;
		PID = a_pid;
	}

	public AuthenProvider Provider {
		get;
		private set;
	}

	public bool PendingData {
		get;
		private set;
	}

	public LoginResult Result {
		get;
		private set;
	}
	// used incase login result returned not logged in
	public string CID {
		get;
		private set;
	}

	public string PID {
		get;
		private set;
	}
}
