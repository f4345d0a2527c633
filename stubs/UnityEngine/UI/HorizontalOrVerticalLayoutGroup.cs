// Stand-in for Unity: HorizontalOrVerticalLayoutGroup and its two groups. Along the layout axis the children
// follow each other with spacing: each gets a size between its min and preferred (lerped by how much space there
// is) plus its share of the surplus by flexible size (force-expand counts as flexible 1); across it each child fills
// the inner size clamped to [min, preferred or all when flexible]. Without control of child size, the child keeps
// its size and is aligned in its cell. Scale counts when childScale* is set.
namespace UnityEngine.UI
{
	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;
		[SerializeField] protected bool m_ChildScaleWidth;
		[SerializeField] protected bool m_ChildScaleHeight;

		public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
		public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => SetProperty(ref m_ChildForceExpandWidth, value); }
		public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => SetProperty(ref m_ChildForceExpandHeight, value); }
		public bool childControlWidth { get => m_ChildControlWidth; set => SetProperty(ref m_ChildControlWidth, value); }
		public bool childControlHeight { get => m_ChildControlHeight; set => SetProperty(ref m_ChildControlHeight, value); }
		public bool childScaleWidth { get => m_ChildScaleWidth; set => SetProperty(ref m_ChildScaleWidth, value); }
		public bool childScaleHeight { get => m_ChildScaleHeight; set => SetProperty(ref m_ChildScaleHeight, value); }

		void Settings(int axis, out bool controlSize, out bool useScale, out bool forceExpand)
		{
			controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
			forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
		}

		static void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
		{
			if (!controlSize)
			{
				min = preferred = child.sizeDelta[axis];
				flexible = 0f;
			}
			else
			{
				min = LayoutUtility.GetMinSize(child, axis);
				preferred = LayoutUtility.GetPreferredSize(child, axis);
				flexible = LayoutUtility.GetFlexibleSize(child, axis);
			}
			if (forceExpand) flexible = Mathf.Max(flexible, 1f);
		}

		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
			Settings(axis, out bool controlSize, out bool useScale, out bool forceExpand);
			float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
			bool across = isVertical ^ (axis == 1);
			foreach (RectTransform child in rectChildren)
			{
				GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
				if (useScale)
				{
					float s = child.localScale[axis];
					min *= s; preferred *= s; flexible *= s;
				}
				if (across)
				{
					totalMin = Mathf.Max(min + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				}
				else
				{
					totalMin += min + spacing;
					totalPreferred += preferred + spacing;
					totalFlexible += flexible;
				}
			}
			if (!across && rectChildren.Count > 0)
			{
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			totalPreferred = Mathf.Max(totalMin, totalPreferred);
			SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			Settings(axis, out bool controlSize, out bool useScale, out bool forceExpand);
			float alignment = GetAlignmentOnAxis(axis);
			bool across = isVertical ^ (axis == 1);
			int count = rectChildren.Count;
			if (across)
			{
				float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
				for (int n = 0; n < count; n++)
				{
					RectTransform child = rectChildren[n];
					GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
					float scale = useScale ? child.localScale[axis] : 1f;
					float required = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
					float start = GetStartOffset(axis, required * scale);
					if (controlSize) SetChildAlongAxisWithScale(child, axis, start, required, scale);
					else SetChildAlongAxisWithScale(child, axis, start + (required - child.sizeDelta[axis]) * alignment, scale);
				}
				return;
			}
			float pos = axis == 0 ? padding.left : padding.top;
			float flexibleMultiplier = 0f;
			float totalMin = GetTotalMinSize(axis), totalPreferred = GetTotalPreferredSize(axis), totalFlexible = GetTotalFlexibleSize(axis);
			float surplus = size - totalPreferred;
			if (surplus > 0f)
			{
				if (totalFlexible == 0f) pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? padding.horizontal : padding.vertical));
				else if (totalFlexible > 0f) flexibleMultiplier = surplus / totalFlexible;
			}
			float minMaxLerp = totalMin != totalPreferred ? Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin)) : 0f;
			for (int n = 0; n < count; n++)
			{
				RectTransform child = rectChildren[n];
				GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
				float scale = useScale ? child.localScale[axis] : 1f;
				float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * flexibleMultiplier;
				if (controlSize) SetChildAlongAxisWithScale(child, axis, pos, childSize, scale);
				else SetChildAlongAxisWithScale(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignment, scale);
				pos += childSize * scale + spacing;
			}
		}
	}

	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected HorizontalLayoutGroup() { }

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, false);
		}

		public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
		public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
		public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
	}

	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected VerticalLayoutGroup() { }

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
		public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
		public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
	}
}
