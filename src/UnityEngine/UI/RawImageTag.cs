/*
 * Draws the rect as a filled quad plus a triangular pointer whose tip sits at the local origin (0,
 * 0), all in the graphic's color cast to Color32. The fixed vertex indices 0 to 6 hold only
 * because vh.Clear leaves the helper empty first.
 */
using Zalnonex.Platform.Extensions;
using UnityEngine;

namespace UnityEngine.UI
{
  public class RawImageTag : RawImageBase
  {
    protected RawImageTag()
    {

    }

    /// <summary>
    /// raw image on populate mesh override
    /// </summary>
    /// <param name="vh"></param>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
      var tex = mainTexture;

      vh.Clear();

      if (tex != null)
      {
        var r = GetPixelAdjustedRect();

        if (r.width == 0 || r.height == 0)
          return;

        var rect = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

        var isoTip = Vector2.zero;
        var isoBase = Zalnonex.Platform.Utilities.MathUtilities.LineSegmentRectangleIntersection(r.center.x, r.center.y, isoTip.x, isoTip.y, r.xMin, r.xMax, r.yMax, r.yMin);

        var isoLen = Mathf.Sqrt(Mathf.Pow(isoTip.x - isoBase.x, 2) + Mathf.Pow(isoTip.y - isoBase.y, 2));
        // The half angle shrinks as the tip moves away from the rect. A length of 100 gives
        // atan(0.2), about 11.3 degrees. A length of 40 gives about 26.6 degrees, which is capped
        // to 22.5.
        var isoAng = Mathf.Atan(20f / isoLen);
        isoAng = Mathf.Min(isoAng, 22.5f * Mathf.Deg2Rad);

        var isoBase0 = r.center.Rotate(isoTip, 0f + isoAng);
        var isoBase1 = r.center.Rotate(isoTip, 0f - isoAng);

        // On each axis where a base point reaches or passes an edge of r, it is pulled 0.01 back
        // inside before being passed to the intersection calls below.
        if (isoBase0.x <= r.min.x)
          isoBase0.x = r.min.x + 0.01f;
        else if (isoBase0.x >= r.max.x)
          isoBase0.x = r.max.x - 0.01f;

        if (isoBase0.y <= r.min.y)
          isoBase0.y = r.min.y + 0.01f;
        else if (isoBase0.y >= r.max.y)
          isoBase0.y = r.max.y - 0.01f;

        if (isoBase1.x <= r.min.x)
          isoBase1.x = r.min.x + 0.01f;
        else if (isoBase1.x >= r.max.x)
          isoBase1.x = r.max.x - 0.01f;

        if (isoBase1.y <= r.min.y)
          isoBase1.y = r.min.y + 0.01f;
        else if (isoBase1.y >= r.max.y)
          isoBase1.y = r.max.y - 0.01f;

        var isoPt0 = Zalnonex.Platform.Utilities.MathUtilities.LineSegmentRectangleIntersection(isoBase0.x, isoBase0.y, isoTip.x, isoTip.y, r.xMin, r.xMax, r.yMax, r.yMin);
        var isoPt1 = Zalnonex.Platform.Utilities.MathUtilities.LineSegmentRectangleIntersection(isoBase1.x, isoBase1.y, isoTip.x, isoTip.y, r.xMin, r.xMax, r.yMax, r.yMin);

        var c = (Color32)color;

        AddVertex(vh, new Vector3(rect.x, rect.y), c, r);
        AddVertex(vh, new Vector3(rect.x, rect.w), c, r);
        AddVertex(vh, new Vector3(rect.z, rect.w), c, r);
        AddVertex(vh, new Vector3(rect.z, rect.y), c, r);

        AddVertex(vh, new Vector3(isoPt0.x, isoPt0.y), c, r);
        AddVertex(vh, new Vector3(isoTip.x, isoTip.y), c, r);
        AddVertex(vh, new Vector3(isoPt1.x, isoPt1.y), c, r);

        // The pointer triangle uses vertices 4 to 6 and the quad uses 0 to 3. The pointer's
        // triangle is added before the quad's two triangles.
        vh.AddTriangle(4, 5, 6);

        vh.AddTriangle(0, 1, 2);

        vh.AddTriangle(2, 3, 0);
      }
    }
  }
}
