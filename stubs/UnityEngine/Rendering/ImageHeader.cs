// Stand-in for the Unity engine: reads the size of a PNG or JPEG image and writes pixels as a PNG,
// for Texture2D.LoadImage and EncodeToPNG (not part of Unity's API).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	internal static class ImageHeader
	{
		static readonly byte[] s_pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		internal static bool IsPng(byte[] d)
		{
			if (d == null || d.Length < 24)
				return false;
			for (int i = 0; i < 8; i++)
				if (d[i] != s_pngSignature[i])
					return false;
			return true;
		}

		internal static bool TryReadSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (IsPng(d))
			{
				// IHDR is the first chunk: width and height are big-endian at 16 and 20.
				width = BigEndian(d, 16, 4);
				height = BigEndian(d, 20, 4);
				return width > 0 && height > 0;
			}
			if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
				return false;
			// JPEG: walk the segments to the first start-of-frame marker (C0..CF but C4, C8, CC).
			int p = 2;
			while (p + 9 < d.Length)
			{
				if (d[p] != 0xFF)
					return false;
				byte marker = d[p + 1];
				if (marker == 0xFF)
				{
					p++;
					continue;
				}
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = BigEndian(d, p + 5, 2);
					width = BigEndian(d, p + 7, 2);
					return width > 0 && height > 0;
				}
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
				{
					p += 2;
					continue;
				}
				p += 2 + BigEndian(d, p + 2, 2);
			}
			return false;
		}

		static int BigEndian(byte[] d, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
				v = (v << 8) | d[at + i];
			return v;
		}

		/// <summary>An 8-bit RGBA PNG of the pixels (rows bottom-up, as Unity keeps them).</summary>
		internal static byte[] EncodePng(int width, int height, Color[] pixels)
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color c = pixels[y * width + x];
					raw.WriteByte(ToByte(c.r));
					raw.WriteByte(ToByte(c.g));
					raw.WriteByte(ToByte(c.b));
					raw.WriteByte(ToByte(c.a));
				}
			}
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			var png = new MemoryStream();
			png.Write(s_pngSignature, 0, 8);
			byte[] ihdr = new byte[13];
			PutBigEndian(ihdr, 0, width);
			PutBigEndian(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte ToByte(float f)
		{
			return (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		}

		static void PutBigEndian(byte[] d, int at, int v)
		{
			d[at] = (byte)(v >> 24);
			d[at + 1] = (byte)(v >> 16);
			d[at + 2] = (byte)(v >> 8);
			d[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			PutBigEndian(head, 0, data.Length);
			for (int i = 0; i < 4; i++)
				head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8; i++)
				crc = Crc(crc, head[i]);
			foreach (byte b in data)
				crc = Crc(crc, b);
			byte[] tail = new byte[4];
			PutBigEndian(tail, 0, (int)~crc);
			s.Write(tail, 0, 4);
		}

		internal static uint Crc(uint crc, byte b)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			return crc;
		}
	}
}
