using System;

namespace Platform.Login
{
  // Interface defining a login client
  public interface ILoginClient
  {
    // Called when a provider has logged in, will pass on the login result and the provider that
    // completed the login
    event Action<LoginDetails> OnLogin;
    
    // return if the login client is logged in
    bool IsLoggedIn();

    // return true if the given login provider has been logged in
    bool IsLoggedIn(AuthenProvider a_providerID);

    // Open the login interface
    void Open(bool a_autoLogin = true);
    
    // indicate that we want to register a token for push notifications
    void RegisterPushToken(string a_token);
    
    // indicate that we want to unregister our token for push notifications
    void UnregisterPushToken();
  }
}
