// Stand-in for Unity: Canvas. Keeps its render settings and sorting. A root canvas (no canvas above it) in a
// screen-space mode keeps its RectTransform over the whole screen: pivot in the middle, size = screen size /
// scaleFactor, scale = scaleFactor, centred on the screen, so that world space is screen pixels (origin bottom
// left, y up). Enabled canvases are listed for the raycaster and Host.DescribeScreen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[Flags]
	public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, Normal = 8, Tangent = 16 }

	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
	public sealed partial class Canvas : Behaviour
	{
		internal static readonly List<Canvas> s_enabled = new List<Canvas>();
		static Material s_defaultMaterial;

		RenderMode _renderMode;
		float _scaleFactor = 1f;

		Camera _worldCamera;
		float _referencePixelsPerUnit = 100f;

		// A nested canvas renders as its root does: mode, camera and scale come from the root.
		public RenderMode renderMode { get => isRootCanvas ? _renderMode : rootCanvas.renderMode; set { _renderMode = value; UpdateRootRect(); } }
		public Camera worldCamera { get => isRootCanvas ? _worldCamera : rootCanvas.worldCamera; set { _worldCamera = value; UpdateRootRect(); } }
		public float planeDistance { get; set; } = 100f;
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float referencePixelsPerUnit { get => isRootCanvas ? _referencePixelsPerUnit : rootCanvas.referencePixelsPerUnit; set => _referencePixelsPerUnit = value; }
		public bool pixelPerfect { get; set; }
		public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
		public bool vertexColorAlwaysGammaSpace { get; set; }

		public float scaleFactor
		{
			get => isRootCanvas ? _scaleFactor : rootCanvas.scaleFactor;
			set { if (value <= 0f) return; _scaleFactor = value; UpdateRootRect(); }
		}

		// The nearest enabled canvas above this one, or null.
		internal Canvas parentCanvas
		{
			get
			{
				for (Transform t = transform._parent; t != null; t = t._parent)
					foreach (Component c in t.gameObject._components)
						if (c is Canvas cv && cv.isActiveAndEnabled) return cv;
				return null;
			}
		}

		public bool isRootCanvas => parentCanvas == null;

		public Canvas rootCanvas
		{
			get
			{
				Canvas c = this;
				for (Canvas p = parentCanvas; p != null; p = p.parentCanvas) c = p;
				return c;
			}
		}

		// The order this canvas sorts by: its own when it is a root or overrides sorting, else its parent's.
		internal int effectiveSortingOrder
		{
			get
			{
				Canvas p = overrideSorting ? null : parentCanvas;
				return p == null ? sortingOrder : p.effectiveSortingOrder;
			}
		}

		// True for a canvas that draws its own layer (a root, or a nested canvas that overrides sorting).
		internal bool sortsOwnLayer => overrideSorting || isRootCanvas;

		public static Material GetDefaultCanvasMaterial() => s_defaultMaterial ??= new Material(Shader.Find("UI/Default"));

		// Runs the pending layout rebuilds and graphic rebuilds now.
		public static void ForceUpdateCanvases() => UI.CanvasUpdateRegistry.PerformUpdate();

		internal void UpdateRootRect()
		{
			if (!isActiveAndEnabled || _renderMode == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt)) return;
			float s = _scaleFactor;
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.localScale = new Vector3(s, s, s);
			rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
			Camera cam = _worldCamera;
			float z = _renderMode == RenderMode.ScreenSpaceCamera && cam != null ? cam.transform.position.z + planeDistance : 0f;
			rt.anchoredPosition3D = new Vector3(Screen.width / 2f, Screen.height / 2f, z);
		}

		internal static void UpdateRootRects()
		{
			foreach (Canvas c in s_enabled.ToArray()) c.UpdateRootRect();
		}

		void OnEnable()
		{
			if (!s_enabled.Contains(this)) s_enabled.Add(this);
		}

		void OnDisable() => s_enabled.Remove(this);
	}
}
