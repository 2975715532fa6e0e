// Stand-in for the Unity engine: the render-texture query of SystemInfo (a partial of the core's
// SystemInfo). The desktop stand-in has no render textures, as SystemInfo.supportsRenderTextures says.
namespace UnityEngine
{
	public static partial class SystemInfo
	{
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
		{
			return supportsRenderTextures;
		}
	}
}
