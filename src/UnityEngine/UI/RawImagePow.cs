using System.Collections.Generic;
using Zalnonex.Platform.Utilities;

namespace UnityEngine.UI
{
	/// <summary>
	/// Raw image pow.
	/// </summary>
	public class RawImagePow : RawImageBase
	{

		#region Constructors

		protected RawImagePow()
		{
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Paint the specified RawImageBase mesh.
		/// </summary>
		protected override void OnPopulateMesh (VertexHelper vh)
		{
			var tex = mainTexture;

			vh.Clear();

			if (tex)
			{
				var r5 = GetPixelAdjustedRect();

				if (r5.width == 0 || r5.height == 0)
				{
					return;
				}

				#region 'rectangle'

				// Making the central anchor point for the shape
				var vertices = MakePowPoints(r5.center.x, r5.center.y, r5.width, r5.height);

				var count = 0;
				// Vertex 0 is the centre. Every spike's fan triangle below refers back to it.
				AddVertex(vh, r5.center, color, r5);
				count += 1;

				// The loop for generating each triangular spike of the shape
				for (var i = 0; i < vertices.Count - 2; i = i + 2)
				{
					var center = vertices[i];
					var position1 = vertices[i + 1];
					var position2 = vertices[i + 2];

					AddVertex(vh,  center, color, r5);
					AddVertex(vh,  position1, color, r5);
					AddVertex(vh,  position2, color, r5);

					vh.AddTriangle (count, count + 1, count + 2);
					vh.AddTriangle (0, count, count + 2);

					count += 3;
				}
				#endregion
			}
		}

		/// <summary>
		/// Makes the pow points
		/// </summary>
		private List<Vector2> MakePowPoints(float centerX, float centerY, float widthToUse, float heightToUse)
		{
			// The points for this raw image are pushed into a points list
			var points = new List<Vector2>();
			
			// The starting dimensions for the rectangle
			const int xAdd = 4;
			const int yAdd = 4;
			// The rect is grown by 4 on each side. Dividing by sqrt 2 makes the ellipse pass
			// through the corners of that grown rect. For example, 100x60 gives radii of about
			// 76.4 and 48.1.
			var maxX = widthToUse + xAdd * 2;
			var maxY = heightToUse + yAdd * 2;

			// Radii of the ellipse around the current rectangle
			var xRadius = maxX / Mathf.Sqrt(2);
			var yRadius = maxY / Mathf.Sqrt(2);
			var segments = ImageUtilities.NumberOfSegmentsForSmoothEllipse(xRadius, yRadius, false, false);
			var increment = 2 * Mathf.PI / segments;
			var angle = 0f;
			// Spike height is a quarter of the smaller radius, capped at 20. The radius 48.1 gives
			// 12.
			var decimateFactor = Mathf.Min(20f, Mathf.Min(xRadius, yRadius) / 4f);
			
			// The points are organized in pairs: a point on the ellipse followed by a spike tip
			for (var i = 0; i < segments + 1; i++)
			{
				points.Add(new Vector2( centerX + xRadius * Mathf.Cos(angle + increment * 0.5f), centerY + yRadius * Mathf.Sin(angle + increment * 0.5f) ));
				points.Add(new Vector2( centerX + (xRadius + decimateFactor) * Mathf.Cos(angle + increment), centerY + (yRadius + decimateFactor) * Mathf.Sin(angle + increment) ));
				angle += increment;
			}
			
			return points;
		}
		
		#endregion
	}
}
