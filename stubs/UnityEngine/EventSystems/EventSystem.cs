// Stand-in for Unity: EventSystem (the current one, the selected object, raycasts over all raycasters sorted
// topmost first) and BaseRaycaster. The current one runs its input module in its Update, as Unity does (after the
// pending Start calls: what a click creates starts next frame), with the input the host queued (Host.Input.cs).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	[DisallowMultipleComponent]
	public partial class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();

		[SerializeField] bool m_sendNavigationEvents = true;
		[SerializeField] int m_DragThreshold = 10;
		GameObject m_CurrentSelected;
		bool m_SelectionGuard;
		BaseEventData m_DummyData;

		protected EventSystem() { }

		public static EventSystem current => s_systems.Count > 0 ? s_systems[0] : null;

		public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
		public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
		public GameObject currentSelectedGameObject => m_CurrentSelected;
		public BaseInputModule currentInputModule
		{
			get
			{
				foreach (BaseInputModule m in GetComponents<BaseInputModule>())
					if (m.IsActive()) return m;
				return null;
			}
		}

		BaseEventData baseEventDataCache => m_DummyData ??= new BaseEventData(this);

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

		// Deselects the old object and selects the new one (IDeselectHandler / ISelectHandler).
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			m_SelectionGuard = true;
			try
			{
				if (selected == m_CurrentSelected) return;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			finally { m_SelectionGuard = false; }
		}

		// Every enabled raycaster's hits, the topmost first: by draw order (depth: screen overlays above camera canvases,
		// then by canvas sort order, then later in the hierarchy), then nearer, then the raycaster's own order.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			UI.CanvasDraw.s_cached = UI.CanvasDraw.Order();
			try
			{
				foreach (BaseRaycaster r in BaseRaycaster.s_raycasters.ToArray())
					if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
			}
			finally { UI.CanvasDraw.s_cached = null; }
			raycastResults.Sort((a, b) =>
			{
				if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
				if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
				return a.index.CompareTo(b.index);
			});
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_systems.Contains(this)) s_systems.Add(this);
		}

		protected override void OnDisable()
		{
			currentInputModule?.DeactivateModule();
			s_systems.Remove(this);
			base.OnDisable();
		}

		// One frame of input: the active module processes it.
		protected virtual void Update()
		{
			BaseInputModule module = currentInputModule;
			if (current == this && module != null) module.Process();
		}

		internal static void ResetAll() => s_systems.Clear();
	}

	public abstract partial class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> s_raycasters = new List<BaseRaycaster>();

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_raycasters.Contains(this)) s_raycasters.Add(this);
		}

		protected override void OnDisable()
		{
			s_raycasters.Remove(this);
			base.OnDisable();
		}
	}
}
