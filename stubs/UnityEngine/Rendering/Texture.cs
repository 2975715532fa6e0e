// Stand-in for the Unity engine: textures. Nothing is drawn; a texture keeps its size, its pixels and,
// after LoadImage, the bytes of the image it was given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public enum RenderTextureFormat { ARGB32 = 0, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7 }

	public enum FilterMode { Point = 0, Bilinear = 1 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public partial class Texture : Object
	{
		internal int m_width, m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public partial class Texture2D : Texture
	{
		Color[] m_pixels;
		byte[] m_imageBytes;
		bool m_readable = true;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = width;
			m_height = height;
			m_pixels = new Color[width * height];
		}

		public void SetPixels(Color[] colors)
		{
			CheckReadable();
			if (colors == null || colors.Length != m_pixels.Length)
				throw new ArgumentException("SetPixels: the array must hold width * height colors");
			colors.CopyTo(m_pixels, 0);
			m_imageBytes = null;
		}

		/// <summary>Reads from RenderTexture.active; the stand-in draws nothing, so the rectangle reads as clear pixels.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			CheckReadable();
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int px = destX + x, py = destY + y;
					if (px >= 0 && py >= 0 && px < m_width && py < m_height)
						m_pixels[py * m_width + px] = Color.clear;
				}
			m_imageBytes = null;
		}

		public void Apply() { Apply(true, false); }

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			if (makeNoLongerReadable)
				m_readable = false;
		}

		/// <summary>Keeps the image's bytes and takes its size from the PNG or JPEG header; false when the data is neither.</summary>
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			if (!ImageHeader.TryReadSize(data, out w, out h))
				return false;
			m_width = w;
			m_height = h;
			m_pixels = new Color[w * h];
			m_imageBytes = (byte[])data.Clone();
			m_readable = !markNonReadable;
			return true;
		}

		/// <summary>The PNG image given to LoadImage, or else the pixels encoded as a PNG.</summary>
		public byte[] EncodeToPNG()
		{
			CheckReadable();
			if (m_imageBytes != null && ImageHeader.IsPng(m_imageBytes))
				return (byte[])m_imageBytes.Clone();
			return ImageHeader.EncodePng(m_width, m_height, m_pixels);
		}

		void CheckReadable()
		{
			if (!m_readable)
				throw new InvalidOperationException("Texture '" + name + "' is not readable");
		}
	}

	public partial class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_free = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			m_depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		int m_depth;
		public RenderTextureFormat format { get; set; }

		public bool Create() { return true; }

		public void Release() { }

		public void DiscardContents() { }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }

		/// <summary>A released temporary texture of the same size and format is handed out again.</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			RenderTexture rt = s_free.Find(t => t && t.width == width && t.height == height && t.m_depth == depthBuffer && t.format == format);
			if (rt != null)
			{
				s_free.Remove(rt);
				return rt;
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp && !s_free.Contains(temp))
				s_free.Add(temp);
		}
	}
}
