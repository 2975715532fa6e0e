namespace Platform.Login
{
  // enum detailing the possible results from a login
  public enum LoginResult
  {
    // login was successful
    LR_OK,
     
    // No network connection
    LR_NETWORK_UNAVAILABLE,
    
    // login is currently in progress
    LR_CONNECTING,
    
    // user has been banned, NOT the IP address
    LR_BANNED,
    
    // our client ID has been disabled
    LR_DISABLED_CID,
    
    // this profile has been quarantined
    LR_QUARANTINED,
    
    // login failed for unspecified reasons
    LR_FAIL,
    
    // login was canceled
    LR_CANCELED,
    
    // login failed due to an internal error
    LR_INTERNAL_ERROR,
    
    // login failed due to an unknown error
    LR_UNKNOWN_ERROR,
    
    // login failed due to an invalid cid
    LR_INVALID_CID,
    
    // the client is out of date
    LR_CLIENT_OUT_OF_DATE,
    
    // the data is out of date
    LR_DATA_OUT_OF_DATE,
    
    // the authenticator is already in use by some other profile
    LR_AUTHENTICATOR_IN_USE,
    
    // the profile is disabled
    LR_DISABLED_PROFILE,
  };
}
