// Stand-in for Unity: LayoutRebuilder. MarkLayoutForRebuild finds the outermost enabled layout group above the
// rect (or the rect itself when it has a layout controller) and queues it; the queue is rebuilt each frame before
// the graphics (CanvasUpdateRegistry), shallowest root first. A rebuild runs, horizontally then vertically: the
// layout inputs of every ILayoutElement bottom-up (children first), then the ILayoutControllers top-down (self
// controllers before groups). Marks made while the layout is being rebuilt are dropped, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class LayoutRebuilder
	{
		static readonly List<RectTransform> s_pending = new List<RectTransform>();

		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			if (rect == null || rect.gameObject == null) return;
			RectTransform root = rect;
			for (RectTransform parent = rect._parent as RectTransform; parent != null; parent = parent._parent as RectTransform)
			{
				if (!HasEnabled<ILayoutGroup>(parent)) break;
				root = parent;
			}
			if (root == rect && !HasEnabled<ILayoutController>(rect)) return;
			if (CanvasUpdateRegistry.IsRebuildingLayout() || s_pending.Contains(root)) return;
			s_pending.Add(root);
		}

		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null) return;
			Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
			Control(layoutRoot, c => c.SetLayoutHorizontal());
			Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
			Control(layoutRoot, c => c.SetLayoutVertical());
		}

		internal static void RebuildPending()
		{
			var roots = new List<RectTransform>(s_pending);
			s_pending.Clear();
			roots.RemoveAll(r => r == null);
			roots.Sort((a, b) => Depth(a).CompareTo(Depth(b)));
			foreach (RectTransform root in roots)
				if (root != null) Host.Call(() => ForceRebuildLayoutImmediate(root));
		}

		internal static void Reset() => s_pending.Clear();

		static int Depth(Transform t)
		{
			int d = 0;
			for (; t._parent != null; t = t._parent) d++;
			return d;
		}

		static bool Enabled(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

		static bool HasEnabled<T>(RectTransform rect)
		{
			foreach (Component c in rect.gameObject._components)
				if (c is T && Enabled(c)) return true;
			return false;
		}

		static List<T> EnabledComponents<T>(RectTransform rect)
		{
			var list = new List<T>();
			foreach (Component c in rect.gameObject._components.ToArray())
				if (c is T t && !c._destroyed && Enabled(c)) list.Add(t);
			return list;
		}

		static void Calculate(RectTransform rect, Action<ILayoutElement> action)
		{
			if (rect == null) return;
			List<ILayoutElement> elements = EnabledComponents<ILayoutElement>(rect);
			if (elements.Count == 0 && rect.GetComponent<ILayoutGroup>() == null) return;
			foreach (Transform child in rect._children.ToArray()) Calculate(child as RectTransform, action);
			foreach (ILayoutElement e in elements) action(e);
		}

		static void Control(RectTransform rect, Action<ILayoutController> action)
		{
			if (rect == null) return;
			List<ILayoutController> controllers = EnabledComponents<ILayoutController>(rect);
			if (controllers.Count == 0) return;
			foreach (ILayoutController c in controllers) if (c is ILayoutSelfController) action(c);
			foreach (ILayoutController c in controllers) if (!(c is ILayoutSelfController)) action(c);
			foreach (Transform child in rect._children.ToArray()) Control(child as RectTransform, action);
		}
	}
}
