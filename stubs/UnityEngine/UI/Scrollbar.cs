// Stand-in for Unity: Scrollbar. value (0..1) and size (0..1) place the handle by
// its anchors inside its parent rect along the direction; dragging the handle, or pressing the track beside it
// (one page towards the pointer), changes the value and raises onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField] float m_Value, m_Size = 0.2f;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
		Vector2 m_Offset;

		protected Scrollbar() { }

		public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
		public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
		public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
		public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public float value { get => m_Value; set => Set(value); }

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		int axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
		bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
		RectTransform containerRect => m_HandleRect != null ? m_HandleRect.parent as RectTransform : null;

		void Set(float input, bool sendCallback = true)
		{
			float old = m_Value;
			// The value is only clamped to 0..1; Unity's numberOfSteps, which rounds the value to
			// fixed steps, has no counterpart in this stub.
			m_Value = Mathf.Clamp01(input);
			if (old == value) return;
			UpdateVisuals();
			if (sendCallback) m_OnValueChanged.Invoke(value);
		}

		void UpdateVisuals()
		{
			if (m_HandleRect == null) return;
			Vector2 min = Vector2.zero, max = Vector2.one;
			float movement = Mathf.Clamp01(value) * (1f - m_Size);
			if (reverseValue) { min[axis] = 1f - movement - m_Size; max[axis] = 1f - movement; }
			else { min[axis] = movement; max[axis] = movement + m_Size; }
			m_HandleRect.SetAnchors(min, max);
		}

		protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }
		protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); if (IsActive()) UpdateVisuals(); }

		bool MayDrag(PointerEventData e) => IsActive() && IsInteractable() && e.button == PointerEventData.InputButton.Left;

		// The value that puts the handle's near corner at the pointer (less where the handle was grabbed).
		void UpdateDrag(PointerEventData e)
		{
			RectTransform container = containerRect;
			if (e.button != PointerEventData.InputButton.Left || container == null) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, e.position, e.pressEventCamera, out Vector2 local)) return;
			Vector2 corner = local - m_Offset - container.rect.position - (m_HandleRect.rect.size - m_HandleRect.sizeDelta) * 0.5f;
			float remaining = (axis == 0 ? container.rect.width : container.rect.height) * (1f - m_Size);
			if (remaining <= 0f) return;
			float v = corner[axis] / remaining;
			Set(Mathf.Clamp01(reverseValue ? 1f - v : v));
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!MayDrag(eventData) || containerRect == null) return;
			m_Offset = Vector2.zero;
			if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.pressPosition, eventData.pressEventCamera)
				&& RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.pressPosition, eventData.pressEventCamera, out Vector2 local))
				m_Offset = local - m_HandleRect.rect.center;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (MayDrag(eventData) && containerRect != null) UpdateDrag(eventData);
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!MayDrag(eventData)) return;
			base.OnPointerDown(eventData);
			if (m_HandleRect == null || RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera)) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
			// A press on the track moves the value by one page only; Unity keeps paging each frame
			// while the pointer stays down until the handle reaches it.
			float beyond = local[axis] - m_HandleRect.rect.center[axis];
			float step = Mathf.Approximately(m_Size, 1f) ? 0f : m_Size;
			Set(Mathf.Clamp01(value + ((beyond > 0f) ^ reverseValue ? step : -step)));
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
	}
}
