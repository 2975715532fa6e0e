/*
 * Gives the asset root folder, "Resources/" without bundles and "Bundles/" with them; it is
 * resolved on first use and cached afterwards, so later changes to BundlesEnabled are not seen.
 */
using System.Runtime.CompilerServices;

public static class SerializedAssetConstants {
	private static string sm_sAssetsDirectory;
	[MethodImplAttribute(MethodImplOptions.InternalCall)]
	public static extern string GetAssetsDirectory();
	// Directory for all assets
	public static string AssetFolder { get {
			if(string.IsNullOrEmpty(sm_sAssetsDirectory)) {
				sm_sAssetsDirectory = ! AssetFactory.Instance().BundlesEnabled ? "Resources/" : "Bundles/";
			}
			return sm_sAssetsDirectory;
		}
	}
}
