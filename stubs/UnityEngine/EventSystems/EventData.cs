// Stand-in for Unity: the data passed with EventSystem events: BaseEventData (the used flag),
// PointerEventData (one pointer button's state: position, press, drag, hover, raycasts) and RaycastResult.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		bool m_Used;

		/// <summary>
		/// This stub drops the eventSystem argument; Unity's BaseEventData keeps it and offers
		/// currentInputModule and selectedObject through it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }

		public virtual void Reset() => m_Used = false;
		public virtual void Use() => m_Used = true;
		public virtual bool used => m_Used;
	}

	public struct RaycastResult
	{
		GameObject m_GameObject;

		public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
		public BaseRaycaster module;
		public float distance;
		public float index;
		public int depth;
		public int sortingOrder;
		public Vector3 worldPosition;
		public Vector3 worldNormal;
		public Vector2 screenPosition;
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public GameObject pointerEnter { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerClick { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public List<GameObject> hovered = new List<GameObject>();
		public bool eligibleForClick { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerPress { get; set; }

		public Camera enterEventCamera => pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null;
		public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;

		public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
		public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
	}
}
