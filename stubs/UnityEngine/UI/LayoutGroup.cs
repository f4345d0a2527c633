// Stand-in for Unity: LayoutGroup, the base of layout groups. CalculateLayoutInputHorizontal collects the active
// children that no ILayoutIgnorer leaves out; subclasses compute their totals (SetLayoutInputForAxis) and place the
// children (SetChildAlongAxis: anchors to the group's top left, position measured from the top left, y down).
// Changes mark the layout for rebuild (SetDirty; during a layout rebuild, on the next frame).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
}

namespace UnityEngine.UI
{
	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
	public abstract partial class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
		protected DrivenRectTransformTracker m_Tracker;
		RectTransform m_Rect;
		Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;
		readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

		protected LayoutGroup() { }

		public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
		public TextAnchor childAlignment { get => m_ChildAlignment; set => SetProperty(ref m_ChildAlignment, value); }
		protected RectTransform rectTransform => m_Rect ??= GetComponent<RectTransform>();
		protected List<RectTransform> rectChildren => m_RectChildren;

		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			foreach (Transform child in rectTransform._children)
			{
				if (!(child is RectTransform rect) || !rect.gameObject.activeInHierarchy) continue;
				ILayoutIgnorer[] ignorers = rect.GetComponents<ILayoutIgnorer>();
				bool include = ignorers.Length == 0;
				foreach (ILayoutIgnorer ignorer in ignorers)
					if (!ignorer.ignoreLayout) { include = true; break; }
				if (include) m_RectChildren.Add(rect);
			}
			m_Tracker.Clear();
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth => GetTotalMinSize(0);
		public virtual float preferredWidth => GetTotalPreferredSize(0);
		public virtual float flexibleWidth => GetTotalFlexibleSize(0);
		public virtual float minHeight => GetTotalMinSize(1);
		public virtual float preferredHeight => GetTotalPreferredSize(1);
		public virtual float flexibleHeight => GetTotalFlexibleSize(1);
		public virtual int layoutPriority => 0;

		protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];
		protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];
		protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];

		// Where the children start on the axis so that the required space sits by the child alignment.
		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			float surplus = rectTransform.rect.size[axis] - required;
			return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
		}

		// 0 for left/top, 0.5 for centre, 1 for right/bottom.
		protected float GetAlignmentOnAxis(int axis)
			=> axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMinSize[axis] = totalMin;
			m_TotalPreferredSize[axis] = totalPreferred;
			m_TotalFlexibleSize[axis] = totalFlexible;
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxisWithScale(rect, axis, pos, 1f);

		protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
		{
			if (rect == null) return;
			m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | (axis == 0 ? DrivenTransformProperties.AnchoredPositionX : DrivenTransformProperties.AnchoredPositionY));
			PlaceAlongAxis(rect, axis, pos, rect.sizeDelta[axis], scaleFactor);
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxisWithScale(rect, axis, pos, size, 1f);

		protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
		{
			if (rect == null) return;
			m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | (axis == 0
				? DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX
				: DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY));
			rect.SetAnchors(new Vector2(0f, 1f), new Vector2(0f, 1f));
			Vector2 sizeDelta = rect.sizeDelta;
			sizeDelta[axis] = size;
			rect.sizeDelta = sizeDelta;
			PlaceAlongAxis(rect, axis, pos, size, scaleFactor);
		}

		// Anchors the child to the top left and puts its near edge at pos from the top left along the axis.
		static void PlaceAlongAxis(RectTransform rect, int axis, float pos, float size, float scaleFactor)
		{
			rect.SetAnchors(new Vector2(0f, 1f), new Vector2(0f, 1f));
			Vector2 p = rect.anchoredPosition;
			p[axis] = axis == 0 ? pos + size * rect.pivot[axis] * scaleFactor : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
			rect.anchoredPosition = p;
		}

		bool isRootLayoutGroup
		{
			get
			{
				Transform parent = transform.parent;
				return parent == null || parent.GetComponent<ILayoutGroup>() == null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		protected override void OnDisable()
		{
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnDidApplyAnimationProperties() => SetDirty();

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			if (isRootLayoutGroup) SetDirty();
		}

		protected virtual void OnTransformChildrenChanged() => SetDirty();

		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
			currentValue = newValue;
			SetDirty();
		}

		protected void SetDirty()
		{
			if (!IsActive()) return;
			if (!CanvasUpdateRegistry.IsRebuildingLayout()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			else StartCoroutine(DelayedSetDirty(rectTransform));
		}

		IEnumerator DelayedSetDirty(RectTransform rect)
		{
			yield return null;
			LayoutRebuilder.MarkLayoutForRebuild(rect);
		}
	}
}
