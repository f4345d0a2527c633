// Stand-in for Unity: ContentSizeFitter, which sizes its own rect to its min or preferred layout size on each axis
// during the layout pass (as an ILayoutSelfController, before the groups place the children).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
		DrivenRectTransformTracker m_Tracker;
		RectTransform m_Rect;

		protected ContentSizeFitter() { }

		public FitMode horizontalFit { get => m_HorizontalFit; set { if (m_HorizontalFit != value) { m_HorizontalFit = value; SetDirty(); } } }
		public FitMode verticalFit { get => m_VerticalFit; set { if (m_VerticalFit != value) { m_VerticalFit = value; SetDirty(); } } }
		RectTransform rectTransform => m_Rect ??= GetComponent<RectTransform>();

		protected override void OnEnable() { base.OnEnable(); SetDirty(); }

		protected override void OnDisable()
		{
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange() => SetDirty();

		void HandleSelfFittingAlongAxis(int axis)
		{
			FitMode fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
			if (fit == FitMode.Unconstrained) { m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None); return; }
			m_Tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY);
			float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rectTransform, axis) : LayoutUtility.GetPreferredSize(rectTransform, axis);
			rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
		}

		public virtual void SetLayoutHorizontal()
		{
			m_Tracker.Clear();
			HandleSelfFittingAlongAxis(0);
		}

		public virtual void SetLayoutVertical() => HandleSelfFittingAlongAxis(1);

		protected void SetDirty()
		{
			if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}
	}
}
