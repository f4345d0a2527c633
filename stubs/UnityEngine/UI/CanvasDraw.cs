// Stand-in for Unity: the canvases' draw order (what Unity's canvas batching decides). Each root canvas and each
// nested canvas that overrides sorting draws its own layer; layers go camera canvases first, then screen overlays,
// each by sort order, then in hierarchy order; inside a layer, graphics draw in hierarchy order (later = on top).
// Only active, enabled, unculled graphics are drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	internal static class CanvasDraw
	{
		// Set by EventSystem.RaycastAll while its raycasters run, so that the order is worked out once.
		internal static List<Graphic> s_cached;

		internal static List<Graphic> Order()
		{
			if (s_cached != null) return s_cached;
			var index = new Dictionary<GameObject, int>();
			foreach (GameObject go in Host.AllGameObjects()) index[go] = index.Count;
			var layers = new List<Canvas>();
			foreach (Canvas c in Canvas.s_enabled)
				if (c != null && c.isActiveAndEnabled && c.sortsOwnLayer) layers.Add(c);
			layers.Sort((a, b) =>
			{
				int oa = a.renderMode == RenderMode.ScreenSpaceOverlay ? 1 : 0, ob = b.renderMode == RenderMode.ScreenSpaceOverlay ? 1 : 0;
				if (oa != ob) return oa.CompareTo(ob);
				int sa = a.effectiveSortingOrder, sb = b.effectiveSortingOrder;
				if (sa != sb) return sa.CompareTo(sb);
				return index[a.gameObject].CompareTo(index[b.gameObject]);
			});
			var list = new List<Graphic>();
			foreach (Canvas layer in layers) Collect(layer.transform, list, true);
			return list;
		}

		static void Collect(Transform t, List<Graphic> list, bool layerRoot)
		{
			GameObject go = t.gameObject;
			if (!go.activeInHierarchy) return;
			if (!layerRoot)
				foreach (Component c in go._components)
					if (c is Canvas cv && cv.isActiveAndEnabled && cv.overrideSorting) return;
			foreach (Component c in go._components)
				if (c is Graphic g && g.isActiveAndEnabled && !g.canvasRenderer.cull) list.Add(g);
			foreach (Transform child in t._children) Collect(child, list, false);
		}
	}
}
