// Stand-in for Unity: Graphics. Blit copies a texture's pixels into a RenderTexture (scaled to its size, point
// or bilinear by the source's filterMode; a material's shader cannot run here, so it is ignored). CopyTexture
// copies pixels between textures of the same size.
using System;

namespace UnityEngine
{
	public static partial class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);

		// Into the active RenderTexture (with none active, Unity draws to the screen: nothing to keep here).
		public static void Blit(Texture source, Material mat) => Blit(source, RenderTexture.active, mat);

		/// <summary>
		/// Leaves RenderTexture.active unchanged, unlike Unity, where dest becomes the active
		/// render target after a Blit.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			if (dest is null)
			{
				if (RenderTexture.active is null) return;
				dest = RenderTexture.active;
			}
			dest.Create();
			int w = dest._width, h = dest._height;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					dest._pixels[y * w + x] = source is null ? default(Color32) : (Color32)source.Sample((x + 0.5f) / w, (y + 0.5f) / h);
		}

		public static void CopyTexture(Texture src, Texture dst)
		{
			if (src._width != dst._width || src._height != dst._height)
				throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes.");
			if (dst is RenderTexture rt) rt.Create();
			Array.Copy(src._pixels ?? new Color32[src._width * src._height], dst._pixels, dst._pixels.Length);
		}
	}
}
