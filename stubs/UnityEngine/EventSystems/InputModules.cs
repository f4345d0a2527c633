// Stand-in for Unity: BaseInputModule and StandaloneInputModule, which turn the mouse state of the frame (Input)
// into EventSystem events as Unity's module does: raycast under the pointer; on press, deselect if the press is not
// on the selected object's handler, pointer down up the hierarchy (pointerPress = that object or else the click
// handler), potential drag on the drag handler; enter/exit along the hierarchy (and move to the hovered objects);
// begin drag past the drag threshold, drag; on release, up to pointerPress, click when released over the same click
// handler, end drag, and enter/exit again. The scroll wheel goes to the first scroll handler up the hierarchy.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	[RequireComponent(typeof(EventSystem))]
	public abstract partial class BaseInputModule : UIBehaviour
	{
		protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
		EventSystem m_EventSystem;
		BaseEventData m_BaseEventData;

		protected EventSystem eventSystem => m_EventSystem ??= GetComponent<EventSystem>();

		public abstract void Process();
		public virtual void DeactivateModule() { }

		protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
		{
			foreach (RaycastResult r in candidates)
				if (r.gameObject != null) return r;
			return new RaycastResult();
		}

		protected virtual BaseEventData GetBaseEventData()
		{
			m_BaseEventData ??= new BaseEventData(eventSystem);
			m_BaseEventData.Reset();
			return m_BaseEventData;
		}

		protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
		{
			if (g1 == null || g2 == null) return null;
			for (Transform t1 = g1.transform; t1 != null; t1 = t1._parent)
				for (Transform t2 = g2.transform; t2 != null; t2 = t2._parent)
					if (t1 == t2) return t1.gameObject;
			return null;
		}

		// Exit to the objects no longer under the pointer, enter to the new ones, up to their common ancestor.
		protected void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
		{
			if (newEnterTarget == null || data.pointerEnter == null)
			{
				foreach (GameObject h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
				data.hovered.Clear();
				if (newEnterTarget == null)
				{
					data.pointerEnter = null;
					return;
				}
			}
			if (data.pointerEnter == newEnterTarget && newEnterTarget != null)
			{
				if (data.IsPointerMoving())
					foreach (GameObject h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerMoveHandler);
				return;
			}
			GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
			if (data.pointerEnter != null)
				for (Transform t = data.pointerEnter.transform; t != null; t = t._parent)
				{
					if (commonRoot != null && commonRoot.transform == t) break;
					ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
					data.hovered.Remove(t.gameObject);
				}
			data.pointerEnter = newEnterTarget;
			for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t._parent)
			{
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
				if (data.IsPointerMoving()) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerMoveHandler);
				data.hovered.Add(t.gameObject);
			}
		}
	}

	public partial class StandaloneInputModule : BaseInputModule
	{
		readonly PointerEventData[] m_Buttons = new PointerEventData[3];

		protected StandaloneInputModule() { }

		PointerEventData Button(int i)
		{
			if (m_Buttons[i] == null)
			{
				m_Buttons[i] = new PointerEventData(eventSystem) { button = (PointerEventData.InputButton)i, position = Input.mousePosition };
			}
			return m_Buttons[i];
		}

		/// <summary>
		/// Only updateSelected and the mouse are handled here; Unity's StandaloneInputModule also
		/// processes touches and, when navigation events are on, sends move, submit and cancel
		/// events to the selected object, none of which this stub does.
		/// </summary>
		public override void Process()
		{
			GameObject selected = eventSystem.currentSelectedGameObject;
			if (selected != null) ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);

			Vector2 pos = Input.mousePosition;
			PointerEventData left = Button(0);
			left.delta = pos - left.position;
			left.position = pos;
			left.scrollDelta = Input.mouseScrollDelta;
			left.Reset();
			eventSystem.RaycastAll(left, m_RaycastResultCache);
			left.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
			m_RaycastResultCache.Clear();
			for (int i = 1; i < 3; i++)
			{
				PointerEventData b = Button(i);
				b.position = left.position;
				b.delta = left.delta;
				b.scrollDelta = left.scrollDelta;
				b.pointerCurrentRaycast = left.pointerCurrentRaycast;
				b.pointerEnter = left.pointerEnter;
				b.Reset();
			}

			ProcessMousePress(left, 0);
			ProcessMove(left);
			ProcessDrag(left);
			for (int i = 1; i < 3; i++)
			{
				ProcessMousePress(Button(i), i);
				ProcessDrag(Button(i));
			}
			if (left.IsScrolling())
			{
				GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(left.pointerCurrentRaycast.gameObject);
				ExecuteEvents.ExecuteHierarchy(scrollHandler, left, ExecuteEvents.scrollHandler);
			}
		}

		void ProcessMousePress(PointerEventData data, int button)
		{
			GameObject over = data.pointerCurrentRaycast.gameObject;
			if (Input.GetMouseButtonDown(button))
			{
				// Unity sets clickTime on a press and counts repeated presses on the same object
				// within 0.3 seconds in clickCount; this stub leaves clickTime and clickCount
				// untouched, so double clicks are not counted.
				data.eligibleForClick = true;
				data.delta = Vector2.zero;
				data.dragging = false;
				data.useDragThreshold = true;
				data.pressPosition = data.position;
				data.pointerPressRaycast = data.pointerCurrentRaycast;
				GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(over);
				if (selectHandler != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null, data);
				GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
				GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				if (pressed == null) pressed = click;
				data.pointerPress = pressed;
				data.pointerClick = click;
				data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
				if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
			}
			if (Input.GetMouseButtonUp(button)) ReleaseMouse(data, over);
		}

		void ReleaseMouse(PointerEventData data, GameObject over)
		{
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (data.pointerClick != null && data.pointerClick == click && data.eligibleForClick)
				ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
			data.eligibleForClick = false;
			data.pointerPress = null;
			data.pointerClick = null;
			// When a drag was under way, Unity sends a drop event up the hierarchy from the object
			// under the pointer before the end-drag event; this stub sends no drop event.
			if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			data.dragging = false;
			data.pointerDrag = null;
			if (data.button == PointerEventData.InputButton.Left && over != data.pointerEnter)
			{
				HandlePointerExitAndEnter(data, null);
				HandlePointerExitAndEnter(data, over);
			}
		}

		void ProcessMove(PointerEventData data)
			=> HandlePointerExitAndEnter(data, data.pointerCurrentRaycast.gameObject);

		void ProcessDrag(PointerEventData data)
		{
			if (!data.IsPointerMoving() || data.pointerDrag == null) return;
			if (!data.dragging)
			{
				float threshold = eventSystem.pixelDragThreshold;
				if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
				{
					ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
					data.dragging = true;
				}
			}
			if (!data.dragging) return;
			if (data.pointerPress != data.pointerDrag)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		public override void DeactivateModule()
		{
			foreach (PointerEventData data in m_Buttons)
				if (data != null) HandlePointerExitAndEnter(data, null);
			eventSystem.SetSelectedGameObject(null, GetBaseEventData());
		}
	}
}
