/*
 * Builds a triangular warning placard with rounded corners and an exclamation mark on it.
 * OnPopulateMesh calls DrawRoundedCorner once for each triangle point. Each call appends a fan of
 * placard-coloured vertices and returns the indexes of its arc centre and its two arc ends.
 * OnPopulateMesh then joins those indexes into triangles that fill the rest of the placard, and
 * appends the mark's ten vertices last.
 */
namespace UnityEngine.UI
{
    public class RawImageCautionIcon : RawImageBase
    {
        /// <summary>
        /// Rounding radius in rect units; DrawRoundedCorner shrinks it for a corner when it would
        /// not fit along the shorter edge.
        /// </summary>
        [SerializeField]
        float _radius = 30f;

        [SerializeField]
        Color32 _placardFillColor = new Color(1f, 1f, 0f);

        [SerializeField]
        Color32 _iconFillColor = new Color(0.2f, 0.2f, 0.2f);

        protected RawImageCautionIcon()
        { }

        /// <summary>
        /// Each setter marks the vertices dirty so OnPopulateMesh rebuilds the mesh with the new
        /// value.
        /// </summary>
        public float radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                SetVerticesDirty();
            }
        }

        public Color32 placardFillColor
        {
            get { return _placardFillColor; }
            set
            {
                _placardFillColor = value;
                SetVerticesDirty();
            }
        }

        public Color32 iconFillColor
        {
            get { return _iconFillColor; }
            set
            {
                _iconFillColor = value;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var tex = mainTexture;

            // Cleared first so a null texture or an empty rect leaves no geometry from an earlier
            // build.
            vh.Clear();

            if (tex != null)
            {
                var r = GetPixelAdjustedRect();

                if (r.width == 0 || r.height == 0)
                    return;

                // Rounds the lower-left, top-centre and lower-right points in turn, each time
                // passing the other two points as the ends of the corner's edges.
                var cornerVertices1 =
                    DrawRoundedCorner(vh, r, new Vector2(r.min.x, r.min.y), new Vector2(r.max.x, r.min.y),
                        new Vector2(r.center.x, r.max.y), _radius);

                var cornerVertices2 =
                    DrawRoundedCorner(vh, r, new Vector2(r.center.x, r.max.y), new Vector2(r.min.x, r.min.y),
                        new Vector2(r.max.x, r.min.y), _radius);

                var cornerVertices3 =
                    DrawRoundedCorner(vh, r, new Vector2(r.max.x, r.min.y), new Vector2(r.center.x, r.max.y),
                        new Vector2(r.min.x, r.min.y), _radius);

                // Index 0 is the arc centre. Corners 2 and 3 read their arc ends swapped, so cv21
                // and cv31 are last arc vertices and cv22 and cv32 are first ones.
                var cv10 = cornerVertices1[0];
                var cv11 = cornerVertices1[1];
                var cv12 = cornerVertices1[2];

                var cv20 = cornerVertices2[0];
                var cv21 = cornerVertices2[2];
                var cv22 = cornerVertices2[1];

                var cv30 = cornerVertices3[0];
                var cv31 = cornerVertices3[2];
                var cv32 = cornerVertices3[1];

                // The first triangle spans the three arc centres. Each following pair fills the
                // band between two centres with one arc end from each: the two lower corners, then
                // lower-left with top, then lower-right with top.
                vh.AddTriangle(cv10, cv20, cv30);
                vh.AddTriangle(cv11, cv10, cv30);
                vh.AddTriangle(cv30, cv32, cv11);

                vh.AddTriangle(cv21, cv20, cv10);
                vh.AddTriangle(cv10, cv12, cv21);

                vh.AddTriangle(cv31, cv30, cv20);
                vh.AddTriangle(cv20, cv22, cv31);

                var origin = vh.currentVertCount;

                // Mark sizes all scale from a tenth of the width. For a 100 by 100 rect centred on
                // the origin: effectW 10, effectH 50, rectHeight 65 and y -17.5.
                var effectW = r.width * 0.1f;
                var effectH = effectW * 5;

                var rectWidth = effectW;
                var rectHeight = rectWidth * 6.5f;

                var y = -((r.height - rectHeight) * 0.5f);

                // Outer x bounds span effectW; the inner pair span half that and narrow the foot
                // of the bar. In the example they are -5, -2.5, 2.5 and 5.
                var rectVertMinX = (r.center.x - (effectW * 0.5f));
                var rectVertCenterX = (r.center.x - (effectW * 0.5f * 0.5f));
                var rectVertCenterX2 = (r.center.x + (effectW * 0.5f * 0.5f));
                var rectVertMaxX = (r.center.x + (effectW * 0.5f));

                // From the bottom up: the dot, a half-width gap, then the bar, tapering down to
                // the inner x pair, with a full-width top. In the example y is -42.5, -32.5,
                // -27.5, 12.5 and 22.5, spanning exactly rectHeight.
                var rectVertMinY = (r.center.y + (-effectH * 0.5f) + y);
                var rectVertMaxY = rectVertMinY + rectWidth;
                var rectVertCenterY = rectVertMaxY + (rectWidth * 0.5f);
                var rectVertCenterY2 = rectVertCenterY + (rectWidth * 4f);
                var rectVertMaxY2 = rectVertCenterY2 + rectWidth;

                AddVertex(vh, new Vector3(rectVertMinX, rectVertMinY), _iconFillColor, r);
                AddVertex(vh, new Vector3(rectVertMinX, rectVertMaxY), _iconFillColor, r);
                AddVertex(vh, new Vector3(rectVertMaxX, rectVertMaxY), _iconFillColor, r);
                AddVertex(vh, new Vector3(rectVertMaxX, rectVertMinY), _iconFillColor, r);

                AddVertex(vh, new Vector3(rectVertCenterX, rectVertCenterY), _iconFillColor, r);

                AddVertex(vh, new Vector3(rectVertMinX, rectVertCenterY2), _iconFillColor, r);
                AddVertex(vh, new Vector3(rectVertMinX, rectVertMaxY2), _iconFillColor, r);
                AddVertex(vh, new Vector3(rectVertMaxX, rectVertMaxY2), _iconFillColor, r);
                AddVertex(vh, new Vector3(rectVertMaxX, rectVertCenterY2), _iconFillColor, r);

                AddVertex(vh, new Vector3(rectVertCenterX2, rectVertCenterY), _iconFillColor, r);

                // Vertices 0 to 3 form the dot, 4, 5, 8 and 9 the tapered part, and 5 to 8 the top
                // of the bar.
                vh.AddTriangle(origin + 0, origin + 1, origin + 2);
                vh.AddTriangle(origin + 2, origin + 3, origin + 0);

                vh.AddTriangle(origin + 4, origin + 5, origin + 8);
                vh.AddTriangle(origin + 8, origin + 9, origin + 4);

                vh.AddTriangle(origin + 5, origin + 6, origin + 7);
                vh.AddTriangle(origin + 7, origin + 8, origin + 5);
            }
        }

        /// <summary>
        /// Appends a fan rounding the corner at angularPoint between its edges toward p1 and p2.
        /// Returns the indexes of the arc centre, the first arc vertex and the last arc vertex.
        /// </summary>
        private int[] DrawRoundedCorner(VertexHelper vh, Rect r, Vector2 angularPoint, Vector2 p1, Vector2 p2, float radius)
        {
            float dx1 = angularPoint.x - p1.x;
            float dy1 = angularPoint.y - p1.y;

            float dx2 = angularPoint.x - p2.x;
            float dy2 = angularPoint.y - p2.y;

            // Tangent of half the corner angle; Abs gives the same value whichever way the atan2
            // difference wraps. Radius divided by it is how far from the corner the circle touches
            // each edge, which equals the radius for a 90 degree corner.
            float angle = Mathf.Abs(Mathf.Tan((Mathf.Atan2(dy1, dx1) - Mathf.Atan2(dy2, dx2)) / 2));
            float tangentLength = radius / angle;

            float dist1 = GetLength(dx1, dy1);
            float dist2 = GetLength(dx2, dy2);

            float max = Mathf.Min(dist1, dist2);

            // When that distance passes the shorter edge, the touch point is pinned to that edge's
            // length and the radius is shrunk to match.
            if (tangentLength > max)
            {
                tangentLength = max;
                radius = (float)(max * angle);
            }

            Vector2 tangentPoint1 = GetProportionPoint(angularPoint, tangentLength, dist1, dx1, dy1);
            Vector2 tangentPoint2 = GetProportionPoint(angularPoint, tangentLength, dist2, dx2, dy2);

            // Sum of the vectors from each tangent point to the corner, pointing outward along the
            // bisector. Stepping back against it by the corner-to-centre distance, the hypotenuse
            // of tangentLength and radius, lands on the arc centre.
            float cenX = angularPoint.x * 2 - tangentPoint1.x - tangentPoint2.x;
            float cenY = angularPoint.y * 2 - tangentPoint1.y - tangentPoint2.y;

            float centersDist = GetLength(cenX, cenY);
            float hypotenuse = GetLength(tangentLength, radius);
            Vector2 circlePoint = GetProportionPoint(angularPoint, hypotenuse, centersDist, cenX, cenY);

            float startAngle = Mathf.Atan2(tangentPoint1.y - circlePoint.y, tangentPoint1.x - circlePoint.x);
            float endAngle = Mathf.Atan2(tangentPoint2.y - circlePoint.y, tangentPoint2.x - circlePoint.x);

            // A negative sweep is made positive by starting at the other end. A sweep over half a
            // turn becomes the negative remainder, so the arc goes the shorter way.
            float sweepAngle = endAngle - startAngle;

            if (sweepAngle < 0)
            {
                startAngle = endAngle;
                sweepAngle = -sweepAngle;
            }

            if (sweepAngle > Mathf.PI)
                sweepAngle = -(Mathf.PI * 2 - sweepAngle);

            // Radians to degrees, which gives one arc point per whole degree of sweep.
            const float degreeFactor = 180 / Mathf.PI;
            Vector2[] cornerVector2S = GetArcPoints(circlePoint, startAngle, sweepAngle, radius, degreeFactor);

            var origin = vh.currentVertCount;
            
            AddVertex(vh, circlePoint, _placardFillColor, r);

            for (var i = 0; i < cornerVector2S.Length; i++)
                AddVertex(vh, cornerVector2S[i], _placardFillColor, r);

            for (var i = 0; i < cornerVector2S.Length; i++)
                vh.AddTriangle(origin, origin + i, origin + i + 1);

            return new[] { origin, origin + 1, origin + cornerVector2S.Length };
        }

        private float GetLength(float dx, float dy)
        {
            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// With (dx, dy) running from the target to point and length as its magnitude, this moves
        /// point segment units toward the target.
        /// </summary>
        private Vector2 GetProportionPoint(Vector2 point, float segment, float length, float dx, float dy)
        {
            var factor = segment / length;

            return new Vector2((float)(point.x - (dx * factor)), (float)(point.y - (dy * factor)));
        }

        /// <summary>
        /// The truncated degree count sets the number of points. A 60.7 degree sweep gives 60
        /// points, at 0 to 59 degrees from startAngle.
        /// </summary>
        private Vector2[] GetArcPoints(Vector2 circlePoint, float startAngle, float sweepAngle, float radius, float degreeFactor)
        {
            int steps = (int)Mathf.Abs(sweepAngle * degreeFactor);
            int dir = (int)Mathf.Sign(sweepAngle);
            Vector2[] v = new Vector2[steps];

            for (int i = 0; i < steps; ++i)
            {
                float x = (float)(circlePoint.x + Mathf.Cos(startAngle + dir * i / degreeFactor) * radius);
                float y = (float)(circlePoint.y + Mathf.Sin(startAngle + dir * i / degreeFactor) * radius);
                v[i] = new Vector2(x, y);
            }

            return v;
        }
    }
}
