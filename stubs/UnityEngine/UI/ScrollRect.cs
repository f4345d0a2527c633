// Stand-in for Unity: ScrollRect. The content moves inside the viewport by dragging, by the scroll wheel
// (scrollSensitivity pixels a notch) and by its scrollbars; normalizedPosition is where the view is over the
// content (0 = left/bottom, 1 = right/top) from their bounds. Movement is Unrestricted or kept inside the view
// (Clamped; the program only uses Clamped, so Elastic is clamped too, without spring or rubber band); the content
// keeps moving after a drag (inertia), slowed by decelerationRate a second. Scrollbars follow the view (size = visible part) and hide when not needed
// (AutoHide...; AutoHideAndExpandViewport also widens the viewport into the bar's place during layout).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
	public partial class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ILayoutElement, ILayoutGroup
	{
		public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
		/// <summary>
		/// Unity also has AutoHide (value 1), which hides a bar that is not needed without resizing
		/// the viewport; this stub offers only Permanent and AutoHideAndExpandViewport.
		/// </summary>
		public enum ScrollbarVisibility { Permanent = 0, AutoHideAndExpandViewport = 2 }
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content, m_Viewport;
		[SerializeField] bool m_Horizontal = true, m_Vertical = true;
		[SerializeField] MovementType m_MovementType = MovementType.Elastic;
		/// <summary>
		/// m_Elasticity is stored and exposed but never read, so setting elasticity changes nothing
		/// here, while in Unity it sets how quickly Elastic content springs back into the view;
		/// m_DecelerationRate has no public property in this stub, unlike Unity's decelerationRate.
		/// </summary>
		[SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
		[SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
		[SerializeField] ScrollbarVisibility m_HorizontalScrollbarVisibility, m_VerticalScrollbarVisibility;
		[SerializeField] float m_HorizontalScrollbarSpacing, m_VerticalScrollbarSpacing;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_PointerStartLocalCursor, m_ContentStartPosition, m_Velocity, m_PrevPosition;
		Bounds m_ContentBounds, m_ViewBounds, m_PrevContentBounds, m_PrevViewBounds;
		bool m_Dragging, m_HSliderExpand, m_VSliderExpand;
		float m_HSliderHeight, m_VSliderWidth;
		DrivenRectTransformTracker m_Tracker;

		protected ScrollRect() { }

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set { m_Viewport = value; SetDirty(); } }
		public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
		public bool vertical { get => m_Vertical; set => m_Vertical = value; }
		public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
		public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
		public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
		public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set { m_VerticalScrollbarVisibility = value; SetDirty(); } }
		public float verticalScrollbarSpacing { get => m_VerticalScrollbarSpacing; set { m_VerticalScrollbarSpacing = value; SetDirty(); } }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public Scrollbar horizontalScrollbar
		{
			get => m_HorizontalScrollbar;
			set
			{
				if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
				m_HorizontalScrollbar = value;
				if (m_HorizontalScrollbar != null && isActiveAndEnabled) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
				SetDirty();
			}
		}

		public Scrollbar verticalScrollbar
		{
			get => m_VerticalScrollbar;
			set
			{
				if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
				m_VerticalScrollbar = value;
				if (m_VerticalScrollbar != null && isActiveAndEnabled) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
				SetDirty();
			}
		}

		protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
		bool hScrollingNeeded => m_ContentBounds.size.x > m_ViewBounds.size.x + 0.01f;
		bool vScrollingNeeded => m_ContentBounds.size.y > m_ViewBounds.size.y + 0.01f;

		//------------------------- Position

		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
		public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

		void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
		void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

		float GetNormalizedPosition(int axis)
		{
			UpdateBounds();
			float content = m_ContentBounds.size[axis], view = m_ViewBounds.size[axis];
			if (content <= view || Mathf.Approximately(content, view)) return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1f : 0f;
			return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / (content - view);
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null) return;
			UpdateBounds();
			float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
			float contentMin = m_ViewBounds.min[axis] - value * hidden;
			Vector3 local = m_Content.localPosition;
			float target = local[axis] + contentMin - m_ContentBounds.min[axis];
			if (Mathf.Abs(local[axis] - target) <= 0.01f) return;
			local[axis] = target;
			m_Content.localPosition = local;
			m_Velocity[axis] = 0f;
			UpdateBounds();
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
			if (position == m_Content.anchoredPosition) return;
			m_Content.anchoredPosition = position;
			UpdateBounds();
		}

		//------------------------- Bounds

		// The content's corners in the viewport's space.
		Bounds GetBounds()
		{
			if (m_Content == null) return new Bounds();
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (Vector3 c in corners)
			{
				Vector3 p = viewRect.InverseTransformPoint(c);
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		// Content smaller than the view counts as the view's size, grown from the content's pivot.
		static void AdjustBounds(Bounds view, Vector2 pivot, ref Vector3 size, ref Vector3 centre)
		{
			Vector3 excess = view.size - size;
			if (excess.x > 0f) { centre.x -= excess.x * (pivot.x - 0.5f); size.x = view.size.x; }
			if (excess.y > 0f) { centre.y -= excess.y * (pivot.y - 0.5f); size.y = view.size.y; }
		}

		protected void UpdateBounds()
		{
			Rect view = viewRect.rect;
			m_ViewBounds = new Bounds(view.center, view.size);
			m_ContentBounds = GetBounds();
			if (m_Content == null) return;
			Vector3 size = m_ContentBounds.size, centre = m_ContentBounds.center;
			AdjustBounds(m_ViewBounds, m_Content.pivot, ref size, ref centre);
			m_ContentBounds = new Bounds(centre, size);
		}

		// How far the content (moved by delta) would have to move back to fill the view.
		Vector2 CalculateOffset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted) return offset;
			for (int axis = 0; axis < 2; axis++)
			{
				if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
				float minOffset = m_ViewBounds.min[axis] - (m_ContentBounds.min[axis] + delta[axis]);
				float maxOffset = m_ViewBounds.max[axis] - (m_ContentBounds.max[axis] + delta[axis]);
				if (axis == 0) offset.x = minOffset < -0.001f ? minOffset : maxOffset > 0.001f ? maxOffset : 0f;
				else offset.y = maxOffset > 0.001f ? maxOffset : minOffset < -0.001f ? minOffset : 0f;
			}
			return offset;
		}

		//------------------------- Input

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null) return;
			UpdateBounds();
			Vector2 delta = data.scrollDelta;
			delta.y *= -1f;
			if (m_Vertical && !m_Horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
				delta.x = 0f;
			}
			if (m_Horizontal && !m_Vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
				delta.y = 0f;
			}
			Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
			position += CalculateOffset(position - m_Content.anchoredPosition);
			SetContentAnchoredPosition(position);
			UpdateBounds();
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			UpdateBounds();
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 cursor)) return;
			UpdateBounds();
			Vector2 position = m_ContentStartPosition + (cursor - m_PointerStartLocalCursor);
			position += CalculateOffset(position - m_Content.anchoredPosition);
			SetContentAnchoredPosition(position);
		}

		//------------------------- Each frame

		protected virtual void LateUpdate()
		{
			if (m_Content == null) return;
			UpdateBounds();
			// Time.deltaTime follows Time.timeScale, so at timeScale 0 this whole step is skipped
			// and inertia and drag velocity stop; Unity's ScrollRect uses unscaled time and keeps
			// scrolling while the game is paused.
			float dt = Time.deltaTime;
			Vector2 offset = CalculateOffset(Vector2.zero);
			if (dt > 0f)
			{
				if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
				{
					Vector2 position = m_Content.anchoredPosition;
					for (int axis = 0; axis < 2; axis++)
					{
						// Inertia always applies here: a released drag keeps its velocity, scaled
						// by decelerationRate each second (at 0.135, 1000 px/s falls to 135 px/s
						// after one second), whereas Unity has an inertia property that, when off,
						// zeroes the velocity instead.
						m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
						if (Mathf.Abs(m_Velocity[axis]) < 1f) m_Velocity[axis] = 0f;
						position[axis] += m_Velocity[axis] * dt;
					}
					position += CalculateOffset(position - m_Content.anchoredPosition);
					SetContentAnchoredPosition(position);
				}
				if (m_Dragging)
				{
					Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / dt;
					m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, dt * 10f);
				}
			}
			if (!m_ViewBounds.Equals(m_PrevViewBounds) || !m_ContentBounds.Equals(m_PrevContentBounds) || m_Content.anchoredPosition != m_PrevPosition)
			{
				UpdateScrollbars(offset);
				m_OnValueChanged.Invoke(normalizedPosition);
				UpdatePrevData();
			}
			UpdateScrollbarVisibility();
		}

		void UpdatePrevData()
		{
			m_PrevPosition = m_Content == null ? Vector2.zero : m_Content.anchoredPosition;
			m_PrevViewBounds = m_ViewBounds;
			m_PrevContentBounds = m_ContentBounds;
		}

		void UpdateScrollbars(Vector2 offset)
		{
			if (m_HorizontalScrollbar != null)
			{
				m_HorizontalScrollbar.size = m_ContentBounds.size.x > 0f ? Mathf.Clamp01((m_ViewBounds.size.x - Mathf.Abs(offset.x)) / m_ContentBounds.size.x) : 1f;
				m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
			}
			if (m_VerticalScrollbar != null)
			{
				m_VerticalScrollbar.size = m_ContentBounds.size.y > 0f ? Mathf.Clamp01((m_ViewBounds.size.y - Mathf.Abs(offset.y)) / m_ContentBounds.size.y) : 1f;
				m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
			}
		}

		void UpdateScrollbarVisibility()
		{
			Show(m_VerticalScrollbar, m_VerticalScrollbarVisibility, vScrollingNeeded);
			Show(m_HorizontalScrollbar, m_HorizontalScrollbarVisibility, hScrollingNeeded);
		}

		static void Show(Scrollbar bar, ScrollbarVisibility visibility, bool needed)
		{
			// A Permanent bar is left as it is, even if it has been deactivated; Unity instead
			// re-activates a Permanent scrollbar that is inactive.
			if (bar == null || visibility == ScrollbarVisibility.Permanent || bar.gameObject.activeSelf == needed) return;
			bar.gameObject.SetActive(needed);
		}

		//------------------------- Layout (a layout group, so that the viewport can make room for the scrollbars)

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => -1f;
		public virtual float preferredWidth => -1f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => -1f;
		public virtual float preferredHeight => -1f;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => -1;

		void UpdateCachedData()
		{
			var hRect = m_HorizontalScrollbar != null ? m_HorizontalScrollbar.transform as RectTransform : null;
			var vRect = m_VerticalScrollbar != null ? m_VerticalScrollbar.transform as RectTransform : null;
			bool allChildren = viewRect.parent == transform && (hRect == null || hRect.parent == transform) && (vRect == null || vRect.parent == transform);
			m_HSliderExpand = allChildren && hRect != null && m_HorizontalScrollbarVisibility == ScrollbarVisibility.AutoHideAndExpandViewport;
			m_VSliderExpand = allChildren && vRect != null && m_VerticalScrollbarVisibility == ScrollbarVisibility.AutoHideAndExpandViewport;
			m_HSliderHeight = hRect == null ? 0f : hRect.rect.height;
			m_VSliderWidth = vRect == null ? 0f : vRect.rect.width;
		}

		void MeasureView()
		{
			m_ViewBounds = new Bounds(viewRect.rect.center, viewRect.rect.size);
			m_ContentBounds = GetBounds();
		}

		public virtual void SetLayoutHorizontal()
		{
			m_Tracker.Clear();
			UpdateCachedData();
			if (!m_HSliderExpand && !m_VSliderExpand) return;
			RectTransform view = viewRect;
			m_Tracker.Add(this, view, DrivenTransformProperties.Anchors | DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY | DrivenTransformProperties.AnchoredPosition);
			view.SetAnchors(Vector2.zero, Vector2.one);
			view.sizeDelta = Vector2.zero;
			view.anchoredPosition = Vector2.zero;
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_Content);
			MeasureView();
			if (m_VSliderExpand && vScrollingNeeded)
			{
				view.sizeDelta = new Vector2(-(m_VSliderWidth + m_VerticalScrollbarSpacing), view.sizeDelta.y);
				LayoutRebuilder.ForceRebuildLayoutImmediate(m_Content);
				MeasureView();
			}
			if (m_HSliderExpand && hScrollingNeeded)
			{
				view.sizeDelta = new Vector2(view.sizeDelta.x, -(m_HSliderHeight + m_HorizontalScrollbarSpacing));
				MeasureView();
			}
			if (m_VSliderExpand && vScrollingNeeded && view.sizeDelta.x == 0f && view.sizeDelta.y < 0f)
				view.sizeDelta = new Vector2(-(m_VSliderWidth + m_VerticalScrollbarSpacing), view.sizeDelta.y);
		}

		public virtual void SetLayoutVertical()
		{
			if (m_VSliderExpand && m_HorizontalScrollbar != null && m_HorizontalScrollbar.transform is RectTransform h)
				h.sizeDelta = new Vector2(vScrollingNeeded ? -(m_VSliderWidth + m_VerticalScrollbarSpacing) : 0f, h.sizeDelta.y);
			if (m_HSliderExpand && m_VerticalScrollbar != null && m_VerticalScrollbar.transform is RectTransform v)
				v.sizeDelta = new Vector2(v.sizeDelta.x, hScrollingNeeded ? -(m_HSliderHeight + m_HorizontalScrollbarSpacing) : 0f);
			MeasureView();
			UpdateBounds();
			UpdateScrollbars(Vector2.zero);
			UpdatePrevData();
		}

		protected void SetDirty()
		{
			if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_HorizontalScrollbar?.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
			m_VerticalScrollbar?.onValueChanged.AddListener(SetVerticalNormalizedPosition);
			SetDirty();
		}

		protected override void OnDisable()
		{
			m_HorizontalScrollbar?.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
			m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
			m_Dragging = false;
			m_Velocity = Vector2.zero;
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange() => SetDirty();
	}
}
