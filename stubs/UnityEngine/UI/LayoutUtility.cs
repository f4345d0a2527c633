// Stand-in for Unity: LayoutUtility, a rect's min, preferred and flexible sizes from its enabled ILayoutElement
// components: the highest layoutPriority that gives a value (>= 0) wins, the largest value among equal priorities.
// Preferred is at least min.
using System;

namespace UnityEngine.UI
{
	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
		public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
		public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

		public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
		public static float GetPreferredWidth(RectTransform rect)
			=> Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
		public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
		public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
		public static float GetPreferredHeight(RectTransform rect)
			=> Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
		public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);

		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
			=> GetLayoutProperty(rect, property, defaultValue, out _);

		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
		{
			source = null;
			if (rect == null) return 0f;
			float value = defaultValue;
			int best = int.MinValue;
			foreach (Component c in rect.gameObject._components.ToArray())
			{
				if (!(c is ILayoutElement e) || c._destroyed || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
				int priority = e.layoutPriority;
				if (priority < best) continue;
				float v = property(e);
				if (v < 0f) continue;
				if (priority > best) { value = v; best = priority; source = e; }
				else if (v > value) { value = v; source = e; }
			}
			return value;
		}
	}
}
