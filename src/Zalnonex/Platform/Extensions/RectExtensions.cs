using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// Extension methods for <see cref="Rect"/>.
	/// </summary>
	public static class RectExtensions
	{
		/// <summary>
		/// The overlap of two rectangles; empty (zero width or height) where they do not overlap.
		/// </summary>
		public static Rect Intersect(this Rect instance, Rect other)
		{
			float xMin = Mathf.Max(instance.xMin, other.xMin);
			float yMin = Mathf.Max(instance.yMin, other.yMin);
			return Rect.MinMaxRect(xMin, yMin, Mathf.Max(xMin, Mathf.Min(instance.xMax, other.xMax)), Mathf.Max(yMin, Mathf.Min(instance.yMax, other.yMax)));
		}

		/// <summary>
		/// The smallest rectangle holding both.
		/// </summary>
		public static Rect Union(this Rect instance, Rect other)
		{
			return Rect.MinMaxRect(Mathf.Min(instance.xMin, other.xMin), Mathf.Min(instance.yMin, other.yMin), Mathf.Max(instance.xMax, other.xMax), Mathf.Max(instance.yMax, other.yMax));
		}
	}
}
