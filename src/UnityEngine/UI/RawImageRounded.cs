using Zalnonex.Platform.Extensions;
using UnityEngine.UI;
using static Zalnonex.Platform.Extensions.FloatExtensions;
using static Zalnonex.Platform.Extensions.TransformExtensions;
using Object = UnityEngine.Object;

namespace UnityEngine.UI
{
    /// <summary>
    /// Create Rectangles with Rounded Borders - Strokes - and Shadows.
    /// </summary>
    public class RawImageRounded : RawImageBase
    {
        #region Structs

        /// <summary>
        /// Defines the corner radii from those you would like rounded.
        /// </summary>
        [System.Serializable]
        public struct CornerRadii
        {
            /// <summary>
            /// Values are in the rect's local units. DrawWithRadiusCorners scales each adjacent
            /// pair down proportionally when their sum exceeds a side, so the stored values can be
            /// larger than what is drawn.
            /// </summary>
            public float bottomLeft, bottomRight, topLeft, topRight;

            public CornerRadii(float bottomLeft, float bottomRight, float topLeft, float topRight)
            {
                this.bottomLeft = bottomLeft;
                this.bottomRight = bottomRight;
                this.topLeft = topLeft;
                this.topRight = topRight;
            }
        }
        
        /// <summary>
        /// Defines segments in the rounded corners. 
        /// </summary>
        [System.Serializable]
        public struct CornerRadiiSegments
        {
            /// <summary>
            /// This is filled by ComputeSegments and never by callers. All four fields always hold
            /// the same count, which Triangulate's index arithmetic relies on.
            /// </summary>
            public int bottomLeft, bottomRight, topLeft, topRight;

            public CornerRadiiSegments(int bottomLeft, int bottomRight, int topLeft, int topRight)
            {
                this.bottomLeft = bottomLeft;
                this.bottomRight = bottomRight;
                this.topLeft = topLeft;
                this.topRight = topRight;
            }
        }

        /// <summary>
        /// The colors to make your strokes.
        /// </summary>
        [System.Serializable]
        public struct StrokeColors
        {
            /// <summary>
            /// With rounded corners each corner arc blends from one side's color to the next. On
            /// the square-corner path each side is one flat color, and sides meet along the
            /// diagonal.
            /// </summary>
            public Color left, right, top, bottom;

            public StrokeColors(Color left, Color right, Color top, Color bottom)
            {
                this.left = left;
                this.right = right;
                this.top = top;
                this.bottom = bottom;
            }
        }

        /// <summary>
        /// The weights of the strokes, how thick they are on each side.
        /// </summary>
        [System.Serializable]
        public struct StrokeWeights
        {
            /// <summary>
            /// A non-zero value of either sign counts as a stroke for SetHasStrokes. Under Inner, a
            /// weight larger than a corner radius gives that corner a sharp inner edge.
            /// </summary>
            public float left, right, top, bottom;

            public StrokeWeights(float left, float right, float top, float bottom)
            {
                this.left = left;
                this.right = right;
                this.top = top;
                this.bottom = bottom;
            }
        }
        #endregion

        #region Enums
        
        /// <summary>
        /// The join type for the strokes, how they meet on the corners.
        /// </summary>
        public enum StrokeJoinType
        {
            /// <summary>
            /// Miter differs from Round only where a corner's clamped radius is zero. That corner's
            /// outer edge then collapses to a single square point.
            /// </summary>
            Miter,
            Round
        }

        /// <summary>
        /// Draw the stroke inside the rectangle or out from the rectangle, both, or none so only fill shows.
        /// </summary>
        public enum StrokeType
        {
            /// <summary>
            /// Inner + Outer, draw stroke with stroke width being split evenly to the center and outside.
            /// </summary>
            Center,
            /// <summary>
            /// Inner, draw stroke on the inside of the rectangle and reduce the size of the fill to fit.
            /// </summary>
            Inner,
            /// <summary>
            /// Outer, draw stroke on the outside of the rectangle and only fill the rectangle without
            /// the stroke being part of the size.
            /// </summary>
            Outer,
            /// <summary>
            /// No stroke only fill.
            /// </summary>
            None
        }
        #endregion
        
        #region Serialized Fields Stroke
        
        /// <summary>
        /// Allows unique colors for each stroke. You can be drawn as an inner stroke and the width
        /// will be subtracted from the width and height of the rect.
        /// </summary>
        [SerializeField] private StrokeColors _strokeColors;
        
        /// <summary>
        /// Stroke widths for the Strokes, allows you to define each side separately.
        /// This stroke can be an inner stroke as well and the width will be subtracted from the
        /// width and hieght of the rect.
        /// </summary>
        [SerializeField] private StrokeWeights _strokeWeights;

        /// <summary>
        /// Join type for the trokes when they meet on the corners, miter will meet at the same
        /// point as the outer edge, round will create a rounded corner. 
        /// </summary>
        [SerializeField] private StrokeJoinType _strokeJoinType;

        /// <summary>
        /// This is read only when _hasStrokes is set. None keeps the fill and shadow but skips the
        /// stroke geometry and the stroke-aware sizing of the shadow.
        /// </summary>
        [SerializeField] private StrokeType _strokeType;
        #endregion
        
        #region Serialized Fields Corner Radius 

        /// <summary>
        /// Radius options for rounding.
        /// </summary>
        [SerializeField] private CornerRadii _radii;

        #endregion
        
        #region Serialized Fields third rounded

        /// <summary>
        /// How many segments in each rounded corner for less laggy devices. Higher number
        /// equals more smooth circles.
        /// </summary>
        [SerializeField] private CornerRadiiSegments _segments;
        
        /// <summary>
        /// This is derived by SetHasRoundedCorners: true when any radius is non-zero.
        /// OnPopulateMesh uses it to choose DrawWithRadiusCorners.
        /// </summary>
        [SerializeField] private bool _hasRoundedCorners;
        #endregion
        
        #region Serialized Fields Simple Settings
        /// <summary>
        /// Do you have any strokes that are visible (weights > 0)
        /// </summary>
        [SerializeField] private bool _hasStrokes;

        /// <summary>
        /// This keeps the stroke weight a constant weight regardless of the scale the UI
        /// has been sized to. This is useful on screens which use dynamic screen sizes and
        /// would like a rounded border width to stay the same size regardless of screens 
        /// sized to.
        /// </summary>
        [SerializeField] private bool _constantStrokeWeight;
        
        /// <summary>
        /// If this is true, it will remove the inner portions of the rectangle leaving
        /// only the strokes behind, so you can see through to the layer behind in those areas.
        /// </summary>
        [SerializeField] private bool _knockout;
        #endregion
        
        #region Serialized Fields Shadow Settings
        [SerializeField] private Color _shadowColor;
        /// <summary>
        /// This is the width of the soft band beyond the shadow's base. Zero turns shadows off
        /// entirely through SetHasShadows, even when an offset or color is set.
        /// </summary>
        [SerializeField] private float _shadowDistance;
        [SerializeField] private Vector2 _shadowOffset;
        /// <summary>
        /// This scales the alpha of the band's outer edge by 1 − softness. At 0 the band is
        /// uniform, and at 1 it fades to transparent.
        /// </summary>
        [SerializeField] private float _shadowSoftness;
        [SerializeField] private bool _shadowUseGraphicAlpha;
        /// <summary>
        /// When set, the shadow's base area is skipped and only the surrounding band is drawn.
        /// </summary>
        [SerializeField] private bool _shadowKnockout;
        [SerializeField] private bool _hasShadows;
        #endregion
        
        #region Private Serialized Fields
        /// <summary>
        /// This is a cache derived from _shadowColor, _shadowUseGraphicAlpha and color.a. Every
        /// setter of those inputs calls SetShadowAdjustedColor so the mesh never reads a stale
        /// value.
        /// </summary>
        [SerializeField] private Color _shadowAdjustedColor;
        
        /// <summary>
        /// This is a cache like _shadowAdjustedColor that also depends on _shadowSoftness. It
        /// colors the outer edge of the shadow band.
        /// </summary>
        [SerializeField] private Color _shadowFadedColor;
        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Get all set with basic init variables to create a rect with rounded corners.
        /// </summary>
        protected RawImageRounded() 
        {
            // have to init the struct to an allocated size
            _strokeColors.left =  new Color(0f, 0f, 0f, 1f);
            _strokeColors.top =  new Color(0f, 0f, 0f, 1f);
            _strokeColors.right =  new Color(0f, 0f, 0f, 1f);
            _strokeColors.bottom =  new Color(0f, 0f, 0f, 1f);

            _strokeJoinType = StrokeJoinType.Miter;

            // by default center the strokes on the edge of the rectangle.
            _strokeType = StrokeType.Center;
            
            // have to init the struct to an allocated size
            _strokeWeights.bottom = 0f;
            _strokeWeights.left = 0f;
            _strokeWeights.right = 0f;
            _strokeWeights.top = 0f;

            // have to init the struct to an allocated size
            _radii.bottomLeft = 0f;
            _radii.bottomRight = 0f;
            _radii.topLeft = 0f;
            _radii.topRight = 0f;
            
            // These run after the radii and weights are zeroed because they read those fields.
            ComputeSegments();
            SetHasRoundedCorners();
            SetHasStrokes();
            
            // have to init the struct to an allocated size
            _shadowColor =  new Color(0f, 0f, 0f, 1f);

            _constantStrokeWeight = false;
            _knockout = false;
            _shadowDistance = 0f;
            _shadowSoftness = 0f;
            _shadowUseGraphicAlpha = true;
            _shadowKnockout = false;
            
            // These read _shadowColor, _shadowUseGraphicAlpha and _shadowSoftness, so they must
            // run after those fields are assigned.
            SetShadowAdjustedColor();
            SetShadowFadedColor();
            SetHasShadows();
        }
        #endregion

