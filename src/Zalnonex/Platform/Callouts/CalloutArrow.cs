/*
 * Draws a callout's arrow or pointer shape as LineWorks 2D paths on an LW_Canvas that it sets up
 * on its own GameObject. Awake builds three empty paths and the canvas. Start requires the theme
 * XML, the arrow XML and the text field to have been assigned, optionally adds a drop-shadow
 * Outline, then reads the XML attributes, sets up the fill and stroke styles and draws. Draw finds
 * where the shaft leaves the text background (the "text adjusted" point) and measures the line
 * length, and Draw2 picks a shape builder for the arrow type. Each builder appends points to the
 * shared _points list through the DrawBegin and DrawEnd head builders and closes the outline with
 * DrawReturnToBegin, while hollow heads fill the begin and end cutout lists. Outside code calls
 * Redraw whenever the background's size, center or scale changes. SetSizes must run before any
 * builder, because every builder reads the size fields it computes.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using LineWorks;
using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.Theming;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Zalnonex.Platform;

namespace Zalnonex.Platform.Callouts
{
	/// <summary>
	/// The four setter properties below are how the owner wires up the component: all four must be
	/// assigned after AddComponent and before Unity calls Start, where VerifyDependencies checks
	/// them.
	/// </summary>
	public class CalloutArrow : MonoBehaviour, IThemed, IXmlDriven
	{
		/// <summary>
		/// Outside code can only assign the theme nodes, because the getters are protected. Start
		/// requires this node to be non-null, but the drawing code reads colors only from
		/// localThemeXml.
		/// </summary>
		public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }
		/// <summary>
		/// Theme node that supplies the fallback "fill_color" and "outline_color" when the arrow
		/// XML has no arrowColor or arrowBorder attribute.
		/// </summary>
		public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }
		/// <summary>
		/// The arrow's own attribute node. Type, head types, sizes, angles, offsets and colors are
		/// all read from its attributes, some of them again on every Draw.
		/// </summary>
		public XmlNode xml { get { return _xml; } set { _xml = value; } }
		/// <summary>
		/// Write-only. The text field provides the rect center used for fitting, the text string
		/// (empty text turns off fitting and arc clipping) and, for flow arrows, an alignment that
		/// gets overwritten.
		/// </summary>
		public TextFieldBase textFieldBaseComponent { set { _textFieldBaseComponent = value; } }

		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private XmlNode _xml;
		private TextFieldBase _textFieldBaseComponent;

        /// <summary>
        /// The raw type string is kept next to the parsed enum because AdjustPointsForAngle tests
        /// it with IsCalloutArrowWithDrawnBackgroundType.
        /// </summary>
        private string _type;
        private ArrowType _arrowType;
		/// <summary>
		/// Cached because arc, arc2 and arc3 change several rules: the shaft starts at the origin,
		/// fence and h/v bracket heads fall back to none, and heads are shifted along the shaft by
		/// their base offset.
		/// </summary>
		private bool _isArrowTypeArc;
		/// <summary>
		/// The begin head is built at local y = 0, the end at the text-adjusted point; the end head
		/// is built at y = LINE_LENGTH, at the arrow tip.
		/// </summary>
		private HeadType _beginHeadType;
		private HeadType _endHeadType;
		/// <summary>
		/// Alignment strings default to "center". Only when both are "center" does Draw fit the
		/// shaft to the background edge; otherwise they offset the start by padding, and for flow
		/// arrows halign picks the direction.
		/// </summary>
		private string _halign;
        private string _valign;
        /// <summary>
        /// Raw "padding" attribute. It is scaled by the unscale factor unless _scalable is set, and
        /// it also caps the corner radius of a rounded background in GetRadiusForBackground.
        /// </summary>
        private float _padding;
        /// <summary>
        /// Rotation in degrees. It is used as 360 minus this value, both for the background
        /// rectangle in intersection tests and for rotating flow arrows.
        /// </summary>
        private float _rotation;
        private bool _rounded;
        /// <summary>
        /// Read from "start_at_zero". When true the shaft starts at the local origin instead of the
        /// background edge, and the arc builders skip their clipping.
        /// </summary>
        private bool _placeArrowAtRegistrationPoint;
		private bool _fixedWidth;
		private bool _fixedHeight;

        /// <summary>
        /// When true, GetUnscaleFactor(true) returns 1, so every size stays in raw attribute units
        /// rather than being compensated for the RectTransform's scale.
        /// </summary>
        private bool _scalable;
		private bool _fitToText;

		/// <summary>
		/// Arc types draw curved shafts, bend types draw elbows, curve types draw Bezier elbows,
		/// and pow, speech, tag, thought and flow are whole outlines from ImageUtilities. Straight
		/// and any type not matched in Draw2 use DrawStraight.
		/// </summary>
		public enum ArrowType : int { arc, arc2, arc3, flow, hbend, hbend2, hcurve, pow, speech, straight, tag, thought, vbend, vbend2, vcurve }
		/// <summary>
		/// Head shapes that DrawBegin and DrawEnd can put at either end of the shaft. Box, dot,
		/// circle and square are centered on the shaft end; the others hang off it.
		/// </summary>
		public enum HeadType : int { arrow, box, bracket, brace, circle, dimension, dot, fence, hbracket, none, square, stealth, vbracket }

		/// <summary>
		/// Shared by every CalloutArrow: the first Awake creates it and later instances reuse it.
		/// </summary>
		private static Material _material;
        private const float RADIAN_90 = Mathf.PI / 2f;
        private const float RADIAN_180 = Mathf.PI;
        private const float RADIAN_270 = Mathf.PI * 3f / 2f;
        private const float RADIAN_360 = Mathf.PI * 2f;
		/// <summary>
		/// Shadow offset in units before unscaling. Redraw multiplies it by the container unscale
		/// factor.
		/// </summary>
		private const float SHADOW_OUTLINE_SIZE = 2f;
        /// <summary>
        /// Length used to turn a direction into a long segment from the center, so that a rectangle
        /// intersection test finds where that direction leaves the shape.
        /// </summary>
        private const float LARGE_RADIUS = 10000;
		/// <summary>
		/// Brace curve control handles are BRACE_RADIUS times this factor long.
		/// </summary>
		private const float BRACE_RADIUS_CIRCULARITY_FACTOR = 0.60355335f;

        /// <summary>
        /// The main outline's points. Builders append to this list or replace it, and Draw2 copies
        /// it into _path2d at the end.
        /// </summary>
        private List<LW_Point2D> _points;
        private LW_Path2D _path2d;
        /// <summary>
        /// Point lists for the inner outlines of hollow heads (circle, square, fence) at the begin
        /// and end. Each is drawn as its own path in the same graphic.
        /// </summary>
        private List<LW_Point2D> _pointsBeginCutout;
        private LW_Path2D _path2dBeginCutout;
        private List<LW_Point2D> _pointsEndCutout;
        private LW_Path2D _path2dEndCutout;
        /// <summary>
        /// False only for flow arrows, which skips the centered fit-to-background branch in Draw.
        /// </summary>
        private bool ALLOW_FIT_TO_TEXT;
        /// <summary>
        /// Fixed padding of 2 units (times the unscale factor) added around the background on each
        /// side before intersecting.
        /// </summary>
        private float PADDING;
        /// <summary>
        /// Width of the optional border stroke, reapplied to _stroke by SetSizes on every draw.
        /// </summary>
        private float OUTLINE_THICKNESS;


        /// <summary>
        /// Head and shaft sizes derived from LINE_WIDTH by SetSizes. LINE_LENGTH and
        /// LINE_LENGTH_HALF come from SetLineLength, and the brace fields are reworked in Draw once
        /// the length is known.
        /// </summary>
        private float ARROWHEAD_WIDTH;
        private float ARROWHEAD_LENGTH;
        private float LINE_WIDTH;
        private float LINE_LENGTH;
        private float LINE_LENGTH_HALF;

        private float ARROWHEAD_STEALTH_WIDTH;
        private float ARROWHEAD_STEALTH_LENGTH;
        private float ARROWHEAD_STEALTH_BACKTRACK;

        private float DIMENSION_WIDTH;
        private float DIMENSION_THICKNESS;

        private float CIRCLE_RADIUS;
        private float CIRCLE_THETA;

        private float DOT_RADIUS;
        private float DOT_THETA;

        /// <summary>
        /// Brace geometry: SetSizes gives a default, then Draw clamps it against the line length so
        /// that a short shaft still fits two braces.
        /// </summary>
        private float BRACE_RADIUS;
        private float BRACE_RADIUS_UNADJUSTED;
        private float BRACE_RADIUS_CONTROL;
        private float BRACE_POINT_WIDTH;
        private float BRACE_POINT_LENGTH;
        private float BRACE_OFFSET_X;
        private float BRACE_MITER_OFFSET;
        private float BRACE_MITER_OFFSET_2;

        /// <summary>
        /// Used as a half width, so a bracket with no begin_width or end_width spans 200 units.
        /// Unlike the other sizes it is not multiplied by the unscale factor.
        /// </summary>
        private float BRACKET_DEFAULT_WIDTH;
        private float BRACKET_OFFSET_X;

        /// <summary>
        /// Degrees. Used as the default arc angle, as the 90-degree turn of horizontal bend and
        /// curve shapes, and as the circle arc's center angle.
        /// </summary>
        private const float DEFAULT_ARC_ANGLE = 90.0f;
        /// <summary>
        /// First outline point, set by the begin head builders and moved with them.
        /// DrawReturnToBegin appends it again to close the outline.
        /// </summary>
        private Vector2 _startPoint;
        /// <summary>
        /// Kept so SetSizes can update the border width on each draw; it stays null when no border
        /// is shown.
        /// </summary>
        private LW_Stroke _stroke;

        private RectTransform _rectTransformComponent;
        private LW_Canvas _lwCanvasComponent;
        /// <summary>
        /// Set by Redraw. Scales the shadow offset and the padding cap on the rounded corner
        /// radius.
        /// </summary>
        private float _calloutContainerUnscaleFactor = 1f;
        /// <summary>
        /// Background center and size from the last Redraw. They stay zero until Redraw is first
        /// called, so a draw from Start alone fits against an empty background.
        /// </summary>
        private Vector2 _backgroundCenter = new Vector2(0f, 0f);
        private Vector2 _backgroundSize = new Vector2(0f, 0f);

        /// <summary>
        /// Copies of Draw's local results for the code that does not get them as parameters: the
        /// arc builders' clipping, Fence, Bracket and GetLocalTheta.
        /// </summary>
        private float _arrowX;
        private float _arrowY;
        private float _textAdjustedX;
        private float _textAdjustedY;
        /// <summary>
        /// Created in Start only when the XML asks for a shadow, so code checks it for null before
        /// use.
        /// </summary>
        private Outline _outlineComponent;

        /// <summary>
        /// Called once from Start, so the owner must set the four dependencies in the same frame
        /// the component is added, before its first Update.
        /// </summary>
        private void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_xml != null, "_xml is not null");
            Contract.Requires(_textFieldBaseComponent != null, "_textFieldBaseComponent is not null");
        }

        /// <summary>
        /// Creates the three empty paths and the canvas stack on this GameObject. It runs before
        /// the dependencies are assigned, so it touches no XML.
        /// </summary>
        private void Awake()
		{
			_points = new List<LW_Point2D>();
            // Empty point arrays: real points are assigned by Draw2 through the points setter.
            _path2d = LW_Path2D.Create(new LW_Point2D[0], true);
            _pointsBeginCutout = new List<LW_Point2D>();
            _path2dBeginCutout = LW_Path2D.Create(new LW_Point2D[0], true);
            _pointsEndCutout = new List<LW_Point2D>();
            _path2dEndCutout = LW_Path2D.Create(new LW_Point2D[0], true);
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			gameObject.AddComponent<CanvasRenderer>();
			// The LW_Canvas lives on the same GameObject, so _lwCanvasComponent.gameObject and
			// gameObject are the same object.
			_lwCanvasComponent = LW_Canvas.Create(gameObject, "LineWorks Callout Arrow", true);
			// When the canvas comes back from being culled, its mesh is rebuilt right away (see
			// OnCullStateChanged).
			_lwCanvasComponent.onCullStateChanged.AddListener(this.OnCullStateChanged);
			_lwCanvasComponent.antiAliasingMode = AntiAliasingMode.Off;
			_lwCanvasComponent.blendMode = BlendMode.Translucent;
			_lwCanvasComponent.featureMode = FeatureMode.FullFeature;
			_lwCanvasComponent.joinsAndCapsMode = JoinsAndCapsMode.Straight;
			// Number of segments LineWorks uses for curves, which affects how smooth the arcs and
			// Bezier brace and curve shapes look.
			_lwCanvasComponent.segmentation = 20;
			_lwCanvasComponent.strokeDrawMode = StrokeDrawMode.Solid;
			// Creates the shared material only once, on the first instance; later instances reuse
			// it.
			if(_material == null)
			{
				_material = Zalnonex.Platform.Extensions.MaterialExtensions.MakeLineworks();
			}
			_lwCanvasComponent.material = _material;
        }

        /// <summary>
        /// The order matters: dependencies are checked first, then the shadow is added so that
        /// UpdateFromXmlProperties can reset its color and distance, and only then is the XML read
        /// and drawn.
        /// </summary>
        private void Start()
        {
            VerifyDependencies();
			// The shadow is an extra UI Outline component whose offset is SHADOW_OUTLINE_SIZE in
			// both axes.
			if(_xml.GetBool("@show_arrow_shadow"))
			{
                _outlineComponent = _lwCanvasComponent.gameObject.AddComponent<Outline>();
                _outlineComponent.effectColor = "0x00000040".ToColor();
                _outlineComponent.effectDistance = new Vector2(SHADOW_OUTLINE_SIZE, SHADOW_OUTLINE_SIZE);
			}
			UpdateFromXmlProperties();
        }

        /// <summary>
        /// Waits one frame before rebuilding, so the new parent's layout and scale are in place.
        /// The second yield only delays the coroutine's end by another frame.
        /// </summary>
        private IEnumerator RebuildCanvasNextFrame()
        {
            yield return null;
            RebuildCanvas();
            yield return null;
        }

        /// <summary>
        /// A new parent can change the scale and layout. StartCoroutine needs an active, enabled
        /// behaviour, so inactive arrows skip the deferred rebuild.
        /// </summary>
        private void OnTransformParentChanged()
		{
			if(isActiveAndEnabled)
			{
                StartCoroutine(RebuildCanvasNextFrame());
            }
		}

		/// <summary>
		/// Rebuilds only when the canvas becomes visible again; becoming culled does nothing.
		/// </summary>
		private void OnCullStateChanged(bool culled)
		{
			if(culled == false)
			{
                RebuildCanvas();
			}
        }

        /// <summary>
        /// Public entry point the owner calls after the background is laid out or rescaled. It
        /// stores the new background and scale, then redraws and rebuilds. For example, a factor of
        /// 0.5 gives a shadow offset of (1, 1).
        /// </summary>
        public void Redraw(float calloutContainerUnscaleFactor, Vector2 backgroundSize, Vector2 backgroundCenter)
        { 
             _calloutContainerUnscaleFactor = calloutContainerUnscaleFactor;
            _backgroundSize = backgroundSize;
            _backgroundCenter = backgroundCenter;
			if(_outlineComponent != null)
			{
                _outlineComponent.effectDistance = new Vector2(SHADOW_OUTLINE_SIZE, SHADOW_OUTLINE_SIZE) * _calloutContainerUnscaleFactor;
			}
            Draw();
            RebuildCanvas();
        }

        /// <summary>
        /// Reads every attribute into fields, replaces the canvas styles, re-adds the three paths
        /// and then draws. In the code shown it is called from Start.
        /// </summary>
        private void UpdateFromXmlProperties()
        {
            _type = _xml.GetString("@type");
            // The same attribute is parsed again into the enum that drives all the shape
            // dispatching.
            _arrowType = _xml.GetString("@type").ToArrowType();
            _isArrowTypeArc = _arrowType == ArrowType.arc || _arrowType == ArrowType.arc2 || _arrowType == ArrowType.arc3;
            // The two ends are parsed with different flag values passed to ToHeadType.
            _beginHeadType = _xml.GetString("@begin_type").ToHeadType(false);
            _endHeadType = _xml.GetString("@end_type").ToHeadType(true);
            _halign = _xml.GetString("@halign", "center");
            _valign = _xml.GetString("@valign", "center");
            _padding = _xml.GetFloat("@padding");
            _rotation = _xml.GetFloat("@rotation");
            _rounded = _xml.GetBool("@rounded", false);
            _placeArrowAtRegistrationPoint = _xml.GetBool("@start_at_zero", false);
            // These flags only record whether width and height attributes are present.
            _fixedWidth = _xml.NodeHasValue("@width");
            _fixedHeight = _xml.NodeHasValue("@height");

            _scalable = _xml.GetBool("@scalable", false);
            _fitToText = _xml.GetBool("@fit_to_text", false);

            // Flow arrows are laid out from the background itself, so they never use the centered
            // fit branch in Draw.
            ALLOW_FIT_TO_TEXT = (_arrowType == ArrowType.flow) ? false : true;

            // Clearing first keeps repeated calls from stacking fills and strokes.
            _lwCanvasComponent.graphic.styles.Clear();

				// The fill is on unless show_arrow_fill is false. Its color comes from arrowColor
				// or else from the theme's fill_color, using the NonZero fill rule.
				if(xml.GetBool("@show_arrow_fill", true))
				{
					LW_Fill fill = LW_Fill.Create(xml.GetColor("@arrowColor", localThemeXml.GetColor("fill_color")));
                    fill.fillRule = FillRule.NonZero;
                    _lwCanvasComponent.graphic.styles.Add(fill);
          }

				// The border is off by default. Its width of 1 is replaced by OUTLINE_THICKNESS
				// when Draw calls SetSizes.
				if(xml.GetBool("@show_arrow_border", false))
				{
					_stroke = LW_Stroke.Create(xml.GetColor("@arrowBorder", localThemeXml.GetColor("outline_color")), 1f);
                    _stroke.linejoin = Linejoin.Miter;
                    _lwCanvasComponent.graphic.styles.Add(_stroke);
         }

			// Resets the shadow to its unscaled offset; the next Redraw scales it again.
			if(_outlineComponent != null)
			{
				_outlineComponent.effectColor = "0x00000040".ToColor();
				_outlineComponent.effectDistance = new Vector2(SHADOW_OUTLINE_SIZE, SHADOW_OUTLINE_SIZE);
			}
            // The graphic is cleared first, then the main path and the begin and end cutout paths
            // are added in that order.
            _lwCanvasComponent.graphic.Clear();
        	_lwCanvasComponent.graphic.Add(_path2d);
        	_lwCanvasComponent.graphic.Add(_path2dBeginCutout);
        	_lwCanvasComponent.graphic.Add(_path2dEndCutout);

            // vbend, vbend2 and vcurve never set a rotation in Draw2, so they rely on this reset
            // to zero.
            _lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, 0f);

            Draw();
            RebuildCanvas();
        }

        /// <summary>
        /// Forces LineWorks to regenerate the mesh at the PreRender stage right away, instead of
        /// waiting for the next automatic rebuild.
        /// </summary>
        private void RebuildCanvas()
        {
            _lwCanvasComponent.Rebuild(CanvasUpdate.PreRender);
        }

        /// <summary>
        /// Works out the shaft's start and end in the local frame of the text, sets the line length
        /// and brace sizes, builds the outline, then sizes the canvas RectTransform to fit the
        /// drawn shape.
        /// </summary>
        private void Draw()
		{
			// Must run first: every head and shaft size used below comes from LINE_WIDTH, which is
			// recomputed here from line_thickness and the current scale.
			SetSizes();
			float ax = _textFieldBaseComponent.rectTransform.rect.center.x;
			float ay = _textFieldBaseComponent.rectTransform.rect.center.y;
			// Tip position relative to the text position in XML units. For example, arrowX 150 and
			// textX 50 give 100. Y grows downward in these offsets, which is why the graphic
			// placement negates it later.
			float arrowX = xml.GetFloat("@arrowX") - xml.GetFloat("@textX");
			float arrowY = xml.GetFloat("@arrowY") - xml.GetFloat("@textY");
			float textAdjustedX;
			float textAdjustedY;
			float width = 0.0f;
			float height =  0.0f;
            const float largeRadius = LARGE_RADIUS;

			// Background size plus PADDING on each side. For example, a 200x80 background with
			// PADDING 2 gives 204x84.
			width = _backgroundSize.x;
			height = _backgroundSize.y;
			width += PADDING * 2.0f;
			height += PADDING * 2.0f;

			// Arc types and start_at_zero arrows start the shaft at the text origin, with no edge
			// fitting.
			if(_placeArrowAtRegistrationPoint == true || _isArrowTypeArc == true)
			{
				textAdjustedX = 0.0f;
				textAdjustedY = 0.0f;
			}
			else if(_halign == "center" && _valign == "center" && _textFieldBaseComponent.text != "" && ALLOW_FIT_TO_TEXT == true)
			{
				float x1 = ax;
				float y1 = ay;
				float x2 = x1 + arrowX;
				float y2 = y1 + arrowY;
				// Edges of the padded background around the text center, with cy1 as the upper
				// edge (ay plus half the height).
				float cx1 = ax - width * 0.5f;
				float cx2 = ax + width * 0.5f;
				float cy1 = ay + height * 0.5f;
				float cy2 = ay - height * 0.5f;

				// Horizontal bend and curve shapes leave the background vertically, so the segment
				// keeps only its y change; vbend and vcurve keep only their x change.
				if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hcurve)
				{
					x2 = x1;
				}
				else if(_arrowType == ArrowType.vbend || _arrowType == ArrowType.vcurve)
				{
					y2 = y1;
				}
				else if(_arrowType == ArrowType.hbend2)
				{
					// The bend angle is mirrored by the tip's quadrant, and the far point is put
					// LARGE_RADIUS away in that direction. For example, bend_angle 30 with the tip
					// left of and not below the center gives 210 degrees and a far point of about
					// (-8660, -5000).
					float bendAngle = xml.GetFloat("@bend_angle");
					if(x2 > x1)
					{
						if(y2 <= y1)
						{
							bendAngle = -bendAngle;
						}
					}
					else
					{
						if(y2 > y1)
						{
							bendAngle = 180.0f - bendAngle;
						}
						else
						{
							bendAngle = 180.0f + bendAngle;
						}
					}
					bendAngle *= Mathf.Deg2Rad;
					x2 = largeRadius * Mathf.Cos(bendAngle);
					y2 = largeRadius * Mathf.Sin(bendAngle);
				}
				else if(_arrowType == ArrowType.vbend2)
				{
					// Same quadrant mirroring, but sin and cos are swapped so the angle is
					// measured from the vertical. For example, bend_angle 30 with the tip right of
					// and below the center stays 30 and gives about (5000, 8660).
					float bendAngle = xml.GetFloat("@bend_angle");
					if(x2 > x1)
					{
						if(y2 <= y1)
						{
							bendAngle = 180.0f - bendAngle;
						}
					}
					else
					{
						if(y2 > y1)
						{
							bendAngle = -bendAngle;
						}
						else
						{
							bendAngle = 180.0f + bendAngle;
						}
					}
					bendAngle *= Mathf.Deg2Rad;
					x2 = largeRadius * Mathf.Sin(bendAngle);
					y2 = largeRadius * Mathf.Cos(bendAngle);
				}

				Vector2 intersection;
				// A rounded background uses a corner radius from GetRadiusForBackground. Both
				// tests get the background rotation as (360 - rotation) in radians.
				if(_rounded == true)
				{
					float r = GetRadiusForBackground(width, height);
					intersection = MathUtilities.LineSegmentRoundRectangleIntersection(x1, y1, x2, y2, cx1, cx2, cy1, cy2, r, (360.0f - _rotation) * Mathf.Deg2Rad);
				}
				else
				{
					intersection = MathUtilities.LineSegmentRectangleIntersection(x1, y1, x2, y2, cx1, cx2, cy1, cy2, (360.0f - _rotation) * Mathf.Deg2Rad);
				}
				// NaN in either coordinate means no intersection was found, so the shaft falls
				// back to starting at the origin.
				if(!float.IsNaN(intersection.x) && !float.IsNaN(intersection.y))
				{
					textAdjustedX = intersection.x;
					textAdjustedY = intersection.y;
				}
				else
				{
					textAdjustedX = 0.0f;
					textAdjustedY = 0.0f;
				}
			}
			else
			{
				// For non-centered alignment, the start is pushed outward by the fixed PADDING
				// plus the XML padding, on the aligned side. For example, halign "left", padding
				// 4, factor 1 gives textAdjustedX = -(2 + 4) = -6.
				var ufactor = GetUnscaleFactor(compensateForScalableAttribute: true);
				var padding_temp = _scalable ? _padding : _padding * ufactor;
				var actual_padding = PADDING + padding_temp;
				if(_halign == "left")
				{
					textAdjustedX = 0f - actual_padding;
				}
				else if(_halign == "right")
				{
					textAdjustedX = 0f + actual_padding;
				}
				else if(_halign == "center")
				{
					textAdjustedX = 0f;
				}
				else
				{
					textAdjustedX = 0f;
				}

				if(_valign == "top")
				{
					textAdjustedY = 0f - actual_padding;
				}
				else if(_valign == "bottom")
				{
					textAdjustedY = 0f + actual_padding;
				}
				else if(_valign == "center")
				{
					textAdjustedY = 0f;
				}
				else
				{
					textAdjustedY = 0f;
				}
			}

			// Stored for the builders and head functions that read these fields instead of taking
			// parameters.
			_arrowX = arrowX;
			_arrowY = arrowY;
			_textAdjustedX = textAdjustedX;
			_textAdjustedY = textAdjustedY;

			// LINE_LENGTH is the distance from the shaft start to the tip; zero or less skips the
			// brace sizing, the outline build and the resizing.
			SetLineLength(arrowX, arrowY, textAdjustedX, textAdjustedY);
			if(LINE_LENGTH > 0.0f)
			{
				var ufactor = GetUnscaleFactor(compensateForScalableAttribute: true);
				// Brace radius is clamped by the length. For example, with LINE_WIDTH 3 and length
				// 40 it is min(12, 8.75) = 8.75, and the point width is min(10, max(3, 22.5), 20)
				// = 10.
				BRACE_RADIUS =  Mathf.Min(LINE_WIDTH * 4.0f, LINE_LENGTH * 0.21875001f);
				BRACE_RADIUS_UNADJUSTED = LINE_WIDTH * 4.0f;
				BRACE_RADIUS_CONTROL = BRACE_RADIUS * BRACE_RADIUS_CIRCULARITY_FACTOR;
				BRACE_POINT_WIDTH = Mathf.Min(10.0f * ufactor, Mathf.Max(LINE_WIDTH, LINE_LENGTH - BRACE_RADIUS * 2.0f), LINE_LENGTH_HALF);
				BRACE_POINT_LENGTH = 10.0f * ufactor * 0.5f;
				BRACE_OFFSET_X = BRACE_RADIUS - LINE_WIDTH * 0.5f;
				BRACE_MITER_OFFSET = 1.25f;
				BRACE_MITER_OFFSET_2 = BRACE_MITER_OFFSET / Mathf.Sqrt(2.0f);
			}

			// With a zero length Draw2 does not run, so the paths keep the points from the last
			// draw that had a length.
			if(LINE_LENGTH > 0.0f)
			{
				Draw2(arrowX, arrowY, textAdjustedX, textAdjustedY, width, height);
			}

			if(LINE_LENGTH > 0.0f)
			{
				// Finds the bounding box of the outline, rotates its size by the graphic's z
				// rotation, adds twice the text offset and doubles it. The canvas rect is
				// centered, so the shape fits on either side. For example, a 10x50 box with no
				// rotation and textAdjusted (0, 20) gives 20x180.
				float minX = float.MaxValue;
				float maxX = float.MinValue;
				float minY = float.MaxValue;
				float maxY = float.MinValue;

				foreach(var point in _points)
				{
					minX = Mathf.Min(minX, point.position.x);
					maxX = Mathf.Max(maxX, point.position.x);
					minY = Mathf.Min(minY, point.position.y);
					maxY = Mathf.Max(maxY, point.position.y);
				}

				var sizeX = maxX - minX;
				var sizeY = maxY - minY;
				Vector2 minRotate;
				Vector2 maxXRotate;
				Vector2 maxYRotate;
				Vector2 maxXMaxYRotate;
				{
					// Only the box's extent is rotated, from the origin, to get the size of the
					// rotated rectangle's axis-aligned bounds; the box's position is not used.
					var theta_ = _lwCanvasComponent.graphic.eulerRotation.z * Mathf.Deg2Rad;
					minRotate = new Vector2(0f, 0f).Rotate(new Vector2(0f, 0f), theta_);
					maxXRotate = new Vector2(sizeX, 0f).Rotate(new Vector2(0f, 0f), theta_);
					maxYRotate = new Vector2(0f, sizeY).Rotate(new Vector2(0f, 0f), theta_);
					maxXMaxYRotate = new Vector2(sizeX, sizeY).Rotate(new Vector2(0f, 0f), theta_);

					minX = Mathf.Min(Mathf.Min(minRotate.x, maxXRotate.x), Mathf.Min(maxYRotate.x, maxXMaxYRotate.x));
					maxX = Mathf.Max(Mathf.Max(minRotate.x, maxXRotate.x), Mathf.Max(maxYRotate.x, maxXMaxYRotate.x));
					minY = Mathf.Min(Mathf.Min(minRotate.y, maxXRotate.y), Mathf.Min(maxYRotate.y, maxXMaxYRotate.y));
					maxY = Mathf.Max(Mathf.Max(minRotate.y, maxXRotate.y), Mathf.Max(maxYRotate.y, maxXMaxYRotate.y));

					sizeX = maxX - minX;
					sizeY = maxY - minY;
				}

				sizeX += Mathf.Abs(textAdjustedX) * 2.0f;
				sizeY += Mathf.Abs(textAdjustedY) * 2.0f;

				sizeX *= 2.0f;
				sizeY *= 2.0f;

				_lwCanvasComponent.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeX, sizeY);
			}


        }

        /// <summary>
        /// Derives every size from LINE_WIDTH, which is line_thickness (default 3) times the
        /// unscale factor. With width 3 and factor 1: arrowhead 8 by 8, stealth 10 wide and 15 long
        /// with a 3.75 backtrack, dimension bar 6, circle radius 6, dot radius 4, brace radius 12,
        /// brace point 10 by 5, brace offset 10.5.
        /// </summary>
        private void SetSizes()
        {
			var ufactor = GetUnscaleFactor(compensateForScalableAttribute: true);
			LINE_WIDTH = xml.GetFloat("@line_thickness", 3f) * ufactor;
            PADDING = 2f * ufactor;
            OUTLINE_THICKNESS = 1f * ufactor;
            ARROWHEAD_WIDTH = LINE_WIDTH * (8.0f / 3.0f);
            ARROWHEAD_LENGTH = ARROWHEAD_WIDTH;
            ARROWHEAD_STEALTH_WIDTH = LINE_WIDTH * (10.0f / 3.0f);
            ARROWHEAD_STEALTH_LENGTH = ARROWHEAD_STEALTH_WIDTH * 1.5f;
            ARROWHEAD_STEALTH_BACKTRACK = ARROWHEAD_STEALTH_LENGTH * 0.25f;
            DIMENSION_WIDTH = LINE_WIDTH * 2.0f;
            DIMENSION_THICKNESS = LINE_WIDTH;
            CIRCLE_RADIUS = LINE_WIDTH * 2.0f;
            DOT_RADIUS = ARROWHEAD_WIDTH * 0.5f;
            // Half-angle at which a shaft of half width LINE_WIDTH/2 meets a circle of DOT_RADIUS.
            // With width 3 this is atan(1.5/4), about 20.6 degrees.
            CIRCLE_THETA = Mathf.Atan(LINE_WIDTH * 0.5f / DOT_RADIUS) * Mathf.Rad2Deg;
            DOT_THETA = CIRCLE_THETA;
            BRACE_RADIUS =  LINE_WIDTH * 4.0f;
            BRACE_RADIUS_UNADJUSTED = LINE_WIDTH * 4.0f;
            BRACE_RADIUS_CONTROL = BRACE_RADIUS * BRACE_RADIUS_CIRCULARITY_FACTOR;
            BRACE_POINT_WIDTH = 10.0f * ufactor;
            BRACE_POINT_LENGTH = BRACE_POINT_WIDTH * 0.5f;
            BRACE_OFFSET_X = BRACE_RADIUS - LINE_WIDTH * 0.5f;
            BRACE_MITER_OFFSET = 1.25f;
            BRACE_MITER_OFFSET_2 = BRACE_MITER_OFFSET / Mathf.Sqrt(2.0f);
            BRACKET_DEFAULT_WIDTH = 100.0f;
            // Bracket depth defaults to the brace offset, which is 10.5 units for a line width of
            // 3.
            BRACKET_OFFSET_X = BRACE_OFFSET_X;

            // Keeps the optional border width in step with the current scale.
            if(_stroke != null)
            {
                _stroke.globalWidth = OUTLINE_THICKNESS;
            }
        }

        /// <summary>
        /// Every caller passes true, so a scalable arrow gets 1 and any other gets the
        /// RectTransform's UnscaleFactor.
        /// </summary>
        private float GetUnscaleFactor(bool compensateForScalableAttribute)
        {
			if(compensateForScalableAttribute && _scalable)
			{
				return 1.0f;
			}
            return _rectTransformComponent.UnscaleFactor();
        }

        /// <summary>
        /// Straight-line distance from the shaft start to the tip. The half length places brace
        /// points and arc centers.
        /// </summary>
        private void SetLineLength(float arrowX, float arrowY, float textAdjustedX, float textAdjustedY)
        {
            LINE_LENGTH = Vector2.Distance(new Vector2(textAdjustedX, textAdjustedY), new Vector2(arrowX, arrowY));
            LINE_LENGTH_HALF = LINE_LENGTH * 0.5f;
        }

        /// <summary>
        /// Builds the outline in a local frame where the shaft runs along +y from 0 to LINE_LENGTH,
        /// then sets the graphic's rotation, scale and position to map that frame onto the real
        /// direction, with y negated for the downward-growing offsets.
        /// </summary>
        private void Draw2(float arrowX, float arrowY, float textAdjustedX, float textAdjustedY, float widthToUse, float heightToUse)
		{
			// The point lists are reused, so they are emptied before each build. Some branches
			// then swap in new lists returned by ImageUtilities.
			_points.Clear();
            _pointsBeginCutout.Clear();
            _pointsEndCutout.Clear();

			// Whole-shape types replace _points with a complete outline from ImageUtilities around
			// the background; no head builders run for them.
			if(_arrowType == ArrowType.pow)
			{
				_points = ImageUtilities.DrawPow(arrowX, arrowY, _backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse);
			}
			else if(_arrowType == ArrowType.speech)
			{
				_points = ImageUtilities.DrawSpeech(arrowX, arrowY, _backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse);
			}
			else if(_arrowType == ArrowType.tag)
			{
				_points = ImageUtilities.DrawTag(arrowX, arrowY, _backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse);
			}
			else if(_arrowType == ArrowType.thought)
			{
                _points = ImageUtilities.DrawThought(arrowX, arrowY, _backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse);
			}
			else if(_arrowType == ArrowType.flow)
			{
                if (_halign == "left")
                {
                    _points = ImageUtilities.DrawFlow(_backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse, ImageUtilities.FlowArrow.Left);
                }
                else if (_halign == "right")
                {
                    _points = ImageUtilities.DrawFlow(_backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse, ImageUtilities.FlowArrow.Right);
                }
                else
                {
                    _points = ImageUtilities.DrawFlow(_backgroundCenter.x, _backgroundCenter.y, widthToUse, heightToUse, ImageUtilities.FlowArrow.Both);
                }
				_textFieldBaseComponent.alignDirect = TMPro.TextAlignmentOptions.Center;
				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, 360.0f - _rotation);
			}
			else if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hbend2)
			{
				float aWidth = Mathf.Abs(arrowX - textAdjustedX);
				float aHeight = Mathf.Abs(arrowY - textAdjustedY);
				DrawBent(aHeight, aWidth, (_arrowType == ArrowType.hbend2));

				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, DEFAULT_ARC_ANGLE);
                float scaleColumn1;
                float scaleColumn2;
                if(arrowX < 0.0f)
                {
                    scaleColumn2 = 1.0f;
                }
                else
                {
                    scaleColumn2 = -1.0f;
                }
                if(arrowY > 0.0f)
                {
                    scaleColumn1 = -1.0f;
                }
                else
                {
                    scaleColumn1 = 1.0f;
                }
                _lwCanvasComponent.graphic.scale = new Vector3(scaleColumn1, scaleColumn2, 1.0f);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else if(_arrowType == ArrowType.vbend || _arrowType == ArrowType.vbend2)
			{
				float aWidth = Mathf.Abs(arrowX - textAdjustedX);
				float aHeight = Mathf.Abs(arrowY - textAdjustedY);
				DrawBent(aWidth, aHeight, (_arrowType == ArrowType.vbend2));

                float scaleColumn1;
                if(arrowX > 0f)
                {
                    scaleColumn1 = 1f;
                }
                else
                {
                    scaleColumn1 = -1f;
                }
                float scaleColumn2;
                if(arrowY < 0f)
                {
                    scaleColumn2 = 1f;
                }
                else
                {
                    scaleColumn2 = -1f;
                }
                _lwCanvasComponent.graphic.scale = new Vector3(scaleColumn1, scaleColumn2, 1.0f);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else if(_arrowType == ArrowType.hcurve)
			{
				float aWidth = Mathf.Abs(arrowX - textAdjustedX);
				float aHeight = Mathf.Abs(arrowY - textAdjustedY);
				DrawCurved(aHeight, aWidth);

				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, DEFAULT_ARC_ANGLE);
                float scaleColumn1;
                float scaleColumn2;
                if(arrowX < 0.0f)
                {
                    scaleColumn2 = 1f;
                }
                else
                {
                    scaleColumn2 = -1f;
                }
                if(arrowY > 0.0f)
                {
                    scaleColumn1 = -1f;
                }
                else
                {
                    scaleColumn1 = 1f;
                }
                _lwCanvasComponent.graphic.scale = new Vector3(scaleColumn1, scaleColumn2, 1.0f);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else if(_arrowType == ArrowType.vcurve)
			{
				float aWidth = Mathf.Abs(arrowX - textAdjustedX);
				float aHeight = Mathf.Abs(arrowY - textAdjustedY);
				DrawCurved(aWidth, aHeight);

                float scaleColumn1;
                if(arrowX > 0.0f)
                {
                    scaleColumn1 = 1.0f;
                }
                else
                {
                    scaleColumn1 = -1.0f;
                }
                float scaleColumn2;
                if(arrowY < 0.0f)
                {
                    scaleColumn2 = 1.0f;
                }
                else
                {
                    scaleColumn2 = -1.0f;
                }
                _lwCanvasComponent.graphic.scale = new Vector3(scaleColumn1, scaleColumn2, 1.0f);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else if(_arrowType == ArrowType.arc)
			{
				DrawArc();

				float aHeight = -(arrowY - textAdjustedY);
				float aWidth = arrowX - textAdjustedX;
				float theta = Mathf.Rad2Deg * (Mathf.Atan2(aHeight, aWidth)) + 270.0f;

				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, theta);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else if(_arrowType == ArrowType.arc2)
			{
				DrawArc2();

				float aHeight = -(arrowY - textAdjustedY);
				float aWidth = arrowX - textAdjustedX;
				float theta = Mathf.Rad2Deg * (Mathf.Atan2(aHeight, aWidth)) + 270.0f;

				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, theta);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else if(_arrowType == ArrowType.arc3)
			{
				DrawArc3();

				float aHeight = -(arrowY - textAdjustedY);
				float aWidth = arrowX - textAdjustedX;
				float theta = Mathf.Rad2Deg * (Mathf.Atan2(aHeight, aWidth)) + 270.0f;

				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, theta);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}
			else
			{
				DrawStraight();

				float aHeight = -(arrowY - textAdjustedY);
				float aWidth = arrowX - textAdjustedX;
				float theta = Mathf.Rad2Deg * (Mathf.Atan2(aHeight, aWidth)) + 270.0f;

				_lwCanvasComponent.graphic.eulerRotation = new Vector3(0f, 0f, theta);
				_lwCanvasComponent.graphic.position = new Vector3(textAdjustedX, -textAdjustedY, 0.0f);
			}

			// The lists are handed to the paths only now, because the builders may have replaced
			// the list objects during the build.
			_path2d.points = _points;
            _path2dBeginCutout.points = _pointsBeginCutout;
            _path2dEndCutout.points = _pointsEndCutout;
        }

		/// <summary>
		/// Walks the outline: the begin head from left edge to right edge at y = 0, the end head
		/// from right to left at LINE_LENGTH, then back to the start point. The shaft's long sides
		/// are the straight segments between the heads.
		/// </summary>
		private void DrawStraight ()
		{
            DrawBegin();

			// With braces at both ends, a pointed bump is added at mid-length on the right edge.
			// BRACE_RADIUS - BRACE_OFFSET_X equals LINE_WIDTH/2, so the bump sticks out
			// BRACE_POINT_LENGTH past the edge.
			if(_beginHeadType == HeadType.brace && _endHeadType == HeadType.brace)
			{
                _points.Add( new LW_Point2D(new Vector2(BRACE_RADIUS - BRACE_OFFSET_X, 0f + LINE_LENGTH_HALF - BRACE_POINT_WIDTH * 0.5f)));
                _points.Add( new LW_Point2D(new Vector2(BRACE_RADIUS + BRACE_POINT_LENGTH - BRACE_OFFSET_X, 0f + LINE_LENGTH_HALF)));
                _points.Add( new LW_Point2D(new Vector2(BRACE_RADIUS - BRACE_OFFSET_X, 0f + LINE_LENGTH_HALF + BRACE_POINT_WIDTH * 0.5f)));
			}

            DrawEnd();

			// The matching bump on the left edge. The miter offsets pull its points in so the line
			// keeps its width around the bend.
			if(_beginHeadType == HeadType.brace && _endHeadType == HeadType.brace)
			{
                _points.Add( new LW_Point2D(new Vector2(BRACE_RADIUS - LINE_WIDTH - BRACE_OFFSET_X, 0f + LINE_LENGTH_HALF + BRACE_POINT_WIDTH * 0.5f - BRACE_MITER_OFFSET)));
                _points.Add( new LW_Point2D(new Vector2(BRACE_RADIUS - LINE_WIDTH - BRACE_OFFSET_X + BRACE_POINT_LENGTH - BRACE_MITER_OFFSET_2, 0f + LINE_LENGTH_HALF)));
                _points.Add( new LW_Point2D(new Vector2(BRACE_RADIUS - LINE_WIDTH - BRACE_OFFSET_X, 0f + LINE_LENGTH_HALF - BRACE_POINT_WIDTH * 0.5f + BRACE_MITER_OFFSET)));
			}

            DrawReturnToBegin();
		}

		/// <summary>
		/// Draws the shaft as an arc of radius LINE_LENGTH around the origin. A negative arc_angle
		/// is made positive and flips arc_reverse. The begin head is moved out to the radius and
		/// rotated by the angle; then come one arc edge, the end head, the other arc edge, and the
		/// closing point.
		/// </summary>
		private void DrawArc ()
		{
			bool bend = xml.GetBool("@arc_reverse");
			float thetaDegreesTemp = xml.GetFloat("@arc_angle", DEFAULT_ARC_ANGLE);
			if(thetaDegreesTemp < 0.0f)
			{
				thetaDegreesTemp = -thetaDegreesTemp;
				bend = !bend;
			}
			float dimension = LINE_LENGTH;
			float innerRadius = dimension - LINE_WIDTH * 0.5f;
			float outerRadius = dimension + LINE_WIDTH * 0.5f;
            Vector2 center = new Vector2(_textAdjustedX, _textAdjustedY);
			// For an angle t, the arc runs from 360 - t + 90 to 450 degrees. With t = 90 this is
			// 360 to 450.
			float arcStartAngle = 360.0f - thetaDegreesTemp + DEFAULT_ARC_ANGLE;
			float arcEndAngle = arcStartAngle + thetaDegreesTemp;

			List<LW_Point2D> temp;
            if(bend)
            {
                // DrawBegin appends the head unmoved and also returns it; the copy is moved and
                // rotated below and then put in place of the appended points.
                temp = DrawBegin(RADIAN_270);
			}
			else
			{
                temp = DrawBegin(RADIAN_90);
			}

			Vector2 rotationCenter = new Vector2(0.0f, 0.0f);
			float theta;
			if(bend)
			{
				theta = thetaDegreesTemp * Mathf.Deg2Rad;
			}
			else
			{
				theta = -thetaDegreesTemp * Mathf.Deg2Rad;
			}

			temp = ImageUtilities.Translate(temp, 0f, dimension);
			temp = ImageUtilities.Rotate(temp, rotationCenter, theta);

			// Puts the moved head back at the start of _points in place of the unmoved copy, and
			// resets the start point so the closing point matches.
			_points.ReplaceRange(temp, 0);
			_startPoint = temp[0];

			// The begin cutout (a hollow circle or square) must get the same move and rotation as
			// the head it belongs to.
			_pointsBeginCutout = ImageUtilities.Translate(_pointsBeginCutout, 0f, dimension);
			_pointsBeginCutout = ImageUtilities.Rotate(_pointsBeginCutout, rotationCenter, theta);

			if(bend)
			{
				// The end angle expression reduces to 90 + t, and the inner edge is reversed so
				// the outline runs back toward the begin head.
				List<LW_Point2D> tempInner = ImageUtilities.DrawArc(innerRadius, arcEndAngle, arcStartAngle - (360f - thetaDegreesTemp) + thetaDegreesTemp, false, center);
				tempInner.Reverse();
				_points.AddRange(tempInner);
			}
			else
			{
				List<LW_Point2D> tempOuter = ImageUtilities.DrawArc(outerRadius, arcStartAngle, arcEndAngle, false, center);
				_points.AddRange(tempOuter);
			}

			if(bend)
			{
                DrawEnd(RADIAN_270);
			}
			else
			{
                DrawEnd(RADIAN_90);
			}

			if(bend)
			{
				List<LW_Point2D> tempOuter = ImageUtilities.DrawArc(outerRadius, arcEndAngle, arcStartAngle - (360f - thetaDegreesTemp) + thetaDegreesTemp, false, center);
				_points.AddRange(tempOuter);
			}
			else
			{
				List<LW_Point2D> tempInner = ImageUtilities.DrawArc(innerRadius, arcStartAngle, arcEndAngle, false, center);
				tempInner.Reverse();
				_points.AddRange(tempInner);
			}

            DrawReturnToBegin();
		}

		/// <summary>
		/// Draws an arc of radius LINE_LENGTH/2 from the origin to the tip, centered at (0, L/2),
		/// since the square-root term is zero at that radius. When there is text, it steps along
		/// the circle one degree at a time until it leaves the rotated background, and moves the
		/// begin head there.
		/// </summary>
		private void DrawArc2 ()
		{
			bool bend = xml.GetBool("@arc_reverse");
			float dimension = LINE_LENGTH_HALF;

			float thetaDegreesTemp = xml.GetFloat("@arc_angle", DEFAULT_ARC_ANGLE);
			if(thetaDegreesTemp < 0.0f)
			{
				thetaDegreesTemp = -thetaDegreesTemp;
				bend = !bend;
			}
			float theta = thetaDegreesTemp * Mathf.Deg2Rad;
			
			if(dimension < LINE_LENGTH_HALF)
			{
				dimension = LINE_LENGTH_HALF;
			}

			float innerRadius = dimension - LINE_WIDTH * 0.5f;
			float outerRadius = dimension + LINE_WIDTH * 0.5f;

			Vector2 center;
			if(bend)
			{
				// The center is offset sideways by the square root of (dimension squared minus
				// half length squared), which is zero for this radius. arc_reverse only changes
				// its sign.
				center = new Vector2(Mathf.Sqrt(dimension * dimension - LINE_LENGTH_HALF * LINE_LENGTH_HALF), LINE_LENGTH_HALF);
			}
			else
			{
				center = new Vector2(-Mathf.Sqrt(dimension * dimension - LINE_LENGTH_HALF * LINE_LENGTH_HALF), LINE_LENGTH_HALF);
			}

			// With the center at (0, L/2), this start angle is 270 degrees. With theta 90 the end
			// angle is 360 degrees when reversed, and 180 degrees otherwise.
			float atan = RADIAN_180 - Mathf.Atan2(center.y - LINE_LENGTH, center.x - 0f);
			float atan2;
			if(bend)
			{
				atan2 = atan + theta;
			}
			else
			{
				atan2 = RADIAN_180 - (atan + theta) + RADIAN_360;
			}
			float theta1 = atan;
			float theta2 = 0.0f;

			if(_textFieldBaseComponent.text != "" && _placeArrowAtRegistrationPoint == false)
			{
				float width2 = _backgroundSize.x;
				float height2 = _backgroundSize.y;
				// The background corners are rotated into the arrow's local frame: the background
				// rotation minus the shaft direction plus 90 degrees.
				Vector2 lbt = new Vector2(0f - width2 * 0.5f, 0f - height2 * 0.5f);
				Vector2 ltt = new Vector2(0f - width2 * 0.5f, 0f + height2 * 0.5f);
				Vector2 rtt = new Vector2(0f + width2 * 0.5f, 0f + height2 * 0.5f);
				Vector2 rbt = new Vector2(0f + width2 * 0.5f, 0f - height2 * 0.5f);
				Vector2 center2 = new Vector2(0f, 0f);

				float aHeight = -(_arrowY - _textAdjustedY);
				float aWidth = _arrowX - _textAdjustedX;
				float rectangleTheta = (360.0f - _rotation) * Mathf.Deg2Rad;
				rectangleTheta -= (Mathf.Atan2(aHeight, aWidth) + RADIAN_90);
				rbt = rbt.Rotate(center2, rectangleTheta);
				rtt = rtt.Rotate(center2, rectangleTheta);
				ltt = ltt.Rotate(center2, rectangleTheta);
				lbt = lbt.Rotate(center2, rectangleTheta);

				// The loop count is the arc's span in whole degrees, and the sign of the step sets
				// the direction. With theta 90 this is 90 steps for both directions, increasing
				// when reversed and decreasing otherwise.
				int thetaDegreesTestIterationCount;
				float thetaDegreesTestIterationDecrement;
				if(bend)
				{
					thetaDegreesTestIterationCount = -Mathf.FloorToInt((atan - atan2) * Mathf.Rad2Deg);
					thetaDegreesTestIterationDecrement = -Mathf.Deg2Rad;
				}
				else
				{
					thetaDegreesTestIterationCount = Mathf.FloorToInt((atan - atan2) * Mathf.Rad2Deg);
					thetaDegreesTestIterationDecrement = Mathf.Deg2Rad;
				}
				for(int i = 0; i < thetaDegreesTestIterationCount; i++)
				{
					atan -= thetaDegreesTestIterationDecrement;

					Vector2 pt2 = new Vector2(center.x + dimension * Mathf.Cos(atan), center.y + dimension * Mathf.Sin(atan));
					// The first circle point outside the rectangle sets theta2, the angle moved
					// from the start. If the loop ends without one, theta2 stays 0 and the head is
					// not moved.
					if(!MathUtilities.PointIsInRectangle(rbt, rtt, ltt, lbt, pt2))
					{
						theta2 = atan - theta1;
						break;
					}
				}
			}
			// Swaps the angles so the arc calls below run from the other end.
			float atan1 = atan;
			atan = atan2;
			atan2 = atan1;

			List<LW_Point2D> temp;
			if(bend)
			{
                temp = DrawBegin(-RADIAN_90);
			}
			else
			{
                temp = DrawBegin(RADIAN_90);
			}

			Vector2 rotationCenter;
			float theta3;
			// The head is rotated about the circle center, not the origin, so it slides along the
			// arc to the background edge.
			if(theta2 != 0.0f)
			{
				rotationCenter = center;
				theta3 = theta2;

				temp = ImageUtilities.Rotate(temp, rotationCenter, theta3);
				_points.ReplaceRange(temp, 0);
				_startPoint = temp[0];

				_pointsBeginCutout = ImageUtilities.Rotate(_pointsBeginCutout, rotationCenter, theta3);
			}

			if(bend)
			{
				List<LW_Point2D> tempOuter = ImageUtilities.DrawArc(outerRadius, atan2 * Mathf.Rad2Deg, atan * Mathf.Rad2Deg, false, center);
				_points.AddRange(tempOuter);
			}
			else
			{
				List<LW_Point2D> tempInner = ImageUtilities.DrawArc(innerRadius, atan * Mathf.Rad2Deg, atan2 * Mathf.Rad2Deg, false, center);
				tempInner.Reverse();
				_points.AddRange(tempInner);
			}


			// The end head is first turned at the tip by DrawEnd, then rotated again about the
			// circle center by theta4.
			if(bend)
            {
                temp = DrawEnd(RADIAN_360 - theta1);
			}
			else
			{
                temp = DrawEnd(RADIAN_180 - theta1);	
			}
			
			rotationCenter = center;
			float theta4;
			if(bend)
			{
				// theta4 works out to theta - 180 degrees when reversed and -(180 + theta)
				// otherwise. For example, theta 90 gives -90 or -270 degrees.
				theta4 = -(RADIAN_270 - theta) + RADIAN_90;
			}
			else
			{
				theta4 = -(RADIAN_180 + theta);
			}

			temp = ImageUtilities.Rotate(temp, rotationCenter, theta4);
			// Replaces the end head points DrawEnd just appended with their rotated copies.
			_points.ReplaceRange(temp, _points.Count - temp.Count);

			_pointsEndCutout = ImageUtilities.Rotate(_pointsEndCutout, rotationCenter, theta4);

			if(bend)
			{
				List<LW_Point2D> tempInner = ImageUtilities.DrawArc(innerRadius, atan2 * Mathf.Rad2Deg, atan * Mathf.Rad2Deg, false, center);
				tempInner.Reverse();
				_points.AddRange(tempInner);
			}
			else
			{
				List<LW_Point2D> tempOuteri = ImageUtilities.DrawArc(outerRadius, atan * Mathf.Rad2Deg, atan2 * Mathf.Rad2Deg, false, center);
				_points.AddRange(tempOuteri);
			}

            DrawReturnToBegin();
        }


		/// <summary>
		/// Draws a circular arc from the origin to the tip with the radius from arc_radius. A
		/// negative radius mirrors the center to the other side. The radius is raised to at least
		/// half the line length so the center calculation stays real.
		/// </summary>
		private void DrawArc3 ()
		{
			bool bend = xml.GetBool("@arc_reverse");
			float dimension = xml.GetFloat("@arc_radius");
			bool flipCenterFromNegativeRadius = false;
			if(dimension < 0.0)
			{
				flipCenterFromNegativeRadius = true;
				dimension = -dimension;
			}

			// For example, with length 100, a radius of 30 is raised to 50 and the center sits at
			// x = 0. A radius of 130 gives an x offset of sqrt(16900 - 2500) = 120.
			if(dimension < LINE_LENGTH_HALF)
			{
				dimension = LINE_LENGTH_HALF;
			}

			float innerRadius = dimension - LINE_WIDTH * 0.5f;
			float outerRadius = dimension + LINE_WIDTH * 0.5f;
			Vector2 center;
			if(bend == true)
			{
				center = new Vector2(Mathf.Sqrt(dimension * dimension - LINE_LENGTH_HALF * LINE_LENGTH_HALF), LINE_LENGTH_HALF);
			}
			else
			{
				center = new Vector2(-Mathf.Sqrt(dimension * dimension - LINE_LENGTH_HALF * LINE_LENGTH_HALF), LINE_LENGTH_HALF);
			}
			if(flipCenterFromNegativeRadius == true)
			{
				center.x = -center.x;
			}
			// Angles from the center to the tip end (atan) and to the origin (atan2), both
			// measured as 180 degrees minus atan2.
			float atan = RADIAN_180 - Mathf.Atan2(center.y - LINE_LENGTH, center.x - 0.0f);
			float atan2 = RADIAN_180 - Mathf.Atan2(center.y - 0.0f, center.x - 0.0f);
			float theta1 = atan;
			float offsetX = 0.0f;
			float offsetY = 0.0f;

			// With text present, and only when atan is greater than atan2, it steps the angle one
			// degree at a time until the circle point leaves the rotated background. The move from
			// the first point becomes the begin head's offset.
			if(_textFieldBaseComponent.text != "" && _placeArrowAtRegistrationPoint == false)
			{
				Vector2 pt = new Vector2(center.x + dimension * Mathf.Cos(atan), center.y + dimension * Mathf.Sin(atan));
				
				if(atan > atan2)
				{
					float width2 = _backgroundSize.x;
					float height2 = _backgroundSize.y;
					Vector2 lbt = new Vector2(0f - width2 * 0.5f, 0f - height2 * 0.5f);
					Vector2 ltt = new Vector2(0f - width2 * 0.5f, 0f + height2 * 0.5f);
					Vector2 rtt = new Vector2(0f + width2 * 0.5f, 0f + height2 * 0.5f);
					Vector2 rbt = new Vector2(0f + width2 * 0.5f, 0f - height2 * 0.5f);
					Vector2 center2 = new Vector2(0f, 0f);
					float aHeight = -(_arrowY - _textAdjustedY);
					float aWidth = _arrowX - _textAdjustedX;
					float rectangleTheta = (360.0f - _rotation) * Mathf.Deg2Rad;
					rectangleTheta -= (Mathf.Atan2(aHeight, aWidth) + RADIAN_90);
					rbt = rbt.Rotate(center2, rectangleTheta);
					rtt = rtt.Rotate(center2, rectangleTheta);
					ltt = ltt.Rotate(center2, rectangleTheta);
					lbt = lbt.Rotate(center2, rectangleTheta);
					
					int thetaDegreesTestIterationCount;
					float thetaDegreesTestIterationDecrement;
					if(bend == true)
					{
						// The reversed direction loops over 360 minus the span in whole degrees,
						// stepping the other way.
						thetaDegreesTestIterationCount = 360 - Mathf.FloorToInt((atan - atan2) * Mathf.Rad2Deg);
						thetaDegreesTestIterationDecrement = -Mathf.Deg2Rad;
					}
					else
					{
						thetaDegreesTestIterationCount = Mathf.FloorToInt((atan - atan2) * Mathf.Rad2Deg);
						thetaDegreesTestIterationDecrement = Mathf.Deg2Rad;
					}
					for(int i = 0; i < thetaDegreesTestIterationCount; i++)
                	{
						atan -= thetaDegreesTestIterationDecrement;

						Vector2 pt2 = new Vector2(center.x + dimension * Mathf.Cos(atan), center.y + dimension * Mathf.Sin(atan));
						if(MathUtilities.PointIsInRectangle(rbt, rtt, ltt, lbt, pt2) == false)
						{
							offsetX = pt2.x - pt.x;
							offsetY = pt2.y - pt.y;
							break;
						}
					}
				}
			}

			// Unless reversed, the angles are swapped so the arc calls below run the same way for
			// both directions.
			if(bend == false)
			{
				float temp = atan;
				atan = atan2;
				atan2 = temp;
			}
			// The begin head is moved by the clipping offset and rotated to match the arc's
			// direction at the start.
			if(bend == true)
            {
                DrawBegin(offsetX, offsetY, atan);
			}
			else
			{
                DrawBegin(offsetX, offsetY, RADIAN_180 + atan2);
			}
			if(bend == true)
			{
				List<LW_Point2D> tempInner = ImageUtilities.DrawArc(outerRadius, atan * Mathf.Rad2Deg, atan2 * Mathf.Rad2Deg, false, center);
				_points.AddRange(tempInner);
			}
			else
			{
				List<LW_Point2D> tempOuter = ImageUtilities.DrawArc(innerRadius, atan * Mathf.Rad2Deg, atan2 * Mathf.Rad2Deg, false, center);
				tempOuter.Reverse();
				_points.AddRange(tempOuter);
			}

			if(bend == true)
			{
                DrawEnd(RADIAN_360 - theta1);
			}
			else
			{
                DrawEnd(RADIAN_180 - theta1);
			}

			if(bend == true)
			{
				List<LW_Point2D> tempOuter = ImageUtilities.DrawArc(innerRadius, atan * Mathf.Rad2Deg, atan2 * Mathf.Rad2Deg, false, center);
				tempOuter.Reverse();
				_points.AddRange(tempOuter);
			}
			else
			{
				List<LW_Point2D> tempInner = ImageUtilities.DrawArc(outerRadius, atan * Mathf.Rad2Deg, atan2 * Mathf.Rad2Deg, false, center);
				_points.AddRange(tempInner);
			}

            DrawReturnToBegin();
        }

		/// <summary>
		/// A bend_angle that is empty or exactly the string "90" gives a right-angle elbow. The
		/// test is a string comparison, so "90.0" takes the angled path.
		/// </summary>
		private void DrawBent (float aWidth, float aHeight, bool useType2Bend)
		{
			if(_xml.GetString("@bend_angle") == "" || _xml.GetString("@bend_angle") == "90")
			{
				DrawBent90(aWidth, aHeight);
			}
			else
			{
				if(useType2Bend == true)
				{
					DrawBentAngle2(aWidth, aHeight, _xml.GetFloat("@bend_angle"));
				}
				else
				{
					DrawBentAngle(aWidth, aHeight, _xml.GetFloat("@bend_angle"));
				}
			}
		}

		/// <summary>
		/// The begin head is turned -90 degrees so the first leg runs along +x. The outer corner is
		/// added, then the end head is moved so its tip lands at (aWidth, aHeight), then the inner
		/// corner.
		/// </summary>
		private void DrawBent90 (float aWidth, float aHeight)
		{
            DrawBegin(theta: -RADIAN_90);
            _points.Add( new LW_Point2D(new Vector2(aWidth + LINE_WIDTH * 0.5f, 0f - LINE_WIDTH * 0.5f)));
            // The end head is built at y = LINE_LENGTH, so shifting it by aHeight - LINE_LENGTH
            // puts it at y = aHeight.
            DrawEnd(aWidth, aHeight - LINE_LENGTH);
            _points.Add( new LW_Point2D(new Vector2(aWidth - LINE_WIDTH * 0.5f, 0f + LINE_WIDTH * 0.5f)));
		}

		/// <summary>
		/// Like DrawBent90, but the corner slides along x by aHeight / tan(theta). The corner's two
		/// sides are spread by LINE_WIDTH * tan(theta/2) / 2 for a mitered joint. For example, bend
		/// 60 with aHeight 40 moves the corner about 23.1 units back, and the end head turns by 330
		/// degrees.
		/// </summary>
		private void DrawBentAngle (float aWidth, float aHeight, float thetaDegrees)
		{
			float theta = -thetaDegrees * Mathf.Deg2Rad;
			float theta2 = theta * 0.5f;
			float theta3 = (RADIAN_360 - theta) - RADIAN_90;
			float xOffset = LINE_WIDTH * Mathf.Tan(theta2) * 0.5f;
            DrawBegin(theta: -RADIAN_90);
            _points.Add( new LW_Point2D(new Vector2(aWidth + aHeight / Mathf.Tan(theta) - xOffset, 0f - LINE_WIDTH * 0.5f)));
            DrawEnd(aWidth, aHeight- LINE_LENGTH, theta3);
            _points.Add( new LW_Point2D(new Vector2(aWidth + aHeight / Mathf.Tan(theta) + xOffset, 0f + LINE_WIDTH * 0.5f)));
		}

		/// <summary>
		/// The bend is in the first leg instead: the begin head is turned by -theta and the corner
		/// is raised to y = aWidth / tan(theta), with the same miter spread.
		/// </summary>
		private void DrawBentAngle2 (float aWidth, float aHeight, float thetaDegrees)
		{
			float theta = thetaDegrees * Mathf.Deg2Rad;
			float xOffset = -LINE_WIDTH * Mathf.Tan(theta * 0.5f) * 0.5f;
            DrawBegin(theta: -theta);
            _points.Add( new LW_Point2D(new Vector2(aWidth + LINE_WIDTH * 0.5f, aWidth / Mathf.Tan(theta) + xOffset)));
            DrawEnd(aWidth, aHeight - LINE_LENGTH);
            _points.Add( new LW_Point2D(new Vector2(aWidth - LINE_WIDTH * 0.5f, aWidth / Mathf.Tan(theta) - xOffset)));
		}

		/// <summary>
		/// Builds the same points as a right-angle bend, then turns the leg ends into Bezier points
		/// whose handles reach 75 percent of the way to the corner, for a smooth elbow. The indices
		/// are recorded before DrawEnd adds the end head.
		/// </summary>
		private void DrawCurved (float aWidth, float aHeight)
		{
            DrawBegin(theta: -RADIAN_90);

            int pathStartIndex = 0;
            // The last begin-head point and the first end-head point are where the outer edge
            // leaves the first leg and enters the second.
            int pathToCurveIndex = _points.Count - 1;
            int curveToPathIndex = _points.Count;
            
            DrawEnd(aWidth, aHeight - LINE_LENGTH);
            int pathEndIndex = _points.Count - 1;

            // The two vectors passed with a point are its control handles. One is left zero so
            // that only the side facing the curve bends.
            Vector2 curveLeftControlPoint = new Vector2((0f + aWidth - _points[pathToCurveIndex].position.x + LINE_WIDTH * 0.5f) * 0.75f, 0f);
            _points[pathToCurveIndex] = new LW_Point2D(_points[pathToCurveIndex], Vector2.zero, curveLeftControlPoint);
            
            Vector2 curveRightControlPoint = new Vector2(0f, (0f - _points[curveToPathIndex].position.y - LINE_WIDTH * 0.5f) * 0.75f);
            _points[curveToPathIndex] = new LW_Point2D(_points[curveToPathIndex], curveRightControlPoint, Vector2.zero);

            Vector2 pathControlPoint = new Vector2(0f, (0f - _points[pathEndIndex].position.y + LINE_WIDTH * 0.5f) * 0.75f);
            _points[pathEndIndex] = new LW_Point2D(_points[pathEndIndex], Vector2.zero, pathControlPoint);

            curveLeftControlPoint = new Vector2((0f + aWidth - _points[pathStartIndex].position.x - LINE_WIDTH * 0.5f) * 0.75f, 0f);
            _points[pathStartIndex] = new LW_Point2D(_points[pathStartIndex], curveLeftControlPoint, Vector2.zero);
		}

        private List<LW_Point2D> DrawBegin()
		{
			return DrawBegin(0f, 0f, 0f);
		}

        private List<LW_Point2D> DrawBegin(float theta)
		{
			return DrawBegin(0f, 0f, theta);
		}

        /// <summary>
        /// Runs the local builder for the begin head type. Each builder sets _startPoint and may
        /// fill _pointsBeginCutout. The result is moved by the offset, shifted for arcs and rotated
        /// about the offset point, then appended to _points and returned.
        /// </summary>
        private List<LW_Point2D> DrawBegin(float offsetX, float offsetY, float theta)
		{
            float baseOffset;

            List<LW_Point2D> temp;
			if(_beginHeadType == HeadType.none)
			{
				temp = None(out baseOffset);
			}
			else if(_beginHeadType == HeadType.arrow)
			{
				temp = Arrow(out baseOffset);
			}
			else if(_beginHeadType == HeadType.dimension)
			{
				temp = Dimension(out baseOffset);
			}
			else if(_beginHeadType == HeadType.brace)
			{
				temp = Brace(out baseOffset);
			}
			else if(_beginHeadType == HeadType.circle)
			{
				temp = Circle(out baseOffset);
			}
			else if(_beginHeadType == HeadType.dot)
			{
				temp = Dot(out baseOffset);
			}
			else if(_beginHeadType == HeadType.box)
			{
				temp = Box(out baseOffset);
			}
			else if(_beginHeadType == HeadType.square)
			{
				temp = Square(out baseOffset);
			}
			else if(_beginHeadType == HeadType.fence)
			{
				// Fence and h/v bracket heads are not drawn on arcs; a flat end is drawn instead.
				if(_isArrowTypeArc == true)
				{
					temp = None(out baseOffset);
				}
				else
				{
					// A fence places itself using the shaft direction, so it is appended as it is
					// and returned before the offset, arc shift and rotation steps.
					temp = Fence(out baseOffset);
                    _points.AddRange(temp);
                    return temp;
				}
			}
			else if(_beginHeadType == HeadType.stealth)
			{
				temp = Stealth(out baseOffset);
			}
			else if(_beginHeadType == HeadType.bracket)
			{
				temp = Bracket(out baseOffset);
			}
			else if(_beginHeadType == HeadType.hbracket || _beginHeadType == HeadType.vbracket)
			{
				if(_isArrowTypeArc == true)
				{
					temp = None(out baseOffset);
				}
				else
				{
					temp = Bracket(out baseOffset);
				}
			}
			else
			{
				temp = None(out baseOffset);
			}

			temp = ImageUtilities.Translate(temp, offsetX, offsetY);
			_pointsBeginCutout = ImageUtilities.Translate(_pointsBeginCutout, offsetX, offsetY);

			_startPoint.x += offsetX;
			_startPoint.y += offsetY;
			// On arcs the head is pulled back by its base offset, so its base rather than its tip
			// sits where the arc starts. For example, a default arrow at width 3 moves down by 8.
			if(_isArrowTypeArc == true)
			{
				temp = ImageUtilities.Translate(temp, 0f, -baseOffset);
				_startPoint.y -= baseOffset;

				_pointsBeginCutout = ImageUtilities.Translate(_pointsBeginCutout, 0f, -baseOffset);
			}
			// Rotates about the offset point, together with the start point and the cutout, so the
			// closing point and the hole stay lined up with the head.
			if(theta != 0.0f)
			{
				Vector2 rotationCenter = new Vector2(0f + offsetX, 0f + offsetY);
				temp = ImageUtilities.Rotate(temp, rotationCenter, theta);
				_startPoint = _startPoint.Rotate(rotationCenter, theta);

				_pointsBeginCutout = ImageUtilities.Rotate(_pointsBeginCutout, rotationCenter, theta);
			}

			_points.AddRange(temp);
			return temp;

			// Flat end: just the two shaft edges, LINE_WIDTH apart at y = 0, with no base offset.
			List<LW_Point2D> None(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f)));
				headOffset = 0f;
				return points;
			}

			// Tip at the origin, barbs at y = height. The default size at width 3 gives (-1.5,8),
			// (-4,8), (0,0), (4,8), (1.5,8). The base offset is the full height.
			List<LW_Point2D> Arrow(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float height;
				if(_xml.NodeHasValue("@begin_height"))
				{
					height = _xml.GetFloat("@begin_height");
				}
				else
				{
					height = ARROWHEAD_LENGTH;
				}
				float width;
				if(_xml.NodeHasValue("@begin_width"))
				{
					width = _xml.GetFloat("@begin_width");
				}
				else
				{
					width = ARROWHEAD_WIDTH;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + height);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f - width * 0.5f, 0f + height)));
				points.Add( new LW_Point2D(new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + width * 0.5f, 0f + height)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + height)));
				headOffset = height;
				return points;
			}

			// Like Arrow, but the shaft joins at height - backtrack, nearer the tip than the
			// barbs, which makes the notched back. At width 3 the barbs sit at 15 and the joins at
			// 11.25.
			List<LW_Point2D> Stealth(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float height;
				float backtrack;
				if(_xml.NodeHasValue("@begin_height"))
				{
					height = _xml.GetFloat("@begin_height");
					backtrack = height * 0.25f;
				}
				else
				{
					height = ARROWHEAD_STEALTH_LENGTH;
					backtrack = ARROWHEAD_STEALTH_BACKTRACK;
				}
				float width;
				if(_xml.NodeHasValue("@begin_width"))
				{
					width = _xml.GetFloat("@begin_width");
				}
				else
				{
					width = ARROWHEAD_STEALTH_WIDTH;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + height - backtrack);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f - width * 0.5f, 0f + height)));
				points.Add( new LW_Point2D(new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + width * 0.5f, 0f + height)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + height - backtrack)));
				headOffset = height - backtrack;
				return points;
			}

			// A T-bar across the shaft end. The left arm has length width and the right arm a
			// fixed DIMENSION_WIDTH. A begin_width of 20 at line width 3 gives a left arm of 14,
			// so the bar runs from x -15.5 to 7.5.
			List<LW_Point2D> Dimension(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float width;
				if(_xml.NodeHasValue("@begin_width"))
				{
					width = _xml.GetFloat("@begin_width") - DIMENSION_WIDTH;
				}
				else
				{
					width = DIMENSION_WIDTH;
				}
				float height;
				if(_xml.NodeHasValue("@begin_height"))
				{
					height = _xml.GetFloat("@begin_height");
				}
				else
				{
					height = DIMENSION_THICKNESS;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + height);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f - width, 0f + height)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f - width, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f + DIMENSION_WIDTH, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f + DIMENSION_WIDTH, 0f + height)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + height)));
				headOffset = width;
				return points;
			}

			// A hook that curls to the left using Bezier handles of BRACE_RADIUS_CONTROL. Its
			// horizontal reach is BRACE_RADIUS_UNADJUSTED plus any extra from begin_width, and the
			// base offset equals that reach.
			List<LW_Point2D> Brace(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float extraWidth;
				if(_xml.NodeHasValue("@begin_width"))
				{
					extraWidth = _xml.GetFloat("@begin_width") - BRACE_RADIUS_UNADJUSTED;
				}
				else
				{
					extraWidth = 0f;
				}
				float extraHeight;
				if(_xml.NodeHasValue("@begin_height"))
				{
					extraHeight = _xml.GetFloat("@begin_height");
				}
				else
				{
					extraHeight = 0f;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + LINE_WIDTH + BRACE_RADIUS + extraHeight);
				points.Add( new LW_Point2D(_startPoint, Vector2.zero, new Vector2(0f, 0f - BRACE_RADIUS_CONTROL)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS, 0f + LINE_WIDTH + extraHeight), new Vector2(0f + BRACE_RADIUS_CONTROL, 0f), new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS_UNADJUSTED - extraWidth, 0f + LINE_WIDTH + extraHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS_UNADJUSTED - extraWidth, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS, 0f), Vector2.zero, new Vector2(BRACE_RADIUS_CONTROL, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + BRACE_RADIUS), new Vector2(0f, 0f - BRACE_RADIUS_CONTROL), new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + LINE_WIDTH + BRACE_RADIUS + extraHeight)));
				headOffset = -(0f - BRACE_RADIUS_UNADJUSTED - extraWidth);
				return points;
			}

			// A ring centered at the shaft start. The outer arc goes from 90+θ to 90-θ degrees,
			// where θ = atan((LINE_WIDTH/2) / r), leaving a gap as wide as the shaft. For example,
			// r 6 and width 3 give θ of about 14 degrees. The hole has radius r - LINE_WIDTH.
			List<LW_Point2D> Circle(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float radius;
				float arcTheta;
				if(_xml.NodeHasValue("@begin_width"))
				{
					radius = _xml.GetFloat("@begin_width") * 0.5f;
					arcTheta = Mathf.Atan(LINE_WIDTH * 0.5f / radius) * Mathf.Rad2Deg;
				}
				else
				{
					radius = CIRCLE_RADIUS;
					arcTheta = CIRCLE_THETA;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + radius);
				points.Add( new LW_Point2D(_startPoint));
				float arcStart = 0f + arcTheta + DEFAULT_ARC_ANGLE;
				float arcEnd = 0f - arcTheta + DEFAULT_ARC_ANGLE;
				points.AddRange(ImageUtilities.DrawArc(radius, arcStart, arcEnd, false, new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + radius)));
				_pointsBeginCutout = ImageUtilities.DrawArc(radius - LINE_WIDTH, 0f, 359f, false, new Vector2(0f, 0f));
				headOffset = radius;
				return points;
			}

			// The same outline as Circle but with no cutout, so it is drawn filled.
			List<LW_Point2D> Dot(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float radius;
				float arcTheta;
				if(_xml.NodeHasValue("@begin_width"))
				{
					radius = _xml.GetFloat("@begin_width") * 0.5f;
					arcTheta = Mathf.Atan(LINE_WIDTH * 0.5f / radius) * Mathf.Rad2Deg;
				}
				else
				{
					radius = DOT_RADIUS;
					arcTheta = DOT_THETA;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + radius);
				points.Add( new LW_Point2D(_startPoint));
				float arcStart = 0f + arcTheta + DEFAULT_ARC_ANGLE;
				float arcEnd = 0f - arcTheta + DEFAULT_ARC_ANGLE;
				points.AddRange(ImageUtilities.DrawArc(radius, arcStart, arcEnd, false, new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + radius)));
				headOffset = radius;
				return points;
			}

			// A filled rectangle centered on the shaft start. The half sizes default to
			// DOT_RADIUS, giving 8x8 at line width 3.
			List<LW_Point2D> Box(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float halfWidth;
				if(_xml.NodeHasValue("@begin_width"))
				{
					halfWidth = _xml.GetFloat("@begin_width") * 0.5f;
				}
				else
				{
					halfWidth = DOT_RADIUS;
				}
				float halfHeight;
				if(_xml.NodeHasValue("@begin_height"))
				{
					halfHeight = _xml.GetFloat("@begin_height") * 0.5f;
				}
				else
				{
					halfHeight = DOT_RADIUS;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + halfHeight);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, 0f + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, 0f - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, 0f - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, 0f + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + halfHeight)));
				headOffset = halfHeight;
				return points;
			}

			// A hollow rectangle: the outer edges default to CIRCLE_RADIUS halves (12x12 at width
			// 3), with an inner rectangle inset by LINE_WIDTH in the begin cutout.
			List<LW_Point2D> Square(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float halfWidth;
				if(_xml.NodeHasValue("@begin_width"))
				{
					halfWidth = _xml.GetFloat("@begin_width") * 0.5f;
				}
				else
				{
					halfWidth = CIRCLE_RADIUS;
				}
				float halfHeight;
				if(_xml.NodeHasValue("@begin_height"))
				{
					halfHeight = _xml.GetFloat("@begin_height") * 0.5f;
				}
				else
				{
					halfHeight = CIRCLE_RADIUS;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + halfHeight);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, 0f + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, 0f - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, 0f - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, 0f + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f + halfHeight)));
				_pointsBeginCutout.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, 0f + halfHeight - LINE_WIDTH)));
				_pointsBeginCutout.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, 0f - halfHeight + LINE_WIDTH)));
				_pointsBeginCutout.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, 0f - halfHeight + LINE_WIDTH)));
				_pointsBeginCutout.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, 0f + halfHeight - LINE_WIDTH)));
				headOffset = halfHeight;
				return points;
			}

			// A hollow frame around the text. It is sized to the background plus 2*LINE_WIDTH when
			// there is text, or 100x50 otherwise, and swapped for horizontal bend and curve
			// shapes. The shaft's entry is moved along the frame edge to match the shaft's real
			// angle.
			List<LW_Point2D> Fence(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				bool isBentOrCurved = _arrowType == ArrowType.hbend || _arrowType == ArrowType.hbend2 || _arrowType == ArrowType.hcurve || _arrowType == ArrowType.vbend || _arrowType == ArrowType.vbend2 || _arrowType == ArrowType.vcurve;
				float width;
				if(_xml.NodeHasValue("@begin_width"))
				{
					width = _xml.GetFloat("@begin_width");
				}
				else if(_textFieldBaseComponent.text != "")
				{
					width = _backgroundSize.x + LINE_WIDTH * 2f;
				}
				else
				{
					width = 100f;
				}
				float height;
				if(_xml.NodeHasValue("@begin_height"))
				{
					height = _xml.GetFloat("@begin_height");
				}
				else if(_textFieldBaseComponent.text != "")
				{
					height = _backgroundSize.y + LINE_WIDTH * 2f;
				}
				else
				{
					height = 50f;
				}
				if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hbend2 || _arrowType == ArrowType.hcurve)
				{
					float swapSize = width;
					width = height;
					height = swapSize;
				}
				float angle = -(Mathf.Atan2(_arrowY - _textAdjustedY, _arrowX - _textAdjustedX) + RADIAN_90);
				Vector2 lineStart = new Vector2(0f - LINE_WIDTH * 0.5f, 0f + height * 0.5f);
				Vector2 corner1 = new Vector2(0f - width * 0.5f, 0f + height * 0.5f);
				Vector2 corner2 = new Vector2(0f - width * 0.5f, 0f - height * 0.5f);
				Vector2 corner3 = new Vector2(0f + width * 0.5f, 0f - height * 0.5f);
				Vector2 corner4 = new Vector2(0f + width * 0.5f, 0f + height * 0.5f);
				Vector2 lineEnd = new Vector2(0f + LINE_WIDTH * 0.5f, 0f + height * 0.5f);
				Vector2 cutout1 = new Vector2(0f - width * 0.5f + LINE_WIDTH, 0f + height * 0.5f - LINE_WIDTH);
				Vector2 cutout2 = new Vector2(0f - width * 0.5f + LINE_WIDTH, 0f - height * 0.5f + LINE_WIDTH);
				Vector2 cutout3 = new Vector2(0f + width * 0.5f - LINE_WIDTH, 0f - height * 0.5f + LINE_WIDTH);
				Vector2 cutout4 = new Vector2(0f + width * 0.5f - LINE_WIDTH, 0f + height * 0.5f - LINE_WIDTH);
				// theta here is DrawBegin's rotation parameter, which the local function captures.
				// The entry point is where a long segment from the frame center in that direction
				// meets the frame edge, spread by the slanted line thickness.
				if(isBentOrCurved)
				{
					float centerX = corner1.x + (corner4.x - corner1.x) * 0.5f;
					float centerY = corner1.y - (corner4.y - corner3.y) * 0.5f;
					float farX = centerX - LARGE_RADIUS * Mathf.Sin(RADIAN_180 - theta);
					float farY = centerY - LARGE_RADIUS * Mathf.Cos(RADIAN_180 - theta);
					Vector2 intersection = MathUtilities.LineSegmentRectangleIntersection(centerX, centerY, farX, farY, corner1.x, corner4.x, corner1.y, corner3.y, 0f);
					float halfThickness = LINE_WIDTH / Mathf.Sin(RADIAN_180 - theta) * 0.5f;
					lineStart.x = intersection.x;
					lineStart.y = intersection.y - halfThickness;
					lineEnd.x = intersection.x;
					lineEnd.y = intersection.y + halfThickness;
					// The corner order is rotated so the outline continues from the entry point
					// around the frame in order.
					Vector2 swap = corner4;
					corner4 = corner3;
					corner3 = corner2;
					corner2 = corner1;
					corner1 = swap;
					points.Add( new LW_Point2D(lineStart));
					points.Add( new LW_Point2D(corner1));
					points.Add( new LW_Point2D(corner2));
					points.Add( new LW_Point2D(corner3));
					points.Add( new LW_Point2D(corner4));
					points.Add( new LW_Point2D(lineEnd));
					_pointsBeginCutout.Add( new LW_Point2D(cutout1));
					_pointsBeginCutout.Add( new LW_Point2D(cutout2));
					_pointsBeginCutout.Add( new LW_Point2D(cutout3));
					_pointsBeginCutout.Add( new LW_Point2D(cutout4));
					_startPoint = points[0];
				}
				else
				{
					// For other types the entry first slides along the top edge by tan(angle)
					// times half the height, and is widened by 1/cos(angle) for the slanted shaft.
					float shift = Mathf.Tan(RADIAN_180 - angle) * height * 0.5f;
					lineStart.x += shift;
					lineEnd.x += shift;
					if(_arrowY > _textAdjustedY)
					{
						angle += RADIAN_180;
					}
					shift = (LINE_WIDTH / Mathf.Cos(angle) - LINE_WIDTH) * 0.5f;
					lineStart.x -= shift;
					lineEnd.x += shift;
					// If the entry has slid past a side, it moves to the left edge instead, with a
					// vertical shift and thickness worked out the same way. It is clamped inside
					// the frame height, and the corners are rotated to start from that side.
					if(lineEnd.x > width * 0.5f || lineStart.x < -width * 0.5f)
					{
						if(lineEnd.x > width * 0.5f && _arrowY - _textAdjustedY != 0f)
						{
							angle += RADIAN_180;
						}
						else if(lineEnd.x < -width * 0.5f && _arrowY - _textAdjustedY == 0f)
						{
							angle += RADIAN_180;
						}
						lineStart.x = 0f - width * 0.5f;
						lineStart.y = 0f - LINE_WIDTH * 0.5f;
						lineEnd.x = lineStart.x;
						lineEnd.y = lineStart.y + LINE_WIDTH;
						float verticalShift = Mathf.Tan(-(Mathf.Atan2(_arrowX - _textAdjustedX, _arrowY - _textAdjustedY) + RADIAN_90)) * width * 0.5f;
						lineStart.y += verticalShift;
						lineEnd.y += verticalShift;
						verticalShift = (LINE_WIDTH / -Mathf.Sin(angle) + LINE_WIDTH) * 0.5f;
						lineStart.y += verticalShift;
						lineEnd.y -= verticalShift;
						if(lineEnd.y > 0f + height * 0.5f)
						{
							lineEnd.y = 0f + height * 0.5f;
							lineStart.y = lineEnd.y + verticalShift * 2f - LINE_WIDTH;
						}
						else if(lineStart.y < 0f - height * 0.5f)
						{
							lineStart.y = 0f - height * 0.5f;
							lineEnd.y = lineStart.y - verticalShift * 2f + LINE_WIDTH;
						}
						Vector2 swap = corner1;
						corner1 = corner2;
						corner2 = corner3;
						corner3 = corner4;
						corner4 = swap;
					}
					points.Add( new LW_Point2D(lineStart));
					points.Add( new LW_Point2D(corner1));
					points.Add( new LW_Point2D(corner2));
					points.Add( new LW_Point2D(corner3));
					points.Add( new LW_Point2D(corner4));
					points.Add( new LW_Point2D(lineEnd));
					_pointsBeginCutout.Add( new LW_Point2D(cutout1));
					_pointsBeginCutout.Add( new LW_Point2D(cutout2));
					_pointsBeginCutout.Add( new LW_Point2D(cutout3));
					_pointsBeginCutout.Add( new LW_Point2D(cutout4));
					// The frame and its hole are rotated about the origin by the negated angle,
					// which comes from the shaft direction.
					angle = -angle;
					points = ImageUtilities.Rotate(points, Vector2.zero, angle);
					_pointsBeginCutout = ImageUtilities.Rotate(_pointsBeginCutout, Vector2.zero, angle);
					_startPoint = points[0];
				}
				headOffset = width;
				return points;
			}

			// A flat bar across the shaft with legs that point away from the shaft (toward -y). By
			// default it is 200 wide and BRACKET_OFFSET_X deep. The hbracket and vbracket types
			// then rotate it to an angle chosen per arrow type.
			List<LW_Point2D> Bracket(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float halfWidth;
				if(_xml.NodeHasValue("@begin_width"))
				{
					halfWidth = _xml.GetFloat("@begin_width") * 0.5f;
				}
				else
				{
					halfWidth = BRACKET_DEFAULT_WIDTH;
				}
				float depth;
				if(_xml.NodeHasValue("@begin_height"))
				{
					depth = _xml.GetFloat("@begin_height");
				}
				else
				{
					depth = BRACKET_OFFSET_X;
				}
				_startPoint = new Vector2(0f - LINE_WIDTH * 0.5f, 0f);
				points.Add( new LW_Point2D(_startPoint));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, 0f - depth)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, 0f - depth)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, 0f - LINE_WIDTH)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, 0f - LINE_WIDTH)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, 0f - depth)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, 0f - depth)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, 0f)));
				// A plain bracket stays square to the shaft. hbracket and vbracket find their
				// angle from GetLocalTheta, replace or adjust it for each bend or curve type, and
				// then add begin_angle_offset.
				if(_beginHeadType != HeadType.bracket)
				{
					if(_beginHeadType == HeadType.hbracket)
					{
						float angle = GetLocalTheta();
						if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hcurve)
						{
							if(_arrowType == ArrowType.hbend)
							{
								angle = RADIAN_180;
							}
							else if(_arrowType == ArrowType.hcurve)
							{
								angle = -RADIAN_180;
							}
						}
						else if(_arrowType == ArrowType.vbend || _arrowType == ArrowType.vcurve)
						{
							if(_arrowType == ArrowType.vbend)
							{
								angle = -RADIAN_90;
							}
							else if(_arrowType == ArrowType.vcurve)
							{
								angle = RADIAN_90;
								angle -= RADIAN_180;
							}
						}
						else if(_arrowType == ArrowType.hbend2)
						{
							angle = -angle;
							angle -= RADIAN_90;
						}
						else if(_arrowType == ArrowType.vbend2)
						{
							angle = -angle;
						}
						else
						{
							angle += RADIAN_90;
							if(_arrowY < _textAdjustedY)
							{
								angle -= RADIAN_180;
							}
						}
						angle -= RADIAN_180;
						angle += _xml.GetFloat("@begin_angle_offset") * Mathf.Deg2Rad;
						// Keeps the angle within one turn. The sign is kept, so the result lies
						// between -360 and 360 degrees.
						angle %= RADIAN_360;
						// Moves the join points so the shaft meets the turned bar at full width;
						// reverse is true at this end.
						AdjustPointsForAngle(points, angle, halfWidth * 2f, true);
						if(angle != 0f)
						{
							Vector2 pivot = new Vector2(0f, 0f);
							points = ImageUtilities.Rotate(points, pivot, angle);
							// The start point must follow the rotation, or the outline would close
							// at the unrotated join.
							_startPoint = points[0];
						}
					}
					else if(_beginHeadType == HeadType.vbracket)
					{
						float angle = GetLocalTheta();
						if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hcurve)
						{
							if(_arrowType == ArrowType.hbend)
							{
								angle = RADIAN_180;
							}
							else if(_arrowType == ArrowType.hcurve)
							{
								angle = -RADIAN_180;
							}
						}
						else if(_arrowType == ArrowType.vbend || _arrowType == ArrowType.vcurve)
						{
							if(_arrowType == ArrowType.vbend)
							{
								angle = -RADIAN_90;
								angle -= -RADIAN_180;
							}
							else if(_arrowType == ArrowType.vcurve)
							{
								angle = RADIAN_90;
							}
						}
						else if(_arrowType == ArrowType.hbend2)
						{
							angle = -angle;
							angle -= RADIAN_90;
						}
						else if(_arrowType == ArrowType.vbend2)
						{
							angle = -angle;
							angle -= RADIAN_180;
						}
						else
						{
							angle -= RADIAN_90;
							if(_xml.GetFloat("@arrowX") > _xml.GetFloat("@textX"))
							{
								angle -= RADIAN_180;
							}
						}
						angle -= RADIAN_90;
						angle += _xml.GetFloat("@begin_angle_offset") * Mathf.Deg2Rad;
						angle %= RADIAN_360;
						AdjustPointsForAngle(points, angle, halfWidth * 2f, true);
						if(angle != 0f)
						{
							Vector2 pivot = new Vector2(0f, 0f);
							points = ImageUtilities.Rotate(points, pivot, angle);
							_startPoint = points[0];
						}
					}
				}
				// Zero offset, so arc shafts are not shifted to make room for a bracket.
				headOffset = 0f;
				return points;
			}
        }

        private List<LW_Point2D> DrawEnd()
		{
			return DrawEnd(0f, 0f, 0f);
		}

        private List<LW_Point2D> DrawEnd(float theta)
		{
			return DrawEnd(0f, 0f, theta);
		}

        private List<LW_Point2D> DrawEnd(float offsetX, float offsetY)
		{
			return DrawEnd(offsetX, offsetY, 0f);
		}

        /// <summary>
        /// The end head counterpart of DrawBegin. Heads are built at y = LINE_LENGTH, wound from
        /// the right edge to the left to continue the outline, and pushed outward on arcs. Rotation
        /// is about the tip, and _startPoint is left alone.
        /// </summary>
        private List<LW_Point2D> DrawEnd(float offsetX, float offsetY, float theta)
		{
            float baseOffset;

            List<LW_Point2D> temp;
			if(_endHeadType == HeadType.arrow)
			{
				temp = Arrow(out baseOffset);
			}
			else if(_endHeadType == HeadType.none)
			{
				temp = None(out baseOffset);
			}
			else if(_endHeadType == HeadType.dimension)
			{
				temp = Dimension(out baseOffset);
			}
			else if(_endHeadType == HeadType.brace)
			{
				temp = Brace(out baseOffset);
			}
			else if(_endHeadType == HeadType.circle)
			{
				temp = Circle(out baseOffset);
			}
			else if(_endHeadType == HeadType.dot)
			{
				temp = Dot(out baseOffset);
			}
			else if(_endHeadType == HeadType.box)
			{
				temp = Box(out baseOffset);
			}
			else if(_endHeadType == HeadType.square)
			{
				temp = Square(out baseOffset);
			}
			else if(_endHeadType == HeadType.fence)
			{
				if(_isArrowTypeArc == true)
				{
					temp = None(out baseOffset);
				}
				else
				{
					// As at the begin, a fence skips the generic offset and rotation. The end
					// fence applies the offsets and its rotation itself.
					temp = Fence(out baseOffset);
                    _points.AddRange(temp);
                    return temp;
				}
			}
			else if(_endHeadType == HeadType.stealth)
			{
				temp = Stealth(out baseOffset);
			}
			else if(_endHeadType == HeadType.bracket)
			{
				temp = Bracket(out baseOffset);
			}
			else if(_endHeadType == HeadType.hbracket || _endHeadType == HeadType.vbracket)
			{
				if(_isArrowTypeArc == true)
				{
					temp = None(out baseOffset);
				}
				else
				{
					temp = Bracket(out baseOffset);
				}
			}
			else
			{
				temp = Arrow(out baseOffset);
			}

			temp = ImageUtilities.Translate(temp, offsetX, offsetY);
			_pointsEndCutout = ImageUtilities.Translate(_pointsEndCutout, offsetX, offsetY);

			// On arcs the head is pushed out by its base offset, so its base rather than its tip
			// sits at the arc's end.
			if(_isArrowTypeArc == true)
			{
				temp = ImageUtilities.Translate(temp, 0f, baseOffset);
				_pointsEndCutout = ImageUtilities.Translate(_pointsEndCutout, 0f, baseOffset);
			}

			if(theta != 0.0f)
			{
				Vector2 rotationCenter = new Vector2(0f + offsetX, 0f + LINE_LENGTH + offsetY);
				temp = ImageUtilities.Rotate(temp, rotationCenter, theta);
				_pointsEndCutout = ImageUtilities.Rotate(_pointsEndCutout, rotationCenter, theta);
			}

			_points.AddRange(temp);
			return temp;

			// Flat end: right edge then left edge at the tip, so the outline turns back along the
			// other side.
			List<LW_Point2D> None(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH)));
				headOffset = 0f;
				return points;
			}

			// Mirror of the begin arrow: the tip is at (0, LINE_LENGTH) and the barbs sit height
			// below it, listed from right to left.
			List<LW_Point2D> Arrow(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float height;
				if(_xml.NodeHasValue("@end_height"))
				{
					height = _xml.GetFloat("@end_height");
				}
				else
				{
					height = ARROWHEAD_LENGTH;
				}
				float width;
				if(_xml.NodeHasValue("@end_width"))
				{
					width = _xml.GetFloat("@end_width");
				}
				else
				{
					width = ARROWHEAD_WIDTH;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f + width * 0.5f, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - width * 0.5f, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - height)));
				headOffset = height;
				return points;
			}

			// Mirror of the begin stealth: the shaft joins at LINE_LENGTH - height + backtrack,
			// nearer the tip than the barbs.
			List<LW_Point2D> Stealth(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float height;
				float backtrack;
				if(_xml.NodeHasValue("@end_height"))
				{
					height = _xml.GetFloat("@end_height");
					backtrack = height * 0.25f;
				}
				else
				{
					height = ARROWHEAD_STEALTH_LENGTH;
					backtrack = ARROWHEAD_STEALTH_BACKTRACK;
				}
				float width;
				if(_xml.NodeHasValue("@end_width"))
				{
					width = _xml.GetFloat("@end_width");
				}
				else
				{
					width = ARROWHEAD_STEALTH_WIDTH;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - height + backtrack)));
				points.Add( new LW_Point2D(new Vector2(0f + width * 0.5f, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - width * 0.5f, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - height + backtrack)));
				headOffset = height - backtrack;
				return points;
			}

			// Mirror of the begin T-bar at the tip. The right arm is fixed at DIMENSION_WIDTH, and
			// the left arm reaches width, so end_width includes the fixed right arm.
			List<LW_Point2D> Dimension(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float width;
				if(_xml.NodeHasValue("@end_width"))
				{
					width = _xml.GetFloat("@end_width") - DIMENSION_WIDTH;
				}
				else
				{
					width = DIMENSION_WIDTH;
				}
				float height;
				if(_xml.NodeHasValue("@end_height"))
				{
					height = _xml.GetFloat("@end_height");
				}
				else
				{
					height = DIMENSION_THICKNESS;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f + DIMENSION_WIDTH, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f + DIMENSION_WIDTH, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f - width, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f - width, LINE_LENGTH - height)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - height)));
				headOffset = width;
				return points;
			}

			// Mirror of the begin brace, hooking to the left at the tip with its curve below it.
			// Its base offset equals the hook's horizontal reach.
			List<LW_Point2D> Brace(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float extraWidth;
				if(_xml.NodeHasValue("@end_width"))
				{
					extraWidth = _xml.GetFloat("@end_width") - BRACE_RADIUS_UNADJUSTED;
				}
				else
				{
					extraWidth = 0f;
				}
				float extraHeight;
				if(_xml.NodeHasValue("@end_height"))
				{
					extraHeight = _xml.GetFloat("@end_height");
				}
				else
				{
					extraHeight = 0f;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - LINE_WIDTH - BRACE_RADIUS - extraHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - BRACE_RADIUS - extraHeight), Vector2.zero, new Vector2(0f, BRACE_RADIUS_CONTROL)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS, LINE_LENGTH - 0f), new Vector2(0f + BRACE_RADIUS_CONTROL, 0f), new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS_UNADJUSTED - extraWidth, LINE_LENGTH - 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS_UNADJUSTED - extraWidth, LINE_LENGTH - LINE_WIDTH - extraHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - BRACE_RADIUS, LINE_LENGTH - LINE_WIDTH - extraHeight), Vector2.zero, new Vector2(BRACE_RADIUS_CONTROL, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - LINE_WIDTH - BRACE_RADIUS - extraHeight), new Vector2(0f, 0f + BRACE_RADIUS_CONTROL), new Vector2(0f, 0f)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - LINE_WIDTH - BRACE_RADIUS - extraHeight)));
				headOffset = -(0f - BRACE_RADIUS_UNADJUSTED - extraWidth);
				return points;
			}

			// A ring centered on the tip. The arc runs from 270+θ to 270-θ degrees, so the gap
			// faces the incoming shaft. The hole goes into the end cutout.
			List<LW_Point2D> Circle(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float radius;
				float arcTheta;
				if(_xml.NodeHasValue("@end_width"))
				{
					radius = _xml.GetFloat("@end_width") * 0.5f;
					arcTheta = Mathf.Atan(LINE_WIDTH * 0.5f / radius) * Mathf.Rad2Deg;
				}
				else
				{
					radius = CIRCLE_RADIUS;
					arcTheta = CIRCLE_THETA;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - radius)));
				float arcStart = 0f + arcTheta + 270f;
				float arcEnd = 0f - arcTheta + 270f;
				points.AddRange(ImageUtilities.DrawArc(radius, arcStart, arcEnd, false, new Vector2(0f, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - radius)));
				_pointsEndCutout = ImageUtilities.DrawArc(radius - LINE_WIDTH, 0f, 359f, false, new Vector2(0f, LINE_LENGTH));
				headOffset = radius;
				return points;
			}

			// The same as Circle at the tip, with no hole.
			List<LW_Point2D> Dot(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float radius;
				float arcTheta;
				if(_xml.NodeHasValue("@end_width"))
				{
					radius = _xml.GetFloat("@end_width") * 0.5f;
					arcTheta = Mathf.Atan(LINE_WIDTH * 0.5f / radius) * Mathf.Rad2Deg;
				}
				else
				{
					radius = DOT_RADIUS;
					arcTheta = DOT_THETA;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - radius)));
				float arcStart = 0f + arcTheta + 270f;
				float arcEnd = 0f - arcTheta + 270f;
				points.AddRange(ImageUtilities.DrawArc(radius, arcStart, arcEnd, false, new Vector2(0f, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - radius)));
				headOffset = radius;
				return points;
			}

			// A filled rectangle centered on the tip, with half sizes defaulting to DOT_RADIUS.
			List<LW_Point2D> Box(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float halfWidth;
				if(_xml.NodeHasValue("@end_width"))
				{
					halfWidth = _xml.GetFloat("@end_width") * 0.5f;
				}
				else
				{
					halfWidth = DOT_RADIUS;
				}
				float halfHeight;
				if(_xml.NodeHasValue("@end_height"))
				{
					halfHeight = _xml.GetFloat("@end_height") * 0.5f;
				}
				else
				{
					halfHeight = DOT_RADIUS;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, LINE_LENGTH - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, LINE_LENGTH + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, LINE_LENGTH + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, LINE_LENGTH - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - halfHeight)));
				headOffset = halfHeight;
				return points;
			}

			// A hollow rectangle centered on the tip, with the inner outline inset by LINE_WIDTH
			// in the end cutout.
			List<LW_Point2D> Square(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float halfWidth;
				if(_xml.NodeHasValue("@end_width"))
				{
					halfWidth = _xml.GetFloat("@end_width") * 0.5f;
				}
				else
				{
					halfWidth = CIRCLE_RADIUS;
				}
				float halfHeight;
				if(_xml.NodeHasValue("@end_height"))
				{
					halfHeight = _xml.GetFloat("@end_height") * 0.5f;
				}
				else
				{
					halfHeight = CIRCLE_RADIUS;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, LINE_LENGTH - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, LINE_LENGTH + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, LINE_LENGTH + halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, LINE_LENGTH - halfHeight)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - halfHeight)));
				_pointsEndCutout.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, LINE_LENGTH - halfHeight + LINE_WIDTH)));
				_pointsEndCutout.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, LINE_LENGTH + halfHeight - LINE_WIDTH)));
				_pointsEndCutout.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, LINE_LENGTH + halfHeight - LINE_WIDTH)));
				_pointsEndCutout.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, LINE_LENGTH - halfHeight + LINE_WIDTH)));
				headOffset = halfHeight;
				return points;
			}

			// A hollow frame at the tip. It is 100x50 unless end_width or end_height is set, with
			// no sizing from the background, and swapped for horizontal bend and curve shapes. The
			// shaft's entry point is placed where the shaft direction meets the frame.
			List<LW_Point2D> Fence(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				bool isBentOrCurved = _arrowType == ArrowType.hbend || _arrowType == ArrowType.hbend2 || _arrowType == ArrowType.hcurve || _arrowType == ArrowType.vbend || _arrowType == ArrowType.vbend2 || _arrowType == ArrowType.vcurve;
				float width;
				if(_xml.NodeHasValue("@end_width"))
				{
					width = _xml.GetFloat("@end_width");
				}
				else
				{
					width = 100f;
				}
				float height;
				if(_xml.NodeHasValue("@end_height"))
				{
					height = _xml.GetFloat("@end_height");
				}
				else
				{
					height = 50f;
				}
				if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hbend2 || _arrowType == ArrowType.hcurve)
				{
					float swapSize = width;
					width = height;
					height = swapSize;
				}
				float angle = -(Mathf.Atan2(_arrowY - _textAdjustedY, _arrowX - _textAdjustedX) + RADIAN_90);
				Vector2 lineStart = new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH - height * 0.5f);
				Vector2 corner1 = new Vector2(0f + width * 0.5f, LINE_LENGTH - height * 0.5f);
				Vector2 corner2 = new Vector2(0f + width * 0.5f, LINE_LENGTH + height * 0.5f);
				Vector2 corner3 = new Vector2(0f - width * 0.5f, LINE_LENGTH + height * 0.5f);
				Vector2 corner4 = new Vector2(0f - width * 0.5f, LINE_LENGTH - height * 0.5f);
				Vector2 lineEnd = new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH - height * 0.5f);
				Vector2 cutout1 = new Vector2(0f + width * 0.5f - LINE_WIDTH, LINE_LENGTH - height * 0.5f + LINE_WIDTH);
				Vector2 cutout2 = new Vector2(0f + width * 0.5f - LINE_WIDTH, LINE_LENGTH + height * 0.5f - LINE_WIDTH);
				Vector2 cutout3 = new Vector2(0f - width * 0.5f + LINE_WIDTH, LINE_LENGTH + height * 0.5f - LINE_WIDTH);
				Vector2 cutout4 = new Vector2(0f - width * 0.5f + LINE_WIDTH, LINE_LENGTH - height * 0.5f + LINE_WIDTH);
				if(isBentOrCurved)
				{
					float centerX = corner3.x + (corner2.x - corner3.x) * 0.5f;
					float centerY = corner3.y - (corner3.y - corner4.y) * 0.5f;
					float farX = centerX + LARGE_RADIUS * Mathf.Sin(RADIAN_180 - theta);
					float farY = centerY + LARGE_RADIUS * Mathf.Cos(RADIAN_180 - theta);
					float left = corner3.x;
					float right = corner2.x;
					float top = corner3.y;
					float bottom = corner4.y;
					Vector2 intersection = MathUtilities.LineSegmentRectangleIntersection(centerX, centerY, farX, farY, left, right, top, bottom, 0f);
					// A hit on the left or right side spreads the entry vertically by
					// LINE_WIDTH/sin(theta)/2, kept within the frame's height; the corners are
					// rotated to start from that side. Any other hit spreads it horizontally by
					// 1/cos, kept within the width.
					if(Mathf.Approximately(intersection.x, left) || Mathf.Approximately(intersection.x, right))
					{
						float halfThickness = LINE_WIDTH / Mathf.Sin(theta) * 0.5f;
						lineStart.x = intersection.x;
						lineStart.y = intersection.y + halfThickness;
						lineEnd.x = intersection.x;
						lineEnd.y = intersection.y - halfThickness;
						if(lineStart.y < bottom)
						{
							lineStart.y = bottom;
							lineEnd.y = lineStart.y - halfThickness * 2f;
						}
						else if(lineEnd.y > top)
						{
							lineEnd.y = top;
							lineStart.y = lineEnd.y + halfThickness * 2f;
						}
						if(Mathf.Approximately(intersection.x, left))
						{
							Vector2 swap = corner4;
							corner4 = corner3;
							corner3 = corner2;
							corner2 = corner1;
							corner1 = swap;
						}
						else
						{
							Vector2 swap = corner2;
							corner2 = corner3;
							corner3 = corner4;
							corner4 = corner1;
							corner1 = swap;
						}
					}
					else
					{
						float halfThickness = LINE_WIDTH / Mathf.Cos(-theta) * 0.5f;
						lineStart.x = intersection.x + halfThickness;
						lineStart.y = intersection.y;
						lineEnd.x = intersection.x - halfThickness;
						lineEnd.y = intersection.y;
						if(lineStart.x > right)
						{
							lineStart.x = right;
							lineEnd.x = lineStart.x - halfThickness * 2f;
						}
						else if(lineEnd.x < left)
						{
							lineEnd.x = left;
							lineStart.x = lineEnd.x + halfThickness * 2f;
						}
					}
					points.Add( new LW_Point2D(lineStart));
					points.Add( new LW_Point2D(corner1));
					points.Add( new LW_Point2D(corner2));
					points.Add( new LW_Point2D(corner3));
					points.Add( new LW_Point2D(corner4));
					points.Add( new LW_Point2D(lineEnd));
					_pointsEndCutout.Add( new LW_Point2D(cutout1));
					_pointsEndCutout.Add( new LW_Point2D(cutout2));
					_pointsEndCutout.Add( new LW_Point2D(cutout3));
					_pointsEndCutout.Add( new LW_Point2D(cutout4));
					// This fence applies the DrawEnd offsets itself, because DrawEnd returns
					// before its own translation step.
					points = ImageUtilities.Translate(points, offsetX, offsetY);
					_pointsEndCutout = ImageUtilities.Translate(_pointsEndCutout, offsetX, offsetY);
				}
				else
				{
					// For other types the entry slides along the near edge by tan(angle), widens
					// for the slant and, past a side, moves to the left edge. It is then moved by
					// the offsets and rotated about the tip by the negated angle.
					float shift = Mathf.Tan(angle) * height * 0.5f;
					lineStart.x += shift;
					lineEnd.x += shift;
					if(_arrowY > _textAdjustedY)
					{
						angle += RADIAN_180;
					}
					shift = (LINE_WIDTH / Mathf.Cos(angle) - LINE_WIDTH) * 0.5f;
					lineStart.x += shift;
					lineEnd.x -= shift;
					if(lineStart.x > width * 0.5f || lineEnd.x < -width * 0.5f)
					{
						// For a horizontal shaft pointing left the angle turns by a further 180
						// degrees before the side checks.
						if(Mathf.Approximately(_arrowY, _textAdjustedY) && _arrowX < 0f)
						{
							angle += RADIAN_180;
						}
						if(lineStart.x > width * 0.5f && _arrowY - _textAdjustedY != 0f)
						{
							angle += RADIAN_180;
						}
						else if(lineStart.x < -width * 0.5f && _arrowY - _textAdjustedY == 0f)
						{
							angle += RADIAN_180;
						}
						lineStart.x = 0f - width * 0.5f;
						lineStart.y = LINE_LENGTH - LINE_WIDTH * 0.5f;
						lineEnd.x = lineStart.x;
						lineEnd.y = lineStart.y + LINE_WIDTH;
						float verticalShift = Mathf.Tan(-(Mathf.Atan2(_arrowX - _textAdjustedX, _arrowY - _textAdjustedY) + RADIAN_90)) * width * 0.5f;
						lineStart.y += verticalShift;
						lineEnd.y += verticalShift;
						verticalShift = (LINE_WIDTH / -Mathf.Sin(angle) - LINE_WIDTH) * 0.5f;
						lineStart.y -= verticalShift;
						lineEnd.y += verticalShift;
						if(lineStart.y < 0f + LINE_LENGTH - height * 0.5f)
						{
							lineStart.y = 0f + LINE_LENGTH - height * 0.5f;
							lineEnd.y = lineStart.y + verticalShift * 2f + LINE_WIDTH;
						}
						else if(lineEnd.y > 0f + LINE_LENGTH + height * 0.5f)
						{
							lineEnd.y = 0f + LINE_LENGTH + height * 0.5f;
							lineStart.y = lineEnd.y - verticalShift * 2f - LINE_WIDTH;
						}
						Vector2 swap = corner4;
						corner4 = corner3;
						corner3 = corner2;
						corner2 = corner1;
						corner1 = swap;
					}
					points.Add( new LW_Point2D(lineStart));
					points.Add( new LW_Point2D(corner1));
					points.Add( new LW_Point2D(corner2));
					points.Add( new LW_Point2D(corner3));
					points.Add( new LW_Point2D(corner4));
					points.Add( new LW_Point2D(lineEnd));
					_pointsEndCutout.Add( new LW_Point2D(cutout1));
					_pointsEndCutout.Add( new LW_Point2D(cutout2));
					_pointsEndCutout.Add( new LW_Point2D(cutout3));
					_pointsEndCutout.Add( new LW_Point2D(cutout4));
					points = ImageUtilities.Translate(points, offsetX, offsetY);
					_pointsEndCutout = ImageUtilities.Translate(_pointsEndCutout, offsetX, offsetY);
					Vector2 pivot = new Vector2(0f + offsetX, 0f + LINE_LENGTH + offsetY);
					angle = -angle;
					points = ImageUtilities.Rotate(points, pivot, angle);
					_pointsEndCutout = ImageUtilities.Rotate(_pointsEndCutout, pivot, angle);
				}
				headOffset = width;
				return points;
			}

			// Mirror of the begin bracket at the tip, with legs reaching past the tip toward +y.
			// hbracket and vbracket rotate about (0, LINE_LENGTH) by their per-type angle.
			List<LW_Point2D> Bracket(out float headOffset)
			{
				List<LW_Point2D> points = new List<LW_Point2D>();
				float halfWidth;
				if(_xml.NodeHasValue("@end_width"))
				{
					halfWidth = _xml.GetFloat("@end_width") * 0.5f;
				}
				else
				{
					halfWidth = BRACKET_DEFAULT_WIDTH;
				}
				float depth;
				if(_xml.NodeHasValue("@end_height"))
				{
					depth = _xml.GetFloat("@end_height");
				}
				else
				{
					depth = BRACKET_OFFSET_X;
				}
				points.Add( new LW_Point2D(new Vector2(0f + LINE_WIDTH * 0.5f, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth, LINE_LENGTH + depth)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, LINE_LENGTH + depth)));
				points.Add( new LW_Point2D(new Vector2(0f + halfWidth - LINE_WIDTH, LINE_LENGTH + LINE_WIDTH)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, LINE_LENGTH + LINE_WIDTH)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth + LINE_WIDTH, LINE_LENGTH + depth)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, LINE_LENGTH + depth)));
				points.Add( new LW_Point2D(new Vector2(0f - halfWidth, LINE_LENGTH)));
				points.Add( new LW_Point2D(new Vector2(0f - LINE_WIDTH * 0.5f, LINE_LENGTH)));
				// The end angle rules differ from the begin ones for each arrow type. vbracket
				// adds end_angle_offset, but hbracket here does not.
				if(_endHeadType != HeadType.bracket)
				{
					if(_endHeadType == HeadType.hbracket)
					{
						float angle = GetLocalTheta();
						if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hcurve)
						{
							if(_arrowType == ArrowType.hbend)
							{
								angle -= RADIAN_90;
							}
							else if(_arrowType == ArrowType.hcurve)
							{
								angle = 0f;
							}
						}
						else if(_arrowType == ArrowType.vbend || _arrowType == ArrowType.vcurve)
						{
							if(_arrowType == ArrowType.vcurve)
							{
								angle = RADIAN_90;
							}
						}
						else if(_arrowType == ArrowType.hbend2)
						{
							angle = 0f;
						}
						else if(_arrowType == ArrowType.vbend2)
						{
							angle = RADIAN_90;
						}
						else if(_arrowY < _textAdjustedY)
						{
							angle -= RADIAN_180;
						}
						angle -= RADIAN_90;
						angle %= RADIAN_360;
						AdjustPointsForAngle(points, angle, halfWidth * 2f, false);
						if(angle != 0f)
						{
							Vector2 pivot = new Vector2(0f, LINE_LENGTH);
							points = ImageUtilities.Rotate(points, pivot, angle);
						}
					}
					else if(_endHeadType == HeadType.vbracket)
					{
						float angle = GetLocalTheta();
						if(_arrowType == ArrowType.hbend || _arrowType == ArrowType.hcurve)
						{
							if(_arrowType == ArrowType.hbend)
							{
								angle -= RADIAN_90;
							}
							else if(_arrowType == ArrowType.hcurve)
							{
								angle = 0f;
							}
						}
						else if(_arrowType == ArrowType.vbend || _arrowType == ArrowType.vcurve)
						{
							if(_arrowType == ArrowType.vbend)
							{
								angle += RADIAN_180;
							}
							else if(_arrowType == ArrowType.vcurve)
							{
								angle = -RADIAN_90;
							}
						}
						else if(_arrowType == ArrowType.hbend2)
						{
							angle = 0f;
						}
						else if(_arrowType == ArrowType.vbend2)
						{
							angle = -RADIAN_90;
						}
						else if(_xml.GetFloat("@arrowX") < _xml.GetFloat("@textX"))
						{
							angle -= RADIAN_180;
						}
						angle += _xml.GetFloat("@end_angle_offset") * Mathf.Deg2Rad;
						angle %= RADIAN_360;
						AdjustPointsForAngle(points, angle, halfWidth * 2f, false);
						if(angle != 0f)
						{
							Vector2 pivot = new Vector2(0f, LINE_LENGTH);
							points = ImageUtilities.Rotate(points, pivot, angle);
						}
					}
				}
				headOffset = 0f;
				return points;
			}
        }

		/// <summary>
		/// Shaft direction angle with y flipped to match the graphic: the expression reduces to
		/// -atan2(-dy, dx). For example, dx 0 and dy 100 gives 90 degrees. If bend_angle exists, it
		/// returns 180 degrees minus the bend instead.
		/// </summary>
		private float GetLocalTheta ()
		{
			float aHeight = -(_arrowY - _textAdjustedY);
			float aWidth = _arrowX - _textAdjustedX;
			float theta = RADIAN_180 - Mathf.Atan2(aHeight, aWidth) - RADIAN_180;
			if(_xml.NodeExists("@bend_angle"))
			{
				theta = RADIAN_180 - _xml.GetFloat("@bend_angle", 0.0f) * Mathf.Deg2Rad;
			}
			return theta;
		}

		/// <summary>
		/// Moves the first and last points of a rotated bracket to x = ±adjustment, so the shaft
		/// keeps its width where it meets the turned bar. adjustment = min(maximumWidth, LINE_WIDTH
		/// / |cos angle|) / 2. For example, width 3 at 60 degrees gives min(200, 6)/2 = 3.
		/// </summary>
		private void AdjustPointsForAngle (List<LW_Point2D> newPoints, float angle, float maximumWidth, bool reverse = false)
		{
			// Types that draw their own background leave the bracket points as built.
			if(_type.IsCalloutArrowWithDrawnBackgroundType())
			{
				return;
			}

			// For curve types the width is capped at LINE_WIDTH times the square root of 2,
			// whatever the bracket width.
			if(_arrowType == ArrowType.hcurve || _arrowType == ArrowType.vcurve)
			{
				maximumWidth = LINE_WIDTH * Mathf.Sqrt(2);
			}

			float cos = Mathf.Cos(angle);
			// A cosine of exactly zero would divide by zero, so the points are left as they are.
			if(cos == 0.0f)
			{
				return;
			}

			float angleCorrection = Mathf.Abs(1.0f / cos);
			if(angleCorrection == 0.0f)
			{
				return;
			}

			float adjustment = Mathf.Min(maximumWidth, LINE_WIDTH * angleCorrection) * 0.5f;
			// reverse flips the sign because the begin bracket lists its join points in the
			// opposite order to the end bracket.
			if(reverse == true)
			{
				adjustment = -adjustment;
			}

            // Reads the point, changes its x and writes it back into the list, so the change is
            // kept even if LW_Point2D is a value type.
            void UpdateX(int index, float value)
            {
                var newPoint = newPoints[index];
                var newPosition = newPoint.position;
                newPosition.x = value;
                newPoint.position = newPosition;
                newPoints[index] = newPoint;
            }

            UpdateX(0, 0f + adjustment);
			UpdateX(newPoints.Count - 1, 0f - adjustment);
		}

        /// <summary>
        /// Appends the first outline point again so the outline ends where it began. DrawCurved and
        /// the whole-shape types do not call it.
        /// </summary>
        private void DrawReturnToBegin()
        {
			_points.Add( new LW_Point2D(_startPoint));
        }

		/// <summary>
		/// Corner radius for a rounded background: the padding times the container scale factor,
		/// capped at a quarter of the smaller padded side. For example, padding 8 with factor 1 on
		/// 204x84 gives min(8, 21) = 8.
		/// </summary>
		float GetRadiusForBackground(float width, float height)
		{
			return Mathf.Min(_padding * _calloutContainerUnscaleFactor, Mathf.Min(width, height) * 0.25f);
		}
	}
}
