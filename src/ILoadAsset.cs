/// <summary>
/// Loads an asset by its path; the asset factory is the game's loader.
/// </summary>
public interface ILoadAsset
{
	T LoadAsset<T>(AssetPath a_assetPath) where T : UnityEngine.Object;
}
