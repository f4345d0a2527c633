/*
 * Draws a check box: a rectangle filled in the graphic's colour with a stroked outline. When the
 * box is selected, a mark in the chosen style is drawn over its centre half. Every property setter
 * marks the graphic dirty so the mesh is rebuilt; selected marks everything dirty, the others only
 * the vertices.
 */
namespace UnityEngine.UI
{
    /// <summary>
    /// Creates a check box. When selected, a mark in the chosen style is drawn inside the box.
    /// </summary>
    public class RawImageCheckBox : RawImageBase
    {
        public enum MarkStyle
        {
            None,
            Check,
            X,
            Square
        }

        [SerializeField]
        bool _selected;

        [SerializeField]
        MarkStyle _markStyle = MarkStyle.Check;

        [SerializeField]
        Color _markColor = Color.black;

        [SerializeField]
        Color _strokeColor = Color.black;

        protected RawImageCheckBox()
        { }

        /// <summary>
        /// Gets or sets the check box's selected state.
        /// </summary>
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                SetAllDirty();
            }
        }

        public MarkStyle markStyle
        {
            get { return _markStyle; }
            set
            {
                _markStyle = value;
                SetVerticesDirty();
            }
        }

        public Color markColor
        {
            get { return _markColor; }
            set
            {
                _markColor = value;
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

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var t = mainTexture;

            vh.Clear();

            // Nothing is drawn without a texture or with a zero-size rect.
            if (t != null) {
                var r = GetPixelAdjustedRect();

                if (r.width == 0 || r.height == 0)
                    return;

                // The background uses the graphic's own colour; the outline width is fixed at 3
                // units.
                AddRectangle(vh, r, color, r);

                const float strokeWeight = 3;

                AddRectangleOutline(vh, r, strokeWeight, _strokeColor, r);

                // An unselected box stops after the frame.
                if (!_selected)
                    return;

                // Shrinks r to its centre half, moving in a quarter of each size and halving it. A
                // 40 by 40 box at 0, 0 becomes 20 by 20 at 10, 10.
                r.x += r.width * 0.5f * 0.5f;
                r.y += r.height * 0.5f * 0.5f;
                r.width *= 0.5f;
                r.height *= 0.5f;

                // None has no case, so a selected box with that style shows only the frame. The
                // shrunk rect is also the one passed to each drawing call.
                switch (_markStyle) {
                    case MarkStyle.Check: {
                        const float markWeight = 4;
                        // The tick runs from the left middle down to a third of the way along the
                        // bottom, then up to the top-right corner.
                        var p1 = new Vector2(r.min.x, r.center.y);
                        var p2 = new Vector2(r.min.x + r.width * 0.33333334f, r.min.y);
                        var p3 = new Vector2(r.max.x, r.max.y);

                        AddLine(vh, p1, p2, markWeight, _markColor, r);
                        AddLine(vh, p2, p3, markWeight, _markColor, r);
                        break;
                    }
                    case MarkStyle.X: {
                        const float markWeight = 4;
                        // Two diagonals, lower-left to upper-right and upper-left to lower-right.
                        var p1 = new Vector2(r.min.x, r.min.y);
                        var p2 = new Vector2(r.max.x, r.max.y);
                        var p3 = new Vector2(r.min.x, r.max.y);
                        var p4 = new Vector2(r.max.x, r.min.y);

                        AddLine(vh, p1, p2, markWeight, _markColor, r);
                        AddLine(vh, p3, p4, markWeight, _markColor, r);
                        break;
                    }
                    case MarkStyle.Square:
                        AddRectangle(vh, r, _markColor, r);
                        break;
                }
            }
        }
    }
}