        #region RawImageRounded Color
        /// <summary>
        /// retrieve or set the background color.
        /// </summary>
        public override Color color
        {
            get { return base.color;}
            set {
                // Both shadow colors include color.a when _shadowUseGraphicAlpha is set. They are
                // rebuilt after the base color changes and before the mesh is marked dirty.
                base.color = value;
                SetShadowAdjustedColor();
                SetShadowFadedColor();
                this.SetVerticesDirty();
            }
        }
        #endregion

        #region Stroke Join Type
        /// <summary>
        /// How the strokes should join on the corners, miter is drawn to the end of the
        /// rect. Round will round the corners.
        /// </summary>
        public StrokeJoinType strokeJoinType
        {
            get
            {
                return _strokeJoinType;
            }
            set
            {
                _strokeJoinType = value;
                this.SetVerticesDirty();
            }
        }
        #endregion

        #region Constant Stroke Weight
        /// <summary>
        /// Keep the stroke weights constant regardless of the effecive scale of this Transform as
        /// a ratio of its parent. 
        /// </summary>
        public bool constantStrokeWeight
        {
            get
            {
                return _constantStrokeWeight;
            }
            set
            {
                _constantStrokeWeight = value;
                this.SetVerticesDirty();
            }
        }
        #endregion
        
        #region Knockout
        /// <summary>
        /// If this is true the inner rectangle will be removed from draw allowing the strokes to 
        /// knockout the layer behind leaving just the edges. You can use this to have hollowed out
        /// rects on screen with smooth edges. 
        /// </summary>
        public bool knockout
        {
            get
            {
                return _knockout;
            }
            set
            {
                _knockout = value;
                this.SetVerticesDirty();
            }
        }
        #endregion

        #region Stroke Type
        /// <summary>
        /// How the stroke should be drawn. Inside of the rect, outside, center, or none.
        /// </summary>
        public StrokeType strokeType
        {
            get
            {
                return _strokeType;
            }
            set
            {
                _strokeType = value;
                this.SetVerticesDirty();
            }
        }
        #endregion

