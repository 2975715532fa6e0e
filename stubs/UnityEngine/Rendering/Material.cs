// Stand-in for the Unity engine: Material and Sprite. A material has no shader program here; it keeps
// every property the game sets by name, and reports a property as present once it holds a value.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

		public Material(Material source)
		{
			name = source.name;
			foreach (KeyValuePair<string, object> p in source.m_properties)
				m_properties[p.Key] = p.Value;
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public bool HasProperty(string propertyName) { return m_properties.ContainsKey(propertyName); }

		public void SetColor(string propertyName, Color color) { m_properties[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { m_properties[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 vector) { m_properties[propertyName] = vector; }
		public void SetTexture(string propertyName, Texture texture) { m_properties[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			object v;
			return m_properties.TryGetValue(propertyName, out v) ? v as Texture : null;
		}
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_properties[propertyName + "_ST.offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_properties[propertyName + "_ST.scale"] = scale; }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>A sprite over a rectangle of the texture (nothing is cut out, as nothing is drawn).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, name = texture != null ? texture.name : string.Empty };
		}
	}
}
