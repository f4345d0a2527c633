// Stand-in for Unity: GraphicRaycaster, which finds the graphics of its canvas under a screen point: raycast
// targets that are drawn, whose rect holds the point and that no raycast filter on them or
// above them refuses (Graphic.Raycast: CanvasGroup blocksRaycasts, masks, ICanvasRaycastFilter). Hits are added
// topmost first, with depth = their place in the draw order.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public partial class GraphicRaycaster : BaseRaycaster
	{
		protected GraphicRaycaster() { }

		public bool ignoreReversedGraphics { get; set; } = true;

		Canvas canvas => GetComponent<Canvas>();

		public override Camera eventCamera
		{
			get
			{
				Canvas c = canvas;
				if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
				return c.worldCamera != null ? c.worldCamera : Camera.main;
			}
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Canvas c = canvas;
			if (c == null || !c.isActiveAndEnabled) return;
			Camera cam = eventCamera;
			Vector2 pos = eventData.position;
			List<Graphic> order = CanvasDraw.Order();
			for (int depth = order.Count - 1; depth >= 0; depth--)
			{
				Graphic g = order[depth];
				if (!g.raycastTarget || g.canvas != c) continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam) || !g.Raycast(pos, cam)) continue;
				Vector3 forward = g.transform.rotation * new Vector3(0f, 0f, 1f);
				Vector3 view = cam == null ? new Vector3(0f, 0f, 1f) : cam.transform.rotation * new Vector3(0f, 0f, 1f);
				if (ignoreReversedGraphics && forward.x * view.x + forward.y * view.y + forward.z * view.z <= 0f) continue;
				RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, pos, cam, out Vector3 world);
				float distance = cam == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? 0f : Vector3.Distance(cam.transform.position, world);
				resultAppendList.Add(new RaycastResult
				{
					gameObject = g.gameObject, module = this, distance = distance, screenPosition = pos, worldPosition = world,
					worldNormal = -forward, index = resultAppendList.Count, depth = depth, sortingOrder = c.effectiveSortingOrder,
				});
			}
		}
	}
}
