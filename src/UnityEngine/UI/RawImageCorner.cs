/*
 * Fills one triangular half of the rect, the half that holds the chosen corner. The triangle is
 * made of that corner and its two neighbouring corners, so its long side is the diagonal between
 * the neighbours.
 */
namespace UnityEngine.UI
{
    /// <summary>
    /// Paints one of a RawImage's corners.
    /// </summary>
    public class RawImageCorner : RawImageBase
    {
        public enum Corner
        {
            None,
            LowerLeft,
            LowerRight,
            UpperLeft,
            UpperRight,
        }

        /// <summary>
        /// Defaults to None, which matches no case below, so nothing is drawn until a corner is
        /// chosen.
        /// </summary>
        [SerializeField]
        Corner _corner;

        protected RawImageCorner()
        { }

        public Corner corner
        {
            get { return _corner; }
            set
            {
                _corner = value;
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

                var lowerLeft = new Vector2(r.min.x, r.min.y);
                var upperRight = new Vector2(r.max.x, r.max.y);
                var upperLeft = new Vector2(r.min.x, r.max.y);
            
                var lowerRight = new Vector2(r.max.x, r.min.y);
            
            
                // Each case lists the chosen corner first. For LowerLeft on a 100 by 50 rect at 0,
                // 0 the triangle is (0,0), (0,50), (100,0), leaving the upper-right half empty.
                switch (_corner) {
                    case Corner.LowerLeft:
                        AddTriangle(vh, lowerLeft, upperLeft, lowerRight, color, r);
                        break;
                    case Corner.LowerRight:
                        AddTriangle(vh, lowerRight, lowerLeft, upperRight, color, r);
                        break;
                    case Corner.UpperLeft:
                        AddTriangle(vh, upperLeft, upperRight, lowerLeft, color, r);
                        break;
                    case Corner.UpperRight:
                        AddTriangle(vh, upperRight, lowerRight, upperLeft, color, r);
                        break;
                }
            }
        }
    }
}
