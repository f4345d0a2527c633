// Stand-in for Unity: Mask (clips children to its graphic; showMaskGraphic false hides the graphic itself) and
// RectMask2D (clips children to its rect). Both refuse raycasts outside their rect. The clipping pass
// (Clipping.Perform, each frame before graphics rebuild) culls maskable graphics wholly outside their RectMask2D
// rects and tells them through onCullStateChanged; Host.DescribeScreen leaves out what any mask clips away.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
	public partial class Mask : UIBehaviour, ICanvasRaycastFilter
	{
		[SerializeField] bool m_ShowMaskGraphic = true;

		protected Mask() { }

		public RectTransform rectTransform => transform as RectTransform;
		public Graphic graphic => GetComponent<Graphic>();

		public bool showMaskGraphic
		{
			get => m_ShowMaskGraphic;
			set => m_ShowMaskGraphic = value;
		}

		public virtual bool MaskEnabled() => IsActive() && graphic != null;

		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
			=> !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
	}

	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
	public partial class RectMask2D : UIBehaviour, ICanvasRaycastFilter
	{
		internal static readonly List<RectMask2D> s_enabled = new List<RectMask2D>();

		protected RectMask2D() { }

		public RectTransform rectTransform => transform as RectTransform;

		// The clip rect in world (screen) space.
		internal Rect ClipRect() => rectTransform.WorldRect();

		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
			=> !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_enabled.Contains(this)) s_enabled.Add(this);
		}

		protected override void OnDisable()
		{
			s_enabled.Remove(this);
			base.OnDisable();
		}
	}
}
