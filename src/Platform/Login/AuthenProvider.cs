/*
 * Lists the authentication providers, each tagged with a ProviderKind priority and a Description
 * string; some of those strings differ from the member names, for example AP_GOOGLE_PLAY is
 * described as GOOGLE. AP_UNSUPPORTED is -1, so AP_ANON becomes 0 and the later members count up
 * to AP_STEAM at 6, and inserting a member shifts every value after it.
 */
using System.ComponentModel;
using Platform.Logging;

namespace Platform.Login
{
  // defines our current authentication providers
  public enum AuthenProvider
  {
    [AuthPriority(ProviderKind.UnknownProvider)]
    [Description("UNSUPPORTED")]
    AP_UNSUPPORTED = -1,

    /// <summary>
    /// AP_ANON is the only member that has AutoSignIn but no ConcreteAuthenticator.
    /// </summary>
    [AuthPriority(ProviderKind.NoProvider)]
    [AutoSignIn]
    [Description("ANONYMOUS")]
    AP_ANON,
    
    [ConcreteAuthenticator]
    [AuthPriority(ProviderKind.PreferredProvider)]
    [Description("SELNODEX")]
    AP_SELNODEX,
    
    [ConcreteAuthenticator]
    [AuthPriority(ProviderKind.PrimaryProvider)]
    [AutoSignIn]
    [Description("GOOGLE")]
    AP_GOOGLE_PLAY,

    [ConcreteAuthenticator]
    [AuthPriority(ProviderKind.PrimaryProvider)]
    [AutoSignIn]
    [Description("APPLE_GAME_CENTER")]
    AP_GAME_CENTER,
    
    [ConcreteAuthenticator]
    [AuthPriority(ProviderKind.SecondaryProvider)]
    [Description("FACEBOOK")]
    AP_FACEBOOK,

    [ConcreteAuthenticator]
    [AuthPriority(ProviderKind.SecondaryProvider)]
    [Description("UNSUBSCRIBED")]
    AP_UNSUBSCRIBED,

    [ConcreteAuthenticator]
    [AuthPriority(ProviderKind.PrimaryProvider)]
    [Description("STEAM")]
    AP_STEAM,
  }
}
