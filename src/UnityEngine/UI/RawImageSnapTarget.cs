/*
 * Draws four short diagonal strokes in the graphic's color, each pointing inward from one corner
 * of the pixel-adjusted rect. The constantStrokeWeight setter marks vertices dirty, so the stroke
 * width is recomputed on the next mesh build. Nothing is drawn without a main texture or when the
 * rect has zero width or height.
 */
using Zalnonex.Platform.Extensions;
using UnityEngine;

namespace UnityEngine.UI
{
  public class RawImageSnapTarget : RawImageBase
  {
    /// <summary>
    /// RawImageSnapTarget Serialized Fields
    /// </summary>
    /// <param name="_constantStrokeWeight">If set to true, scaling does not reduce stroke weight.</param>
    [SerializeField] bool _constantStrokeWeight;

    /// <summary>
    /// RawImageSnapTarget Properties
    /// </summary>
    /// <param name="constantStrokeWeight">If set to true, scaling does not reduce stroke weight.</param>
    public bool constantStrokeWeight { set { _constantStrokeWeight = value; SetVerticesDirty(); } get { return _constantStrokeWeight; } }

    protected RawImageSnapTarget()
    {
      _constantStrokeWeight = false;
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

        var strokeWeight = 3f;

        // The 3-unit stroke is divided by the effective x scale, so a scale of 2 gives 1.5 local
        // units. A zero x scale gives an inverse of 0 and a stroke weight of 0 rather than a
        // division by zero.
        if (_constantStrokeWeight)
        {
          var effScale = gameObject.transform.GetEffectiveScale();
          var inverseOfScaleX = effScale.x == 0 ? 0 : 1 / effScale.x;

          strokeWeight *= inverseOfScaleX;
        }

        // The corner length comes from the width alone and is used on both axes. With width 100,
        // bl0 to bl1 runs from min to min plus (25, 25).
        var corner = r.width * 0.25f;
        var bl0 = new Vector2(r.min.x, r.min.y);
        var bl1 = new Vector2(r.min.x + corner, r.min.y + corner);
        var tr0 = new Vector2(r.min.x + r.width - corner, r.min.y + r.height - corner);
        var tr1 = new Vector2(r.min.x + r.width, r.min.y + r.height);
        var tl0 = new Vector2(r.min.x, r.min.y + r.height);
        var tl1 = new Vector2(r.min.x + corner, r.min.y + r.height - corner);
        var br0 = new Vector2(r.min.x + r.width, r.min.y);
        var br1 = new Vector2(r.min.x + r.width - corner, r.min.y + corner);

        AddLine(vh, bl0, bl1, strokeWeight, color, r);
        AddLine(vh, tr0, tr1, strokeWeight, color, r);
        AddLine(vh, tl0, tl1, strokeWeight, color, r);
        AddLine(vh, br0, br1, strokeWeight, color, r);
      }
    }
  }
}
