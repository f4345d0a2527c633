/*
 * Draws a closed quadrilateral from the first four XML points, then adds a child RawImage placed
 * over the axis-aligned rectangle given by the two rectangle points. Both use one mapping: x is
 * scaled and shifted by half the width, and y is scaled, subtracted from the height and shifted by
 * half the height. The public getters return the rectangle corners and the four distorted points.
 * AdjustPoint carries them through the same mapping into world space, so their results follow the
 * object's current transform.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using LineWorks;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.Controls
{
    public class ControlFillQuadrilateralDistort : ControlFill
    {
        /// <summary>
        /// Created in Start and destroyed in OnDestroy, so it lives exactly as long as this
        /// component.
        /// </summary>
        private Texture2D _correctedTexture;
        /// <summary>
        /// Stays null until Draw builds the child view, and showRect relies on that.
        /// </summary>
        private RawImage _undistortedRawImageComponent;

        protected override void Start()
        {
            _correctedTexture = new Texture2D(2, 2);                      

            base.Start();
        }

        private void OnDestroy()
        {
            Destroy(_correctedTexture);
        }

        public override void Draw()
        {
            LW_Point2DShape shape = LW_Path2D.Create(new LW_Point2D[0], true);
            foreach (XmlNode node in xml.SelectNodes("points/point"))
            {
                // use at most the first 4 points
                if (shape.points.Count < 4)
                    shape.points.Add(new LW_Point2D(new Vector2(node.GetFloat("@x") * scale - width * 0.5f, height - node.GetFloat("@y") * scale - height * 0.5f), default(Vector2), default(Vector2), default(PointType)));
            }
            // Closes the outline by repeating the first XML point, even when more than four points
            // were given.
            shape.points.Add(new LW_Point2D(new Vector2(xml.SelectNodes("points/point")[0].GetFloat("@x") * scale - width * 0.5f, height - xml.SelectNodes("points/point")[0].GetFloat("@y") * scale - height * 0.5f), default(Vector2), default(Vector2), default(PointType)));
            Draw(shape);

            // set up the undistorted view
            GameObject undistortedViewObject = new GameObject("Undistorted View");
            undistortedViewObject.transform.SetParent(gameObject.transform, false);
            RectTransform undistortedViewObjectRectTransform = undistortedViewObject.AddComponent<RectTransform>();
            undistortedViewObjectRectTransform.sizeDelta = Vector2.zero;
            // Each Draw call adds a new child, and this field keeps only the latest one.
            _undistortedRawImageComponent = undistortedViewObject.AddComponent<RawImage>();
            Rect rect = GetRectangle();
            // min and max are the rectangle's smallest and largest XML corners under the same
            // mapping; because y is flipped, min.y ends up above max.y. Example: corners (10,20)
            // and (60,70) with scale 1, width 200 and height 100 give min (-90,30) and max
            // (-40,-20).
            Vector2 min = new Vector2(rect.min.x * scale - width * 0.5f, height - rect.min.y * scale - height * 0.5f);
            Vector2 max = new Vector2(rect.max.x * scale - width * 0.5f, height - rect.max.y * scale - height * 0.5f);

            Vector2 anchor = new Vector2(0, 1);
            Vector2 localScale = new Vector2(1f, 1f);
            // When the second rectangle point lies left of the first, the view pivots on its right
            // edge and is mirrored horizontally; the y test below does the same vertically,
            // pivoting on the bottom edge.
            if (xml.SelectNodes("rectangle/point")[1].GetInt("@x") < xml.SelectNodes("rectangle/point")[0].GetInt("@x"))
            {
                anchor.x = 1;
                localScale.x = -1;
            }
            if (xml.SelectNodes("rectangle/point")[1].GetInt("@y") < xml.SelectNodes("rectangle/point")[0].GetInt("@y"))
            {
                anchor.y = 0;
                localScale.y = -1;
            }

            undistortedViewObjectRectTransform.anchorMin = anchor;
            undistortedViewObjectRectTransform.anchorMax = anchor;
            undistortedViewObjectRectTransform.pivot = anchor;
            undistortedViewObjectRectTransform.localScale = localScale;
            // The height is min.y - max.y because the flip puts min above max; the example above
            // gives a 50 by 50 view placed at (-90,30).
            undistortedViewObjectRectTransform.sizeDelta = new Vector2(max.x - min.x, min.y - max.y);
            undistortedViewObjectRectTransform.localPosition = min;
        }

        /// <summary>
        /// The corner getters read the XML rectangle, where a larger y is lower, and return world
        /// positions through AdjustPoint.
        /// </summary>
        public Vector2 GetBottomLeftAnchor()
        {
            Rect rect = GetRectangle();
            var result = new Vector2(rect.min.x, rect.max.y);
            result = AdjustPoint(result);
            return result;
        }

        public Vector2 GetTopLeftAnchor()
        {
            Rect rect = GetRectangle();
            var result = new Vector2(rect.min.x, rect.min.y);
            result = AdjustPoint(result);
            return result;
        }

        public Vector2 GetTopRightAnchor()
        {
            Rect rect = GetRectangle();
            var result = new Vector2(rect.max.x, rect.min.y);
            result = AdjustPoint(result);
            return result;
        }

        public Vector2 GetBottomRightAnchor()
        {
            Rect rect = GetRectangle();
            var result = new Vector2(rect.max.x, rect.max.y);
            result = AdjustPoint(result);
            return result;
        }

        /// <summary>
        /// Orders the two rectangle points into a Rect with non-negative size, whichever comes
        /// first; (60,70) and (10,20) give x 10, y 20, width 50, height 50.
        /// </summary>
        private Rect GetRectangle()
        {
            XmlNode rectangleNode = xml.SelectNodes("rectangle/point")[0];
            Vector2 p1 = new Vector2(rectangleNode.GetFloat("@x"), rectangleNode.GetFloat("@y"));
            rectangleNode = xml.SelectNodes("rectangle/point")[1];
            Vector2 p2 = new Vector2(rectangleNode.GetFloat("@x"), rectangleNode.GetFloat("@y"));
            float x = Mathf.Min(p1.x, p2.x);
            float y = Mathf.Min(p1.y, p2.y);
            float w = Mathf.Abs(p2.x - p1.x);
            float h = Mathf.Abs(p2.y - p1.y);

            return new Rect(x, y, w, h);
        }

        /// <summary>
        /// With adjustPoint false it returns points/point[0] in raw XML units, otherwise in world
        /// space; the other distorted getters read indices 1, 2 and 3 the same way.
        /// </summary>
        public Vector2 GetTopLeftDistortedAnchor(bool adjustPoint = true)
        {
            Vector2 result = new Vector2(xml.SelectNodes("points/point")[0].GetFloat("@x"), xml.SelectNodes("points/point")[0].GetFloat("@y"));

            if (adjustPoint)
                result = AdjustPoint(result);

            return result;
        }

        public Vector2 GetTopRightDistortedAnchor(bool adjustPoint = true)
        {
            Vector2 result = new Vector2(xml.SelectNodes("points/point")[1].GetFloat("@x"), xml.SelectNodes("points/point")[1].GetFloat("@y"));

            if (adjustPoint)
                result = AdjustPoint(result);

            return result;
        }

        public Vector2 GetBottomRightDistortedAnchor(bool adjustPoint = true)
        {
            Vector2 result = new Vector2(xml.SelectNodes("points/point")[2].GetFloat("@x"), xml.SelectNodes("points/point")[2].GetFloat("@y"));

            if (adjustPoint)
                result = AdjustPoint(result);

            return result;
        }

        public Vector2 GetBottomLeftDistortedAnchor(bool adjustPoint = true)
        {
            Vector2 result = new Vector2(xml.SelectNodes("points/point")[3].GetFloat("@x"), xml.SelectNodes("points/point")[3].GetFloat("@y"));

            if (adjustPoint)
                result = AdjustPoint(result);

            return result;
        }

        /// <summary>
        /// Maps an XML point into the local frame the way Draw does, then into world space; (10,20)
        /// with scale 2, width 200 and height 100 becomes local (-80,10) before TransformPoint.
        /// </summary>
        private Vector2 AdjustPoint(Vector2 value)
        {
            value.x *= scale;
            value.x -= width * 0.5f;
            value.y *= scale;
            value.y = height - value.y;
            value.y -= height * 0.5f;
            value = gameObject.transform.TransformPoint(value);

            return value;
        }

        /// <summary>
        /// Write-only; setting it before Draw has built the view does nothing.
        /// </summary>
        public bool showRect
        {
            set
            {
                if (_undistortedRawImageComponent != null)
                    _undistortedRawImageComponent.gameObject.SetActive(value);
            }
        }
    }
}
