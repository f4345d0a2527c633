/*
 * Draws a colour swatch: the rect filled in the graphic's colour with an outline, plus a diagonal
 * mark when that colour is Color.clear. The weight and colour setters mark the vertices dirty so
 * the mesh rebuilds.
 */
namespace UnityEngine.UI
{
    /// <summary>
    /// Creates the design of a color picker.
    /// </summary>
    public class RawImageColorPicker : RawImageBase
    {
        /// <summary>
        /// Line and outline widths; both default to 0 when not set.
        /// </summary>
        [SerializeField]
        float _markWeight;

        [SerializeField]
        float _strokeWeight;

        [SerializeField]
        Color _markColor = Color.black;

        [SerializeField]
        Color _strokeColor = Color.black;

        protected RawImageColorPicker()
        { }

        public Color markColor
        {
            get { return _markColor; }
            set
            {
                _markColor = value;
                SetVerticesDirty();
            }
        }

        public float markWeight
        {
            get { return _markWeight; }
            set
            {
                _markWeight = value;
                SetVerticesDirty();
            }
        }

        public Color strokeColor
        {
            get { return _strokeColor; }
            set
            {
                _strokeColor = value;
                SetVerticesDirty();
            }
        }

        public float strokeWeight
        {
            get { return _strokeWeight; }
            set
            {
                _strokeWeight = value;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var t = mainTexture;

            vh.Clear();

            if (t != null) {
                var r = GetPixelAdjustedRect();

                if (r.width == 0 || r.height == 0)
                    return;

                // Fill and outline are drawn for every colour, so a clear swatch still keeps its
                // outline.
                AddRectangle(vh, r, color, r);
                AddRectangleOutline(vh, r, _strokeWeight, _strokeColor, r);

                // Only a colour equal to Color.clear gets the mark, a line from the lower-left to
                // the upper-right corner in markColor.
                if (color == Color.clear) {
                    var p1 = new Vector2(r.min.x, r.min.y);
                    var p2 = new Vector2(r.max.x, r.max.y);

                    AddLine(vh, p1, p2, _markWeight, _markColor, r);
                }
            }
        }
    }
}
