namespace Platform.Login
{
  // enum to distinguish our providers
  public enum ProviderKind : byte
  {
    // master provider
    PreferredProvider,
	  
    // main providers
    PrimaryProvider,
	  
    // secondary providers
    SecondaryProvider,
	  
    // lowest priority
    NoProvider,
	  
    // unknown
    UnknownProvider
  };
}
