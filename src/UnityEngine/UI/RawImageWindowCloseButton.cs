using UnityEngine;

namespace UnityEngine.UI
{
  public class RawImageWindowCloseButton : RawImageBase
  {
    /// <summary>
    /// RawImageWindowCloseButton Serialized Fields
    /// </summary>
    /// <param name="_markColor">Color of the cross drawn on the button.</param>
    [SerializeField] Color _markColor = Color.white;

    protected RawImageWindowCloseButton()
    {

    }

    /// <summary>
    /// RawImageWindowCloseButton Properties
    /// </summary>
    /// <param name="markColor">Color of the cross drawn on the button.</param>
    public Color markColor { set { _markColor = value; SetVerticesDirty(); } get { return _markColor; } }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
      var tex = mainTexture;

      vh.Clear();

      if (tex != null)
      {
        var r = GetPixelAdjustedRect();

        if (r.width == 0 || r.height == 0)
          return;

        // The background uses color and the cross uses markColor.
        AddRectangle(vh, r, color, r);

        // This shrinks r to the centered half-size area. A 40×40 rect at the origin becomes 10 to
        // 30 on both axes. AddLine below receives the shrunken r.
        r.x += r.width * 0.5f * 0.5f;
        r.y += r.height * 0.5f * 0.5f;
        r.width *= 0.5f;
        r.height *= 0.5f;

        var v0 = new Vector2(r.min.x, r.min.y);
        var v1 = new Vector2(r.max.x, r.max.y);
        var v2 = new Vector2(r.min.x, r.max.y);
        var v3 = new Vector2(r.max.x, r.min.y);

        // The cross is drawn corner to corner in the shrunken area with a fixed 4-unit width.
        AddLine(vh, v0, v1, 4f, _markColor, r);
        AddLine(vh, v2, v3, 4f, _markColor, r);
      }
    }
  }
}
