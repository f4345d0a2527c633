/*
 * Draws a window frame, with an optional pointer tail, as LineWorks vector paths inside a UI
 * RectTransform. Awake builds the components and two empty paths. The property setters and
 * OnRectTransformDimensionsChange only raise the dirty flag. Update does the real work at most
 * once per frame while dirty: it sets alpha, rebuilds the outer and inner point lists through
 * DrawWindowFrame, resizes the viewBox to the current pixel size, computes the canvas border from
 * the area sizes, and pushes both colors. A change therefore becomes visible only on the next
 * Update.
 */
using System.Collections.Generic;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.Utilities;
using LineWorks;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Windows
{
    /// <summary>
    /// This component will draw a window frame using a polygonal approximation.
    /// </summary>
    public class WindowFrame : MonoBehaviour, IKeyboardNavigationIgnorer
    {
        #region Visual Members
        /// <summary>
        /// The frame area color.
        /// </summary>
        [SerializeField] private Color _frameColor = new Color(0.9296875f, 0.9296875f, 0.9296875f);

        /// <summary>
        /// The color of the outline around the window frame.
        /// </summary>
        [SerializeField] private Color _frameOutlineColor = new Color(0.73046875f, 0.73046875f, 0.73046875f);

        /// <summary>
        /// The thickness of the window frame.
        /// </summary>
        [SerializeField] private float _frameThickness = 10f;

        /// <summary>
        /// The rounded corner radius for the button areas.
        /// </summary>
        [SerializeField] private float _buttonAreaRadius = 20f;

        /// <summary>
        /// The point to which the window should point to if the tail is shown.
        /// </summary>
        [SerializeField] private Vector2 _pointTo = new Vector2(0f, 0f);

        /// <summary>
        /// Whether or not to show the tail on the frame.
        /// </summary>
        [SerializeField] private bool _showTail = true;

        /// <summary>
        /// The width of the tail.
        /// </summary>
        [SerializeField] private float _tailWidth = 20f;

        /// <summary>
        /// Whether or not the window frame is visible.
        /// </summary>
        [SerializeField] private bool _visible = true;
        #endregion

        //Private Members
        private float _width;
        /// <summary>
        /// Pixel size of the RectTransform, written only by OnRectTransformDimensionsChange. Both
        /// are 0 during Awake, so the viewBox set there is empty until a resize is followed by an
        /// Update.
        /// </summary>
        private float _height;
        /// <summary>
        /// Layout sizes in pixels. A button area counts in the border and notch logic only when
        /// both its width and its height are greater than 0.
        /// </summary>
        [SerializeField] private float _titleAreaWidth;
        [SerializeField] private float _titleAreaHeight;
        [SerializeField] private float _leftButtonAreaWidth;
        [SerializeField] private float _leftButtonAreaHeight;
        [SerializeField] private float _rightButtonAreaWidth;
        [SerializeField] private float _rightButtonAreaHeight;
        /// <summary>
        /// When true, DrawWindowFrame draws one straight inner bottom edge at the taller button
        /// height and ignores both widths and the radius.
        /// </summary>
        [SerializeField] private bool _mergeButtonAreas;
        private CanvasGroup _canvasGroupComponent;
        private LW_Canvas _frameLwCanvasComponent;
        private LW_Fill _fill;
        private Outline _outlineComponent;
        private LW_Path2D _outerFramePath2d;
        private LW_Path2D _innerFramePath2d;
        /// <summary>
        /// Raised by Awake, by every setter on a real change and by resizes; Update clears it
        /// before redrawing.
        /// </summary>
        private bool _isDirty;

        #region Public Accessors
        /// <summary>
        /// The frame area color.
        /// </summary>
        public Color frameColor
        {
            set
            {
                // The OR keeps a redraw already pending even if a later call sets the same value
                // again. The comparison is exact, so any tiny color difference counts as a change.
                _isDirty |= _frameColor != value;
                _frameColor = value;
            }
        }

        /// <summary>
        /// The color of the outline around the window frame.
        /// </summary>
        public Color frameOutlineColor
        {
            set
            {
                _isDirty |= _frameOutlineColor != value;
                _frameOutlineColor = value;
            }
        }

        /// <summary>
        /// The thickness of the window frame.
        /// </summary>
        public float frameThickness
        {
            set
            {
                _isDirty |= _frameThickness != value;
                _frameThickness = value;
            }
        }

        /// <summary>
        /// The rounded corner radius for the button areas.
        /// </summary>
        public float buttonAreaRadius
        {
            set
            {
                _isDirty |= _buttonAreaRadius != value;
                _buttonAreaRadius = value;
            }
        }

        /// <summary>
        /// The width of the frame's title area.
        /// </summary>
        public float titleAreaWidth
        {
            set
            {
                _isDirty |= _titleAreaWidth != value;
                _titleAreaWidth = value;
            }
        }

        /// <summary>
        /// The height of the frame's title area.
        /// </summary>
        public float titleAreaHeight
        {
            set
            {
                _isDirty |= _titleAreaHeight != value;
                _titleAreaHeight = value;
            }
        }

        /// <summary>
        /// The width of the frame's left button area.
        /// </summary>
        public float leftButtonAreaWidth
        {
            set
            {
                _isDirty |= _leftButtonAreaWidth != value;
                _leftButtonAreaWidth = value;
            }
        }

        /// <summary>
        /// The height of the frame's left button area.
        /// </summary>
        public float leftButtonAreaHeight
        {
            set
            {
                _isDirty |= _leftButtonAreaHeight != value;
                _leftButtonAreaHeight = value;
            }
        }

        /// <summary>
        /// The width of the frame's right button area.
        /// </summary>
        public float rightButtonAreaWidth
        {
            set
            {
                _isDirty |= _rightButtonAreaWidth != value;
                _rightButtonAreaWidth = value;
            }
        }

        /// <summary>
        /// The height of the frame's right button area.
        /// </summary>
        public float rightButtonAreaHeight
        {
            set
            {
                _isDirty |= _rightButtonAreaHeight != value;
                _rightButtonAreaHeight = value;
            }
        }

        /// <summary>
        /// Whether or not to merge the frame's button areas together with one rounded corner.
        /// </summary>
        public bool mergeButtonAreas
        {
            set
            {
                _isDirty |= _mergeButtonAreas != value;
                _mergeButtonAreas = value;
            }
        }

        /// <summary>
        /// The point to which the window should point to if the tail is shown.
        /// </summary>
        public Vector2 pointTo
        {
            set
            {
                _isDirty |= _pointTo != value;
                _pointTo = value;
            }
        }

        /// <summary>
        /// Whether or not to show the tail on the frame.
        /// </summary>
        public bool showTail
        {
            set
            {
                _isDirty |= _showTail != value;
                _showTail = value;
            }
        }

        /// <summary>
        /// The width of the tail.
        /// </summary>
        public float tailWidth
        {
            set
            {
                _isDirty |= _tailWidth != value;
                _tailWidth = value;
            }
        }

        /// <summary>
        /// Whether or not the window frame is visible.
        /// </summary>
        public bool visible
        {
            set
            {
                _isDirty |= _visible != value;
                _visible = value;
            }
        }
        #endregion

        //Unity Methods
        /// <summary>
        /// For initialization.
        /// </summary>
        private void Awake()
        {
            //First we must add a RectTransform component.
            RectTransform rectTransformComponent = gameObject.AddComponent<RectTransform>();
            // Anchoring to the full parent with zero sizeDelta makes the frame's rect equal its
            // parent's rect, with the pivot at the center.
            rectTransformComponent.anchorMin = new Vector2(0, 0);
            rectTransformComponent.anchorMax = new Vector2(1, 1);
            rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            rectTransformComponent.sizeDelta = new Vector2(0f, 0f);

            // The CanvasGroup is kept so Update can hide the frame through alpha. Turning off
            // raycast blocking and interactivity lets clicks pass through to whatever lies
            // beneath.
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            _canvasGroupComponent.blocksRaycasts = false;
            _canvasGroupComponent.interactable = false;
            gameObject.AddComponent<CanvasRenderer>();

            // The LineWorks canvas lives on this same GameObject, so it shares the RectTransform
            // configured above.
            _frameLwCanvasComponent = LW_Canvas.Create(gameObject, "Frame", true);
            _frameLwCanvasComponent.antiAliasingMode = AntiAliasingMode.Off;
            _frameLwCanvasComponent.blendMode = BlendMode.Normal;
            _frameLwCanvasComponent.featureMode = FeatureMode.NormalFeatures;
            _frameLwCanvasComponent.joinsAndCapsMode = JoinsAndCapsMode.NormalJoins;
            // Number of segments LineWorks uses to approximate the curved button-area corners.
            _frameLwCanvasComponent.segmentation = 20;
            _frameLwCanvasComponent.strokeDrawMode = StrokeDrawMode.Correct;
            _frameLwCanvasComponent.useAccurateRaycasting = true;
            // With Viewbox scaling and a viewBox of (0, 0, width, height), one path unit maps to
            // one pixel of the rect.
            _frameLwCanvasComponent.scaleMode = ScaleMode.Viewbox;
            _frameLwCanvasComponent.viewBox = new Rect(0f, 0f, _width, _height);

            // A single fill style on the graphic applies to every path added below.
            _fill = LW_Fill.Create(_frameColor);

            // Under the NonZero rule, the combined fill depends on how the windings of the outer
            // and inner paths relate to each other.
            _fill.fillRule = FillRule.NonZero;
            _frameLwCanvasComponent.graphic.styles.Add(_fill);

            // The outer path is added before the inner one. DrawWindowFrame later replaces only
            // their point lists, so these objects stay for the component's lifetime.
            _outerFramePath2d = ScriptableObject.CreateInstance<LW_Path2D>();
            _frameLwCanvasComponent.graphic.Add(_outerFramePath2d);

            _innerFramePath2d = ScriptableObject.CreateInstance<LW_Path2D>();
            _frameLwCanvasComponent.graphic.Add(_innerFramePath2d);

            // The Outline effect draws the outline color offset by 2 pixels on each axis around
            // the rendered frame.
            _outlineComponent = gameObject.AddComponent<Outline>();
            _outlineComponent.effectColor = _frameOutlineColor;
            _outlineComponent.effectDistance = new Vector2(2f, 2f);

            // Forces the first Update to draw even though no setter has run yet.
            _isDirty = true;
        }

        /// <summary>
        /// Methods that are called when the rect transform changes.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            // Reads the final rect after layout. The width and height are cached because
            // DrawWindowFrame and the viewBox both depend on them.
            _width = gameObject.GetComponent<RectTransform>().rect.width;
            _height = gameObject.GetComponent<RectTransform>().rect.height;

            // Marks the frame for redraw on the next Update rather than drawing during the layout
            // pass.
            _isDirty = true;
        }

        /// <summary>
        /// Unity update method.
        /// </summary>
        private void Update()
        {
            // All redraw work is gated here, so any number of property changes within one frame
            // cost a single rebuild.
            if (_isDirty)
            {
                // The flag is cleared before drawing, so a change made while drawing is already
                // done schedules another pass.
                _isDirty = false;

                //Update the visibility.
                if (_canvasGroupComponent != null)
                {
                    if (_visible)
                    {
                        // Alpha alone decides visibility. The paths are still rebuilt while
                        // hidden, so showing the frame again needs no extra redraw.
                        _canvasGroupComponent.alpha = 1f;
                    }
                    else
                    {
                        // Hidden frames still update their geometry and colors in this same pass.
                        _canvasGroupComponent.alpha = 0f;
                    }
                }

                //Draw the frame.
                DrawWindowFrame();

                //Update the canvas' viewbox to make sure it's the correct size.
                _frameLwCanvasComponent.viewBox = new Rect(0f, 0f, _width, _height);

                //Update the border property. Note that the order is left, bottom, right, top.
                float leftBorder;
                // The four values are placed into Rect's x, y, width and height slots in that
                // order.
                float bottomBorder;
                float rightBorder;
                float topBorder;

                //Update the bottom margin.
                if (_rightButtonAreaWidth > 0f && _rightButtonAreaHeight > 0f)
                {
                    // Example: thickness 10, right button width 80 and radius 20 give 10 + 80 + 20
                    // = 110, then 111 after the increment below. The 110 equals the distance from
                    // the right edge to the inner notch that DrawWindowFrame draws for the right
                    // button area.
                    bottomBorder = _frameThickness + _rightButtonAreaWidth + Mathf.Max(_frameThickness, _buttonAreaRadius);
                }
                else
                {
                    bottomBorder = _frameThickness;
                }
                // Each of the four sides receives the same extra pixel after its case is chosen.
                bottomBorder += 1;

                //Update the left margin.
                if (_leftButtonAreaWidth > 0f && _leftButtonAreaHeight > 0f)
                {
                    // Mirrors the bottom case for the left button area. With the same numbers this
                    // gives 110, then 111.
                    leftBorder = _frameThickness + _leftButtonAreaWidth + Mathf.Max(_frameThickness, _buttonAreaRadius);
                }
                else
                {
                    leftBorder = _frameThickness;
                }
                leftBorder += 1;

                //Update the top border.
                if (_rightButtonAreaWidth > 0f && _rightButtonAreaHeight > 0f && _leftButtonAreaWidth > 0f && _leftButtonAreaHeight > 0f)
                {
                    // With both areas present, the taller area decides. Thickness 10 with heights
                    // 30 and 40 gives 10 + 40 + 10 = 60, then 61.
                    topBorder = _frameThickness + Mathf.Max(_rightButtonAreaHeight, _leftButtonAreaHeight) + _frameThickness;
                }
                else if (_rightButtonAreaWidth > 0f && _rightButtonAreaHeight > 0f)
                {
                    topBorder = _frameThickness + _rightButtonAreaHeight + _frameThickness;
                }
                else if (_leftButtonAreaWidth > 0f && _leftButtonAreaHeight > 0f)
                {
                    topBorder = _frameThickness + _leftButtonAreaHeight + _frameThickness;
                }
                else
                {
                    topBorder = _frameThickness;
                }
                topBorder += 1;

                //Update the right margin.
                if (_titleAreaHeight > 0f)
                {
                    // Uses the title height with a thickness on each side. Title 40 and thickness
                    // 10 give 60, then 61; with no title the value is just the thickness plus 1.
                    rightBorder = _frameThickness + _titleAreaHeight + _frameThickness;
                }
                else
                {
                    rightBorder = _frameThickness;
                }
                rightBorder += 1;

                //Assign the frame border.
                _frameLwCanvasComponent.border = new Rect(leftBorder, bottomBorder, rightBorder, topBorder);

                //Update the fill area.
                _fill.color = _frameColor;

                //Update the outline.
                _outlineComponent.effectColor = _frameOutlineColor;
            }
        }

        /// <summary>
        /// Draws the window frame.
        /// </summary>
        private void DrawWindowFrame()
        {
            // Coordinates are centered on the rect's middle. A 200 by 100 rect spans x from -100
            // to 100 and y from -50 to 50.
            float left = -_width * 0.5f;
            float right = +_width * 0.5f;
            float top = +_height * 0.5f;
            float bottom = -_height * 0.5f;

            //Draw the outer frame shape.
            List<LW_Point2D> outerShapePoints = new List<LW_Point2D>();
            // The offsets subtracted below always evaluate to zero, because left + width/2 and
            // bottom + height/2 are both 0. So _pointTo is used as given, in the same centered
            // coordinates.
            Vector2 pointTo = _pointTo;
            pointTo.x = _pointTo.x - (left + _width * 0.5f);
            pointTo.y = _pointTo.y - (bottom + _height * 0.5f);
            // The outer path runs top-left, top-right, bottom-right, bottom-left and closes back
            // at top-left. Each tail is inserted into the edge that the line from the center to
            // the target crosses.
            outerShapePoints.Add(new LW_Point2D(new Vector2(left, top), new Vector2(), new Vector2(), PointType.Point));
            if (_showTail)
            {
                // If the target lies inside the rect, the segment from the center reaches no edge,
                // so no tail is drawn on this edge.
                if (MathUtilities.LineSegmentsIntersect(0f, 0f, pointTo.x, pointTo.y,
                    left, top, right, top))
                {
                    float x = pointTo.x;
                    // The tail base starts centered on the target's x, then is clamped to stay on
                    // the edge. Width 200 (left -100, right 100), tail width 20 and target x 95
                    // give 85, then 80 after the right clamp, so the base is 80 to 100.
                    float x1 = x - _tailWidth * 0.5f;

                    x1 = Mathf.Max(x1, left);
                    // The Min is applied last, so when the tail is wider than the frame the base
                    // starts left of the left edge.
                    x1 = Mathf.Min(x1, right - _tailWidth);

                    float x2 = x1 + _tailWidth;
                    outerShapePoints.Add(new LW_Point2D(new Vector2(x1, top), new Vector2(), new Vector2(), PointType.Point));
                    // Tip of the tail, placed exactly at the target point, between the two base
                    // points in traversal order.
                    outerShapePoints.Add(new LW_Point2D(new Vector2(x, pointTo.y), new Vector2(), new Vector2(), PointType.Point));
                    outerShapePoints.Add(new LW_Point2D(new Vector2(x2, top), new Vector2(), new Vector2(), PointType.Point));
                }
            }

            outerShapePoints.Add(new LW_Point2D(new Vector2(right, top), new Vector2(), new Vector2(), PointType.Point));
            if (_showTail)
            {
                if (MathUtilities.LineSegmentsIntersect(0f, 0f, pointTo.x, pointTo.y,
                    right, bottom, right, top))
                {
                    float y = pointTo.y;
                    // The right edge is walked downward, so y1 is the upper base point. The clamps
                    // keep y1 between bottom + tailWidth and top, which keeps y2 = y1 - tailWidth
                    // at or above bottom.
                    float y1 = y + _tailWidth * 0.5f;

                    y1 = Mathf.Max(y1, bottom + _tailWidth);
                    y1 = Mathf.Min(y1, top);

                    float y2 = y1 - _tailWidth;
                    outerShapePoints.Add(new LW_Point2D(new Vector2(right, y1), new Vector2(), new Vector2(), PointType.Point));
                    // Tip of the right-edge tail, at the target point.
                    outerShapePoints.Add(new LW_Point2D(new Vector2(pointTo.x, y), new Vector2(), new Vector2(), PointType.Point));
                    outerShapePoints.Add(new LW_Point2D(new Vector2(right, y2), new Vector2(), new Vector2(), PointType.Point));
                }
            }

            outerShapePoints.Add(new LW_Point2D(new Vector2(right, bottom), new Vector2(), new Vector2(), PointType.Point));
            if (_showTail)
            {
                if (MathUtilities.LineSegmentsIntersect(0f, 0f, pointTo.x, pointTo.y,
                    left, bottom, right, bottom))
                {
                    float x = pointTo.x;
                    // The bottom edge is walked from right to left, so x1 is the right end of the
                    // base and x2 lies tailWidth to its left.
                    float x1 = x + _tailWidth * 0.5f;

                    x1 = Mathf.Max(x1, left + _tailWidth);
                    x1 = Mathf.Min(x1, right);

                    float x2 = x1 - _tailWidth;
                    outerShapePoints.Add(new LW_Point2D(new Vector2(x1, bottom), new Vector2(), new Vector2(), PointType.Point));
                    // Tip of the bottom-edge tail, at the target point.
                    outerShapePoints.Add(new LW_Point2D(new Vector2(x, pointTo.y), new Vector2(), new Vector2(), PointType.Point));
                    outerShapePoints.Add(new LW_Point2D(new Vector2(x2, bottom), new Vector2(), new Vector2(), PointType.Point));
                }
            }

            outerShapePoints.Add(new LW_Point2D(new Vector2(left, bottom), new Vector2(), new Vector2(), PointType.Point));
            if (_showTail)
            {
                if (MathUtilities.LineSegmentsIntersect(0f, 0f, pointTo.x, pointTo.y,
                    left, bottom, left, top))
                {
                    float y = pointTo.y;
                    // The left edge is walked upward, so y1 is the lower base point. It is clamped
                    // to stay between bottom and top - tailWidth.
                    float y1 = y - _tailWidth * 0.5f;

                    y1 = Mathf.Max(y1, bottom);
                    y1 = Mathf.Min(y1, top - _tailWidth);

                    float y2 = y1 + _tailWidth;
                    outerShapePoints.Add(new LW_Point2D(new Vector2(left, y1), new Vector2(), new Vector2(), PointType.Point));
                    // Tip of the left-edge tail, at the target point.
                    outerShapePoints.Add(new LW_Point2D(new Vector2(pointTo.x, y), new Vector2(), new Vector2(), PointType.Point));
                    outerShapePoints.Add(new LW_Point2D(new Vector2(left, y2), new Vector2(), new Vector2(), PointType.Point));
                }
            }

            // Repeats the starting corner so the polygon ends where it began.
            outerShapePoints.Add(new LW_Point2D(new Vector2(left, top), new Vector2(), new Vector2(), PointType.Point));

            // A new list replaces the path's points on every redraw; no points are kept from the
            // previous frame.
            _outerFramePath2d.points = outerShapePoints;

            //Draw the inner frame shape.
            List<LW_Point2D> innerShapePoints = new List<LW_Point2D>();
            // Top of the inner shape. It sits one thickness below the top, plus a title height and
            // a second thickness when a title exists. Height 300 (top 150), title 40 and thickness
            // 10 give 150 - 10 - 40 - 10 = 90; with no title it is 140.
            innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness, top - (_titleAreaHeight > 0f ? _frameThickness : 0f) - _titleAreaHeight - _frameThickness), new Vector2(), new Vector2(), PointType.Point));
            innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness, top - (_titleAreaHeight > 0f ? _frameThickness : 0f) - _titleAreaHeight - _frameThickness), new Vector2(), new Vector2(), PointType.Point));
            if (_mergeButtonAreas)
            {
                // The merged bottom edge sits at bottom + thickness + the taller button height,
                // plus one more thickness if either height is positive. With both heights 0 it is
                // bottom + thickness.
                innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness, bottom + _frameThickness + Mathf.Max(_rightButtonAreaHeight, _leftButtonAreaHeight) + ((_rightButtonAreaHeight > 0f || _leftButtonAreaHeight > 0f) ? _frameThickness : 0f)), new Vector2(), new Vector2(), PointType.Point));
                innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness, bottom + _frameThickness + Mathf.Max(_rightButtonAreaHeight, _leftButtonAreaHeight) + ((_rightButtonAreaHeight > 0f || _leftButtonAreaHeight > 0f) ? _frameThickness : 0f)), new Vector2(), new Vector2(), PointType.Point));
            }
            else
            {
                // Without merging, the right button area is cut out as a notch. The path goes down
                // the right side to just above the area, left along its top, around a rounded
                // corner, then down to the bottom margin.
                if (_rightButtonAreaWidth > 0f && _rightButtonAreaHeight > 0f)
                {
                    innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness, bottom + _frameThickness + _rightButtonAreaHeight + _frameThickness), new Vector2(), new Vector2(), PointType.Point));
                    // Start of the rounded corner. With right 100, thickness 10, width 80 and
                    // radius 20, x = 100 - 10 - 80 + 20 - 20 = 10. The vectors of length
                    // _buttonAreaRadius on this point and the next shape the segment between them
                    // into the corner curve.
                    innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness - _rightButtonAreaWidth + _buttonAreaRadius - Mathf.Max(_frameThickness, _buttonAreaRadius), bottom + _frameThickness + _rightButtonAreaHeight + _frameThickness), new Vector2(0, 0), new Vector2(-_buttonAreaRadius, 0), PointType.Point));
                    // End of the corner, one radius left of the previous point and one radius
                    // lower. With the same numbers x = -10, which is 110 from the right edge,
                    // matching bottomBorder before its extra pixel.
                    innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness - _rightButtonAreaWidth - Mathf.Max(_frameThickness, _buttonAreaRadius), bottom + _frameThickness + _rightButtonAreaHeight - _buttonAreaRadius + _frameThickness), new Vector2(0, _buttonAreaRadius), new Vector2(), PointType.Point));
                    innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness - _rightButtonAreaWidth - Mathf.Max(_frameThickness, _buttonAreaRadius), bottom + _frameThickness), new Vector2(), new Vector2(), PointType.Point));
                }
                else
                {
                    // No right button area, so the inner shape simply takes the plain bottom-right
                    // corner.
                    innerShapePoints.Add(new LW_Point2D(new Vector2(right - _frameThickness, bottom + _frameThickness), new Vector2(), new Vector2(), PointType.Point));
                }

                // The left notch mirrors the right one. The path runs right to left along the
                // bottom margin, up the notch side, around the curve and left along the area's
                // top.
                if (_leftButtonAreaWidth > 0f && _leftButtonAreaHeight > 0f)
                {
                    innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness + _leftButtonAreaWidth + Mathf.Max(_frameThickness, _buttonAreaRadius), bottom + _frameThickness), new Vector2(), new Vector2(), PointType.Point));
                    // Start of the left rounded corner, one radius below the area's top edge. The
                    // upward vector of length _buttonAreaRadius begins the curve toward the next
                    // point.
                    innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness + _leftButtonAreaWidth + Mathf.Max(_frameThickness, _buttonAreaRadius), bottom + _frameThickness + _leftButtonAreaHeight - _buttonAreaRadius + _frameThickness), new Vector2(0, 0), new Vector2(0, _buttonAreaRadius), PointType.Point));
                    innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness - _buttonAreaRadius + _leftButtonAreaWidth + Mathf.Max(_frameThickness, _buttonAreaRadius), bottom + _frameThickness + _leftButtonAreaHeight + _frameThickness), new Vector2(_buttonAreaRadius, 0), new Vector2(), PointType.Point));
                    // Ends at the inner left side just above the left button area; the closing
                    // point below then runs straight up to the top.
                    innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness, bottom + _frameThickness + _leftButtonAreaHeight + _frameThickness), new Vector2(), new Vector2(), PointType.Point));
                }
                else
                {
                    // No left button area, so the path turns at the plain bottom-left corner.
                    innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness, bottom + _frameThickness), new Vector2(), new Vector2(), PointType.Point));
                }
            }
            // Closes the inner shape with the same point it started from, using the same
            // title-dependent top.
            innerShapePoints.Add(new LW_Point2D(new Vector2(left + _frameThickness, top - (_titleAreaHeight > 0f ? _frameThickness : 0f) - _titleAreaHeight - _frameThickness), new Vector2(), new Vector2(), PointType.Point));

            // Like the outer path, the inner point list is replaced in full each time the frame is
            // redrawn.
            _innerFramePath2d.points = innerShapePoints;
        }
    }
}
