/*
 * Draws strokes from line segments placed on a 16-by-8 grid across the pixel-adjusted rect, but
 * only when a texture is assigned: a cross, an M-shaped zigzag and an L-shaped corner. Every
 * segment goes through the base class's AddLine with the same weight and the graphic's color.
 */
using UnityEngine;

namespace UnityEngine.UI
{
	public class RawImageXml : RawImageBase
	{
		protected RawImageXml()
			: base()
		{}

		/// <summary>
		/// The mesh is cleared first, so a missing texture or a zero-sized rect leaves it empty.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var texture = mainTexture;
			vh.Clear();

			if (texture != null)
			{
				var r = GetPixelAdjustedRect();
				if (r.width == 0f || r.height == 0f)
					return;

				// Points are fractions of the rect, with x in sixteenths of the width and y in
				// eighths of the height, so the top at 7/8 leaves the upper eighth empty; in a
				// 160x80 rect at the origin, (4/16, 7/8) lands at (40, 70).
				var l0p0	= new Vector2(r.min.x + r.width * (0f/16f), r.min.y + r.height * (0f/8f));
				var l0p1	= new Vector2(r.min.x + r.width * (4f/16f), r.min.y + r.height * (7f/8f));
				var l1p0	= new Vector2(r.min.x + r.width * (0f/16f), r.min.y + r.height * (7f/8f));
				var l1p1	= new Vector2(r.min.x + r.width * (4f/16f), r.min.y + r.height * (0f/8f));
				var weight	= 1.5f;

				AddLine(vh, l0p0, l0p1, weight, color, r);
				AddLine(vh, l1p0, l1p1, weight, color, r);

				// This zigzag rises at column 6, dips to mid-height at column 8, rises again at 10
				// and drops to the bottom.
				var l2p0	= new Vector2(r.min.x + r.width * (6f/16f), r.min.y + r.height * (0f/8f));
				var l2p1	= new Vector2(r.min.x + r.width * (6f/16f), r.min.y + r.height * (7f/8f));
				var l2p2	= new Vector2(r.min.x + r.width * (8f/16f), r.min.y + r.height * (4f/8f));
				var l2p3	= new Vector2(r.min.x + r.width * (10f/16f), r.min.y + r.height * (7f/8f));
				var l2p4	= new Vector2(r.min.x + r.width * (10f/16f), r.min.y + r.height * (0f/8f));

				AddLine(vh, l2p0, l2p1, weight, color, r);
				AddLine(vh, l2p1, l2p2, weight, color, r);
				AddLine(vh, l2p2, l2p3, weight, color, r);
				AddLine(vh, l2p3, l2p4, weight, color, r);

				// This stroke goes down column 12, then runs along the bottom to the right edge.
				var l3p0	= new Vector2(r.min.x + r.width * (12f/16f), r.min.y + r.height * (7f/8f));
				var l3p1	= new Vector2(r.min.x + r.width * (12f/16f), r.min.y + r.height * (0f/8f));
				var l3p2	= new Vector2(r.min.x + r.width * (16f/16f), r.min.y + r.height * (0f/8f));

				AddLine(vh, l3p0, l3p1, weight, color, r);
				AddLine(vh, l3p1, l3p2, weight, color, r);
			}
		}
	}
}
