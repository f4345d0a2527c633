// Stand-in for the LineWorks vector library (not its code): turns a canvas's graphics into triangles. Each
// group paints its unstyled child shapes together with its styles (inherited when it has none); a styled
// shape is painted alone with its own. Fills are cut into trapezoids by horizontal scanlines through every
// vertex and edge crossing, kept where the fill rule (non-zero or even-odd winding) says inside; strokes are
// one quad per outline segment (no joins or caps).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
	internal sealed class LW_Mesh
	{
		public readonly List<Vector2> positions = new List<Vector2>();
		public readonly List<Color> colors = new List<Color>();
		public readonly List<Vector2> uvs = new List<Vector2>();
		public readonly List<int> triangles = new List<int>();

		public void AddQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Func<Vector2, Color> paint, Rect box)
		{
			int start = positions.Count;
			foreach (Vector2 p in new[] { a, b, c, d })
			{
				Vector2 uv = new Vector2(box.width > 0f ? (p.x - box.x) / box.width : 0f, box.height > 0f ? (p.y - box.y) / box.height : 0f);
				positions.Add(p);
				uvs.Add(uv);
				colors.Add(paint(uv));
			}
			triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
		}
	}

	internal sealed class LW_PaintJob
	{
		public readonly List<List<Vector2>> contours = new List<List<Vector2>>();
		public readonly List<bool> closed = new List<bool>();
		public List<LW_Style> styles;
	}

	internal static class LW_Tessellator
	{
		// Flattens the graphics under a group into paint jobs, points in the canvas's shape space.
		public static void Collect(LW_Group group, Func<Vector2, Vector2> toParent, List<LW_Style> inherited, int segments, List<LW_PaintJob> jobs)
		{
			Func<Vector2, Vector2> toCanvas = p => toParent(group.Apply(p));
			List<LW_Style> styles = group.styles.Count > 0 ? group.styles : inherited;
			var shared = new LW_PaintJob { styles = styles };
			jobs.Add(shared);
			foreach (LW_Graphic child in group.children.ToArray())
			{
				if (child is LW_Group subgroup) { Collect(subgroup, toCanvas, styles, segments, jobs); continue; }
				if (!(child is LW_Point2DShape shape)) continue;
				LW_PaintJob job = shape.styles.Count > 0 ? new LW_PaintJob { styles = shape.styles } : shared;
				if (job != shared) jobs.Add(job);
				var contour = new List<Vector2>();
				foreach (Vector2 p in shape.Flatten(Math.Max(1, segments))) contour.Add(toCanvas(shape.Apply(p)));
				job.contours.Add(contour);
				job.closed.Add(shape.isClosed);
			}
		}

		// Paints a job whose contours are already in the mesh's space.
		public static void Paint(LW_PaintJob job, float widthScale, Color tint, LW_Mesh mesh)
		{
			if (job.styles == null || job.contours.Count == 0) return;
			Rect box = Bounds(job.contours);
			foreach (LW_Style style in job.styles.ToArray())
			{
				if (style is LW_Fill fill)
					Fill(job.contours, fill.fillRule == FillRule.EvenOdd, mesh, uv => fill.ColorAt(uv) * tint, box);
				else if (style is LW_Stroke stroke)
				{
					Color c = stroke.color;
					c.a *= stroke.opacity;
					for (int i = 0; i < job.contours.Count; i++)
						Stroke(job.contours[i], job.closed[i], stroke.globalWidth * widthScale, stroke.justification, mesh, uv => c * tint, box);
				}
			}
		}

		public static Rect Bounds(IEnumerable<List<Vector2>> contours)
		{
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			foreach (List<Vector2> contour in contours)
				foreach (Vector2 p in contour)
				{
					minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
					minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
				}
			return minX > maxX ? Rect.zero : Rect.MinMaxRect(minX, minY, maxX, maxY);
		}

		struct Edge
		{
			public Vector2 low, high;
			public int dir;
			public float XAt(float y) => low.x + (high.x - low.x) * (y - low.y) / (high.y - low.y);
		}

		static void Fill(List<List<Vector2>> contours, bool evenOdd, LW_Mesh mesh, Func<Vector2, Color> paint, Rect box)
		{
			var edges = new List<Edge>();
			var ys = new List<float>();
			foreach (List<Vector2> contour in contours)
				for (int i = 0; i < contour.Count; i++)
				{
					Vector2 a = contour[i], b = contour[(i + 1) % contour.Count];
					ys.Add(a.y);
					if (a.y == b.y) continue;
					edges.Add(a.y < b.y ? new Edge { low = a, high = b, dir = 1 } : new Edge { low = b, high = a, dir = -1 });
				}
			for (int i = 0; i < edges.Count; i++)
				for (int j = i + 1; j < edges.Count; j++)
					if (Cross(edges[i], edges[j], out float y)) ys.Add(y);
			ys.Sort();
			var active = new List<(float mid, float top, float bottom, int dir)>();
			for (int k = 0; k + 1 < ys.Count; k++)
			{
				float ya = ys[k], yb = ys[k + 1];
				if (yb - ya < 1e-5f) continue;
				float ym = (ya + yb) * 0.5f;
				active.Clear();
				foreach (Edge e in edges)
					if (e.low.y <= ym && e.high.y > ym) active.Add((e.XAt(ym), e.XAt(ya), e.XAt(yb), e.dir));
				active.Sort((p, q) => p.mid.CompareTo(q.mid));
				int winding = 0, left = -1;
				for (int i = 0; i < active.Count; i++)
				{
					bool wasInside = evenOdd ? (winding & 1) != 0 : winding != 0;
					winding += active[i].dir;
					bool inside = evenOdd ? (winding & 1) != 0 : winding != 0;
					if (!wasInside && inside) left = i;
					else if (wasInside && !inside)
						mesh.AddQuad(new Vector2(active[left].top, ya), new Vector2(active[i].top, ya), new Vector2(active[i].bottom, yb), new Vector2(active[left].bottom, yb), paint, box);
				}
			}
		}

		// The height where two edges cross strictly inside both.
		static bool Cross(Edge e, Edge f, out float y)
		{
			y = 0f;
			float top = Math.Max(e.low.y, f.low.y), bottom = Math.Min(e.high.y, f.high.y);
			if (bottom <= top) return false;
			float d0 = e.XAt(top) - f.XAt(top), d1 = e.XAt(bottom) - f.XAt(bottom);
			if (d0 == 0f || d1 == 0f || (d0 > 0f) == (d1 > 0f)) return false;
			y = top + (bottom - top) * d0 / (d0 - d1);
			return true;
		}

		static void Stroke(List<Vector2> contour, bool closed, float width, Justification justification, LW_Mesh mesh, Func<Vector2, Color> paint, Rect box)
		{
			int n = contour.Count;
			float inner = -width * 0.5f, outer = width * 0.5f;
			if (justification == Justification.In && closed)
			{
				float area = 0f;
				for (int i = 0; i < n; i++) area += contour[i].x * contour[(i + 1) % n].y - contour[(i + 1) % n].x * contour[i].y;
				// The inside lies left of the outline when it runs counter-clockwise.
				if (area > 0f) { inner = 0f; outer = width; } else { inner = -width; outer = 0f; }
			}
			for (int i = 0; i < (closed ? n : n - 1); i++)
			{
				Vector2 a = contour[i], b = contour[(i + 1) % n], d = b - a;
				float length = d.magnitude;
				if (length < 1e-6f) continue;
				Vector2 normal = new Vector2(-d.y / length, d.x / length);
				mesh.AddQuad(a + normal * inner, b + normal * inner, b + normal * outer, a + normal * outer, paint, box);
			}
		}
	}
}
