/*
 * Builds a closed outline from every points/point node and passes it to the inherited Draw(shape).
 * x becomes x*scale - width/2 and y becomes height - y*scale - height/2, so with width 100, height
 * 50 and scale 1 the point (0,0) maps to (-50,25).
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
    public class ControlFillPolygon : ControlFill
    {
        public override void Draw()
        {
            LW_Point2DShape shape = LW_Path2D.Create(new LW_Point2D[0], true);
            foreach (XmlNode node in xml.SelectNodes("points/point"))
                shape.points.Add(new LW_Point2D(new Vector2(node.GetFloat("@x") * scale - width * 0.5f, height - node.GetFloat("@y") * scale - height * 0.5f), default(Vector2), default(Vector2), default(PointType)));
            // Repeats the first point to close the outline.
            shape.points.Add(new LW_Point2D(new Vector2(xml.SelectNodes("points/point")[0].GetFloat("@x") * scale - width * 0.5f, height - xml.SelectNodes("points/point")[0].GetFloat("@y") * scale - height * 0.5f), default(Vector2), default(Vector2), default(PointType)));
            Draw(shape);
        }
    }
}
