/*
 * Draws the control's fill as a width-by-height LineWorks rectangle created at the origin and
 * passes it to the inherited Draw(shape).
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using LineWorks;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.Controls
{
    public class ControlFillRectangle : ControlFill
    {
        public override void Draw()
        {
            LW_Point2DShape rect = LW_Rectangle.Create(new Vector2(0, 0), width, height, 0f, 0f);
            Draw(rect);
        }
    }
}
