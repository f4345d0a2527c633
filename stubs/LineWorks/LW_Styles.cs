// Stand-in for the LineWorks vector library (not its code): the styles, kept as data. A fill paints the
// inside of a shape in a colour or a linear gradient (start and end in the shape's bounding box, 0..1, y up);
// a stroke paints a band of globalWidth along the outline, centred on it or inside it.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	public abstract class LW_Style : ScriptableObject
	{
		public Color color { get; set; } = Color.white;
		public float opacity { get; set; } = 1f;
		public UvMode uvMode { get; set; }
	}

	public struct LW_ColorStop
	{
		internal Color color;
		internal float percentage;

		public LW_ColorStop(Color color, float percentage)
		{
			this.color = color;
			this.percentage = percentage;
		}
	}

	public class LW_Fill : LW_Style
	{
		public FillRule fillRule { get; set; }
		public PaintMode paintMode { get; set; }
		public List<LW_ColorStop> gradientColors { get; set; } = new List<LW_ColorStop>();
		public Vector2 gradientStart { get; set; }
		public Vector2 gradientEnd { get; set; } = new Vector2(1f, 0f);

		public static LW_Fill Create() => CreateInstance<LW_Fill>();

		public static LW_Fill Create(Color color)
		{
			LW_Fill fill = Create();
			fill.color = color;
			return fill;
		}

		// The paint at a point of the bounding box (0..1 on both axes).
		internal Color ColorAt(Vector2 uv)
		{
			Color c = color;
			if (paintMode == PaintMode.LinearGradient && gradientColors.Count > 0)
			{
				Vector2 axis = gradientEnd - gradientStart;
				float t = axis.sqrMagnitude > 0f ? Vector2.Dot(uv - gradientStart, axis) / axis.sqrMagnitude : 0f;
				c = gradientColors[0].color;
				for (int i = 0; i < gradientColors.Count; i++)
				{
					LW_ColorStop stop = gradientColors[i];
					if (t <= stop.percentage)
					{
						if (i > 0)
						{
							LW_ColorStop prev = gradientColors[i - 1];
							float span = stop.percentage - prev.percentage;
							c = Color.Lerp(prev.color, stop.color, span > 0f ? (t - prev.percentage) / span : 1f);
						}
						else c = stop.color;
						break;
					}
					c = stop.color;
				}
			}
			c.a *= opacity;
			return c;
		}
	}

	public class LW_Stroke : LW_Style
	{
		public float globalWidth { get; set; } = 1f;
		public Justification justification { get; set; }
		public Linejoin linejoin { get; set; }

		public static LW_Stroke Create(Color color, float width)
		{
			var stroke = CreateInstance<LW_Stroke>();
			stroke.color = color;
			stroke.globalWidth = width;
			return stroke;
		}
	}
}
