// Stand-in for Unity: RectTransform, a Transform with a rectangle laid out in its parent's rectangle.
// Kept: anchorMin/anchorMax (fractions of the parent rect), pivot, sizeDelta and anchoredPosition (the pivot's
// offset from the anchor reference point). Derived: rect, offsets, localPosition (anchor reference point in the
// parent rect + anchoredPosition; a parent without a rect counts as a point at its origin, and a rect without
// a RectTransform parent is just sizeDelta around the pivot). When the size of a rect changes,
// OnRectTransformDimensionsChange goes to that object's components, then the check goes on to its children.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum DrivenTransformProperties
	{
		None = 0,
		AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPosition = 6,
		ScaleX = 32, ScaleY = 64, ScaleZ = 128,
		AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048, Anchors = 3840,
		SizeDeltaX = 4096, SizeDeltaY = 8192,
		PivotX = 16384, PivotY = 32768,
	}

	// Records which properties of which rects a layout component drives; nothing more (no editor here).
	public struct DrivenRectTransformTracker
	{
		List<(Object driver, RectTransform rectTransform, DrivenTransformProperties properties)> _entries;

		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
			=> (_entries ??= new List<(Object, RectTransform, DrivenTransformProperties)>()).Add((driver, rectTransform, drivenProperties));

		public void Clear() => _entries?.Clear();
	}

	public sealed partial class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
		Vector2 _sizeDelta = new Vector2(100f, 100f), _anchoredPosition;
		Vector2 _lastSize;

		RectTransform parentRect => _parent as RectTransform;

		public Vector2 anchorMin { get => _anchorMin; set { _anchorMin = value; CheckDimensions(true); } }
		public Vector2 anchorMax { get => _anchorMax; set { _anchorMax = value; CheckDimensions(true); } }
		public Vector2 pivot { get => _pivot; set => _pivot = value; }
		public Vector2 sizeDelta { get => _sizeDelta; set { _sizeDelta = value; CheckDimensions(true); } }
		public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
		public Vector3 anchoredPosition3D
		{
			get => new Vector3(_anchoredPosition.x, _anchoredPosition.y, _localPosition.z);
			set { _anchoredPosition = new Vector2(value.x, value.y); _localPosition.z = value.z; }
		}

		public Vector2 offsetMin
		{
			get => new Vector2(_anchoredPosition.x - _sizeDelta.x * _pivot.x, _anchoredPosition.y - _sizeDelta.y * _pivot.y);
			set
			{
				Vector2 change = value - offsetMin;
				_sizeDelta -= change;
				_anchoredPosition += new Vector2(change.x * (1f - _pivot.x), change.y * (1f - _pivot.y));
				CheckDimensions(true);
			}
		}

		public Vector2 offsetMax
		{
			get => new Vector2(_anchoredPosition.x + _sizeDelta.x * (1f - _pivot.x), _anchoredPosition.y + _sizeDelta.y * (1f - _pivot.y));
			set
			{
				Vector2 change = value - offsetMax;
				_sizeDelta += change;
				_anchoredPosition += new Vector2(change.x * _pivot.x, change.y * _pivot.y);
				CheckDimensions(true);
			}
		}

		Vector2 ParentSize()
		{
			RectTransform p = parentRect;
			return p == null ? new Vector2(0f, 0f) : p.Size();
		}

		internal Vector2 Size()
		{
			Vector2 ps = ParentSize();
			return new Vector2((_anchorMax.x - _anchorMin.x) * ps.x + _sizeDelta.x, (_anchorMax.y - _anchorMin.y) * ps.y + _sizeDelta.y);
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Size();
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		// The point of the parent rect that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			RectTransform p = parentRect;
			if (p == null) return new Vector2(0f, 0f);
			Rect pr = p.rect;
			return new Vector2(pr.x + (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x) * pr.width,
				pr.y + (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y) * pr.height);
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 reference = AnchorReference();
			return new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, _localPosition.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 reference = AnchorReference();
			_anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
			_localPosition.z = value.z;
		}

		internal override void CopyLocalFrom(Transform source)
		{
			base.CopyLocalFrom(source);
			if (!(source is RectTransform s)) return;
			_anchorMin = s._anchorMin; _anchorMax = s._anchorMax; _pivot = s._pivot;
			_sizeDelta = s._sizeDelta; _anchoredPosition = s._anchoredPosition;
			_lastSize = Size();
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 ps = ParentSize();
			if (axis == Axis.Horizontal) _sizeDelta.x = size - ps.x * (_anchorMax.x - _anchorMin.x);
			else _sizeDelta.y = size - ps.y * (_anchorMax.y - _anchorMin.y);
			CheckDimensions(true);
		}

		// Corners in world space: bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		// Compares the size with the last one seen; on a change, tells this object's components and checks the children.
		internal void CheckDimensions(bool notify)
		{
			Vector2 size = Size();
			if (size.x == _lastSize.x && size.y == _lastSize.y) return;
			_lastSize = size;
			if (!notify) return;
			if (!_destroyed) gameObject.SendToComponents(l => l.OnRectTransformDimensionsChange);
			foreach (Transform child in _children.ToArray())
				if (child is RectTransform rt && child._parent == this) rt.CheckDimensions(true);
		}
	}
}
