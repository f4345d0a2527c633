using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
  /// <summary>
  /// Fullscreen media: each item is scaled, keeping its aspect ratio, to the largest size that fits the panel,
  /// and placed by the child alignment.
  /// </summary>
  public class LayoutPanelMediaFullscreenLayoutGroup : LayoutPanelMediaLayoutGroup
  {
    protected override int lineAxis => -1;
    protected override float lineSpacing => 0f;

    protected override void SetLayoutAlongAxis(int axis)
    {
      Vector2 inner = innerSize;
      widthAtWidestPoint = padding.horizontal;
      for (int i = 0; i < rectChildren.Count; i++)
      {
        Vector2 size = GetItemSize(rectChildren[i]);
        size = (size.x > 0 && size.y > 0) ? size * Mathf.Min(inner.x / size.x, inner.y / size.y) : inner;
        widthAtWidestPoint = Mathf.Max(widthAtWidestPoint, size.x + padding.horizontal);
        SetChildAlongAxis(rectChildren[i], axis, GetStartOffset(axis, size[axis]), size[axis]);
      }
    }
  }
}
