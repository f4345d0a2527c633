// Stand-in for Unity: CanvasScaler, which sets its root canvas's scaleFactor (and referencePixelsPerUnit) on enable
// and every frame: a constant factor, or, scaling with the screen size, the screen size over the reference
// resolution (matching width or height on a log scale, or the smaller ratio to expand, the larger to shrink).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas)), DisallowMultipleComponent]
	public partial class CanvasScaler : UIBehaviour
	{
		/// <summary>
		/// Unity's enum also has ConstantPhysicalSize, which this stub lacks.
		/// </summary>
		public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		float m_ScaleFactor = 1f, m_MatchWidthOrHeight, m_ReferencePixelsPerUnit = 100f;
		Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
		ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;

		protected CanvasScaler() { }

		public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Handle(); } }
		public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.01f, value); Handle(); } }
		public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set { m_ReferencePixelsPerUnit = value; Handle(); } }
		public Vector2 referenceResolution
		{
			get => m_ReferenceResolution;
			set
			{
				const float minimum = 0.00001f;
				m_ReferenceResolution = new Vector2(Mathf.Max(value.x, minimum), Mathf.Max(value.y, minimum));
				Handle();
			}
		}
		public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set { m_ScreenMatchMode = value; Handle(); } }
		public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = Mathf.Clamp01(value); Handle(); } }

		protected override void OnEnable() { base.OnEnable(); Handle(); }

		protected override void OnDisable()
		{
			Apply(1f, 100f);
			base.OnDisable();
		}

		protected virtual void Update() => Handle();

		protected virtual void Handle()
		{
			Canvas c = GetComponent<Canvas>();
			// A world-space canvas is left untouched here, while Unity's CanvasScaler sets its
			// scale factor and reference pixels per unit from dynamicPixelsPerUnit and
			// referencePixelsPerUnit.
			if (!isActiveAndEnabled || c == null || !c.isRootCanvas || c.renderMode == RenderMode.WorldSpace) return;
			float factor = m_ScaleFactor;
			if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
			{
				float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
				switch (m_ScreenMatchMode)
				{
					case ScreenMatchMode.MatchWidthOrHeight:
						float logWidth = (float)System.Math.Log(w, 2), logHeight = (float)System.Math.Log(h, 2);
						factor = (float)System.Math.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
						break;
					case ScreenMatchMode.Expand: factor = Mathf.Min(w, h); break;
					case ScreenMatchMode.Shrink: factor = Mathf.Max(w, h); break;
				}
			}
			Apply(factor, m_ReferencePixelsPerUnit);
		}

		void Apply(float factor, float pixelsPerUnit)
		{
			Canvas c = GetComponent<Canvas>();
			if (c == null) return;
			if (c.scaleFactor != factor) c.scaleFactor = factor;
			c.referencePixelsPerUnit = pixelsPerUnit;
		}
	}
}
