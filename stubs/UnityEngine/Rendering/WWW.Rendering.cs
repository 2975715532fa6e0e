// Stand-in for the Unity engine: the textures a WWW download gives, made from its bytes.
namespace UnityEngine
{
	public partial class WWW
	{
		/// <summary>A texture of the downloaded image (2x2 when the data is not an image, as in the engine).</summary>
		public Texture2D texture { get { return MakeTexture(false); } }

		public Texture2D textureNonReadable { get { return MakeTexture(true); } }

		Texture2D MakeTexture(bool markNonReadable)
		{
			Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			tex.LoadImage(bytes, markNonReadable);
			return tex;
		}
	}
}
