// Stand-in for the Unity engine: the renderer components. Nothing is drawn; each keeps what the game
// sets (enabled, materials, shadows, widths) so it can be read back.
namespace UnityEngine.Rendering
{
	/// <summary>
	/// This stub defines only Off and On; Unity also has TwoSided and ShadowsOnly.
	/// </summary>
	public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		bool m_instanced;

		public bool enabled { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		/// <summary>
		/// A zero-size box at the transform's position, unlike Unity, which bounds the rendered
		/// geometry in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { m_materials = new[] { value }; m_instanced = false; }
		}

		/// <summary>The first material; reading it gives this renderer its own copies of its materials, as the engine does.</summary>
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { m_materials = new[] { value }; m_instanced = true; }
		}

		public Material[] materials
		{
			get { Instance(); return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = true; }
		}

		void Instance()
		{
			if (m_instanced)
				return;
			for (int i = 0; i < m_materials.Length; i++)
				if (m_materials[i] != null)
					m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
			m_instanced = true;
		}
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
	}

	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public partial class LineRenderer : Renderer
	{
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}

	public partial class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public partial class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			// Gives the shared mesh itself, unlike Unity, which first duplicates it.
			get { return sharedMesh ?? (sharedMesh = new Mesh()); }
			set { sharedMesh = value; }
		}
	}

	public partial class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
	}
}
