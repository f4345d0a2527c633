/*
 * Draws a window frame: a light gray panel filling the rect, a tab across its top 15 percent, and
 * a 2-unit border on all four sides, with the tab and border in the graphic's color. The panel and
 * tab use fixed indices 0 to 7, which hold only because vh.Clear empties the helper first. The
 * border quads read currentVertCount instead. Nothing is drawn without a main texture or with a
 * zero-size rect.
 */
using UnityEngine;

namespace UnityEngine.UI
{
  public class RawImageWindow : RawImageBase
  {
    protected RawImageWindow()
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

        //add window panel
        var rect = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

        // Each channel is 208/256, about 0.81, and this panel color does not use the graphic's
        // color.
        var clr = new Color(208f / 256f, 208f / 256f, 208f / 256f);
        AddVertex(vh, new Vector3(rect.x, rect.y), clr, r);
        AddVertex(vh, new Vector3(rect.x, rect.w), clr, r);
        AddVertex(vh, new Vector3(rect.z, rect.w), clr, r);
        AddVertex(vh, new Vector3(rect.z, rect.y), clr, r);

        vh.AddTriangle(0, 1, 2);

        vh.AddTriangle(2, 3, 0);


        //add tab
        var minX = new Vector3(r.min.x, r.max.y);
        // For a height of 200, the tab spans from y max down to y max minus 30.
        var toX1 = new Vector3(r.min.x, r.max.y - r.height * 0.15f);
        var toX2 = new Vector3(r.max.x, r.max.y - r.height * 0.15f);
        var maxX = new Vector3(r.max.x, r.max.y);

        AddVertex(vh, new Vector3(minX.x, minX.y), color, r);
        AddVertex(vh, new Vector3(toX1.x, toX1.y), color, r);
        AddVertex(vh, new Vector3(toX2.x, toX2.y), color, r);
        AddVertex(vh, new Vector3(maxX.x, maxX.y), color, r);

        vh.AddTriangle(4, 5, 6);

        vh.AddTriangle(6, 7, 4);


        //add outline
        var inner = new Vector4(r.x + 2f, r.y + 2f, r.x + r.width - 2f, r.y + r.height - 2f);

        // Each border side is a trapezoid from the outer edge to the edge inset by 2, built from
        // triangles (0,1,3) and (1,2,3) relative to this start index.
        var vertexStart = vh.currentVertCount;

        //add left outline
        AddVertex(vh, new Vector3(rect.x, rect.y), color, r);
        AddVertex(vh, new Vector3(rect.x, rect.w), color, r);
        AddVertex(vh, new Vector3(inner.x, inner.w), color, r);
        AddVertex(vh, new Vector3(inner.x, inner.y), color, r);

        vh.AddTriangle(vertexStart + 0, vertexStart + 1, vertexStart + 3);

        vh.AddTriangle(vertexStart + 1, vertexStart + 2, vertexStart + 3);

        //add top outline
        vertexStart = vh.currentVertCount;

        AddVertex(vh, new Vector3(rect.x, rect.w), color, r);
        AddVertex(vh, new Vector3(rect.z, rect.w), color, r);
        AddVertex(vh, new Vector3(inner.z, inner.w), color, r);
        AddVertex(vh, new Vector3(inner.x, inner.w), color, r);

        vh.AddTriangle(vertexStart + 0, vertexStart + 1, vertexStart + 3);

        vh.AddTriangle(vertexStart + 1, vertexStart + 2, vertexStart + 3);

        //add right outline
        vertexStart = vh.currentVertCount;

        AddVertex(vh, new Vector3(rect.z, rect.w), color, r);
        AddVertex(vh, new Vector3(rect.z, rect.y), color, r);
        AddVertex(vh, new Vector3(inner.z, inner.y), color, r);
        AddVertex(vh, new Vector3(inner.z, inner.w), color, r);

        vh.AddTriangle(vertexStart + 0, vertexStart + 1, vertexStart + 3);

        vh.AddTriangle(vertexStart + 1, vertexStart + 2, vertexStart + 3);

        //add bottom outline
        vertexStart = vh.currentVertCount;

        AddVertex(vh, new Vector3(rect.z, rect.y), color, r);
        AddVertex(vh, new Vector3(rect.x, rect.y), color, r);
        AddVertex(vh, new Vector3(inner.x, inner.y), color, r);
        AddVertex(vh, new Vector3(inner.z, inner.y), color, r);

        // Each side lists its outer edge first and then its inner edge in reverse, so the two
        // triangles split the trapezoid along its 1 to 3 diagonal.
        vh.AddTriangle(vertexStart + 0, vertexStart + 1, vertexStart + 3);

        vh.AddTriangle(vertexStart + 1, vertexStart + 2, vertexStart + 3);
      }
    }
  }
}