        #region Stroke Colors
        /// <summary>
        /// Retrieve or set the stroke colors. Stroke Colors are the colors for the lines when set on
        /// the fill. This allows for existing UI Image to be changed into a RawImageRounded and have
        /// stroke colors equal to the Color on the UI Image so the appearance doesn't change.
        /// </summary>
        public StrokeColors strokeColors
        {
            get
            {
                return _strokeColors;
            }
            set
            {
                _strokeColors = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Set all strokes to a single color.
        /// </summary>
        public Color strokeColor
        {
            set
            {
                _strokeColors.left = value;
                _strokeColors.top = value;
                _strokeColors.right = value;
                _strokeColors.bottom = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set the left stroke color.
        /// </summary>
        public Color leftStrokeColor 
        {
            get
            {
                return _strokeColors.left;
            }  
            set
            {
                _strokeColors.left = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set the right stroke color,
        /// </summary>
        public Color rightStrokeColor 
        {
            get
            {
                return _strokeColors.right;
            }  
            set
            {
                _strokeColors.right = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set the top stroke color.
        /// </summary>
        public Color topStrokeColor 
        {
            get
            {
                return _strokeColors.top;
            }  
            set
            {
                _strokeColors.top = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// retrieve or set the bottom stroke color.
        /// </summary>
        public Color bottomStrokeColor 
        {
            get
            {
                return _strokeColors.bottom;
            }  
            set
            {
                _strokeColors.bottom = value;
                this.SetVerticesDirty();
            }
        }
        #endregion

        #region Stroke Weights
        /// <summary>
        /// This allows you to set the width of the stroke for each side with a whole struct.
        /// Stroke weights allow you to change each of the sides with a different weight.
        /// The stroke draws opposing pairs to the max thickness possible with the min of the
        /// two sides. 
        /// </summary>
        public StrokeWeights strokeWeights
        {
            get
            {
                return _strokeWeights;
            }
            
            set
            {
                _strokeWeights = value;
                SetHasStrokes();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the width of all strokes to the same value in one call.
        /// </summary>
        public float strokeWeight
        {
            get
            {
                // This returns the largest of the four weights, so after setting sides separately
                // it reflects only the thickest side.
                return Mathf.Max(_strokeWeights.left, _strokeWeights.right, _strokeWeights.top, _strokeWeights.bottom);
            }
            
            set
            {
                _strokeWeights.left = value;
                _strokeWeights.top = value;
                _strokeWeights.right = value;
                _strokeWeights.bottom = value;
                SetHasStrokes();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the stroke width of just the left side.
        /// </summary>
        public float leftStrokeWeight
        {
            get
            {
                return _strokeWeights.left;
            }
            
            set
            {
                _strokeWeights.left = value;
                SetHasStrokes();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the stroke width of just the right side.
        /// </summary>
        public float rightStrokeWeight
        {
            get
            {
                return _strokeWeights.right;
            }
            
            set
            {
                _strokeWeights.right = value;
                SetHasStrokes();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the stroke width of just the top side.
        /// </summary>
        public float topStrokeWeight
        {
            get
            {
                return _strokeWeights.top;
            }
            
            set
            {
                _strokeWeights.top = value;
                SetHasStrokes();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the stroke width of just the bottom side.
        /// </summary>
        public float bottomStrokeWeight
        {
            get
            {
                return _strokeWeights.bottom;
            }
            
            set
            {
                _strokeWeights.bottom = value;
                SetHasStrokes();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This is used to set a flag that there is at least 1 stroke with a width greater than
        /// 0 so the script knows to call the proper drawing method. Without this strokes will be
        /// drawn as zero width lines decreasing performance.
        /// </summary>
        private void SetHasStrokes()
        {
            // The comparison is exact, so any non-zero weight, even a tiny or negative one,
            // enables the stroke path.
            _hasStrokes = _strokeWeights.bottom != 0f ||
                          _strokeWeights.left != 0f ||
                          _strokeWeights.right != 0f ||
                          _strokeWeights.top != 0f;
        }
        #endregion
        
        #region Shadow Distance
        private void SetHasShadows()
        {
            // Only the distance decides. An offset with zero distance draws no shadow.
            _hasShadows = _shadowDistance != 0f;
        }
        #endregion
        
        #region Corner Radii
        /// <summary>
        /// This sets all 4 corner radii in a struct. The MAXIMUM radius is the half the shortest
        /// of the rect's height or width, so unity calculates rects to be used. If you have a rect
        /// with a radius of .4, and a short width, the radius will be adjusted! You can make calculations
        /// to your heights and widths if you do this, but it has been done for you.
        /// </summary>
        public CornerRadii radii
        {
            get
            {
                return _radii;
            }
            
            set
            {
                _radii = value;
                ComputeSegments();
                SetHasRoundedCorners();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the corner radius for all corners in one call.The MAXIMUM radius is
        /// the half the shortest, so unity calculates rects to be used. If you have a rect
        /// with a radius of .4, and a short width, the radius will be adjusted! You can make calculations
        /// to your heights and widths if you do this, but it has been done for you.
        /// </summary>
        public float radius
        {
            get
            {
                // This returns the largest stored radius before any clamping, not necessarily the
                // radius that is drawn.
                return Mathf.Max(_radii.bottomLeft, _radii.bottomRight, _radii.topLeft, _radii.topRight);
            }
            
            set
            {
                _radii.bottomLeft = value;
                _radii.bottomRight = value;
                _radii.topLeft = value;
                _radii.topRight = value;
                ComputeSegments();
                SetHasRoundedCorners();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the radius for the bottom left corner. The MAXIMUM radius is
        /// the half the shortest, so unity calculates rects to be used. If you have a rect
        /// with a radius of .4, and a short width, the radius will be adjusted! You can make calculations
        /// to your heights and widths if you do this, but it has been done for you.
        /// </summary>
        public float bottomLeftRadius
        {
            get
            {
                return _radii.bottomLeft;
            }
            
            set
            {
                _radii.bottomLeft = value;
                ComputeSegments();
                SetHasRoundedCorners();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the radius for the bottom right corner. The MAXIMUM radius is
        /// the half the shortest, so unity calculates rects to be used. If you have a rect
        /// with a radius of .4, and a short width, the radius will be adjusted! You can make calculations
        /// to your heights and widths if you do this, but it has been done for you.
        /// </summary>
        public float bottomRightRadius
        {
            get
            {
                return _radii.bottomRight;
            }
            
            set
            {
                _radii.bottomRight = value;
                ComputeSegments();
                SetHasRoundedCorners();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// This allows you to set the radius for the top left corner. The MAXIMUM radius is
        /// the half the shortest, so unity calculates rects to be used. If you have a rect
        /// with a radius of .4, and a short width, the radius will be adjusted! You can make calculations
        /// to your heights and widths if you do this, but it has been done for you.
        /// </summary>
        public float topLeftRadius
        {
            get
            {
                return _radii.topLeft;
            }
            
            set
            {
                _radii.topLeft = value;
                ComputeSegments();
                SetHasRoundedCorners();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// Set the radius of the top right corner. The MAXIMUM radius is
        /// the half the shortest, so unity calculates rects to be used. If you have a rect
        /// with a radius of .4, and a short width, the radius will be adjusted! You can make calculations
        /// to your heights and widths if you do this, but it has been done for you.
        /// </summary>
        public float topRightRadius
        {
            get
            {
                return _radii.topRight;
            }
            
            set
            {
                _radii.topRight = value;
                ComputeSegments();
                SetHasRoundedCorners();
                this.SetVerticesDirty();
            }
        }
        
        /// <summary>
        /// A private function to set all segments to be the same value. Segments are the number
        /// of triangle segments used to create the circle of the radius. More segments = rounder
        /// looking circle. The lower the number the faster the device.
        /// The largest radius decides the number of segments used for every corner.
        /// </summary>
        private void ComputeSegments()
        {
            // One count is used for all four corners, taken from the largest stored radius.
            // Triangulate walks the fill vertices assuming every corner emitted maxSegments + 2
            // vertices, so giving corners different counts would misalign its indices. Changing
            // any single radius therefore recomputes all four.
            var n = NumberOfSegmentsForSmoothCircle(Mathf.Max(_radii.bottomLeft, _radii.bottomRight, _radii.topLeft, _radii.topRight));
            _segments.bottomLeft = n;
            _segments.bottomRight = n;
            _segments.topLeft = n;
            _segments.topRight = n;
        }
        
        /// <summary>
        /// This is used to set a flag that there is at least 1 radius with a width greater than
        /// 0 so the script knows to call the proper drawing method. Without this rects will be
        /// drawn as zero width lines decreasing performance.
        /// </summary>
        private void SetHasRoundedCorners()
        {
            _hasRoundedCorners = _radii.bottomLeft != 0f ||
                _radii.bottomRight != 0f ||
                _radii.topLeft != 0f ||
                _radii.topRight != 0f;
        }
        #endregion
        
        #region Corner Radii Segments
        /// <summary>
        /// Retrieve the number of segments for each rounded corner.
        /// </summary>
        public CornerRadiiSegments segments
        {
            // This is read-only because the counts are derived from the radii.
            get
            {
                return _segments;
            }
        }

        #endregion
        
        #region Shadows
        /// <summary>
        /// Retrieve or set the shadow color.
        /// </summary>
        public Color shadowColor
        {
            get
            {
                return _shadowColor;
            }

            set
            {
                _shadowColor = value;
                SetShadowAdjustedColor();
                SetShadowFadedColor();
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set the shadow distance.
        /// </summary>
        public float shadowDistance
        {
            get
            {
                return _shadowDistance;
            }

            set
            {
                _shadowDistance = value;
                SetHasShadows();
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set the shadow softness.
        /// </summary>
        public float shadowSoftness
        {
            get
            {
                return _shadowSoftness;
            }

            set
            {
                _shadowSoftness = value;
                SetShadowFadedColor();
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set the shadow offset.
        /// </summary>
        public Vector2 shadowOffset
        {
            get
            {
                return _shadowOffset;
            }

            set
            {
                _shadowOffset = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set whether the shadow should take on the color of the
        /// Image's alpha.
        /// </summary>
        public bool shadowUseGraphicAlpha
        {
            get
            {
                return _shadowUseGraphicAlpha;
            }

            set
            {
                _shadowUseGraphicAlpha = value;
                SetShadowAdjustedColor();
                SetShadowFadedColor();
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Retrieve or set whether the shadow should be
        /// has knockout behind it, making it transparent, allowing
        /// the background to shine through.
        /// </summary>
        public bool shadowKnockout
        {
            get
            {
                return _shadowKnockout;
            }

            set
            {
                _shadowKnockout = value;
                this.SetVerticesDirty();
            }
        }

        /// <summary>
        /// A private Helper function to set the shadow adjusted color
        /// which takes into account shadowUseGraphicAlpha and the shadow alpha value.
        /// </summary>
        private void SetShadowAdjustedColor()
        {
            _shadowAdjustedColor = _shadowColor;
            // Example: shadow alpha 0.8 with color alpha 0.5 gives 0.4. With the flag off, the
            // shadow alpha is used unchanged.
            if (_shadowUseGraphicAlpha)
                _shadowAdjustedColor.a *= color.a;
        }

        /// <summary>
        /// A private Helper function to set the Faded ending color 
        /// which is used for shadowSoftness.
        /// </summary>
        private void SetShadowFadedColor()
        {
            _shadowFadedColor = _shadowColor;
            // Example: shadow alpha 0.8 with softness 0.25 gives 0.6, or 0.3 once a color alpha of
            // 0.5 is applied. Softness 1 makes the outer edge of the band fully transparent.
            _shadowFadedColor.a *= 1f - _shadowSoftness;
            if (_shadowUseGraphicAlpha)
                _shadowFadedColor.a *= color.a;
        }
        #endregion

        #region Rewritten RawImageRounded function
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var activeTexture = mainTexture;

            // The mesh is cleared first so that returning early on a missing texture leaves an
            // empty mesh rather than the previous geometry.
            vh.Clear();

            if (activeTexture == null) 
                return;
            
            // Any non-zero radius takes the rounded path, whether or not strokes exist. Square
            // corners with strokes of type None go to DrawWithoutRadiusCorners, which then draws
            // only the fill and any shadow.
            if (!_hasRoundedCorners && !_hasStrokes) 
                DrawBasicRawImage(vh);
            else if (!_hasRoundedCorners) 
                DrawWithoutRadiusCorners(vh);
            else 
                DrawWithRadiusCorners(vh);
        }
        #endregion

        #region DrawBasicRawImage
        /// <summary>
        /// This function is used when there are no rounded corners, and no strokes, so it draws
        /// a basic square to fill the rect with color/texture. 
        /// </summary>
        /// <param name="vh"></param>
        private void DrawBasicRawImage(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            // A zero-size rect produces nothing at all, not even a shadow.
            if (r.width == 0 || r.height == 0) return;
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

            // Shadow triangles are added before the fill so the fill is drawn over them.
            if (_hasShadows)
                DrawShadowBasic(vh, r);
            
            var startVertIndex = vh.currentVertCount;

            // The vertices go bottom-left, top-left, top-right, bottom-right, and the two
            // triangles below depend on that order.
            AddVertex(vh, new Vector3(v.x, v.y), color, r);
            AddVertex(vh, new Vector3(v.x, v.w), color, r);
            AddVertex(vh, new Vector3(v.z, v.w), color, r);
            AddVertex(vh, new Vector3(v.z, v.y), color, r);
            
            vh.AddTriangle(startVertIndex, startVertIndex + 1, startVertIndex + 2);
            vh.AddTriangle(startVertIndex + 2, startVertIndex + 3, startVertIndex);
        }
        #endregion

        #region DrawWithoutRadiusCorners
        /// <summary>
        /// This function is used when there are no rounded corners, so it draws a box
        /// to fill the rect with color, and a box to fill the rects strokes in individual sections.
        /// </summary>
        /// <param name="vh"></param>
        private void DrawWithoutRadiusCorners(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            
            if (r.width == 0f || r.height == 0) return;
            
            if (_hasShadows) DrawShadowWithoutRadiusCorners(vh, r);
            
            var startVertIndex = vh.currentVertCount;
            
            Vector4 v, s;
            
            // Draw the rects fill
            if (!_knockout)
            {
                v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

                AddVertex(vh, new Vector3(v.x, v.y), color, r);
                AddVertex(vh, new Vector3(v.x, v.w), color, r);
                AddVertex(vh, new Vector3(v.z, v.w), color, r);
                AddVertex(vh, new Vector3(v.z, v.y), color, r);

                vh.AddTriangle(startVertIndex, startVertIndex + 1, startVertIndex + 2);
                vh.AddTriangle(startVertIndex + 2, startVertIndex + 3, startVertIndex);
                // startVertIndex is reset so the stroke indices count from the first stroke
                // vertex, whether or not the fill was emitted.
                startVertIndex = vh.currentVertCount;
            }

            // Draw the strokes 
            if (_hasStrokes && _strokeType != StrokeType.None)
            {
                StrokeWeights internalStrokeWeights = _strokeWeights;
                if (_constantStrokeWeight)
                {
                    // Dividing by the scale from GetEffectiveScale keeps the stroke at the same
                    // on-screen thickness. At scale 2 a weight of 4 becomes 2 local units. A zero
                    // scale component yields weight 0 instead of a division by zero.
                    var effectiveScale = gameObject.transform.GetEffectiveScale();
                    float scaleTop, scaleLeft, scaleRight, scaleBottom = 0;

                    scaleLeft = effectiveScale.x == 0 ? 0 : 1 / effectiveScale.x;
                    scaleRight = effectiveScale.x == 0 ? 0 : 1 / effectiveScale.x;
                    scaleBottom = effectiveScale.y == 0 ? 0 : 1 / effectiveScale.y;
                    scaleTop = effectiveScale.y == 0 ? 0 : 1 / effectiveScale.y;

                    internalStrokeWeights.left *= scaleLeft;
                    internalStrokeWeights.right *= scaleRight;
                    internalStrokeWeights.top *= scaleTop;
                    internalStrokeWeights.bottom *= scaleBottom;
                }
                // v is the outer rectangle of the stroke and s the inner one. The fill rect itself
                // does not change, so under Inner the stroke covers the fill's edge and under
                // Outer it lies outside it. Center with left weight 4 spans from r.x − 2 to r.x +
                // 2.
                if (_strokeType == StrokeType.Center)
                { 
                    // calculate outer rectangle for half the stroke weight
                    v = new Vector4(r.x - (internalStrokeWeights.left * 0.5f), r.y - (internalStrokeWeights.bottom / 2f), r.x + r.width + (internalStrokeWeights.right * 0.5f), r.y + r.height + (internalStrokeWeights.top * 0.5f));

                    // calculate inner rectangle for half the stroke weight
                    s = new Vector4(r.x + (internalStrokeWeights.left * 0.5f), r.y + (internalStrokeWeights.bottom / 2f), r.x + r.width - (internalStrokeWeights.right * 0.5f), r.y + r.height - (internalStrokeWeights.top * 0.5f));
                }
                else if (_strokeType == StrokeType.Inner)
                {
                    v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
                    s = new Vector4(r.x + (internalStrokeWeights.left), r.y + (internalStrokeWeights.bottom), r.x + r.width - (internalStrokeWeights.right), r.y + r.height - (internalStrokeWeights.top));
                }
                else if (_strokeType == StrokeType.Outer)
                {
                    v = new Vector4(r.x - (internalStrokeWeights.left), r.y - (internalStrokeWeights.bottom), r.x + r.width + (internalStrokeWeights.right), r.y + r.height + (internalStrokeWeights.top));
                    s = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
                }
                else
                {
                    // calculate outer rectangle for half the stroke weight
                    v = new Vector4(r.x - (internalStrokeWeights.left * 0.5f), r.y - (internalStrokeWeights.bottom / 2f), r.x + r.width + (internalStrokeWeights.right * 0.5f), r.y + r.height + (internalStrokeWeights.top * 0.5f));

                    // calculate inner rectangle for half the stroke weight
                    s = new Vector4(r.x + (internalStrokeWeights.left * 0.5f), r.y + (internalStrokeWeights.bottom / 2f), r.x + r.width - (internalStrokeWeights.right * 0.5f), r.y + r.height - (internalStrokeWeights.top * 0.5f));
                }
                
                // left rect for stroke
                AddVertex(vh, new Vector3(v.x, v.y), _strokeColors.left, r);
                AddVertex(vh, new Vector3(v.x, v.w), _strokeColors.left, r);
                AddVertex(vh, new Vector3(s.x, s.w), _strokeColors.left, r);
                AddVertex(vh, new Vector3(s.x, s.y), _strokeColors.left, r);

                // Each side is a quad from two outer corners to two inner corners. Neighbouring
                // sides meet on the diagonal between v's corner and s's corner, which gives a
                // mitered square corner. The four sides use 16 vertices indexed from
                // startVertIndex in groups of four.
                vh.AddTriangle(startVertIndex, startVertIndex + 1, startVertIndex + 3);
                vh.AddTriangle(startVertIndex + 1, startVertIndex + 2, startVertIndex + 3);
                
                // top rect for stroke
                AddVertex(vh, new Vector3(v.x, v.w), _strokeColors.top, r);
                AddVertex(vh, new Vector3(v.z, v.w), _strokeColors.top, r);
                AddVertex(vh, new Vector3(s.z, s.w), _strokeColors.top, r);
                AddVertex(vh, new Vector3(s.x, s.w), _strokeColors.top, r);

                vh.AddTriangle(startVertIndex + 4, startVertIndex + 5, startVertIndex + 7);
                vh.AddTriangle(startVertIndex + 5, startVertIndex + 6, startVertIndex + 7);
                
                // right rect for stroke
                AddVertex(vh, new Vector3(v.z, v.w), _strokeColors.right, r);
                AddVertex(vh, new Vector3(v.z, v.y), _strokeColors.right, r);
                AddVertex(vh, new Vector3(s.z, s.y), _strokeColors.right, r);
                AddVertex(vh, new Vector3(s.z, s.w), _strokeColors.right, r);
                
                vh.AddTriangle(startVertIndex + 8, startVertIndex + 9, startVertIndex + 11);
                vh.AddTriangle(startVertIndex + 9, startVertIndex + 10, startVertIndex + 11);
               
                // bottom rect for stroke
                AddVertex(vh, new Vector3(v.z, v.y), _strokeColors.bottom, r);
                AddVertex(vh, new Vector3(v.x, v.y), _strokeColors.bottom, r);
                AddVertex(vh, new Vector3(s.x, s.y), _strokeColors.bottom, r);
                AddVertex(vh, new Vector3(s.z, s.y), _strokeColors.bottom, r);
                
                vh.AddTriangle(startVertIndex + 12, startVertIndex + 13, startVertIndex + 15);
                vh.AddTriangle(startVertIndex + 13, startVertIndex + 14, startVertIndex + 15);
            }
        }
        #endregion
        
        #region DrawWithRadiusCorners
        /// <summary>
        /// This function is used when there are rounded corners, so it draws stroke angles with radii corners.
        /// If joins are set to round, they will be rounded, otherwise they will be drawn as miter.
        /// </summary>
        /// <param name="vh"></param>
        private void DrawWithRadiusCorners(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            
            if (r.width == 0f || r.height == 0) return;
            
            // crnrRadii is a struct copy. Clamping never writes back to _radii, so the stored
            // values survive a later resize of the rect.
            var crnrRadii = _radii;
            
            // Min and Clamp rounding Radii to half the width or height
            if (crnrRadii.bottomLeft + crnrRadii.bottomRight > r.width)
            {
                // Both radii on a side are scaled by the same factor so they just fit. For
                // example, width 100 with radii 80 and 40 gives f ≈ 0.833, which yields 66.7 and
                // 33.3. The height checks run afterwards and may shrink a corner that was already
                // shrunk for width. The zero-size guard above keeps f from collapsing every radius
                // to 0.
                var f = r.width / (crnrRadii.bottomLeft + crnrRadii.bottomRight);
                crnrRadii.bottomLeft *= f;
                crnrRadii.bottomRight *= f;
            }
            
            if (crnrRadii.topLeft + crnrRadii.topRight > r.width)
            {
                var f = r.width / (crnrRadii.topLeft + crnrRadii.topRight);
                crnrRadii.topLeft *= f;
                crnrRadii.topRight *= f;
            }
            
            if (crnrRadii.bottomLeft + crnrRadii.topLeft > r.height)
            {
                var f = r.height / (crnrRadii.bottomLeft + crnrRadii.topLeft);
                crnrRadii.bottomLeft *= f;
                crnrRadii.topLeft *= f;
            }
            
            if (crnrRadii.bottomRight + crnrRadii.topRight > r.height)
            {
                var f = r.height / (crnrRadii.bottomRight + crnrRadii.topRight);
                crnrRadii.bottomRight *= f;
                crnrRadii.topRight *= f;
            }

            // Angles are in radians from +x. The top-left arc runs from π (the left side) to π/2
            // (the top). Each following corner subtracts π/2, so the arcs run top-left, top-right,
            // bottom-right, bottom-left, clockwise around the rect. Triangulate and the joining
            // triangles rely on both this order and this direction.
            const float tempTheta = Mathf.PI;
            const float tempThetaAdd270 = tempTheta - (Mathf.PI / 2f);
            
            // Setup pixel points
            var topLeftCircleCenter              = new Vector3(r.x + crnrRadii.topLeft, r.y + r.height - crnrRadii.topLeft);
            // Each center sits one clamped radius in from both sides of its corner, so its arc
            // touches both edges.
            var topRightCircleCenter             = new Vector3(r.x + r.width - crnrRadii.topRight, r.y + r.height - crnrRadii.topRight);
            var bottomRightCircleCenter          = new Vector3(r.x + r.width - crnrRadii.bottomRight, r.y + crnrRadii.bottomRight);
            var bottomLeftCircleCenter           = new Vector3(r.x + crnrRadii.bottomLeft, r.y + crnrRadii.bottomLeft);
            
            // these are the values we need for the links between the corners
            var topLeftOuterRadius               = new Vector2(0f, 0f);
            // Each …OuterRadius holds the smaller radius of the band, nearer the circle center,
            // and each …InnerRadius holds the larger one. x and y can differ because adjacent
            // sides may have different weights, which makes the arc an ellipse. They stay zero
            // when neither strokes nor shadows are drawn, since nothing reads them then.
            var topLeftInnerRadius               = new Vector2(0f, 0f);
            var topRightOuterRadius              = new Vector2(0f, 0f);
            var topRightInnerRadius              = new Vector2(0f, 0f);
            var bottomRightOuterRadius           = new Vector2(0f, 0f);
            var bottomRightInnerRadius           = new Vector2(0f, 0f);
            var bottomLeftOuterRadius            = new Vector2(0f, 0f);
            var bottomLeftInnerRadius            = new Vector2(0f, 0f);
            
            // && binds tighter than ||. The band radii are computed when visible strokes exist or
            // when a shadow is drawn, because the shadow ring starts at the larger of these radii.
            if (_hasStrokes && _strokeType != StrokeType.None || _hasShadows)
            {
                var internalStrokeWeights = _strokeWeights;
                if (_constantStrokeWeight)
                {
                    var effectiveScale = gameObject.transform.GetEffectiveScale();
                    var scaleLeft = effectiveScale.x == 0 ? 0 : 1f / effectiveScale.x;
                    var scaleRight = effectiveScale.x == 0 ? 0 : 1f / effectiveScale.x;
                    var scaleBottom = effectiveScale.y == 0 ? 0 : 1f / effectiveScale.y;
                    var scaleTop = effectiveScale.y == 0 ? 0 : 1f / effectiveScale.y;

                    internalStrokeWeights.left *= scaleLeft;
                    internalStrokeWeights.right *= scaleRight;
                    internalStrokeWeights.top *= scaleTop;
                    internalStrokeWeights.bottom *= scaleBottom;
                }
                // adjust the radii with stroke but only if there are strokes
                if (_hasStrokes && _strokeType != StrokeType.None)
                {
                    // we need to determine the radius for these strokes. 
                    // Stroke Type is important for this.
                    if (_strokeType == StrokeType.Center)
                    {
                        // Center mode example: radius 10 with left weight 4 gives 8 and 12, so the
                        // band straddles the fill edge by 2 on each side.
                        topLeftOuterRadius.x = crnrRadii.topLeft - internalStrokeWeights.left * 0.5f;
                        topLeftOuterRadius.y = crnrRadii.topLeft - internalStrokeWeights.top * 0.5f;

                        topLeftInnerRadius.x = crnrRadii.topLeft + internalStrokeWeights.left * 0.5f;
                        topLeftInnerRadius.y = crnrRadii.topLeft + internalStrokeWeights.top * 0.5f;

                        topRightOuterRadius.x = crnrRadii.topRight - internalStrokeWeights.right * 0.5f;
                        topRightOuterRadius.y = crnrRadii.topRight - internalStrokeWeights.top * 0.5f;

                        topRightInnerRadius.x = crnrRadii.topRight + internalStrokeWeights.right * 0.5f;
                        topRightInnerRadius.y = crnrRadii.topRight + internalStrokeWeights.top * 0.5f;

                        bottomRightOuterRadius.x = crnrRadii.bottomRight - internalStrokeWeights.right * 0.5f;
                        bottomRightOuterRadius.y = crnrRadii.bottomRight - internalStrokeWeights.bottom * 0.5f;

                        bottomRightInnerRadius.x = crnrRadii.bottomRight + internalStrokeWeights.right * 0.5f;
                        bottomRightInnerRadius.y = crnrRadii.bottomRight + internalStrokeWeights.bottom * 0.5f;

                        bottomLeftOuterRadius.x = crnrRadii.bottomLeft - internalStrokeWeights.left * 0.5f;
                        bottomLeftOuterRadius.y = crnrRadii.bottomLeft - internalStrokeWeights.bottom * 0.5f;

                        bottomLeftInnerRadius.x = crnrRadii.bottomLeft + internalStrokeWeights.left * 0.5f;
                        bottomLeftInnerRadius.y = crnrRadii.bottomLeft + internalStrokeWeights.bottom * 0.5f;
                    }
                    else if (_strokeType == StrokeType.Inner)
                    {
                        // Inner mode: the band runs from radius − weight up to the radius. Radius
                        // 4 with weight 10 gives −6, which the ellipse builder draws as a sharp
                        // inner corner.
                        topLeftOuterRadius.x = crnrRadii.topLeft - internalStrokeWeights.left;
                        topLeftOuterRadius.y = crnrRadii.topLeft - internalStrokeWeights.top;

                        topLeftInnerRadius.x = crnrRadii.topLeft;
                        topLeftInnerRadius.y = crnrRadii.topLeft;

                        topRightOuterRadius.x = crnrRadii.topRight - internalStrokeWeights.right;
                        topRightOuterRadius.y = crnrRadii.topRight - internalStrokeWeights.top;

                        topRightInnerRadius.x = crnrRadii.topRight;
                        topRightInnerRadius.y = crnrRadii.topRight;

                        bottomRightOuterRadius.x = crnrRadii.bottomRight - internalStrokeWeights.right;
                        bottomRightOuterRadius.y = crnrRadii.bottomRight - internalStrokeWeights.bottom;

                        bottomRightInnerRadius.x = crnrRadii.bottomRight;
                        bottomRightInnerRadius.y = crnrRadii.bottomRight;

                        bottomLeftOuterRadius.x = crnrRadii.bottomLeft - internalStrokeWeights.left;
                        bottomLeftOuterRadius.y = crnrRadii.bottomLeft - internalStrokeWeights.bottom;

                        bottomLeftInnerRadius.x = crnrRadii.bottomLeft;
                        bottomLeftInnerRadius.y = crnrRadii.bottomLeft;
                    }
                    else if (_strokeType == StrokeType.Outer)
                    {
                        // Outer mode: the band runs from the clamped radius out to radius +
                        // weight, entirely outside the fill.
                        topLeftOuterRadius.x = crnrRadii.topLeft;
                        topLeftOuterRadius.y = crnrRadii.topLeft;

                        topLeftInnerRadius.x = crnrRadii.topLeft + internalStrokeWeights.left;
                        topLeftInnerRadius.y = crnrRadii.topLeft + internalStrokeWeights.top;

                        topRightOuterRadius.x = crnrRadii.topRight;
                        topRightOuterRadius.y = crnrRadii.topRight;

                        topRightInnerRadius.x = crnrRadii.topRight + internalStrokeWeights.right;
                        topRightInnerRadius.y = crnrRadii.topRight + internalStrokeWeights.top;

                        bottomRightOuterRadius.x = crnrRadii.bottomRight;
                        bottomRightOuterRadius.y = crnrRadii.bottomRight;

                        bottomRightInnerRadius.x = crnrRadii.bottomRight + internalStrokeWeights.right;
                        bottomRightInnerRadius.y = crnrRadii.bottomRight + internalStrokeWeights.bottom;

                        bottomLeftOuterRadius.x = crnrRadii.bottomLeft;
                        bottomLeftOuterRadius.y = crnrRadii.bottomLeft;

                        bottomLeftInnerRadius.x = crnrRadii.bottomLeft + internalStrokeWeights.left;
                        bottomLeftInnerRadius.y = crnrRadii.bottomLeft + internalStrokeWeights.bottom;
                    }
                }
                else
                {
                    // if there are no strokes, make some inner and outer radius to avoid errors in the
                    // vertex calculations
                    topLeftOuterRadius.x = crnrRadii.topLeft;
                    topLeftOuterRadius.y = crnrRadii.topLeft;

                    topLeftInnerRadius.x = crnrRadii.topLeft;
                    topLeftInnerRadius.y = crnrRadii.topLeft;

                    topRightOuterRadius.x = crnrRadii.topRight;
                    topRightOuterRadius.y = crnrRadii.topRight;

                    topRightInnerRadius.x = crnrRadii.topRight;
                    topRightInnerRadius.y = crnrRadii.topRight;

                    bottomRightOuterRadius.x = crnrRadii.bottomRight;
                    bottomRightOuterRadius.y = crnrRadii.bottomRight;

                    bottomRightInnerRadius.x = crnrRadii.bottomRight;
                    bottomRightInnerRadius.y = crnrRadii.bottomRight;

                    bottomLeftOuterRadius.x = crnrRadii.bottomLeft;
                    bottomLeftOuterRadius.y = crnrRadii.bottomLeft;

                    bottomLeftInnerRadius.x = crnrRadii.bottomLeft;
                    bottomLeftInnerRadius.y = crnrRadii.bottomLeft;
                }
            }
            
            // The larger radius of each corner is passed here. The shadow ring therefore starts at
            // the outer edge of any stroke, or at the fill edge when there is none, and reaches
            // _shadowDistance beyond it. It is added before the fill so that the fill is drawn
            // over it.
            if (_hasShadows)
                DrawShadowWithRadiusCorners(vh, r, topLeftCircleCenter, topRightCircleCenter, bottomRightCircleCenter,
                                            bottomLeftCircleCenter, topLeftInnerRadius.x, topLeftInnerRadius.y,
                                            topRightInnerRadius.x, topRightInnerRadius.y, bottomRightInnerRadius.x,
                                            bottomRightInnerRadius.y, bottomLeftInnerRadius.x, bottomLeftInnerRadius.y,
                                            crnrRadii);
            
            // Fill vertices start here as four blocks of a center plus segments + 1 arc points, in
            // the TL, TR, BR, BL order that Triangulate expects.
            var startVertIndex = vh.currentVertCount;
            
            // Add the fill first
            AddCornerRadiusPointsForFill(vh, topLeftCircleCenter,
                color, tempTheta, tempThetaAdd270,
                crnrRadii.topLeft, _segments.topLeft, r);
            AddCornerRadiusPointsForFill(vh, topRightCircleCenter,
                color, tempTheta - Mathf.PI / 2f, tempThetaAdd270 - Mathf.PI / 2f,
                crnrRadii.topRight, _segments.topRight, r);
            AddCornerRadiusPointsForFill(vh, bottomRightCircleCenter,
                color, tempTheta - Mathf.PI, tempThetaAdd270 - Mathf.PI,
                crnrRadii.bottomRight, _segments.bottomRight, r);
            AddCornerRadiusPointsForFill(vh, bottomLeftCircleCenter,
                color, tempTheta - Mathf.PI * 1.5f, tempThetaAdd270 - Mathf.PI * 1.5f,
                crnrRadii.bottomLeft, _segments.bottomLeft, r);

            Triangulate(vh, startVertIndex, _segments);

            // if we have strokes draw those as well
            if (_hasStrokes && _strokeType != StrokeType.None)
            {
                // Each corner's stroke blends from the color of the side entering it to the color
                // of the side leaving it, clockwise. Top-left, for example, goes from left to top.
                // The triangle pairs after these calls bridge each corner's last pair to the next
                // corner's first pair, forming the straight edge strokes.
                var topLeftVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, topLeftCircleCenter,
                    _strokeColors.left, _strokeColors.top, tempTheta, tempThetaAdd270,
                    topLeftOuterRadius.x, topLeftOuterRadius.y,
                    topLeftInnerRadius.x, topLeftInnerRadius.y,
                    crnrRadii.topLeft, _segments.topLeft, r);
                var topRightVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, topRightCircleCenter,
                    _strokeColors.top, _strokeColors.right, tempTheta - Mathf.PI / 2f,
                    tempThetaAdd270 - Mathf.PI / 2f,
                    topRightOuterRadius.x, topRightOuterRadius.y,
                    topRightInnerRadius.x, topRightInnerRadius.y,
                    crnrRadii.topRight, _segments.topRight, r);
                var bottomRightVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, bottomRightCircleCenter,
                    _strokeColors.right, _strokeColors.bottom, tempTheta - Mathf.PI,
                    tempThetaAdd270 - Mathf.PI,
                    bottomRightOuterRadius.x, bottomRightOuterRadius.y,
                    bottomRightInnerRadius.x, bottomRightInnerRadius.y,
                    crnrRadii.bottomRight, _segments.bottomRight, r);
                var bottomLeftVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, bottomLeftCircleCenter,
                    _strokeColors.bottom, _strokeColors.left, tempTheta - Mathf.PI * 1.5f,
                    tempThetaAdd270 - Mathf.PI * 1.5f,
                    bottomLeftOuterRadius.x, bottomLeftOuterRadius.y,
                    bottomLeftInnerRadius.x, bottomLeftInnerRadius.y,
                    crnrRadii.bottomLeft, _segments.bottomLeft, r);

                // join them if necessary
                vh.AddTriangle(topLeftVertIndexes[3], topLeftVertIndexes[2], topRightVertIndexes[0]);
                vh.AddTriangle(topRightVertIndexes[0], topRightVertIndexes[1], topLeftVertIndexes[3]);
                vh.AddTriangle(topRightVertIndexes[3], topRightVertIndexes[2], bottomRightVertIndexes[0]);
                vh.AddTriangle(bottomRightVertIndexes[0], bottomRightVertIndexes[1], topRightVertIndexes[3]);
                vh.AddTriangle(bottomRightVertIndexes[3], bottomRightVertIndexes[2], bottomLeftVertIndexes[0]);
                vh.AddTriangle(bottomLeftVertIndexes[0], bottomLeftVertIndexes[1], bottomRightVertIndexes[3]);
                vh.AddTriangle(bottomLeftVertIndexes[3], bottomLeftVertIndexes[2], topLeftVertIndexes[0]);
                vh.AddTriangle(topLeftVertIndexes[0], topLeftVertIndexes[1], bottomLeftVertIndexes[3]);
            }
        }
        #endregion

        #region Draw Shadows
        private void DrawShadowBasic(VertexHelper vh, Rect r)
        {
            var v = new Vector4(r.x + _shadowOffset.x, r.y + _shadowOffset.y,
                               r.x + r.width + _shadowOffset.x, r.y + r.height + _shadowOffset.y);

            var startIndex = vh.currentVertCount;

            // inner corners first
            AddVertex(vh, new Vector3(v.x, v.y), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.x, v.w), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.z, v.w), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.z, v.y), _shadowAdjustedColor, r);

            // The shifted rect is grown by the distance on every side to give the outer, faded
            // edge. Vertices 0–3 form the inner ring and 4–7 the outer ring, each ordered
            // bottom-left, top-left, top-right, bottom-right.
            v.x -= _shadowDistance;
            v.y -= _shadowDistance;
            v.w += _shadowDistance;
            v.z += _shadowDistance;
            
            // Draw faded corners
            AddVertex(vh, new Vector3(v.x, v.y), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(v.x, v.w), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(v.z, v.w), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(v.z, v.y), _shadowFadedColor, r);

            // Knockout drops only the center quad. The four band quads below are always drawn.
            if (!_shadowKnockout)
            {
                vh.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
                vh.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
            }

            // Each pair of triangles forms one side of the band, between inner vertex k and outer
            // vertex k + 4, blending from the adjusted color to the faded color.
            vh.AddTriangle(startIndex, startIndex + 4, startIndex + 5);
            vh.AddTriangle(startIndex + 5, startIndex + 1, startIndex);

            vh.AddTriangle(startIndex + 1, startIndex + 5, startIndex + 6);
            vh.AddTriangle(startIndex + 6, startIndex + 2, startIndex + 1);

            vh.AddTriangle(startIndex + 2, startIndex + 6, startIndex + 7);
            vh.AddTriangle(startIndex + 7, startIndex + 3, startIndex + 2);

            vh.AddTriangle(startIndex + 3, startIndex + 7, startIndex + 4);
            vh.AddTriangle(startIndex + 4, startIndex, startIndex + 3);
        }
        
        private void DrawShadowWithoutRadiusCorners(VertexHelper vh, Rect r)
        {
            var startIndex = vh.currentVertCount;
            // v is the shadow's base rect. innerV starts equal to v and is grown by
            // _shadowDistance below, so it ends up as the outer, faded edge.
            Vector4 v, innerV;
            // Take the strokes into account
            if (_hasStrokes && _strokeType != StrokeType.None)
            {
                var internalStrokeWeights = _strokeWeights;
                if (_constantStrokeWeight)
                {
                    var effectiveScale = gameObject.transform.GetEffectiveScale();
                    float scaleTop, scaleLeft, scaleRight, scaleBottom = 0;

                    scaleLeft = effectiveScale.x == 0 ? 0 : 1 / effectiveScale.x;
                    scaleRight = effectiveScale.x == 0 ? 0 : 1 / effectiveScale.x;
                    scaleBottom = effectiveScale.y == 0 ? 0 : 1 / effectiveScale.y;
                    scaleTop = effectiveScale.y == 0 ? 0 : 1 / effectiveScale.y;

                    internalStrokeWeights.left *= scaleLeft;
                    internalStrokeWeights.right *= scaleRight;
                    internalStrokeWeights.top *= scaleTop;
                    internalStrokeWeights.bottom *= scaleBottom;
                }

                // The base rect matches the stroke's outer edge. Center grows it by half the
                // weights, Outer by the full weights, and Inner leaves it at the rect.
                if (_strokeType == StrokeType.Center)
                { 
                    // calculate outer rectangle for half the stroke weight
                    v = new Vector4(r.x - (internalStrokeWeights.left * 0.5f), r.y - (internalStrokeWeights.bottom / 2f), r.x + r.width + (internalStrokeWeights.right * 0.5f), r.y + r.height + (internalStrokeWeights.top * 0.5f));

                    innerV = v;
                }
                else if (_strokeType == StrokeType.Inner)
                {
                    v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
                    innerV = v;
                }
                else if (_strokeType == StrokeType.Outer)
                {
                    v = new Vector4(r.x - (internalStrokeWeights.left), r.y - (internalStrokeWeights.bottom), r.x + r.width + (internalStrokeWeights.right), r.y + r.height + (internalStrokeWeights.top));
                    innerV = v;
                }
                else
                {
                    // calculate outer rectangle for half the stroke weight
                    v = new Vector4(r.x - (internalStrokeWeights.left * 0.5f), r.y - (internalStrokeWeights.bottom / 2f), r.x + r.width + (internalStrokeWeights.right * 0.5f), r.y + r.height + (internalStrokeWeights.top * 0.5f));

                    innerV = v;
                }
            }
            else
            {
                v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
                innerV = v;
            }

            // Both rects get the same offset after the expansion, so the band keeps its width of
            // _shadowDistance on every side.
            innerV.x -= _shadowDistance;
            innerV.y -= _shadowDistance;
            innerV.w += _shadowDistance;
            innerV.z += _shadowDistance;

            v.x += _shadowOffset.x;
            v.y += _shadowOffset.y;
            v.w += _shadowOffset.y;
            v.z += _shadowOffset.x;
            
            innerV.x += _shadowOffset.x;
            innerV.y += _shadowOffset.y;
            innerV.w += _shadowOffset.y;
            innerV.z += _shadowOffset.x;

            // Draw the base
            if (!_shadowKnockout)
            {
                // When this base quad is drawn, startIndex is advanced past it, so the band
                // indices below always count from the band's first vertex.
                AddVertex(vh, new Vector3(v.x, v.y), _shadowAdjustedColor, r);
                AddVertex(vh, new Vector3(v.x, v.w), _shadowAdjustedColor, r);
                AddVertex(vh, new Vector3(v.z, v.w), _shadowAdjustedColor, r);
                AddVertex(vh, new Vector3(v.z, v.y), _shadowAdjustedColor, r);

                vh.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
                vh.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
                startIndex = vh.currentVertCount;
            }
            
            // Draw out the four segments for offset
            // left rect 
            AddVertex(vh, new Vector3(v.x, v.y), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.x, v.w), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(innerV.x, innerV.w), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(innerV.x, innerV.y), _shadowFadedColor, r);

            vh.AddTriangle(startIndex, startIndex + 1, startIndex + 3);
            vh.AddTriangle(startIndex + 1, startIndex + 2, startIndex + 3);
            
            // top rect 
            AddVertex(vh, new Vector3(v.x, v.w), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.z, v.w), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(innerV.z, innerV.w), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(innerV.x, innerV.w), _shadowFadedColor, r);

            vh.AddTriangle(startIndex + 4, startIndex + 5, startIndex + 7);
            vh.AddTriangle(startIndex + 5, startIndex + 6, startIndex + 7);
            
            // right rect 
            AddVertex(vh, new Vector3(v.z, v.w), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.z, v.y), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(innerV.z, innerV.y), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(innerV.z, innerV.w), _shadowFadedColor, r);
            
            vh.AddTriangle(startIndex + 8, startIndex + 9, startIndex + 11);
            vh.AddTriangle(startIndex + 9, startIndex + 10, startIndex + 11);
           
            // bottom rect 
            AddVertex(vh, new Vector3(v.z, v.y), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(v.x, v.y), _shadowAdjustedColor, r);
            AddVertex(vh, new Vector3(innerV.x, innerV.y), _shadowFadedColor, r);
            AddVertex(vh, new Vector3(innerV.z, innerV.y), _shadowFadedColor, r);
            
            vh.AddTriangle(startIndex + 12, startIndex + 13, startIndex + 15);
            vh.AddTriangle(startIndex + 13, startIndex + 14, startIndex + 15);
        }

        private void DrawShadowWithRadiusCorners(VertexHelper vh, Rect r, Vector3 topLeftCircleCenter,
            Vector3 topRightCircleCenter, Vector3 bottomRightCircleCenter, Vector3 bottomLeftCircleCenter,
            float topLeftOuterRadiusX, float topLeftOuterRadiusY, float topRightOuterRadiusX,
            float topRightOuterRadiusY, float bottomRightOuterRadiusX, float bottomRightOuterRadiusY,
            float bottomLeftOuterRadiusX, float bottomLeftOuterRadiusY, CornerRadii baseRadius)
        {
            const float tempTheta = Mathf.PI;
            const float tempThetaAdd270 = tempTheta - (Mathf.PI / 2f);
            
            // Only the centers move. The radii stay as they are, so the shadow is the same shape
            // shifted by _shadowOffset.
            topLeftCircleCenter.x += _shadowOffset.x;
            topLeftCircleCenter.y += _shadowOffset.y;

            topRightCircleCenter.x += _shadowOffset.x;
            topRightCircleCenter.y += _shadowOffset.y;
            
            bottomRightCircleCenter.x += _shadowOffset.x;
            bottomRightCircleCenter.y += _shadowOffset.y;
            
            bottomLeftCircleCenter.x += _shadowOffset.x;
            bottomLeftCircleCenter.y += _shadowOffset.y;
            
            var startVertIndex = vh.currentVertCount;
            
            // Add the fill first
            
            AddVertex(vh, new Vector3(r.center.x + _shadowOffset.x, r.center.y + _shadowOffset.y, r.center.y), _shadowAdjustedColor, r);
            
            // The fan center vertex, at startVertIndex, is added just above these calls. Passing
            // fadeForShadow gives each ring's far points _shadowFadedColor while its near points
            // keep _shadowAdjustedColor, so the band fades outward. The ring spans from the given
            // radius to that radius plus _shadowDistance.
            var topLeftVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, topLeftCircleCenter,
                _shadowAdjustedColor, _shadowAdjustedColor, tempTheta, tempThetaAdd270,
                topLeftOuterRadiusX, topLeftOuterRadiusY, 
                topLeftOuterRadiusX + _shadowDistance, topLeftOuterRadiusY + _shadowDistance,
                baseRadius.topLeft, _segments.topLeft, r, true);
            var topRightVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, topRightCircleCenter,
                _shadowAdjustedColor, _shadowAdjustedColor, tempTheta - Mathf.PI / 2f,
                tempThetaAdd270 - Mathf.PI / 2f,
                topRightOuterRadiusX, topRightOuterRadiusY,
                topRightOuterRadiusX + _shadowDistance, topRightOuterRadiusY + _shadowDistance,
                baseRadius.topRight, _segments.topRight, r, true);
            var bottomRightVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, bottomRightCircleCenter,
                _shadowAdjustedColor, _shadowAdjustedColor, tempTheta - Mathf.PI,
                tempThetaAdd270 - Mathf.PI,
                bottomRightOuterRadiusX, bottomRightOuterRadiusY,
                bottomRightOuterRadiusX + _shadowDistance, bottomRightOuterRadiusY + _shadowDistance,
                baseRadius.bottomRight, _segments.bottomRight, r, true);
            var bottomLeftVertIndexes = AddCornerRadiusPointsForStrokeEllipse(vh, bottomLeftCircleCenter,
                _shadowAdjustedColor, _shadowAdjustedColor, tempTheta - Mathf.PI * 1.5f,
                tempThetaAdd270 - Mathf.PI * 1.5f,
                bottomLeftOuterRadiusX, bottomLeftOuterRadiusY,
                bottomLeftOuterRadiusX + _shadowDistance, bottomLeftOuterRadiusY + _shadowDistance,
                baseRadius.bottomLeft, _segments.bottomLeft, r, true);

            // Draw the base shadow
            // the basic shadow is drawn with a fan, so this is just a check if knockout is inside
            if (!_shadowKnockout)
            {
                // The fan under the shape matters only where it can show: the shadow is offset,
                // the fill is not fully opaque, or a visible Center or Outer stroke extends past
                // the rect. In every other case the unshifted opaque fill covers it, so its
                // triangles are skipped. && binds tighter than ||, so all three stroke tests form
                // one term.
                if (_shadowOffset.x != 0f || _shadowOffset.y != 0f || color.a != 1f || _hasStrokes && 
                    (_strokeType == StrokeType.Center || _strokeType == StrokeType.Outer) && (
                        _strokeColors.bottom.a != 0f || _strokeColors.left.a != 0f || _strokeColors.right.a != 0f || _strokeColors.top.a != 0f))
                {
                    // top left segment
                    for (var i = 0; i < _segments.topLeft; i++)
                    {
                        // indexes[1] is the first near-ring vertex, and near-ring vertices sit at
                        // every second index. offset and offset + 2 are therefore consecutive
                        // points on the inner edge of the shadow ring.
                        var offset = topLeftVertIndexes[1] + i * 2;
                        vh.AddTriangle(startVertIndex, offset, offset + 2);
                    }

                    // This wedge closes the gap between one corner's last near point and the next
                    // corner's first near point along the straight edge.
                    vh.AddTriangle(startVertIndex, topLeftVertIndexes[3], topRightVertIndexes[1]);
                    // top right segment
                    for (var i = 0; i < _segments.topRight; i++)
                    {
                        var offset = topRightVertIndexes[1] + i * 2;
                        vh.AddTriangle(startVertIndex, offset, offset + 2);
                    }

                    vh.AddTriangle(startVertIndex, topRightVertIndexes[3], bottomRightVertIndexes[1]);
                    // bottom right segment
                    for (var i = 0; i < _segments.bottomRight; i++)
                    {
                        var offset = bottomRightVertIndexes[1] + i * 2;
                        vh.AddTriangle(startVertIndex, offset, offset + 2);
                    }
    
                    vh.AddTriangle(startVertIndex, bottomRightVertIndexes[3], bottomLeftVertIndexes[1]);
                    // bottom left segment
                    for (var i = 0; i < _segments.bottomLeft; i++)
                    {
                        var offset = bottomLeftVertIndexes[1] + i * 2;
                        vh.AddTriangle(startVertIndex, offset, offset + 2);
                    }
                    
                    vh.AddTriangle(startVertIndex, bottomLeftVertIndexes[3], topLeftVertIndexes[1]);
                }
            }

            // Draw segments only, as fan will be drawn over fill which appears to be wrong
            vh.AddTriangle(topLeftVertIndexes[3], topLeftVertIndexes[2], topRightVertIndexes[0]);
            vh.AddTriangle(topRightVertIndexes[0], topRightVertIndexes[1], topLeftVertIndexes[3]);
            vh.AddTriangle(topRightVertIndexes[3], topRightVertIndexes[2], bottomRightVertIndexes[0]);
            vh.AddTriangle(bottomRightVertIndexes[0], bottomRightVertIndexes[1], topRightVertIndexes[3]);
            vh.AddTriangle(bottomRightVertIndexes[3], bottomRightVertIndexes[2], bottomLeftVertIndexes[0]);
            vh.AddTriangle(bottomLeftVertIndexes[0], bottomLeftVertIndexes[1], bottomRightVertIndexes[3]);
            vh.AddTriangle(bottomLeftVertIndexes[3], bottomLeftVertIndexes[2], topLeftVertIndexes[0]);
            vh.AddTriangle(topLeftVertIndexes[0], topLeftVertIndexes[1], bottomLeftVertIndexes[3]);
        } 
        #endregion

        #region Add Vertexes For Corner Radius Shapes
        /// <summary>
        /// This is an ellipse function to create a fan circle for filling purposes. 
        /// </summary>
        /// <param name="vh">The active vertex helper to use.</param>
        /// <param name="color">The fill color of the fan</param>
        /// <param name="thetaStart">The beginning angle of the arc</param>
        /// <param name="thetaEnd">The ending angle of the arc</param>
        /// <param name="radius">the radius of the arc</param>
        /// <param name="segments">The number of segments of the arc</param>
        private void AddCornerRadiusPointsForFill(VertexHelper vh, Vector3 center, Color32 color,
            float thetaStart, float thetaEnd, float radius, int segments, Rect r)
        {
            // This emits segments + 2 vertices: the center, then arc points from thetaStart to
            // thetaEnd with both ends included. Triangulate assumes exactly this count for every
            // corner.
            AddVertex(vh, center, color, r);

            for (var i = 0; i < segments + 1; i++)
            {
                // ratio runs from 0 to 1 inclusive. With 4 segments it takes the values 0, 0.25,
                // 0.5, 0.75 and 1.
                var ratio = (float) i / segments;
                var theta = Mathf.Lerp(thetaStart + 0f, thetaEnd, ratio);
                // sin holds the cosine and cos holds the sine. As a result x = cos θ and y = sin
                // θ, as on a standard circle: θ = π puts the point one radius to the left of the
                // center.
                var sin = Mathf.Cos(theta);
                var cos = Mathf.Sin(theta);
                var pos = new Vector3(center.x + radius * sin, center.y + radius * cos, center.z);
                AddVertex(vh, pos, color, r);
            }
        }
        
        /// <summary>
        /// The start and thetaStart and end thetaEnd should be going from top to down,
        /// so clockwise on the stasrt or you should call it from start thetaEnd1 and end
        /// thetaStart to be clockwise
        /// </summary>
        /// <param name="vh"></param>
        /// <param name="center"></param>
        /// <param name="thetaStart"></param>
        /// <param name="thetaEnd"></param>
        /// <param name="segments"></param>
        private int[] AddCornerRadiusPointsForStrokeEllipse(VertexHelper vh, Vector3 center,
            Color32 colorStart, Color32 colorEnd, float thetaStart, float thetaEnd,
            float innerRadiusX, float innerRadiusY, float outerRadiusX, float outerRadiusY,
            float baseRadius, int segments, Rect r, bool fadeForShadow = false)
        {
            var pos = center;
            var innerPos = center;
            var indexes = new int[4];

            var startVertIndex = vh.currentVertCount;
            // The quadrant is taken once from thetaStart, not per step, so a collapsed point stays
            // fixed for the whole arc. The index math below assumes each AddVertex call adds
            // exactly one vertex.
            var quadrantStart = thetaStart.GetQuadrant();
            for (var i = 0; i < segments + 1; i++)
            {
                var ratio = (float) i / segments;
                // for each segment add a quad
                var theta = Mathf.Lerp(thetaStart, thetaEnd, ratio);
                // Color32.Lerp works in 8 bits per channel, so the corner gradient is quantised.
                var segColor = Color32.Lerp(colorStart, colorEnd, ratio);
                var sin = Mathf.Cos(theta);
                var cos = Mathf.Sin(theta);

                pos = new Vector3();
                // This applies only when this corner's clamped radius is zero and the join is
                // Miter. Every step then lands on the same far point, diagonally away from the
                // center, so the outer edge forms a square corner. With a non-zero radius both
                // join types follow the arc.
                if (_strokeJoinType == StrokeJoinType.Miter && baseRadius == 0f)
                {
                    if (quadrantStart == 3 || quadrantStart == 4)
                        pos.x = center.x - outerRadiusX;
                    else
                        pos.x = center.x + outerRadiusX;

                    if (quadrantStart == 2 || quadrantStart == 3)
                        pos.y = center.y + outerRadiusY;
                    else
                        pos.y = center.y - outerRadiusY;
                }
                else
                {
                    pos.x = center.x + outerRadiusX * sin;
                    pos.y = center.y + outerRadiusY * cos;
                }

                // The far point is added first and the near point second at every step. Far points
                // sit at even offsets from startVertIndex and near points at odd ones, and the
                // quad loop and the shadow fan both depend on that interleave.
                if (fadeForShadow) AddVertex(vh, pos, _shadowFadedColor, r);
                else AddVertex(vh, pos, segColor, r);

                innerPos = new Vector3();
                if (fadeForShadow)
                {
                    // For shadows, a zero-radius miter corner also collapses its near ring to one
                    // point, so the inner edge of the shadow band matches the square corner.
                    if (baseRadius == 0f && _strokeJoinType == StrokeJoinType.Miter)
                    {
                        if (quadrantStart == 1 || quadrantStart == 2)
                            innerPos.x = innerPos.x = innerRadiusX + center.x;
                        else innerPos.x = center.x - innerRadiusX;
                        if (quadrantStart == 1 || quadrantStart == 4)
                            innerPos.y = innerPos.y = center.y - innerRadiusY;
                        else innerPos.y = center.y + innerRadiusY;
                    }
                    else
                    {
                        innerPos.x = center.x + innerRadiusX * sin;
                        innerPos.y = center.y + innerRadiusY * cos;
                    }
                }
                else
                {
                    // A negative radius means the stroke is thicker than the clamped corner
                    // radius. Instead of following an arc, every step uses the same point, offset
                    // by that amount from the circle center on a side chosen from the start
                    // quadrant. The inner edge of that corner therefore becomes a sharp point.
                    if (innerRadiusX < 0f)
                    {
                        if (quadrantStart == 1 || quadrantStart == 2)
                            innerPos.x = innerPos.x = innerRadiusX + center.x;
                        else innerPos.x = center.x - innerRadiusX;
                    }
                    else
                        innerPos.x = center.x + innerRadiusX * sin;

                    if (innerRadiusY < 0f)
                    {
                        if (quadrantStart == 1 || quadrantStart == 4)
                            innerPos.y = innerPos.y = center.y - innerRadiusY;
                        else innerPos.y = center.y + innerRadiusY;
                    }
                    else
                        innerPos.y = center.y + innerRadiusY * cos;
                }

                AddVertex(vh, innerPos, segColor, r);
            }

            // The slots are: [0] first far point, [1] first near point, [2] last far point, [3]
            // last near point. With 4 segments starting at vertex 100 they are 100, 101, 108 and
            // 109. Callers bridge corners and build shadow fans from these four slots, so the
            // layout must stay as it is.
            indexes[0] = startVertIndex;
            indexes[1] = startVertIndex + 1;
            indexes[2] = startVertIndex + segments * 2;
            indexes[3] = startVertIndex + segments * 2 + 1;

            // One quad is added per segment, between step i's pair and step i + 1's pair. With 3
            // segments (8 vertices) j takes startVertIndex, +2 and +4.
            for (var j = startVertIndex; j < startVertIndex + segments * 2 - 1; j += 2)
            {
                vh.AddTriangle(j, j + 1, j + 2);
                vh.AddTriangle(j + 1, j + 3, j + 2);
            }

            return indexes;
        } 
        #endregion

        #region Triangulate
        /// <summary>
        /// This function takes a number of vertices that were created and connects them up to
        /// make a box sized to the size of the rect. Each side with a radius corner will be
        /// rounded to the values provided, while the inner box will be drawn as a box, and
        /// if specified the inner rectangle will be removed to create a hole.
        /// </summary>
        /// <param name="vh"></param>
        /// <param name="indexOffset"></param>
        /// <param name="cornerRadiiSegments"></param>
        private void Triangulate(VertexHelper vh, int indexOffset, CornerRadiiSegments cornerRadiiSegments)
        {
            // This equals every corner's count only because ComputeSegments gives all four corners
            // the same value. The block stride below depends on that.
            var maxSegments = Mathf.Max(cornerRadiiSegments.topLeft, cornerRadiiSegments.topRight, cornerRadiiSegments.bottomRight, cornerRadiiSegments.bottomLeft);
            var firstVertIndex = new int[4];
            var innerVertIndex = new int[4];
            var endVertIndex = new int[4];

            for (var i = 0; i < 4; i++)
            {
                // Each corner block holds its circle center plus maxSegments + 1 arc points. With
                // 8 segments the blocks are 10 vertices long: corner i has its center at
                // indexOffset + 10i and its arc at 10i + 1 through 10i + 9. The weave below pairs
                // corner i's center and arc end with corner i + 1's center and arc start, going
                // TL→TR, TR→BR, BR→BL, BL→TL. That fills the straight band along each edge.
                firstVertIndex[i] = indexOffset + i * (maxSegments + 2);
                innerVertIndex[i] = firstVertIndex[i] + 1;
                endVertIndex[i] = innerVertIndex[i] + maxSegments;

                for (var j = 0; j < maxSegments; j++)
                    vh.AddTriangle(firstVertIndex[i], firstVertIndex[i] + 1 + j, firstVertIndex[i] + 2 + j);
            }
            
            // Weave in every vertex to keep Masking working.
            vh.AddTriangle(firstVertIndex[0], endVertIndex[0], innerVertIndex[1]);
            vh.AddTriangle(firstVertIndex[0], innerVertIndex[1], firstVertIndex[1]);

            vh.AddTriangle(firstVertIndex[1], endVertIndex[1], innerVertIndex[2]);
            vh.AddTriangle(firstVertIndex[1], innerVertIndex[2], firstVertIndex[2]);

            vh.AddTriangle(firstVertIndex[2], endVertIndex[2], innerVertIndex[3]);
            vh.AddTriangle(firstVertIndex[2], innerVertIndex[3], firstVertIndex[3]);

            vh.AddTriangle(firstVertIndex[3], endVertIndex[3], innerVertIndex[0]);
            vh.AddTriangle(firstVertIndex[3], innerVertIndex[0], firstVertIndex[0]);

            // Knockout drops only the central quad spanning the four circle centers. The corner
            // fans and edge bands still draw, so the hole is inset from the rect by the corner
            // radii.
            if (!_knockout)
            {
                vh.AddTriangle(firstVertIndex[3], firstVertIndex[0], firstVertIndex[1]);
                vh.AddTriangle(firstVertIndex[1], firstVertIndex[2], firstVertIndex[3]);
            }
        }
        #endregion
    }
}
