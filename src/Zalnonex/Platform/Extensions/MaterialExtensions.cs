using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// Makes the materials of the program's effects (edge fade, glow, LineWorks) with their properties set.
	/// </summary>
	public static class MaterialExtensions
	{
		/// <summary>
		/// Fades the edges of a picture outside a rectangle mask (_rectMaskX/Y/Width/Height); _mode picks the effect.
		/// </summary>
		public static Material MakeEdgeFade()
		{
			Material material = new Material(Shader.Find("Zalnonex/EdgeFade"));
			material.SetInt("_mode", 0);
			material.SetFloat("_rectMaskX", 0f);
			material.SetFloat("_rectMaskY", 0f);
			material.SetFloat("_rectMaskWidth", 0f);
			material.SetFloat("_rectMaskHeight", 0f);
			return material;
		}

		/// <summary>
		/// A glow of the colour around the shape, size pixels wide; knockout leaves only the glow, outer keeps it outside the shape.
		/// </summary>
		public static Material MakeGlow(this Color color, float size, bool knockout, bool outer)
		{
			Material material = new Material(Shader.Find("Zalnonex/Glow"));
			material.SetColor("_GlowColor", color);
			material.SetFloat("_GlowSize", size);
			material.SetInt("_Knockout", knockout ? 1 : 0);
			material.SetInt("_Outer", outer ? 1 : 0);
			return material;
		}

		/// <summary>
		/// The material LineWorks canvases draw their shapes with.
		/// </summary>
		public static Material MakeLineworks()
		{
			return new Material(Shader.Find("LineWorks/Standard"));
		}
	}
}
