// Stand-in for Unity: Texture, the base of Texture2D and RenderTexture. It holds a real pixel buffer (Color32,
// row 0 is the BOTTOM row, as in Unity) and the sampling settings; Graphics, Texture2D and RenderTexture read
// and write that buffer. Also the texture enums with the values the program uses.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, BGRA32 = 14,
		RHalf = 15, RFloat = 18, RGBAHalf, RGBAFloat, RGHalf, RGFloat, RG16 = 62, R8 = 63, RG32 = 72,
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0, Depth = 1, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
		ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
		R8 = 16, ARGBInt = 17, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24,
		RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27, R16 = 28,
	}

	public enum RenderTextureReadWrite { Default = 0 }
	public enum FilterMode { Point = 0, Bilinear = 1 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public partial class Texture : Object
	{
		internal int _width, _height;
		internal Color32[] _pixels;

		public int width => _width;
		public int height => _height;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		/// <summary>
		/// Only stored here; Sample ignores it, while Unity uses it to bias mipmap selection.
		/// </summary>
		public float mipMapBias { get; set; }

		// The pixel buffer of the given size, every pixel transparent black.
		internal void Allocate(int w, int h)
		{
			if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must not be negative.");
			_width = w;
			_height = h;
			_pixels = new Color32[w * h];
		}

		// The pixel at integer coordinates, honouring the wrap mode outside the texture.
		internal Color32 Texel(int x, int y)
		{
			if (_pixels == null || _width == 0 || _height == 0) return default;
			x = Wrap(x, _width);
			y = Wrap(y, _height);
			return _pixels[y * _width + x];
		}

		int Wrap(int v, int size)
		{
			if (v >= 0 && v < size) return v;
			switch (wrapMode)
			{
				case TextureWrapMode.Repeat: return ((v % size) + size) % size;
				default: return v < 0 ? 0 : size - 1;
			}
		}

		// The colour at normalized coordinates u, v (0..1 across the texture), point or bilinear by filterMode.
		internal Color Sample(float u, float v)
		{
			if (_pixels == null || _width == 0 || _height == 0) return Color.clear;
			float fx = u * _width - 0.5f, fy = v * _height - 0.5f;
			if (filterMode == FilterMode.Point) return Texel((int)Math.Floor(fx + 0.5f), (int)Math.Floor(fy + 0.5f));
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color bottom = Color.Lerp(Texel(x0, y0), Texel(x0 + 1, y0), tx);
			Color top = Color.Lerp(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}

		internal override void DestroyNow()
		{
			base.DestroyNow();
			_pixels = null;
		}
	}
}
