// Stand-in for Unity: RectMask2D culling. Each frame before graphics rebuild, every maskable graphic under an
// enabled RectMask2D is culled when its world rect lies wholly outside the intersection of those masks' rects,
// and shown again when it comes back in; graphics that left their masks are shown again.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	internal static class Clipping
	{
		static readonly List<MaskableGraphic> s_culled = new List<MaskableGraphic>();

		// The intersection of the enabled RectMask2D rects above the transform (or on it, with self), or null.
		internal static Rect? ClipRect(Transform t, bool includeSelf)
		{
			Rect? clip = null;
			for (Transform p = includeSelf ? t : t._parent; p != null; p = p._parent)
				foreach (Component c in p.gameObject._components)
					if (c is RectMask2D m && m.isActiveAndEnabled)
					{
						Rect r = m.ClipRect();
						clip = clip is Rect k ? Rect.MinMaxRect(Mathf.Max(k.xMin, r.xMin), Mathf.Max(k.yMin, r.yMin), Mathf.Min(k.xMax, r.xMax), Mathf.Min(k.yMax, r.yMax)) : r;
					}
			return clip;
		}

		internal static bool Outside(Rect r, Rect clip)
			=> clip.width <= 0f || clip.height <= 0f || r.xMax < clip.xMin || r.xMin > clip.xMax || r.yMax < clip.yMin || r.yMin > clip.yMax;

		internal static void Perform()
		{
			var now = new HashSet<MaskableGraphic>();
			foreach (RectMask2D mask in RectMask2D.s_enabled.ToArray())
				foreach (MaskableGraphic g in mask.GetComponentsInChildren<MaskableGraphic>())
				{
					if (!g.maskable || !g.isActiveAndEnabled || now.Contains(g)) continue;
					Rect? clip = ClipRect(g.transform, false);
					if (clip is Rect c && Outside(g.rectTransform.WorldRect(), c)) now.Add(g);
				}
			foreach (MaskableGraphic g in s_culled)
				if (g != null && !now.Contains(g)) g.SetCulled(false);
			foreach (MaskableGraphic g in now) g.SetCulled(true);
			s_culled.Clear();
			s_culled.AddRange(now);
		}

		internal static void Reset() => s_culled.Clear();
	}
}
