namespace Platform.Patch
{
  /// <summary>
  /// The type of an asset.
  /// </summary>
  public enum AssetType
  {
    /// <summary>
    /// An AssetBundle.
    /// </summary>
    AssetBundle,

    /// <summary>
    /// An AudioClip.
    /// </summary>
    AudioClip,

    /// <summary>
    /// A Text file.
    /// </summary>
    Text,

    /// <summary>
    /// A Texture.
    /// </summary>
    Texture,
  }
}
