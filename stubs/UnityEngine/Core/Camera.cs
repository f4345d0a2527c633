// Stand-in for Unity: Camera, a Behaviour that keeps its settings (nothing is drawn here; later parts of the
// stand-in add render targets). Camera.main is the first enabled camera tagged "MainCamera". Screen and world
// points convert through the camera's transform, viewport rect and projection (orthographic or perspective),
// so the program's camera (orthographic, size = half the screen height, centred on the screen) makes screen
// space equal world space: origin bottom left, y up, one unit a pixel.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }
	public enum RenderingPath { UsePlayerSettings = -1 }

	public partial class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Host.AllGameObjects())
					if (go._activeInHierarchy && go._tag == "MainCamera")
						foreach (Component c in go._components)
							if (c is Camera camera && camera._enabled && !camera._destroyed) return camera;
				return null;
			}
		}

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public int cullingMask { get; set; } = -1;
		public bool allowHDR { get; set; } = true;
		public bool allowMSAA { get; set; } = true;
		public float depth { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public bool useOcclusionCulling { get; set; } = true;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;

		// The viewport rect in screen pixels.
		Rect PixelRect()
		{
			Rect r = rect;
			return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
		}

		// Half the view's height and width at the given distance in front of the camera.
		void HalfExtents(float distance, Rect pixelRect, out float halfWidth, out float halfHeight)
		{
			halfHeight = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			halfWidth = pixelRect.height == 0f ? 0f : halfHeight * pixelRect.width / pixelRect.height;
		}

		// position.z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect pr = PixelRect();
			HalfExtents(position.z, pr, out float halfWidth, out float halfHeight);
			float vx = pr.width == 0f ? 0f : (position.x - pr.x) / pr.width * 2f - 1f;
			float vy = pr.height == 0f ? 0f : (position.y - pr.y) / pr.height * 2f - 1f;
			Transform t = transform;
			return t.position + t.rotation * new Vector3(vx * halfWidth, vy * halfHeight, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			Rect pr = PixelRect();
			HalfExtents(local.z, pr, out float halfWidth, out float halfHeight);
			float vx = halfWidth == 0f ? 0f : local.x / halfWidth, vy = halfHeight == 0f ? 0f : local.y / halfHeight;
			return new Vector3(pr.x + (vx + 1f) / 2f * pr.width, pr.y + (vy + 1f) / 2f * pr.height, local.z);
		}
	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}
}
