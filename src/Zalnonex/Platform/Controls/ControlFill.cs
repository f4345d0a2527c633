/*
 * Draws a control's fill with LineWorks. The abstract ControlFill holds size, color, type, scale
 * and outline scale, and its protected Draw(shape) replaces the LW_Canvas graphic with one shape
 * styled according to type. Subclasses such as ControlFillEllipse only build the shape and pass it
 * on. Draw runs from Start, so the properties must be set before then, and fillGameObject must be
 * assigned because its setter caches the canvas that is drawn on. ControlFillIcon separately adds
 * a child "Icon" object holding a black raw-image glyph chosen by type, sized by shape and faded
 * by alpha.
 */
using System.Xml;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;

using LineWorks;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Controls {
    public abstract class ControlFill : MonoBehaviour {
        /// <summary>
        /// Base widths in units, which later get multiplied by highlightOutlineScale and divided by
        /// the rect's lossy x scale.
        /// </summary>
        protected const float HIGHLIGHT_BOX_THICKNESS = 2.0f;
        protected const float HIGHLIGHT_BOX_OUTLINE_THICKNESS = 1.0f;

        public const float ZOOM_BORDER_OUTLINE_THICKNESS = 1.0f;

        private XmlNode _xml;
        private RectTransform _rectTransformComponent;
        private float _highlightOutlineScale;
        private GameObject _fillGameObject;
        private LW_Canvas _lwCanvasComponent;
        private float _width;
        private float _height;
        private Color _color;
        private string _type;
        private float _scale = 1.0f;

        public XmlNode xml {
            get { return _xml; }
            set { _xml = value; }
        }

        public RectTransform rectTransformComponent {
            protected get { return _rectTransformComponent; }
            set { _rectTransformComponent = value; }
        }

        public float highlightOutlineScale {
            protected get { return _highlightOutlineScale; }
            set { _highlightOutlineScale = value; }
        }

        /// <summary>
        /// The setter also caches the new object's LW_Canvas, which Draw(shape) uses to clear and
        /// add graphics.
        /// </summary>
        public GameObject fillGameObject {
            protected get { return _fillGameObject; }
            set {
                _fillGameObject = value;
                _lwCanvasComponent = _fillGameObject.GetComponent<LW_Canvas>();
            }
        }

        public float width {
            protected get { return _width; }
            set { _width = value; }
        }

        public float height {
            protected get { return _height; }
            set { _height = value; }
        }

        public Color color {
            protected get { return _color; }
            set { _color = value; }
        }

        public string type {
            protected get { return _type; }
            set { _type = value; }
        }

        public float scale {
            protected get { return _scale; }
            // A value of 0 is stored as float.Epsilon, so scale is never exactly zero.
            set { _scale = value == 0.0f ? float.Epsilon : value; }
        }

        public abstract void Draw();

        protected virtual void Start() {
            Draw();
        }

        protected Color highlightBoxOutlineColor {
            get { return new Color(0.0f , 0.0f , 0.0f); }
        }

        protected Color highlightBoxFillColor {
            get {
                if ( _xml.NodeHasValue("@outline_color") ) {
                    return _xml.GetColor("@outline_color");
                }
                else if ( _xml.NodeHasValue("@color_transform") ) {
                    return _xml.GetColor("@color_transform");
                }
                else {
                    return new Color(1.0f , 1.0f , 0.0f);
                }
            }
        }

        /// <summary>
        /// Kept wider than fillThickness by 2 units times highlightOutlineScale. With the default
        /// zoom border of 3 and a scale of 1, a magnifier gets 5 against a fill of 3, and other
        /// types get 4 against 2.
        /// </summary>
        protected float outlineThickness {
            get {
                if ( type == "magnifier" ) {
                    return (zoomBorderThickness + HIGHLIGHT_BOX_THICKNESS) * highlightOutlineScale;
                }
                else {
                    return HIGHLIGHT_BOX_THICKNESS * 2 * highlightOutlineScale;
                }
            }
        }

        protected float fillThickness {
            get {
                if ( type == "magnifier" ) {
                    return zoomBorderThickness * highlightOutlineScale;
                }
                else {
                    return HIGHLIGHT_BOX_THICKNESS * highlightOutlineScale;
                }
            }
        }

        private float zoomBorderThickness {
            get { return _xml.GetFloat("@zoom_border_thickness" , 3.0f); }
        }

        protected void Draw(LW_Point2DShape shape) {
            // The color's alpha is moved into the fill's opacity.
            void AddMainFill(LW_Point2DShape c , Color fillColor) {
                var opacity = fillColor.a;
                // Explicitly set the main fill to an opacity of 1.0f
                fillColor.a = 1.0f;
                var main_fill = LW_Fill.Create();
                main_fill.color = fillColor;
                main_fill.opacity = opacity;
                main_fill.fillRule = FillRule.None;
                main_fill.uvMode = UvMode.BoundingBox;
                c.styles.Add(main_fill);
            }

            void AddZoomSafeAreaStroke(LW_Point2DShape e , Color fillColor) {
                // Stroke width is the smallest of 5% of width, 5% of height and 40. For example,
                // 400x200 gives min(20,10,40) = 10. Ellipses draw the stroke inward, and other
                // shapes center it on the edge.
                var stroke = LW_Stroke.Create(fillColor , Mathf.Min(new[] {
                    _width * 0.05f ,
                    _height  * 0.05f ,
                    40.0f
                }));
                stroke.color = fillColor;
                stroke.justification = e is LW_Ellipse ? Justification.In : Justification.Center;
                stroke.linejoin = Linejoin.Arc;
                stroke.uvMode = UvMode.BoundingBox;
                e.styles.Add(stroke);
            }

            void AddHighlightOutline(LW_Point2DShape h) {
                // Both widths are divided by the rect's lossy x scale so the outline's drawn
                // thickness does not grow or shrink with the scaling applied to this object.
                var localScaleX = _rectTransformComponent.GetLossyScaleXSafe();

                var outlineColor = highlightBoxOutlineColor;
                var outlineStroke = LW_Stroke.Create(outlineColor , outlineThickness / localScaleX);
                outlineStroke.color = outlineColor;
                outlineStroke.justification = Justification.In;
                outlineStroke.linejoin = Linejoin.Arc;
                outlineStroke.uvMode = UvMode.BoundingBox;
                h.styles.Add(outlineStroke);
                var fillColor = highlightBoxFillColor;
                var fillStroke = LW_Stroke.Create(fillColor , fillThickness / localScaleX);
                fillStroke.color = fillColor;
                fillStroke.justification = Justification.In;
                fillStroke.linejoin = Linejoin.Arc;
                fillStroke.uvMode = UvMode.BoundingBox;
                h.styles.Add(fillStroke);
            }

            // Clears before adding, so each Draw replaces the previous shape and styles rather
            // than stacking on them.
            _lwCanvasComponent.graphic.Clear();
            _lwCanvasComponent.graphic.Add(shape);

            // Highlight and magnifier fills are transparent unless @fill_color has a value.
            var hasHighlight = type == "highlight" ||
                               type == "magnifier";

            if ( hasHighlight ) {
                if ( xml.NodeHasValue("@fill_color") ) {
                    AddMainFill(shape , this.color);
                }
                else {
                    AddMainFill(shape , Color.clear);
                }
            }
            else if ( type == "zoom_safe_area" ) {
                AddMainFill(shape , this.color);
                AddZoomSafeAreaStroke(shape , this.color);
            }
            else {
                AddMainFill(shape , this.color);
            }
            // For highlight and magnifier the outline is on unless @show_outline is false. For
            // every other type it is off unless @show_outline is true.
            if ( (hasHighlight && xml.GetBool("@show_outline" , true)) ||
                 xml.GetBool("@show_outline" , false) ) {
                AddHighlightOutline(shape);
            }
        }
    }

    public class ControlFillEllipse : ControlFill {
        public override void Draw() {
            // Centered on the origin, with radii of half the width and half the height.
            LW_Point2DShape ellipse = LW_Ellipse.Create(Vector2.zero , width * 0.5f , height * 0.5f);
            Draw(ellipse);
        }
    }

    public class ControlFillIcon : MonoBehaviour , IXmlDriven {
        private XmlNode _xml;
        private float _alpha = 1.0f;

        private string _type;

        private GameObject _context;
        public XmlNode xml {
            get { return _xml; }
            set { _xml = value; }
        }

        public float alpha {
            set { _alpha = value; }
        }

        public string type {
            set { _type = value; }
        }

        private void Start() {
            _context = gameObject;

            // A type assigned through the setter before Start takes precedence over the XML @type.
            if ( _type == null ) {
                _type = _xml.GetString("@type");
            }
            Draw();
        }

        private void Draw() {
            // Play and next both draw a right arrow, and stop draws a plain black RawImage. Any
            // other type draws nothing.
            if ( _type == "play" ) {
                var rimgArrow = CreateIcon(_context , _alpha).AddComponent<RawImageArrow>();
                rimgArrow.color = new Color(0.0f , 0.0f , 0.0f);
                rimgArrow.direction = RawImageArrow.ArrowDirection.Right;
            }
            else if ( _type == "pause" ) {
                var rimgPause = CreateIcon(_context , _alpha).AddComponent<RawImagePause>();
                rimgPause.color = new Color(0.0f , 0.0f , 0.0f);
            }
            else if ( _type == "stop" ) {
                var rimg = CreateIcon(_context , _alpha).AddComponent<RawImage>();
                rimg.color = new Color(0.0f , 0.0f , 0.0f);
            }
            else if ( _type == "next" ) {
                var rimgArrow = CreateIcon(_context , _alpha).AddComponent<RawImageArrow>();
                rimgArrow.color = new Color(0.0f , 0.0f , 0.0f);
                rimgArrow.direction = RawImageArrow.ArrowDirection.Right;
            }
            else if ( _type == "previous" ) {
                var rimgArrow = CreateIcon(_context , _alpha).AddComponent<RawImageArrow>();
                rimgArrow.color = new Color(0.0f , 0.0f , 0.0f);
                rimgArrow.direction = RawImageArrow.ArrowDirection.Left;
            }
        }

        private GameObject CreateIcon(GameObject context , float alpha) {
            var icon = new GameObject("Icon");
            icon.transform.SetParent(context.transform , false);
            var iconRect = icon.AddComponent<RectTransform>();
            var shape = _xml.GetString("@shape");
            // Button shapes get anchors from 0.34 to 0.66, which is 32% of the parent per side.
            // Other shapes get 0.25 to 0.75, which is half.
            if ( shape == "buttonCircle" ||
                 shape == "buttonSquare" ) {
                iconRect.anchorMin = new Vector2(0.34f , 0.34f);
                iconRect.anchorMax = new Vector2(0.66f , 0.66f);
            }
            else {
                iconRect.anchorMin = new Vector2(0.25f , 0.25f);
                iconRect.anchorMax = new Vector2(0.75f , 0.75f);
            }
            iconRect.pivot = new Vector2(0.5f , 0.5f);
            // A zero sizeDelta makes the icon fill its anchor box exactly.
            iconRect.sizeDelta = new Vector2(0 , 0);
            // The CanvasGroup's alpha fades the icon and everything under it.
            var group = icon.AddComponent<CanvasGroup>();
            group.alpha = alpha;
            return icon;
        }

        GameObject IXmlDriven.gameObject => gameObject;
    }
}
