// Stand-in for the LineWorks vector library (not its code): LW_Canvas, a UGUI graphic that draws its group of
// shapes. Shape coordinates have their origin at the centre of the RectTransform's rect, y up. A view box
// gives the drawing's size in shape units: the rect scales it (Viewbox: each axis on its own, ScaleToFit:
// uniformly); a border (left, bottom, right, top) keeps those margins unscaled while the middle stretches.
// The mesh is rebuilt when the shapes, styles or settings change (checked each frame, as the program edits
// point lists in place) and on Rebuild/ForceTotalRebuild; useAccurateRaycasting makes raycasts hit only the
// drawn triangles. The other render settings are kept but change nothing here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LineWorks
{
	public class LW_Canvas : MaskableGraphic
	{
		readonly LW_Group _graphic = ScriptableObject.CreateInstance<LW_Group>();
		Rect _viewBox, _border;
		ScaleMode _scaleMode;
		int _segmentation = 20;
		LW_Mesh _mesh;
		int _builtSignature;

		public LW_Group graphic => _graphic;
		public AntiAliasingMode antiAliasingMode { get; set; }
		public BlendMode blendMode { get; set; }
		public FeatureMode featureMode { get; set; }
		public JoinsAndCapsMode joinsAndCapsMode { get; set; }
		public StrokeDrawMode strokeDrawMode { get; set; }
		public bool useAccurateRaycasting { get; set; }
		public int segmentation { get => _segmentation; set { _segmentation = value; SetVerticesDirty(); } }
		public Rect viewBox { get => _viewBox; set { _viewBox = value; SetAllDirty(); } }
		public Rect border { get => _border; set { _border = value; SetVerticesDirty(); } }
		public ScaleMode scaleMode { get => _scaleMode; set { _scaleMode = value; SetVerticesDirty(); } }

		// The view box's size, or without one the size of what the shapes cover.
		public float preferredWidth => _viewBox.width > 0f ? _viewBox.width : ShapeBounds().width;
		public float preferredHeight => _viewBox.height > 0f ? _viewBox.height : ShapeBounds().height;

		// Adds the canvas to a new child of the parent named name that fills the parent, or with addToParent to
		// the parent itself.
		public static LW_Canvas Create(GameObject parent, string name, bool addToParent = false)
		{
			GameObject target = parent;
			if (!addToParent)
			{
				target = new GameObject(name);
				var rt = target.AddComponent<RectTransform>();
				if (parent != null) target.transform.SetParent(parent.transform, false);
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;
				rt.sizeDelta = Vector2.zero;
			}
			else target.AddComponent<RectTransform>();
			return target.AddComponent<LW_Canvas>();
		}

		public void SetRectSizeToViewBox()
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _viewBox.width);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _viewBox.height);
		}

		// Builds the mesh now (unless culled), whether or not anything changed.
		public override void Rebuild(CanvasUpdate update)
		{
			if (update != CanvasUpdate.PreRender || canvasRenderer.cull) { base.Rebuild(update); return; }
			UpdateGeometry();
		}

		public void ForceTotalRebuild()
		{
			SetAllDirty();
			Rebuild(CanvasUpdate.PreRender);
		}

		void LateUpdate()
		{
			if (Signature() != _builtSignature) SetVerticesDirty();
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			var jobs = new List<LW_PaintJob>();
			LW_Tessellator.Collect(_graphic, p => p, null, _segmentation, jobs);
			Func<Vector2, Vector2> map = Mapping(rectTransform.rect, out float widthScale);
			var mesh = new LW_Mesh();
			foreach (LW_PaintJob job in jobs)
			{
				foreach (List<Vector2> contour in job.contours)
					for (int i = 0; i < contour.Count; i++) contour[i] = map(contour[i]);
				LW_Tessellator.Paint(job, widthScale, color, mesh);
			}
			for (int i = 0; i < mesh.positions.Count; i++) vh.AddVert(mesh.positions[i], mesh.colors[i], mesh.uvs[i]);
			for (int i = 0; i < mesh.triangles.Count; i += 3) vh.AddTriangle(mesh.triangles[i], mesh.triangles[i + 1], mesh.triangles[i + 2]);
			_mesh = mesh;
			_builtSignature = Signature();
		}

		public override bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!base.Raycast(sp, eventCamera)) return false;
			if (!useAccurateRaycasting || _mesh == null) return true;
			Vector2 p = rectTransform.InverseTransformPoint(sp);
			List<Vector2> v = _mesh.positions;
			List<int> t = _mesh.triangles;
			for (int i = 0; i < t.Count; i += 3)
			{
				float d1 = Side(p, v[t[i]], v[t[i + 1]]), d2 = Side(p, v[t[i + 1]], v[t[i + 2]]), d3 = Side(p, v[t[i + 2]], v[t[i]]);
				bool hasNegative = d1 < 0f || d2 < 0f || d3 < 0f, hasPositive = d1 > 0f || d2 > 0f || d3 > 0f;
				if (!(hasNegative && hasPositive)) return true;
			}
			return false;
		}

		static float Side(Vector2 p, Vector2 a, Vector2 b) => (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);

		// From shape space to the rect's local space.
		Func<Vector2, Vector2> Mapping(Rect r, out float widthScale)
		{
			Rect box = _viewBox, b = _border;
			widthScale = 1f;
			if (box.width <= 0f || box.height <= 0f) return p => r.center + p;
			if (b != Rect.zero)
				return p => new Vector2(Slice(p.x, box.width, r.xMin, r.width, b.x, b.width), Slice(p.y, box.height, r.yMin, r.height, b.y, b.height));
			float sx = r.width / box.width, sy = r.height / box.height;
			if (_scaleMode == ScaleMode.ScaleToFit) sx = sy = Mathf.Min(sx, sy);
			widthScale = Mathf.Sqrt(Mathf.Abs(sx * sy));
			return p => r.center + new Vector2(p.x * sx, p.y * sy);
		}

		// One axis of a bordered mapping: the margins keep their size, the middle takes up the rest.
		static float Slice(float value, float boxSize, float start, float size, float low, float high)
		{
			float u = value + boxSize * 0.5f, inner = boxSize - low - high;
			if (u <= low) return start + u;
			if (u >= boxSize - high) return start + size - (boxSize - u);
			return start + low + (inner > 0f ? (u - low) * (size - low - high) / inner : 0f);
		}

		Rect ShapeBounds()
		{
			var jobs = new List<LW_PaintJob>();
			LW_Tessellator.Collect(_graphic, p => p, null, _segmentation, jobs);
			var contours = new List<List<Vector2>>();
			foreach (LW_PaintJob job in jobs) contours.AddRange(job.contours);
			return LW_Tessellator.Bounds(contours);
		}

		// A hash of everything the mesh is built from.
		int Signature()
		{
			var h = new HashCode();
			h.Add(rectTransform.rect);
			h.Add(_viewBox);
			h.Add(_border);
			h.Add(_scaleMode);
			h.Add(_segmentation);
			h.Add(color);
			AddGraphic(ref h, _graphic);
			return h.ToHashCode();
		}

		static void AddGraphic(ref HashCode h, LW_Graphic g)
		{
			h.Add(g.position);
			h.Add(g.eulerRotation);
			h.Add(g.scale);
			foreach (LW_Style s in g.styles)
			{
				h.Add(s);
				h.Add(s.color);
				h.Add(s.opacity);
				if (s is LW_Fill f)
				{
					h.Add(f.fillRule);
					h.Add(f.paintMode);
					h.Add(f.gradientStart);
					h.Add(f.gradientEnd);
					foreach (LW_ColorStop stop in f.gradientColors) { h.Add(stop.color); h.Add(stop.percentage); }
				}
				else if (s is LW_Stroke k) { h.Add(k.globalWidth); h.Add(k.justification); }
			}
			if (g is LW_Point2DShape shape)
			{
				h.Add(shape.isClosed);
				foreach (LW_Point2D p in shape.points) { h.Add(p.position); h.Add(p.handleIn); h.Add(p.handleOut); }
			}
			else if (g is LW_Group group)
				foreach (LW_Graphic child in group.children) { h.Add(child); AddGraphic(ref h, child); }
		}
	}
}
