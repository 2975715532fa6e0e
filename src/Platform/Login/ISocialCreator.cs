using UnityEngine.SocialPlatforms;

namespace Platform.Login
{
	/// <summary>
	/// Pairs one AuthenProvider with a factory for that provider's ISocialPlatform.
	/// </summary>
	public interface ISocialCreator
	{
	  /// <summary>
		/// We map this instance to an AuthenProvider using this for lookup into ActiveSocial.
	  /// </summary>
		AuthenProvider ProviderID { get; }

	  /// <summary>
		/// we create ISocialPlatform's for all supported services, however these are lightweight.
		/// Heavy initialization occurs in ILoginClient.
	  /// </summary>
    /// <returns>ISocialPlatform that can be used with social interface.</returns>	  
		ISocialPlatform Create();
	}
}
