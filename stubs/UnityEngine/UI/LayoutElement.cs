// Stand-in for Unity: LayoutElement, explicit layout sizes for its object (-1 = not set), with a priority over
// the other layout elements there, and ignoreLayout to be left out of the parent's layout group.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f, m_FlexibleWidth = -1f, m_FlexibleHeight = -1f;
		[SerializeField] int m_LayoutPriority = 1;

		protected LayoutElement() { }

		public virtual bool ignoreLayout { get => m_IgnoreLayout; set => Set(ref m_IgnoreLayout, value); }
		public virtual float minWidth { get => m_MinWidth; set => Set(ref m_MinWidth, value); }
		public virtual float minHeight { get => m_MinHeight; set => Set(ref m_MinHeight, value); }
		public virtual float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }
		public virtual float preferredHeight { get => m_PreferredHeight; set => Set(ref m_PreferredHeight, value); }
		public virtual float flexibleWidth { get => m_FlexibleWidth; set => Set(ref m_FlexibleWidth, value); }
		public virtual float flexibleHeight { get => m_FlexibleHeight; set => Set(ref m_FlexibleHeight, value); }
		public virtual int layoutPriority { get => m_LayoutPriority; set => Set(ref m_LayoutPriority, value); }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }

		void Set<T>(ref T field, T value)
		{
			if (field.Equals(value)) return;
			field = value;
			SetDirty();
		}

		protected void SetDirty()
		{
			if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}

		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnTransformParentChanged() => SetDirty();
		protected override void OnDisable() { SetDirty(); base.OnDisable(); }
		protected override void OnDidApplyAnimationProperties() => SetDirty();
		protected override void OnBeforeTransformParentChanged() => SetDirty();
	}
}
