// Stand-in for the LineWorks vector library (not its code): the shapes, kept as data. Every shape is an
// outline of LW_Point2D (LW_Point2DShape); ellipses and rectangles are built as such outlines (Bézier
// quarter arcs for the round parts). Flatten turns an outline into a polyline, each curve in a fixed number
// of segments, for the canvas to tessellate.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	public abstract class LW_Point2DShape : LW_Graphic
	{
		public List<LW_Point2D> points { get; set; } = new List<LW_Point2D>();
		internal bool isClosed;

		// Bézier handle length for a quarter circle.
		internal const float Kappa = 0.5522848f;

		internal List<Vector2> Flatten(int segments)
		{
			var result = new List<Vector2>();
			int count = points.Count;
			if (count == 0) return result;
			result.Add(points[0].position);
			int last = isClosed ? count : count - 1;
			for (int i = 0; i < last; i++)
			{
				LW_Point2D a = points[i], b = points[(i + 1) % count];
				if (a.hasHandleOut || b.hasHandleIn)
				{
					Vector2 c1 = a.position + a.handleOut, c2 = b.position + b.handleIn;
					for (int s = 1; s <= segments; s++)
					{
						float t = (float)s / segments, u = 1f - t;
						result.Add(u * u * u * a.position + 3f * u * u * t * c1 + 3f * u * t * t * c2 + t * t * t * b.position);
					}
				}
				else result.Add(b.position);
			}
			return result;
		}
	}

	public class LW_Path2D : LW_Point2DShape
	{
		public static LW_Path2D Create(LW_Point2D[] points, bool isClosed)
		{
			var path = CreateInstance<LW_Path2D>();
			path.points = new List<LW_Point2D>(points);
			path.isClosed = isClosed;
			return path;
		}
	}

	public class LW_Ellipse : LW_Point2DShape
	{
		public static LW_Ellipse Create(Vector2 center, float radiusX, float radiusY)
		{
			var ellipse = CreateInstance<LW_Ellipse>();
			float kx = radiusX * Kappa, ky = radiusY * Kappa;
			ellipse.points.Add(new LW_Point2D(center + new Vector2(radiusX, 0f), new Vector2(0f, -ky), new Vector2(0f, ky)));
			ellipse.points.Add(new LW_Point2D(center + new Vector2(0f, radiusY), new Vector2(kx, 0f), new Vector2(-kx, 0f)));
			ellipse.points.Add(new LW_Point2D(center + new Vector2(-radiusX, 0f), new Vector2(0f, ky), new Vector2(0f, -ky)));
			ellipse.points.Add(new LW_Point2D(center + new Vector2(0f, -radiusY), new Vector2(-kx, 0f), new Vector2(kx, 0f)));
			ellipse.isClosed = true;
			return ellipse;
		}
	}

	public class LW_Rectangle : LW_Point2DShape
	{
		// Counter-clockwise from the bottom right corner; radii above zero round the corners.
		public static LW_Rectangle Create(Vector2 center, float width, float height, float radiusX = 0f, float radiusY = 0f)
		{
			var rectangle = CreateInstance<LW_Rectangle>();
			float hx = width * 0.5f, hy = height * 0.5f;
			float rx = Mathf.Clamp(radiusX, 0f, Mathf.Abs(hx)), ry = Mathf.Clamp(radiusY, 0f, Mathf.Abs(hy));
			Vector2[] corners = { new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy), new Vector2(-hx, -hy) };
			Vector2[] directions = { new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(-1f, 0f), new Vector2(0f, -1f) };
			for (int i = 0; i < 4; i++)
			{
				Vector2 corner = center + corners[i], dirIn = directions[i], dirOut = directions[(i + 1) % 4];
				if (rx <= 0f || ry <= 0f) { rectangle.points.Add(new LW_Point2D(corner)); continue; }
				Vector2 radiusIn = new Vector2(dirIn.x * rx, dirIn.y * ry), radiusOut = new Vector2(dirOut.x * rx, dirOut.y * ry);
				rectangle.points.Add(new LW_Point2D(corner - radiusIn, Vector2.zero, radiusIn * Kappa));
				rectangle.points.Add(new LW_Point2D(corner + radiusOut, -radiusOut * Kappa, Vector2.zero));
			}
			rectangle.isClosed = true;
			return rectangle;
		}
	}
}
