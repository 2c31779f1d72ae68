// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Cubemap and Sprite (Unity engine API): sizes and CPU-side pixels kept, PNG encoded for real, nothing drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D holds one Color per pixel in a row-major array, starting from the bottom row.
	/// Pixel writes outside the texture are dropped, and EncodeToPNG builds its chunks and their
	/// CRCs by hand over zlib data.
	/// </summary>
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		private Color[] _pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format and mipChain arguments are ignored: storage is always one float Color per
		/// pixel, with no mip levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			base.width = width; base.height = height; _pixels = new Color[width * height];
		}

		private void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
		/// <summary>
		/// Unity rejects an array smaller than the texture, while this stub copies only as many
		/// pixels as both arrays hold.
		/// </summary>
		public void SetPixels(Color[] colors) { Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length)); }
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public bool Resize(int width, int height) { base.width = width; base.height = height; _pixels = new Color[width * height]; return true; }
		public void Apply() { }

		/// <summary>Copies from the active render texture, which holds no drawn pixels here: the block reads as clear (black, transparent).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
		}

		/// <summary>Real PNG (8-bit RGBA, rows top-down as PNG wants, Unity's rows being bottom-up).</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = _pixels[y * width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var ihdr = new byte[13];
			WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
			ihdr[8] = 8; ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			WriteBE(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8); s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
			foreach (var b in data) crc = Crc(crc, b);
			var tail = new byte[4]; WriteBE(tail, 0, crc ^ 0xFFFFFFFF); s.Write(tail, 0, 4);
		}

		private static uint Crc(uint crc, byte b)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			return crc;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			base.width = width; base.height = height; this.depth = depth; this.format = format;
		}

		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public void Release() { }

		/// <summary>
		/// Unlike Unity, which reuses pooled textures, this always makes a new one, and
		/// ReleaseTemporary pools nothing.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
	}

	public sealed class Cubemap : Texture { }

	public sealed class Sprite : Object
	{

	}
}
