// Stand-in for Unity: RectTransformUtility, conversions between screen points and rects. A screen point becomes a
// ray (straight into the screen without a camera, else through the camera) that meets the rect's plane.
namespace UnityEngine
{
	public static partial class RectTransformUtility
	{
		static bool ScreenRay(Camera cam, Vector2 sp, out Vector3 origin, out Vector3 direction)
		{
			if (cam == null)
			{
				origin = new Vector3(sp.x, sp.y, -1000f);
				direction = new Vector3(0f, 0f, 1f);
				return true;
			}
			if (cam.orthographic)
			{
				origin = cam.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 0f));
				direction = cam.transform.rotation * new Vector3(0f, 0f, 1f);
				return true;
			}
			origin = cam.transform.position;
			direction = cam.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 1f)) - origin;
			return direction.sqrMagnitude > 0f;
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			if (rect == null || !ScreenRay(cam, screenPoint, out Vector3 origin, out Vector3 direction)) return false;
			Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f), toPlane = rect.position - origin;
			float denominator = Dot(direction, normal);
			if (System.Math.Abs(denominator) < 1e-6f) return false;
			// Unlike Unity, whose Plane.Raycast fails when the plane lies behind the ray origin,
			// this stub accepts any hit that is not parallel, even one behind the camera.
			worldPoint = origin + direction * (Dot(toPlane, normal) / denominator);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p)) return false;
			Rect r = rect.rect;
			return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
			=> cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

		static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	}
}
