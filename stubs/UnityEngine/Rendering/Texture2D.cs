// Stand-in for Unity: Texture2D with real pixels kept in memory (row 0 is the bottom row, as in Unity).
// Get/SetPixel(s)(32) read and write the buffer, Apply is a no-op (there is no GPU copy), mip levels other
// than 0 are box-filtered from level 0 when read. LoadImage decodes PNG/JPEG through StbImageSharp and
// EncodeToPNG/EncodeToJPG encode through StbImageWriteSharp (both flip the rows: images are stored top row
// first). ReadPixels copies from the active RenderTexture (see RenderTexture.active).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public partial class Texture2D : Texture
	{
		TextureFormat _format;
		bool _mipChain;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			_format = textureFormat;
			_mipChain = mipChain;
			Allocate(width, height);
		}

		public TextureFormat format => _format;
		public int mipmapCount => _mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(_width, _height)), 2)) : 1;

		static Texture2D s_white;
		public static Texture2D whiteTexture
		{
			get
			{
				if (s_white != null) return s_white;
				s_white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
				for (int i = 0; i < s_white._pixels.Length; i++) s_white._pixels[i] = new Color32(255, 255, 255, 255);
				return s_white;
			}
		}

		//------------------------- Size

		public bool Reinitialize(int width, int height) => Reinitialize(width, height, _format, _mipChain);

		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			_format = format;
			_mipChain = hasMipMap;
			Allocate(width, height);
			return true;
		}

		//------------------------- Pixels

		public Color GetPixel(int x, int y) => Texel(x, y);

		public Color[] GetPixels(int miplevel = 0)
		{
			Color32[] source = Level(miplevel, out int _, out int _);
			var result = new Color[source.Length];
			for (int i = 0; i < source.Length; i++) result[i] = source[i];
			return result;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
		{
			Color32[] source = Level(miplevel, out int w, out int h);
			CheckBlock(x, y, blockWidth, blockHeight, w, h);
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					result[j * blockWidth + i] = source[(y + j) * w + x + i];
			return result;
		}

		public Color32[] GetPixels32(int miplevel = 0) => (Color32[])Level(miplevel, out int _, out int _).Clone();

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= _width || y >= _height) return;
			_pixels[y * _width + x] = color;
		}

		public void SetPixels(Color[] colors, int miplevel = 0) => SetPixels(0, 0, _width, _height, colors, miplevel);

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
		{
			CheckWrite(x, y, blockWidth, blockHeight, colors?.Length ?? 0, miplevel);
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					_pixels[(y + j) * _width + x + i] = colors[j * blockWidth + i];
		}

		public void SetPixels32(Color32[] colors, int miplevel = 0) => SetPixels32(0, 0, _width, _height, colors, miplevel);

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel = 0)
		{
			CheckWrite(x, y, blockWidth, blockHeight, colors?.Length ?? 0, miplevel);
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, _pixels, (y + j) * _width + x, blockWidth);
		}

		// There is no GPU copy to update: the pixels written are the pixels drawn.
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		void CheckWrite(int x, int y, int blockWidth, int blockHeight, int count, int miplevel)
		{
			if (miplevel != 0) throw new ArgumentException("The Texture2D stand-in writes mip level 0 only.");
			CheckBlock(x, y, blockWidth, blockHeight, _width, _height);
			if (count < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height.");
		}

		static void CheckBlock(int x, int y, int blockWidth, int blockHeight, int w, int h)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + w + " or " + y + " + " + blockHeight + " > " + h + ")");
		}

		// The pixels of a mip level: level 0 is the buffer itself; each further level halves the size (at least 1)
		// and averages the 2x2 block below it.
		Color32[] Level(int miplevel, out int w, out int h)
		{
			if (miplevel < 0 || miplevel >= mipmapCount) throw new ArgumentException("Invalid mip level " + miplevel + ".");
			Color32[] level = _pixels;
			w = _width;
			h = _height;
			for (int m = 0; m < miplevel; m++)
			{
				int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
				var next = new Color32[nw * nh];
				for (int y = 0; y < nh; y++)
					for (int x = 0; x < nw; x++)
					{
						int r = 0, g = 0, b = 0, a = 0, n = 0;
						for (int dy = 0; dy < 2; dy++)
							for (int dx = 0; dx < 2; dx++)
							{
								int sx = Math.Min(w - 1, x * 2 + dx), sy = Math.Min(h - 1, y * 2 + dy);
								Color32 c = level[sy * w + sx];
								r += c.r; g += c.g; b += c.b; a += c.a; n++;
							}
						next[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
					}
				level = next;
				w = nw;
				h = nh;
			}
			return level;
		}

		// Copies the given rectangle of the active RenderTexture into this texture at (destX, destY). With no
		// active RenderTexture there is no screen to read from: the area becomes transparent black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			RenderTexture from = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			if (from != null && (sx < 0 || sy < 0 || sx + w > from.width || sy + h > from.height))
				throw new ArgumentException("Trying to read pixel out of bounds.");
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++)
				{
					int dx = destX + i, dy = destY + j;
					if (dx < 0 || dy < 0 || dx >= _width || dy >= _height) continue;
					_pixels[dy * _width + dx] = from != null && from._pixels != null ? from._pixels[(sy + j) * from._width + sx + i] : default;
				}
		}

		//------------------------- Files

		// Decodes a PNG or JPEG (StbImageSharp) into this texture, resizing it to the image; false if it is no image.
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			if (data == null || data.Length == 0) return false;
			ImageResult image;
			try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (image == null || image.Data == null) return false;
			_format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			Allocate(image.Width, image.Height);
			byte[] d = image.Data;
			for (int y = 0; y < _height; y++)
			{
				int row = (_height - 1 - y) * _width * 4;
				for (int x = 0; x < _width; x++)
				{
					int p = row + x * 4;
					_pixels[y * _width + x] = new Color32(d[p], d[p + 1], d[p + 2], d[p + 3]);
				}
			}
			return true;
		}

		public byte[] EncodeToPNG() => Encode((writer, data, stream) =>
			writer.WritePng(data, _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream));

		public byte[] EncodeToJPG(int quality = 75) => Encode((writer, data, stream) =>
			writer.WriteJpg(data, _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality));

		byte[] Encode(Action<ImageWriter, byte[], Stream> write)
		{
			var data = new byte[_width * _height * 4];
			for (int y = 0; y < _height; y++)
			{
				int row = (_height - 1 - y) * _width * 4;
				for (int x = 0; x < _width; x++)
				{
					Color32 c = _pixels[y * _width + x];
					int p = row + x * 4;
					data[p] = c.r; data[p + 1] = c.g; data[p + 2] = c.b; data[p + 3] = c.a;
				}
			}
			using var stream = new MemoryStream();
			write(new ImageWriter(), data, stream);
			return stream.ToArray();
		}
	}
}
