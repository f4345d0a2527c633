// Stand-in for Unity: Graphic, the base of everything drawn on a canvas. It keeps its colour, material and
// raycast flag; SetVerticesDirty queues a rebuild that runs after the frame's layout pass
// (Rebuild(PreRender): OnPopulateMesh fills a VertexHelper, the IMeshModifier components change it, the result is
// kept in the CanvasRenderer). Raycast walks up the hierarchy asking each ICanvasRaycastFilter (CanvasGroup,
// masks, the program's filters) as Unity does. Describe() says what the graphic shows, for Host.DescribeScreen.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
	public abstract partial class Graphic : UIBehaviour, ICanvasElement
	{
		static Material s_defaultGraphicMaterial;
		static readonly VertexHelper s_vertexHelper = new VertexHelper();

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		internal bool _vertsDirty;
		RectTransform _rectTransform;
		CanvasRenderer _canvasRenderer;

		protected Graphic() { }

		public static Material defaultGraphicMaterial => s_defaultGraphicMaterial ??= Canvas.GetDefaultCanvasMaterial();

		public virtual Color color
		{
			get => m_Color;
			set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
		}

		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

		public RectTransform rectTransform => _rectTransform ??= transform as RectTransform;
		public CanvasRenderer canvasRenderer => _canvasRenderer ??= GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

		// The nearest enabled Canvas on this object or above it.
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t._parent)
					foreach (Component c in t.gameObject._components)
						if (c is Canvas cv && cv.isActiveAndEnabled) return cv;
				return null;
			}
		}

		public virtual Material defaultMaterial => defaultGraphicMaterial;
		public virtual Material material
		{
			get => m_Material != null ? m_Material : defaultMaterial;
			set => m_Material = value;
		}
		public virtual Texture mainTexture => Texture2D.whiteTexture;

		//------------------------- Dirty flags and rebuild

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
		}

		public virtual void SetLayoutDirty()
		{
			if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

		public virtual void SetVerticesDirty()
		{
			if (!IsActive()) return;
			_vertsDirty = true;
			CanvasUpdateRegistry.RegisterGraphic(this);
		}

		public virtual void Rebuild(CanvasUpdate update)
		{
			if (update != CanvasUpdate.PreRender || canvasRenderer.cull) return;
			if (_vertsDirty) { UpdateGeometry(); _vertsDirty = false; }
		}

		public virtual void LayoutComplete() { }
		public virtual void GraphicUpdateComplete() { }

		protected virtual void UpdateGeometry()
		{
			VertexHelper vh = s_vertexHelper;
			vh.Clear();
			Rect r = rectTransform.rect;
			if (r.width >= 0f && r.height >= 0f) OnPopulateMesh(vh);
			foreach (IMeshModifier modifier in GetComponents<IMeshModifier>()) modifier.ModifyMesh(vh);
			canvasRenderer.SetGeometry(vh);
		}

		// A quad over the rect in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		//------------------------- Pixel snapping

		bool PixelPerfect()
		{
			Canvas c = canvas;
			return c != null && c.renderMode != RenderMode.WorldSpace && c.scaleFactor != 0f && c.pixelPerfect;
		}

		public Rect GetPixelAdjustedRect()
		{
			Rect r = rectTransform.rect;
			if (!PixelPerfect()) return r;
			Vector2 min = PixelAdjustPoint(r.min), max = PixelAdjustPoint(r.max);
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}

		// The local point moved so that it falls on a whole screen pixel.
		public Vector2 PixelAdjustPoint(Vector2 point)
		{
			if (!PixelPerfect()) return point;
			Vector3 world = transform.TransformPoint(point);
			return transform.InverseTransformPoint(new Vector3((float)System.Math.Round(world.x), (float)System.Math.Round(world.y), world.z));
		}

		//------------------------- Raycast

		// False when a raycast filter on this object or above it (up to an override-sorting canvas) refuses the point.
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled) return false;
			bool ignoreParentGroups = false;
			for (Transform t = transform; t != null; t = t._parent)
			{
				bool stop = false;
				foreach (Component c in t.gameObject._components.ToArray())
				{
					if (c is Canvas cv && cv.isActiveAndEnabled && cv.overrideSorting) stop = true;
					if (!(c is ICanvasRaycastFilter filter) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
					if (c is CanvasGroup group)
					{
						if (ignoreParentGroups) continue;
						if (group.ignoreParentGroups) ignoreParentGroups = true;
					}
					if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
				}
				if (stop) break;
			}
			return true;
		}

		//------------------------- Life cycle

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		protected override void OnDisable()
		{
			CanvasUpdateRegistry.UnregisterGraphic(this);
			canvasRenderer.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			if (!gameObject.activeInHierarchy) return;
			SetVerticesDirty();
			if (!CanvasUpdateRegistry.IsRebuildingLayout()) SetLayoutDirty();
		}

		protected override void OnTransformParentChanged()
		{
			base.OnTransformParentChanged();
			if (IsActive()) SetAllDirty();
		}

		protected override void OnDidApplyAnimationProperties() => SetAllDirty();

		public virtual void SetNativeSize() { }

		// What the graphic shows, for Host.DescribeScreen (not Unity's): "" here, a texture or a text in subclasses.
		internal virtual string Describe() => "";
	}
}
