// Stand-in for the Unity engine: Camera (a perspective camera of 60 degrees whose projection math is
// real; Render draws nothing), Graphics and GL.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		float m_aspect = -1f;

		const float FieldOfView = 60f, NearClipPlane = 0.3f;

		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }

		/// <summary>Width over height of the target (the screen when there is none) unless set.</summary>
		public float aspect
		{
			get
			{
				if (m_aspect > 0f)
					return m_aspect;
				return targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
			}
			set { m_aspect = value; }
		}

		float pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>The enabled cameras of the active objects.</summary>
		public static Camera[] allCameras
		{
			get
			{
				var cameras = new List<Camera>();
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled)
						cameras.Add(c);
				return cameras.ToArray();
			}
		}

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
					if (c.gameObject.tag == "MainCamera")
						return c;
				return null;
			}
		}

		public void Render()
		{
		}

		/// <summary>The point of the screen (pixels) at position.z units in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float tan = (float)System.Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
			float nx = 2f * position.x / pixelWidth - 1f;
			float ny = 2f * position.y / pixelHeight - 1f;
			Vector3 local = new Vector3(nx * tan * aspect * position.z, ny * tan * position.z, position.z);
			return transform.position + transform.rotation * local;
		}

		/// <summary>The ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
			return new Ray(near, near - transform.position);
		}
	}

	public static partial class Graphics
	{
		/// <summary>No pixels are drawn; the material is given the source as its main texture, as the engine does.</summary>
		public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			if (mat != null && source != null)
				mat.mainTexture = source;
		}
	}

	public static partial class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
