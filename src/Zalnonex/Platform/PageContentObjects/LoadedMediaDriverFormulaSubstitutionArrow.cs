/*
 * Builds the outline of a bent arrow as a list of LineWorks points: a stroke from a start point to
 * a vertical segment, then to a lower horizontal segment, then to an end point, with rounded bends
 * and a triangular arrowhead at the end. Callers set world-space start and end points, which reset
 * the three bends, and may then shift the vertical and horizontal segments through verticalLineX
 * and lowerHorizontalLineY. Each of these setters marks a dirty flag, and reading points rebuilds
 * the cached list in the object's local space only while that flag is set. MakeRadiusCorner turns
 * each bend into two points whose handles round it off.
 */
using LineWorks;
using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverFormulaSubstitutionArrow : MonoBehaviour
    {
        /// <summary>
        /// Base sizes in unscaled units; the properties below multiply them by effectiveScale each
        /// time they are read.
        /// </summary>
        private const float _ARROWHEAD_WIDTH = 12;
        private const float _ARROWHEAD_HEIGHT = 16;
        private const float _ARROW_RADIUS = 60;
        /// <summary>
        /// Factor taken from GetMinLossyScaleSafe on this transform, so arrowhead size and corner
        /// radius follow the object's scale in the hierarchy.
        /// </summary>
        private float effectiveScale
        {
            get
            {
                return transform.GetMinLossyScaleSafe();
            }
        }
        private float ARROWHEAD_WIDTH => _ARROWHEAD_WIDTH * effectiveScale;
        private float ARROWHEAD_HEIGHT => _ARROWHEAD_HEIGHT * effectiveScale;
        private float ARROW_RADIUS => _ARROW_RADIUS * effectiveScale;





        /// <summary>
        /// Path vertices in world space: _point1 is the start, _point5 the arrow tip, and _point2
        /// to _point4 the three bends, giving segments 1→2 on the start's row, 2→3 on
        /// verticalLineX, 3→4 on lowerHorizontalLineY, then 4→5.
        /// </summary>
        Vector2 _point1 = new Vector2(0,0);
        Vector2 _point2 = new Vector2(0, 0);
        Vector2 _point3 = new Vector2(0, 0);
        Vector2 _point4 = new Vector2(0, 0);
        Vector2 _point5 = new Vector2(0, 0);

        /// <summary>
        /// Set by the four point setters and cleared when points rebuilds the list.
        /// </summary>
        bool _dirty = false;

        /// <summary>
        /// Cached result of points; the same instance is cleared and refilled on each rebuild, so a
        /// list a caller already holds changes with it.
        /// </summary>
        List<LW_Point2D> _points = new List<LW_Point2D>();


        bool _isInDenominator = false;
        string _variableName;

        GameObject _given;

        GameObject _match;

        LW_Path2D _path;


        void Start()
        {

        }



        public Vector2 startPoint
        {
            get
            {
                return _point1;
            }
            set
            {
                // Assigning the start resets all three bends, so verticalLineX and
                // lowerHorizontalLineY must be set after both endpoints or their values are lost.
                _dirty = true;
                _point1 = value;
                SetIntermediatePoints();
            }
        }

        public Vector2 endPoint
        {
            get
            {
                return _point5;
            }

            set
            {
                _dirty = true;
                _point5 = value;
                SetIntermediatePoints();
            }
        }

        public float verticalLineX
        {
            get
            {
                // Both fields get the same value through the setter and through
                // SetIntermediatePoints, so the maximum just returns that shared x.
                return Mathf.Max(_point2.x, _point3.x);
            }

            set
            {
                // Only bends 2 and 3 move; the endpoints and bend 4 keep their positions.
                _dirty = true;
                _point2.x = value;
                _point3.x = value;
            }
        }

        public float lowerHorizontalLineY
        {
            get
            {
                return Mathf.Max(_point3.y, _point4.y);
            }

            set
            {
                // Moves bends 3 and 4 together so the segment between them stays horizontal.
                _dirty = true;
                _point3.y = value;
                _point4.y = value;
            }
        }

        public bool isInDenominator
        {
            get
            {
                return _isInDenominator;
            }

            set
            {
                _isInDenominator = value;
            }
        }

        public bool isBacktracked
        {
            get
            {
                // Compares truncated x values: true when the first three vertices reach further
                // right than the last two. Example: x values 10.7, 50.2, 50.2 give 50; bends 4 and
                // end at 40.9 give 40; 50 > 40, so it is backtracked.
                return (int)Mathf.Max(_point1.x, _point2.x, _point3.x) > (int)Mathf.Min(_point4.x, _point5.x);
            }
        }

        public string variableName
        {
            get
            {
                return _variableName;
            }

            set
            {
                _variableName = value;
            }
        }

        /// <summary>
        /// These references are only stored here; setting them does not mark the path dirty.
        /// </summary>
        public GameObject given
        {
            get
            {
                return _given;
            }

            set
            {
                _given = value;
            }
        }

        public GameObject match
        {
            get
            {
                return _match;
            }

            set
            {
                _match = value;
            }
        }

        public LW_Path2D path
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }




        /// <summary>
        /// Bend 2 goes to the end's x on the start's row, and bends 3 and 4 sit on the end point
        /// itself, so the last two segments have zero length until verticalLineX or
        /// lowerHorizontalLineY move them.
        /// </summary>
        void SetIntermediatePoints()
        {
            _point2 = new Vector2(_point5.x, _point1.y);
            _point3 = new Vector2(_point5.x, _point5.y);
            _point4 = new Vector2(_point5.x, _point5.y);

        }



        public List<LW_Point2D> points
        {
            get
            {
                // The list is rebuilt only after a point setter has run; moving the transform
                // alone does not mark it dirty, so the output stays in the local frame of the last
                // rebuild.
                if (_dirty)
                {

                    _dirty = false;

                    _points.Clear();


                    Vector3 transformedPoint;


                    // LineWorks points are stored in local space, so each world vertex is
                    // converted through this transform before use.
                    Vector3 p1 = gameObject.transform.InverseTransformPoint(_point1);
                    Vector3 p2 = gameObject.transform.InverseTransformPoint(_point2);
                    Vector3 p3 = gameObject.transform.InverseTransformPoint(_point3);
                    Vector3 p4 = gameObject.transform.InverseTransformPoint(_point4);
                    Vector3 p5 = gameObject.transform.InverseTransformPoint(_point5);


                    // The start has no incoming bend, so it gets zero handles.
                    _points.Add(new LW_Point2D(p1, new Vector2(), new Vector2(), PointType.STRAIGHT));
                    // Each bend is passed with its previous and next vertex, which
                    // MakeRadiusCorner uses to pick the rounding direction and clamp the radius.
                    _points.AddRange(MakeRadiusCorner(p2, p1, p3));
                    _points.AddRange(MakeRadiusCorner(p3, p2, p4));
                    _points.AddRange(MakeRadiusCorner(p4, p3, p5));


                    // When the tip is above bend 4 the head points up. The stroke runs to half a
                    // head height below the tip, then to the base centre, then traces right base
                    // corner, tip, left base corner and right base corner again, closing the
                    // triangle.
                    if (_point5.y > _point4.y)
                    {

                        // Offsets are applied in world space before conversion, so with
                        // effectiveScale they come out near the base size in local units.
                        var point = _point5 - new Vector2(0, ARROWHEAD_HEIGHT*.5f);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5 - new Vector2(0, ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));


                        point = _point5 + new Vector2(ARROWHEAD_WIDTH*.5f,-ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5;

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5 + new Vector2(-ARROWHEAD_WIDTH * .5f, -ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5 + new Vector2(ARROWHEAD_WIDTH * .5f, -ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                    }
                    else
                    {

                        // Mirror of the upward case: with the tip at or below bend 4, including
                        // equal y, the base lies above the tip and the head points down.
                        var point = _point5 + new Vector2(0, ARROWHEAD_HEIGHT * .5f);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5 + new Vector2(0, ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));


                        point = _point5 + new Vector2(ARROWHEAD_WIDTH * .5f, ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5;

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5 + new Vector2(-ARROWHEAD_WIDTH * .5f, ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                        point = _point5 + new Vector2(ARROWHEAD_WIDTH * .5f, ARROWHEAD_HEIGHT);

                        transformedPoint = gameObject.transform.InverseTransformPoint(point);

                        _points.Add(new LW_Point2D(transformedPoint, new Vector2(), new Vector2(), PointType.STRAIGHT));

                    }


                }
                return _points;
            }
        }

        /// <summary>
        /// Returns two points replacing one bend: one set back along the incoming segment and one
        /// along the outgoing segment, each with a handle reaching to the corner, so the line
        /// rounds the corner instead of meeting at a point.
        /// </summary>
        List<LW_Point2D> MakeRadiusCorner(Vector3 cornerPoint, Vector3 inPoint, Vector3 outPoint)
        {

            List<LW_Point2D> points = new List<LW_Point2D>();


            // The span from the previous to the next vertex limits the radius, so a rounded corner
            // never takes more than half of either span.
            var widthOfMiddleToOut = outPoint.x - inPoint.x;

            var heightOfMiddleToOut = outPoint.y - inPoint.y;

            // Example at scale 1: a span of 100 wide and 300 tall gives dxRadius = min(60, 50) =
            // 50 and dyRaduis = min(60, 150) = 60.
            var dxRadius = Mathf.Min(ARROW_RADIUS, Mathf.Abs(widthOfMiddleToOut * .5f));
            var dyRaduis = Mathf.Min(ARROW_RADIUS, Mathf.Abs(heightOfMiddleToOut * .5f));


            float inHandleX, inHandleY;


            float outHandleX, outHandleY;

            // A negative winding result is taken as a clockwise turn; each branch then chooses
            // handle signs by which quadrant the next vertex lies in relative to the previous one.
            if (MathUtilities.Winding(inPoint, cornerPoint, outPoint) < 0)
            {
                //clockwise


                if (inPoint.x < outPoint.x && inPoint.y > outPoint.y)
                { // left top right bottom 

                    // Example: in=(0,100), corner=(200,100), out=(200,0) with both radii 60 gives
                    // points at (140,100) and (200,40), one on each segment.
                    inHandleX = 0 + dxRadius;
                    inHandleY = 0;

                    outHandleX = 0 + 0;
                    outHandleY = 0 + dyRaduis;

                }
                else if (inPoint.x > outPoint.x && inPoint.y > outPoint.y)
                { // right top left bottom 

                    inHandleX = 0;
                    inHandleY = 0 - dyRaduis;

                    outHandleX = 0 + dxRadius;
                    outHandleY = 0 + 0;

                }
                else if (inPoint.x > outPoint.x && inPoint.y < outPoint.y)
                { // right bottom left top  

                    inHandleX = 0 - dxRadius;
                    inHandleY = 0;

                    outHandleX = 0 + 0;
                    outHandleY = 0 - dyRaduis;
                }
                else if (inPoint.x < outPoint.x && inPoint.y < outPoint.y)
                { // left bottom right top 

                    inHandleX = 0;
                    inHandleY = 0 + dyRaduis;


                    outHandleX = 0 - dxRadius;
                    outHandleY = 0;

                }
                else
                {
                    // Reached when previous and next vertex share an x or a y, as with zero-length
                    // segments; both returned points land on the corner with zero handles.
                    inHandleX = 0 + 0;
                    inHandleY = 0 + 0;

                    outHandleX = 0 + 0;
                    outHandleY = 0 + 0;
                }
            }
            else
            {
                //counter-clockwise

                if (inPoint.x > outPoint.x && inPoint.y < outPoint.y)
                {

                    inHandleX = 0;
                    inHandleY = 0 + dyRaduis;

                    outHandleX = 0 + dxRadius;
                    outHandleY = 0 + 0;
                }
                else if (inPoint.x < outPoint.x && inPoint.y < outPoint.y)
                {

                    inHandleX = 0 + dxRadius;
                    inHandleY = 0;

                    outHandleX = 0 + 0;
                    outHandleY = 0 - dyRaduis;
                }
                else if (inPoint.x < outPoint.x && inPoint.y > outPoint.y)
                {

                    inHandleX = 0;
                    inHandleY = 0 - dyRaduis;

                    outHandleX = 0 - dxRadius;
                    outHandleY = 0 + 0;
                }
                else if (inPoint.x > outPoint.x && inPoint.y > outPoint.y)
                {

                    inHandleX = 0 - dxRadius;
                    inHandleY = 0;

                    outHandleX = 0 + 0;
                    outHandleY = 0 + dyRaduis;

                }
                else
                {
                    // Same fallback as in the clockwise branch, giving two coincident points with
                    // no rounding.
                    inHandleX = 0 + 0;
                    inHandleY = 0 + 0;

                    outHandleX = 0 + 0;
                    outHandleY = 0 + 0;
                }

            }



            // The first point is offset back from the corner by the in handle and carries it as
            // its second handle vector; the second is offset by the out handle and carries it as
            // its first handle vector.
            points.Add(new LW_Point2D(cornerPoint + new Vector3(0 - inHandleX, 0 - inHandleY, 0), new Vector2(0, 0f), new Vector2(inHandleX, inHandleY), PointType.STRAIGHT));

            points.Add(new LW_Point2D(cornerPoint + new Vector3(0 - outHandleX, 0 - outHandleY, 0), new Vector2(outHandleX, outHandleY), new Vector2(0, 0f), PointType.STRAIGHT));


            return points;
        }

    }
}
