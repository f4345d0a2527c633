// Stand-in for Unity (part of RectTransform used by the UGUI layer): both anchors set at once, so that a layout
// group moving a child to its top-left corner does not report a passing size.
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
	}
}
