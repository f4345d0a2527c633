/*
 * Draws a tick over the whole rect in the graphic's colour as two 3-unit lines. The tick runs from
 * the left middle down to a third of the way along the bottom, then up to the top-right corner.
 * Nothing is drawn without a texture or with an empty rect.
 */
namespace UnityEngine.UI
{
    /// <summary>
    /// Creates a checkmark.
    /// </summary>
    public class RawImageCheckmark : RawImageBase
    {
        protected RawImageCheckmark()
        { }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var t = mainTexture;

            vh.Clear();

            if (t != null) {
                var r = GetPixelAdjustedRect();

                if (r.width == 0 || r.height == 0)
                    return;

                var p1 = new Vector2(r.min.x, r.center.y);
                var p2 = new Vector2(r.min.x + r.width * 0.33333334f, r.min.y);
                var p3 = new Vector2(r.max.x, r.max.y);

                const float thickness = 3;

                AddLine(vh, p1, p2, thickness, color, r);
                AddLine(vh, p2, p3, thickness, color, r);
            }
        }
    }
}
