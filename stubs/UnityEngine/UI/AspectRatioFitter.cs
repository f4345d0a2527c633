// Stand-in for Unity: AspectRatioFitter, which keeps its rect at an aspect ratio: width from height, height from
// width, or fitted inside / enveloping the parent rect (anchors stretched, centred). It resizes at once when it
// or its rect changes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
	public partial class AspectRatioFitter : UIBehaviour, ILayoutSelfController
	{
		public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

		[SerializeField] AspectMode m_AspectMode = AspectMode.None;
		[SerializeField] float m_AspectRatio = 1f;
		DrivenRectTransformTracker m_Tracker;
		RectTransform m_Rect;
		bool m_Updating;

		protected AspectRatioFitter() { }

		public AspectMode aspectMode { get => m_AspectMode; set { if (m_AspectMode != value) { m_AspectMode = value; SetDirty(); } } }
		public float aspectRatio { get => m_AspectRatio; set { if (m_AspectRatio != value) { m_AspectRatio = value; SetDirty(); } } }
		RectTransform rectTransform => m_Rect ??= GetComponent<RectTransform>();

		protected override void OnEnable() { base.OnEnable(); SetDirty(); }

		protected override void OnDisable()
		{
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange() => UpdateRect();
		protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); UpdateRect(); }

		Vector2 ParentSize => rectTransform.parent is RectTransform p ? p.rect.size : Vector2.zero;

		void UpdateRect()
		{
			if (!IsActive() || m_Updating) return;
			m_Updating = true;
			try
			{
				RectTransform rt = rectTransform;
				m_Tracker.Clear();
				switch (m_AspectMode)
				{
					case AspectMode.HeightControlsWidth:
						m_Tracker.Add(this, rt, DrivenTransformProperties.SizeDeltaX);
						rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
						break;
					case AspectMode.WidthControlsHeight:
						m_Tracker.Add(this, rt, DrivenTransformProperties.SizeDeltaY);
						rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
						break;
					case AspectMode.FitInParent:
					case AspectMode.EnvelopeParent:
						if (!(rt.parent is RectTransform)) break;
						m_Tracker.Add(this, rt, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY);
						rt.anchoredPosition = Vector2.zero;
						Vector2 parent = ParentSize, delta = Vector2.zero;
						if ((parent.y * m_AspectRatio < parent.x) ^ (m_AspectMode == AspectMode.FitInParent)) delta.y = parent.x / m_AspectRatio - parent.y;
						else delta.x = parent.y * m_AspectRatio - parent.x;
						rt.SetAnchors(Vector2.zero, Vector2.one);
						rt.sizeDelta = delta;
						break;
				}
			}
			finally { m_Updating = false; }
		}

		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }

		protected void SetDirty() => UpdateRect();
	}
}
