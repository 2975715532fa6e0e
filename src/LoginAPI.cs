using UnityEngine;

/// <summary>
/// Outcome of a login attempt; values are listed by name, so new values belong at the end.
/// </summary>
public enum LoginResult
{
	LR_OK ,				//login completed successfully
	LR_NETWORK_UNAVAILABLE,	//network unreachable or service didn't respond
	LR_CONNECTING,			//a login is already in progress
	LR_BANNED,				//the user is banned
	LR_DISABLED,			//the user is disabled
	LR_QUARANTINED,			//the user is quarantined (temporarily banned)
	LR_FAIL,				//login failed, usually wrong password
	LR_CANCELED,			//user canceled login
	LR_INTERNAL_ERROR, 		//the service responded with an unrecognized result or any other unexpected result
	LR_UNKNOWN_ERROR, 		//general purpose error
	LR_INVALID_CID,			//invalid game mode for connect
	LR_CLIENT_OUT_OF_DATE,	//client is out of date, user must update
	LR_DATA_OUT_OF_DATE,	// content is out of date, user must update
}

/// <summary>
/// Callback signatures for login results, transaction tokens and server time replies.
/// </summary>
public delegate void OnLoginHandler( LoginDetails a_details);
public delegate void OnTransactionToken(string a_sToken);
public delegate void OnServerTime(ServerTimeArgs a_serverTime);
