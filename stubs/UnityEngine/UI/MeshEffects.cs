// Stand-in for the Unity engine: the UI mesh types (UIVertex, VertexHelper, IMeshModifier) and the
// effects the game sets (Shadow, Mask). No mesh is built; a helper holds only the vertices it is given.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector2 uv1;
	}
}

namespace UnityEngine.UI
{
	public partial class VertexHelper
	{
		readonly List<UIVertex> m_vertices = new List<UIVertex>();
		readonly List<int> m_indices = new List<int>();

		public int currentVertCount { get { return m_vertices.Count; } }

		public void Clear()
		{
			m_vertices.Clear();
			m_indices.Clear();
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_vertices[i]; }

		/// <summary>The vertices of the triangles, three a triangle.</summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in m_indices)
				stream.Add(m_vertices[i]);
		}

		/// <summary>Adds the vertices of the triangles, three a triangle.</summary>
		public void AddUIVertexTriangleStream(List<UIVertex> stream)
		{
			foreach (UIVertex vertex in stream)
			{
				m_indices.Add(m_vertices.Count);
				m_vertices.Add(vertex);
			}
		}
	}

	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public partial class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
	}

	public partial class Mask : UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
	}
}
