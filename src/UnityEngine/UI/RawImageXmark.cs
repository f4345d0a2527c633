/*
 * Draws an X as two 3-unit lines joining opposite corners of the pixel-adjusted rect in the
 * graphic's color, only when a main texture exists and the rect is non-empty.
 */
using UnityEngine;

namespace UnityEngine.UI
{
  public class RawImageXmark : RawImageBase
  {
    protected RawImageXmark()
    {

    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
      var tex = mainTexture;

      vh.Clear();

      if (tex != null)
      {
        var r = GetPixelAdjustedRect();

        if (r.width == 0 || r.height == 0)
          return;

        var v0 = new Vector2(r.min.x, r.min.y);
        var v1 = new Vector2(r.min.x + r.width, r.min.y + r.height);
        var v2 = new Vector2(r.min.x, r.min.y + r.height);
        var v3 = new Vector2(r.min.x + r.width, r.min.y);

        AddLine(vh, v0, v1, 3.0f, color, r);
        AddLine(vh, v2, v3, 3.0f, color, r);
      }
    }
  }
}
