using UnityEngine;

public partial class OBMELIO
{
	public partial class Request
	{
		/// <summary>The answer read as an image; null when no answer came.</summary>
		public Texture2D texture
		{
			get { return m_www != null ? m_www.texture : null; }
		}

		public Texture2D textureNonReadable
		{
			get { return m_www != null ? m_www.textureNonReadable : null; }
		}
	}
}
