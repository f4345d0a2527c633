using UnityEngine;

namespace UnityEngine.UI
{
  public class RawImageSpeaker : RawImageBase
  {
    /// <summary>
    /// RawImageSpeaker Serialized Fields
    /// </summary>
    /// <param name="_strokeColor">Color of the speaker outline and sound waves.</param>
    /// <param name="_strokeWeight">Width of the speaker outline; no outline or sound waves are drawn when zero.</param>
    [SerializeField] Color _strokeColor;
    [SerializeField] float _strokeWeight;

    protected RawImageSpeaker()
    {
      _strokeColor = Color.black;
      _strokeWeight = 0;
    }

    /// <summary>
    /// RawImageSpeaker Properties
    /// </summary>
    /// <param name="strokeWeight">Width of the speaker outline; no outline or sound waves are drawn when zero.</param>
    /// <param name="strokeColor">Color of the speaker outline and sound waves.</param>
    public float strokeWeight { get { return _strokeWeight; } set { _strokeWeight = value; SetVerticesDirty(); } }
    public Color strokeColor { get { return _strokeColor; } set { _strokeColor = value; SetVerticesDirty(); } }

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
        DrawSpeaker(vh);
      }
    }

    /// <summary>
    /// Draws the box (p0, p1, p4, p5) and the flared cone (p1 to p4) in the graphic's color. The
    /// outline and the two wave arcs are drawn only when strokeWeight is above zero.
    /// </summary>
    private void DrawSpeaker(VertexHelper vh)
    {
      var r = GetPixelAdjustedRect();

      if (r.width == 0 || r.height == 0)
        return;

      // The box covers the middle 30% of the height and the first 30% of the width. The cone
      // widens to the full height at 60% of the width. For a 100×100 rect with its center at y =
      // 50, the box runs from y = 35 to y = 65.
      var p0 = new Vector2(r.x, r.center.y + r.height * 0.15f);
      var p1 = new Vector2(r.x + r.width * 0.3f, r.center.y + r.height * 0.15f);
      var p2 = new Vector2(r.x + r.width * 0.6f, r.center.y + r.height * 0.50f);
      var p3 = new Vector2(r.x + r.width * 0.6f, r.center.y - r.height * 0.50f);
      var p4 = new Vector2(r.x + r.width * 0.3f, r.center.y - r.height * 0.15f);
      var p5 = new Vector2(r.x, r.center.y - r.height * 0.15f);

      // The literal indices 0 to 7 rely on vh being empty here, which the Clear in OnPopulateMesh
      // guarantees.
      AddVertex(vh, p0, color, r);
      AddVertex(vh, p1, color, r);
      AddVertex(vh, p4, color, r);
      AddVertex(vh, p5, color, r);
      vh.AddTriangle(0, 1, 2);
      vh.AddTriangle(2, 3, 0);

      // p1 and p4 are added a second time so the cone quad gets its own index range, 4 to 7.
      AddVertex(vh, p1, color, r);
      AddVertex(vh, p2, color, r);
      AddVertex(vh, p3, color, r);
      AddVertex(vh, p4, color, r);
      vh.AddTriangle(4, 5, 6);
      vh.AddTriangle(6, 7, 4);

      if (_strokeWeight > 0)
      {
        AddLine(vh, p0, p1, _strokeWeight, _strokeColor, r);
        AddLine(vh, p1, p2, _strokeWeight, _strokeColor, r);
        AddLine(vh, p2, p3, _strokeWeight, _strokeColor, r);
        AddLine(vh, p3, p4, _strokeWeight, _strokeColor, r);
        AddLine(vh, p4, p5, _strokeWeight, _strokeColor, r);
        AddLine(vh, p5, p0, _strokeWeight, _strokeColor, r);
      }

      if (_strokeWeight > 0)
      {
        // The inner wave spans 60% of the height, from 70% to 90% of the width. The outer wave
        // spans the full height and ends at the right edge. Both use half the stroke weight.
        var p7 = new Vector2(r.x + r.width * 0.70f, r.center.y + r.height * 0.3f);
        var p8 = new Vector2(r.x + r.width * 0.70f, r.center.y - r.height * 0.3f);
        var p9 = new Vector2(r.x + r.width * 0.90f, r.center.y);
        AddCurve(vh, p7, p8, p9, _strokeWeight * 0.5f, _strokeColor, r);

        p7 = new Vector2(r.x + r.width * 0.85f, r.center.y + r.height * 0.5f);
        p8 = new Vector2(r.x + r.width * 0.85f, r.center.y - r.height * 0.5f);
        p9 = new Vector2(r.x + r.width, r.center.y);
        AddCurve(vh, p7, p8, p9, _strokeWeight * 0.5f, _strokeColor, r);
      }
    }
  }
}
