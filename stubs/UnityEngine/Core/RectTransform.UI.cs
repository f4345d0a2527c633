// Stand-in for Unity (part of RectTransform used by the UGUI layer): both anchors set at once, so that a layout
// group moving a child to its top-left corner does not report a passing size; and its box on the screen.
namespace UnityEngine
{
	public sealed partial class RectTransform
	{
		internal void SetAnchors(Vector2 min, Vector2 max)
		{
			_anchorMin = min;
			_anchorMax = max;
			CheckDimensions(true);
		}

		// The axis-aligned box of the world corners (screen pixels for a screen-space canvas).
		internal Rect WorldRect()
		{
			var corners = new Vector3[4];
			GetWorldCorners(corners);
			float xMin = corners[0].x, xMax = xMin, yMin = corners[0].y, yMax = yMin;
			foreach (Vector3 c in corners)
			{
				xMin = Mathf.Min(xMin, c.x); xMax = Mathf.Max(xMax, c.x);
				yMin = Mathf.Min(yMin, c.y); yMax = Mathf.Max(yMax, c.y);
			}
			return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		}
	}
}
