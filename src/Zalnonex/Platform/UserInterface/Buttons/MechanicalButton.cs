/*
 * Draws a vector push button in four states from XML settings, with no image files. Start picks a
 * shape and colour, sizes a centred RectTransform, and builds each state with MakeButtonState. It
 * then dispatches the initialized event at once, because nothing loads asynchronously.
 * MakeButtonState tints the colour for the state and stacks LineWorks shapes on a canvas: a dark
 * base, a light gradient rim, a black inset, and a two-gradient face. The face is smaller in the
 * pressed state. _shape is read inside MakeButtonState, so Start sets it before any state is
 * built.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Helpers;
using Zalnonex.Platform.Events;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Layout;
using LineWorks;

using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.FileLoaders.Data;
using Zalnonex.Platform.Initializers;

namespace Zalnonex.Platform.UserInterface.Buttons
{
	[RequireComponent(typeof(RectTransform))]
	public class MechanicalButton  : ButtonBase
	{
		#region Fields
		
		private float _width;
		private float _height;
		/// <summary>
		/// Chosen once in Start and read by every MakeButtonState call to choose between ellipses
		/// and rectangles.
		/// </summary>
		private Shape _shape;
		private Color _color;
		private enum Shape
		{
			circle,
			square
		}
		
		#endregion
		
		#region Hooks
		
		protected override void Start()
		{
			base.Start();

			// Removes the lowercase "button" before lowercasing the rest. For example,
			// "circlebutton" and "circle" select a circle, while "CircleButton" becomes
			// "circlebutton" and falls through to square.
			if (xml.GetString("shape").Replace("button", "").ToLower() == "circle")
			{
				_shape = Shape.circle;
			}
			else
			{
				_shape = Shape.square;
			}

			// An explicit @color_transform attribute wins over the type presets. An unrecognised
			// type gets the 0xCCCCCC preset.
			if (xml.NodeExists("@color_transform"))
			{
				_color = xml.GetString("@color_transform").ToColor();
			}
			else if (xml.GetString("type") == "play")
			{
				_color = "0x00FF00".ToColor();
			}
			else if (xml.GetString("type") == "pause")
			{
				_color = "0xFFFF00".ToColor();
			}
			else if (xml.GetString("type") == "stop")
			{
				_color = "0xFF0000".ToColor();
			}
			else
			{
				_color = "0xCCCCCC".ToColor();
			}

			// These sizes drive both the root RectTransform and every layer drawn in
			// MakeButtonState.
			_width = xml.GetFloat("width");
			_height = xml.GetFloat("height");

			var rectTransform = gameObject.GetComponent<RectTransform>();
			rectTransform.anchorMin = new Vector3(0.5f, 0.5f);
			rectTransform.anchorMax = new Vector3(0.5f, 0.5f);
			rectTransform.pivot = new Vector3(0.5f, 0.5f);
			rectTransform.sizeDelta = new Vector3(_width, _height);

			// Each state is a separate GameObject drawn with the same shape, size and base colour;
			// only the tint and the face size differ.
			defaultState = MakeButtonState(_width, _height, _color, ButtonState.Default);
			hoveredState = MakeButtonState(_width, _height, _color, ButtonState.Hovered);
			pressedState = MakeButtonState(_width, _height, _color, ButtonState.Pressed);
			disabledState = MakeButtonState(_width, _height, _color, ButtonState.Disabled);
			
			// Tooltip
			this.tooltipText = "";
			
			// Accessibility.
			gameObject.AddAccessible(IAccessible.ObjectType.ButtonMechanical, xml, null, null,
				tooltipText != "" ? tooltipText : null);

			DispatchInitializedEvent();
		}
		
		private GameObject MakeState(Color color)
		{
			var stateParentGameObject = new GameObject();
			stateParentGameObject.AddComponent<RawImage>().color = new Color(0.8f, 0, 0);
			stateParentGameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(40, 40);
			return stateParentGameObject;
		}

		/// <summary>
		/// Width and height are local copies here, so the shrinking further down changes only the
		/// face layers and the preferred size, not the caller's values.
		/// </summary>
		private GameObject MakeButtonState(float width, float height, Color color, ButtonState state)
		{
			var stateParentGameObject = new GameObject();
			var rectTransform = stateParentGameObject.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector3(0.5f, 0.5f);
			rectTransform.anchorMax = new Vector3(0.5f, 0.5f);
			rectTransform.pivot = new Vector3(0.5f, 0.5f);
			rectTransform.sizeDelta = new Vector3(width, height);

			var buttonColor = color;

			// Change button color based on state
			switch (state)
			{
				// Pressed darkens the colour by 34 through AdjustBrightness. Disabled desaturates
				// it, then blends it halfway with white. Default and Hovered keep the base colour
				// unchanged.
				case ButtonState.Pressed:
					buttonColor = buttonColor.AdjustBrightness(-34);
					break;
				case ButtonState.Disabled:
					buttonColor = buttonColor.Desaturate();
					buttonColor = buttonColor.Blend("0xFFFFFF", 0.5f);
					break;
				default:
					break;
			}

			// Adds the CanvasRenderer before LW_Canvas.Create attaches the LineWorks canvas to
			// this object.
			stateParentGameObject.AddComponent<CanvasRenderer>();
			var lw = LW_Canvas.Create(stateParentGameObject, "LineWorksCanvasButton");
			lw.antiAliasingMode = AntiAliasingMode.Normal;
			lw.blendMode = BlendMode.None;
			lw.featureMode = FeatureMode.Advanced;
			lw.joinsAndCapsMode = JoinsAndCapsMode.Normal;
			lw.segmentation = 20;
			lw.strokeDrawMode = StrokeDrawMode.Centered;
			// The view box spans exactly width by height, so shape sizes below are given in the
			// same units as the RectTransform size.
			lw.viewBox = new Rect(0, 0, width, height);
			lw.useAccurateRaycasting = true;

			// Calculates scale multiplier for drawing.
			// This allows for variable sizes of the button and preserves a similar look
			var scaleMultiplier = height / 80;

			// Draws a black inner ring around the button.
			var borderWidth = 0.5f * scaleMultiplier;

			// Draws a black flattop ring around the top of the button.
			var capHeight = 2f * scaleMultiplier;

			// Draws an off black base for negative space.
			if (_shape == Shape.circle)
			{
				// The base layer fills the full size: an ellipse with radii of half the width and
				// height, or a full rectangle. The circle base is 0x000000 and the square base is
				// 0x282828. Layers are added in order, and each later layer is added on top.
				var baseFill = LW_Fill.Create("0x000000".ToColor());
				baseFill.fillRule = FillRule.NonZero;

				var baseEllipse = LW_Ellipse.Create(new Vector2(0.0f, 0.0f), width * 0.5f, height * 0.5f);
				baseEllipse.styles.Add(baseFill);

				lw.graphic.Add(baseEllipse);
			}
			else
			{
				var baseFill = LW_Fill.Create("0x282828".ToColor());
				baseFill.fillRule = FillRule.NonZero;

				var baseRectangle = LW_Rectangle.Create(new Vector2(0.0f, 0.0f), width, height);
				baseRectangle.styles.Add(baseFill);

				lw.graphic.Add(baseRectangle);
			}

			// Draws background for the button.

			if (_shape == Shape.circle)
			{
				// The rim is inset by two border widths. For a height of 80, scaleMultiplier is 1
				// and borderWidth is 0.5, so an 80×80 circle gets rim radii of 40 − 1 = 39.
				var topFill = LW_Fill.Create("0xAAAAAA".ToColor());
				topFill.fillRule = FillRule.NonZero;
				var topFillColors = new List<LW_ColorStop>();
				topFillColors.Add(new LW_ColorStop("0xFFFFFF".ToColor(), 0.0f));
				topFillColors.Add(new LW_ColorStop("0xAAAAAA".ToColor(), 1.0f));
				topFill.paintMode = PaintMode.LinearGradient;
				topFill.gradientColors = topFillColors;
				topFill.gradientStart = new Vector2(0, 1);
				topFill.gradientEnd = new Vector2(0, 0);

				var topEllipse = LW_Ellipse.Create(new Vector2(0.0f, 0.0f), width * 0.5f - borderWidth * 2, height * 0.5f - borderWidth * 2);
				topEllipse.styles.Add(topFill);

				lw.graphic.Add(topEllipse);
			}
			else
			{
				var topFill = LW_Fill.Create("0xAAAAAA".ToColor());
				topFill.fillRule = FillRule.NonZero;
				var topFillColors = new List<LW_ColorStop>();
				topFillColors.Add(new LW_ColorStop("0xFFFFFF".ToColor(), 0.0f));
				topFillColors.Add(new LW_ColorStop("0xAAAAAA".ToColor(), 1.0f));
				topFill.paintMode = PaintMode.LinearGradient;
				topFill.gradientColors = topFillColors;
				topFill.gradientStart = new Vector2(0, 1);
				topFill.gradientEnd = new Vector2(0, 0);

				// For the square shape, the rim is a rectangle inset by two border widths on each
				// dimension.
				var topEllipse = LW_Rectangle.Create(new Vector2(0.0f, 0.0f), width - borderWidth * 2, height - borderWidth * 2);
				topEllipse.styles.Add(topFill);

				lw.graphic.Add(topEllipse);
			}

			// Draws the button background.
			if (_shape == Shape.circle)
			{
				// The black inset removes another two cap heights. For the 80×80 circle, that
				// gives radii of 40 − 1 − 4 = 35.
				var shrinkFill = LW_Fill.Create("0x000000".ToColor());
				shrinkFill.fillRule = FillRule.NonZero;

				var shrinkEllipse = LW_Ellipse.Create(new Vector2(0.0f, 0.0f), width * 0.5f - borderWidth * 2 - capHeight * 2,
					height * 0.5f - borderWidth * 2 - capHeight * 2);
				shrinkEllipse.styles.Add(shrinkFill);

				lw.graphic.Add(shrinkEllipse);
			}
			else
			{
				var shrinkFill = LW_Fill.Create("0x000000".ToColor());
				shrinkFill.fillRule = FillRule.NonZero;

				var shrinkRectangle = LW_Rectangle.Create(new Vector2(0.0f, 0.0f), width - borderWidth * 2 - capHeight * 2,
					height - borderWidth * 2 - capHeight * 2);
				shrinkRectangle.styles.Add(shrinkFill);

				lw.graphic.Add(shrinkRectangle);
			}

			// Recalculates button dimensions A parent button will be 4 
			// bigger than its child(pressed state smaller) This is why the 
			// pressed button has a special state compared to other previous 
			// stated such as default.
			width -= borderWidth * 2 + capHeight * 2 + 4;
			// The face size is reduced by 2·borderWidth + 2·capHeight + 4. At 80×80 that is 1 + 4
			// + 4 = 9, leaving 71.
			height -= borderWidth * 2 + capHeight * 2 + 4;

			switch (state)
			{
				// Pressed shrinks the face by another 4·scaleMultiplier, for example from 71 to 67
				// at height 80, so the pressed face looks pushed in.
				case ButtonState.Pressed:
					width -= 4 * scaleMultiplier;
					height -= 4 * scaleMultiplier;
					break;
			}


			// Draws down pushable gradient button
			if (_shape == Shape.circle)
			{
				// Left Top
				var buttonTop = buttonColor.AdjustBrightness(-136);

				// The face colour runs from the button colour darkened by 136 to the button
				// colour. A second layer, two units smaller in radius and with the gradient
				// reversed, sits on top and leaves a thin outer band.
				var topFill = LW_Fill.Create(buttonColor);
				topFill.fillRule = FillRule.NonZero;
				var topFillColors = new List<LW_ColorStop>();
				topFillColors.Add(new LW_ColorStop(buttonTop, 0.0f));
				topFillColors.Add(new LW_ColorStop(buttonColor, 1.0f));
				topFill.paintMode = PaintMode.LinearGradient;
				topFill.gradientColors = topFillColors;
				topFill.gradientStart = new Vector2(0, 0);
				topFill.gradientEnd = new Vector2(0, 1);

				var topEllipse = LW_Ellipse.Create(new Vector2(0.0f, 0.0f), width * 0.5f, height * 0.5f);
				topEllipse.styles.Add(topFill);

				lw.graphic.Add(topEllipse);

				// Right Bottom
				var botFill = LW_Fill.Create(buttonColor);
				botFill.fillRule = FillRule.NonZero;
				var botFillColors = new List<LW_ColorStop>();
				botFillColors.Add(new LW_ColorStop(buttonColor, 0.0f));
				botFillColors.Add(new LW_ColorStop(buttonTop, 1.0f));
				botFill.paintMode = PaintMode.LinearGradient;
				botFill.gradientColors = botFillColors;
				botFill.gradientStart = new Vector2(0, 0);
				botFill.gradientEnd = new Vector2(0, 1);

				var botEllipse = LW_Ellipse.Create(new Vector2(0.0f, 0.0f), width * 0.5f - 2, height * 0.5f - 2);
				botEllipse.styles.Add(botFill);

				lw.graphic.Add(botEllipse);
			}
			else
			{
				// Left Top
				var buttonTop = buttonColor.AdjustBrightness(-136);

				var topFill = LW_Fill.Create(buttonColor);
				topFill.fillRule = FillRule.NonZero;
				var topFillColors = new List<LW_ColorStop>();
				topFillColors.Add(new LW_ColorStop(buttonTop, 0.0f));
				topFillColors.Add(new LW_ColorStop(buttonColor, 1.0f));
				topFill.paintMode = PaintMode.LinearGradient;
				topFill.gradientColors = topFillColors;
				topFill.gradientStart = new Vector2(0, 0);
				topFill.gradientEnd = new Vector2(0, 1);

				var topRectangle = LW_Rectangle.Create(new Vector2(0.0f, 0.0f), width, height);
				topRectangle.styles.Add(topFill);

				lw.graphic.Add(topRectangle);

				// Right Bottom
				var botFill = LW_Fill.Create(buttonColor);
				botFill.fillRule = FillRule.NonZero;
				var botFillColors = new List<LW_ColorStop>();
				botFillColors.Add(new LW_ColorStop(buttonColor, 0.0f));
				botFillColors.Add(new LW_ColorStop(buttonTop, 1.0f));
				botFill.paintMode = PaintMode.LinearGradient;
				botFill.gradientColors = botFillColors;
				botFill.gradientStart = new Vector2(0, 0);
				botFill.gradientEnd = new Vector2(0, 1);

				// For the square shape, the top-layer rectangle is 4 units shorter than the face
				// rectangle under it.
				var botRectangle = LW_Rectangle.Create(new Vector2(0.0f, 0.0f), width, height - 4);
				botRectangle.styles.Add(botFill);

				lw.graphic.Add(botRectangle);
			}

			// The preferred size is set to the reduced face size, not the full outer size. For
			// example, 71×71 for an unpressed 80×80 button and 67×67 when pressed. Start builds
			// Disabled last.
			SetPreferredSize(width, height);

			return stateParentGameObject;
		}
		#endregion
	}
}
