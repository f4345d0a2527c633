// Stand-in for Unity: Selectable, the base of interactive controls (here Scrollbar): interactable (also refused by
// a CanvasGroup above that is not interactable), a target graphic tinted by the colour block for the normal,
// highlighted, pressed, selected and disabled states, selection on pointer down.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
		public float colorMultiplier;

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
			pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
			disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f,
		};
	}

	[DisallowMultipleComponent]
	public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] Graphic m_TargetGraphic;
		bool m_GroupsAllowInteraction = true, m_Pointer, m_Pressed, m_Selected;

		protected Selectable() { }

		public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null); UpdateState(); } }
		public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; UpdateState(); } }

		public virtual bool IsInteractable() => m_GroupsAllowInteraction && m_Interactable;

		protected override void OnCanvasGroupChanged()
		{
			bool allow = true;
			for (Transform t = transform; t != null && allow; t = t._parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g == null || !g.isActiveAndEnabled) continue;
				allow = g.interactable;
				if (g.ignoreParentGroups) break;
			}
			if (allow == m_GroupsAllowInteraction) return;
			m_GroupsAllowInteraction = allow;
			UpdateState();
		}

		protected override void OnEnable() { base.OnEnable(); OnCanvasGroupChanged(); UpdateState(); }
		protected override void OnDisable() { m_Pointer = m_Pressed = m_Selected = false; UpdateState(); base.OnDisable(); }

		void UpdateState()
		{
			if (m_TargetGraphic == null) return;
			Color c = !IsInteractable() ? m_Colors.disabledColor : m_Pressed ? m_Colors.pressedColor : m_Pointer ? m_Colors.highlightedColor
				: m_Selected ? m_Colors.selectedColor : m_Colors.normalColor;
			m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, 0f, true, true);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			m_Pressed = true;
			UpdateState();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Pressed = false;
			UpdateState();
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { m_Pointer = true; UpdateState(); }
		public virtual void OnPointerExit(PointerEventData eventData) { m_Pointer = false; UpdateState(); }
		public virtual void OnSelect(BaseEventData eventData) { m_Selected = true; UpdateState(); }
		public virtual void OnDeselect(BaseEventData eventData) { m_Selected = false; UpdateState(); }
	}
}
