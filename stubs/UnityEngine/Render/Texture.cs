// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture, Cubemap and Sprite (plain; Texture2D keeps a real pixel array).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, DefaultHDR = 9 }

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
		public float mipMapBias;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		byte[] imageBytes;
		public TextureFormat format = TextureFormat.RGBA32;
		public bool mipmap;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			this.mipmap = mipmap;
			Resize(width, height);
		}

		static Texture2D white, black;
		public static Texture2D whiteTexture { get { if (white == null) white = Filled(Color.white); return white; } }
		public static Texture2D blackTexture { get { if (black == null) black = Filled(Color.black); return black; } }
		static Texture2D Filled(Color c)
		{
			Texture2D t = new Texture2D(4, 4);
			for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
			return t;
		}

		public bool Resize(int width, int height)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			pixels = new Color[m_Width * m_Height];
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.format = format;
			mipmap = hasMipMap;
			return Resize(width, height);
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
			// Out-of-range coordinates are always clamped, whatever wrapMode is; Unity clamps or
			// repeats them according to the wrap mode.
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			pixels[y * m_Width + x] = color;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		// Reading the screen is not possible here: the block is left as it is.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

		// The image is not decoded: its bytes are kept and the size is read from a PNG or JPEG header.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			int w, h;
			if (!ReadImageSize(data, out w, out h)) return false;
			imageBytes = (byte[])data.Clone();
			// Resize leaves every pixel as transparent black, so GetPixel returns no image data;
			// Unity fills the pixels from the decoded image.
			Resize(w, h);
			return true;
		}

		static bool ReadImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			// PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			// JPEG: walk the segments to a start-of-frame marker.
			if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte m = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			// Unity loads other data as an 8x8 "unknown image" texture.
			w = h = 8;
			return true;
		}
	}

	public class Cubemap : Texture
	{
		/// <summary>
		/// format and mipmap are not kept; Unity's Cubemap reports both.
		/// </summary>
		public Cubemap(int size, TextureFormat format, bool mipmap) { m_Width = m_Height = size; }
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> temporaries = new List<RenderTexture>();
		bool created;
		public int depth;
		public RenderTextureFormat format = RenderTextureFormat.Default;
		public int antiAliasing = 1;
		public bool useMipMap;
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public bool Create() { created = true; return true; }
		public void Release() { created = false; }

		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			// A new texture is made on every call; Unity reuses a released temporary of the same
			// size and format from its pool when one is available.
			RenderTexture t = new RenderTexture(width, height, depthBuffer, format);
			temporaries.Add(t);
			return t;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null) { temp.Release(); temporaries.Remove(temp); }
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Rect textureRect;
		public Vector2 pivot;
		public float pixelsPerUnit = 100f;

		public Sprite() { }

		public Bounds bounds
		{
			// The centre is always zero here; Unity offsets it by the pivot, so the two agree only
			// for a pivot at the middle of rect.
			get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); }
		}

		// pivot is given as a fraction of rect, kept in pixels as Unity reports it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			s.textureRect = rect;
			s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.pixelsPerUnit = pixelsPerUnit;
			if (texture != null) s.name = texture.name;
			return s;
		}
	}
}
