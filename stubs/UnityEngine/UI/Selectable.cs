// Stand-in for Unity: Selectable, the base of interactive controls (here Scrollbar): interactable (also refused by
// a CanvasGroup above that is not interactable), a target graphic, selection on pointer down.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	public partial class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;
		bool m_GroupsAllowInteraction = true;

		protected Selectable() { }

		public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null); } }
		/// <summary>
		/// targetGraphic is only stored: this stub never tints or swaps it, while Unity's
		/// Selectable changes it as the control becomes highlighted, pressed, selected or disabled.
		/// </summary>
		public Graphic targetGraphic { get; set; }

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
			m_GroupsAllowInteraction = allow;
		}

		protected override void OnEnable() { base.OnEnable(); OnCanvasGroupChanged(); }

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}
}
