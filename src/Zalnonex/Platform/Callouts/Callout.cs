/*
 * Builds a scripted on-screen text label from an XML node, with optional background and arrow
 * child objects, and keeps them positioned and drawn. Whoever creates it must assign the theme
 * nodes, xml and calloutContainer before Unity calls Start. Start creates the text field,
 * background and arrow, then hooks the text field's layout event. Layout changes set a dirty flag,
 * and LateUpdate then redraws the background, arrow and distortion once per frame. SetFrame
 * applies script commands for a given frame and interpolates the Lerp commands, while visible and
 * alpha together decide the CanvasGroup opacity.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using UnityEngine;

namespace Zalnonex.Platform.Callouts
{
	/// <summary>
	/// Implements theming, XML-driven, branch-highlight and scripting interfaces;
	/// IXmlDriven.gameObject is implemented explicitly at the bottom of the class.
	/// </summary>
	public class Callout : MonoBehaviour, IThemed, IXmlDriven, IBranchingHighlight, IScriptable
	{
		public const int DEFAULT_FONT_SIZE = 12;

		private System.Xml.XmlNode _fullThemeXml;
		private System.Xml.XmlNode _localThemeXml;
		private System.Xml.XmlNode _xml;

		private CalloutContainer _calloutContainer;
		private ControlFillQuadrilateralDistort _controlFillQuadrilateralDistort;
		private RectTransform _rectTransformComponent;
		private CanvasGroup _canvasGroupComponent;
		/// <summary>
		/// These values are derived from the XML by SetDerivedValuesFromXml, which runs every time
		/// xml is assigned.
		/// </summary>
		private float _padding;
		private bool _scalable;
		private bool _fitToText;
		private bool _fixedWidth;
		private bool _fixedHeight;
		private string _type;
		private bool _allowFitToText;
		private bool _hasVisibleBackground;
		/// <summary>
		/// Script overrides for label text and colour; null means use the XML value. They are kept
		/// so ConfigureTextFieldBaseComponentFromXml reapplies the override instead of the XML
		/// value.
		/// </summary>
		private string _modifiedLabelValue;
		private string _modifiedLabelTextColor;
		private CalloutBackground _calloutBackgroundComponent;
		private CalloutArrow _calloutArrowComponent;
		private TextFieldBase _textFieldBaseComponent;
		private TextField.Distort _distortComponent;
		/// <summary>
		/// Combined with _visible in SetEffectiveVisiblity; a hidden callout keeps its alpha, so
		/// showing it again restores that alpha.
		/// </summary>
		private float _alpha = 1.0f;
		private bool _visible = true;
		private float _x;
		private float _y;
		/// <summary>
		/// Set by layout events and SetDirty, cleared in LateUpdate, so several changes in one
		/// frame cost one redraw.
		/// </summary>
		private bool _isDirty;

		public System.Xml.XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }
		public System.Xml.XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }

		/// <summary>
		/// Assigning recomputes only the derived flags; position and text field settings are
		/// applied in Start, not here.
		/// </summary>
		public System.Xml.XmlNode xml
		{
			set
			{
				_xml = value;
				SetDerivedValuesFromXml();
			}
			get
			{
				return _xml;
			}
		}

		public CalloutContainer calloutContainer { set { _calloutContainer = value; } }

		/// <summary>
		/// Can be set before or after Start: the helper does nothing until the text field exists,
		/// and Start calls it again, so either order attaches the distortion.
		/// </summary>
		public ControlFillQuadrilateralDistort controlFillQuadrilateralDistort
		{
			set
			{
				_controlFillQuadrilateralDistort = value;
				SetControlFillQuadrilateralDistortComponent();
			}
			get
			{
				return _controlFillQuadrilateralDistort;
			}
		}

		/// <summary>
		/// All four must be assigned before Start; localThemeXml is also dereferenced there to pass
		/// its arrow node on.
		/// </summary>
		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_xml != null, "_xml is not null");
			Contract.Requires(_calloutContainer != null, "_calloutContainer is not null");
		}

		/// <summary>
		/// The centred anchors and pivot with zero size make child offsets relative to the
		/// callout's centre. The CanvasGroup keeps the callout out of raycasts and input, and its
		/// alpha is the value SetEffectiveVisiblity writes.
		/// </summary>
		private void Awake()
		{
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			_rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.sizeDelta = new Vector2(0.0f, 0.0f);

			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
			_canvasGroupComponent.blocksRaycasts = false;
			_canvasGroupComponent.interactable = false;
		}

		/// <summary>
		/// Position and visibility rely on the RectTransform and CanvasGroup from Awake. The text
		/// field is created before the arrow because the arrow is given a reference to it.
		/// </summary>
		private void Start()
		{
			VerifyDependencies();

			gameObject.SetName(_xml.GetString("variable"));

			_x = _xml.GetFloat("@textX");
			_y = _xml.GetFloat("@textY");
			SetPosition();

			SetEffectiveVisiblity();

			// Applies the branch unhover action so a branch-bound callout starts in its unhovered
			// state.
			UnhighlightAllBranches();

			var textFieldBaseGameObject = new GameObject();
			_textFieldBaseComponent = textFieldBaseGameObject.AddComponent<TextFieldBase>();
			textFieldBaseGameObject.transform.SetParent(gameObject.transform, false);
			ConfigureTextFieldBaseComponentFromXml();

			var calloutBackgroundGameObject = new GameObject();
			calloutBackgroundGameObject.transform.SetParent(gameObject.transform, false);
			// Unity UI draws earlier siblings behind later ones, so the background sits behind the
			// text.
			calloutBackgroundGameObject.transform.SetAsFirstSibling();

			_calloutBackgroundComponent = calloutBackgroundGameObject.AddComponent<CalloutBackground>();
			_calloutBackgroundComponent.fullThemeXml = fullThemeXml;
			// The background and the arrow both receive the "arrow" child of the local theme.
			_calloutBackgroundComponent.localThemeXml = localThemeXml.SelectSingleNode("arrow");
			_calloutBackgroundComponent.xml = _xml;

			if (hasCalloutArrow || hasTypeWithDrawnBackground)
			{
				var calloutArrowGameObject = new GameObject();
				calloutArrowGameObject.transform.SetParent(gameObject.transform, false);
				// Moved to first sibling after the background, so the arrow ends up behind the
				// background as well.
				calloutArrowGameObject.transform.SetAsFirstSibling();

				_calloutArrowComponent = calloutArrowGameObject.AddComponent<CalloutArrow>();
				_calloutArrowComponent.fullThemeXml = fullThemeXml;
				_calloutArrowComponent.localThemeXml = localThemeXml.SelectSingleNode("arrow");
				_calloutArrowComponent.xml = _xml;
				_calloutArrowComponent.textFieldBaseComponent = _textFieldBaseComponent;
			}

			// Subscribed only after the children exist, because Redraw reaches into them.
			_textFieldBaseComponent.OnLayoutDirty += OnLayoutDirty;

			SetControlFillQuadrilateralDistortComponent();

			// Frame 1 resets text, colour, visibility and position to the XML values, then applies
			// any frame-1 commands.
			if (hasScript) SetFrame(1);
		}

		private void LateUpdate()
		{
			if (_isDirty)
			{
				_isDirty = false;
				Redraw();
			}
		}

		/// <summary>
		/// Distortion follows text changes at once, while the background and arrow wait for
		/// LateUpdate.
		/// </summary>
		private void OnLayoutDirty(TextFieldBase target)
		{
			_isDirty = true;

			if (_distortComponent != null) _distortComponent.Redraw();
		}

		public void SetDirty()
		{
			_isDirty = true;
		}

		/// <summary>
		/// inverseScale undoes the container's scale; a scale of 2 gives 0.5.
		/// </summary>
		private void Redraw()
		{
			var inverseScale = 1.0f / _calloutContainer.scale;

			var backgroundSize = GetBackgroundSize();

			if (_calloutBackgroundComponent != null)
				_calloutBackgroundComponent.Redraw(inverseScale, backgroundSize);

			// With zero padding the background's local position is left unchanged. Otherwise it
			// shifts by the padding toward the text's aligned side: left-aligned with padding 4
			// and unscale factor 1 gives (-4, 0), while centre, justified and middle give no shift
			// on that axis.
			if (_padding > 0) {
				var paddingScaled = (_scalable) ? _padding : _padding * unscaleFactor;

				var textOffset = Vector2.zero;
				switch (_textFieldBaseComponent.align)
				{
					case TextFieldAlign.Left: textOffset.x -= paddingScaled; break;
					case TextFieldAlign.Right: textOffset.x += paddingScaled; break;
					case TextFieldAlign.Center: break;
					case TextFieldAlign.Justified: break;
				}
				switch (_textFieldBaseComponent.valign)
				{
					case TextFieldVerticalAlign.Bottom: textOffset.y -= paddingScaled; break;
					case TextFieldVerticalAlign.Top: textOffset.y += paddingScaled; break;
				}

				_calloutBackgroundComponent.rectTransform.localPosition = textOffset;
			}

			// The arrow is redrawn after the background, using the same size plus the background
			// centre.
			if (_calloutArrowComponent != null) {
				var backgroundCenter = GetBackgroundCenter();
				_calloutArrowComponent.Redraw(inverseScale, backgroundSize, backgroundCenter);
			}

			if (_distortComponent != null) _distortComponent.Redraw();
		}

		/// <summary>
		/// Re-reads every XML-derived value and reapplies position, visibility and text settings;
		/// the background and arrow objects are not recreated.
		/// </summary>
		private void UpdateFromXmlProperties()
		{
			SetDerivedValuesFromXml();

			_x = _xml.GetFloat("@textX");
			_y = _xml.GetFloat("@textY");
			SetPosition();

			SetEffectiveVisiblity();

			ConfigureTextFieldBaseComponentFromXml();
		}

		private void SetDerivedValuesFromXml()
		{
			_padding = _xml.GetFloat("@padding");
			_scalable = (_xml.GetBool("@scalable"));
			_fitToText = (_xml.GetBool("@fit_to_text"));
			_fixedWidth = _xml.NodeHasValue("@width");
			_fixedHeight = _xml.NodeHasValue("@height");
			_type = _xml.GetString("@type");

			// A "flow" callout never fits its background to the text, even if @fit_to_text is set.
			_allowFitToText = _type != "flow";

			var hasTypeWithPresetBackgroundColors = (_type == "pow" || _type == "speech" || _type == "tag" || _type == "thought" || _type == "flow");
			// A colour with zero alpha counts as not set.
			var hasSetBackgroundColor = _xml.NodeHasValue("@background") && _xml.GetColor("@background").a > 0.0f;
			var hasSetBorderColor = _xml.NodeHasValue("@border") && _xml.GetColor("@border").a > 0.0f;
			var hasSetBackgroundShadow = _xml.GetBool("@show_background_shadow");

			_hasVisibleBackground = (hasTypeWithPresetBackgroundColors || hasSetBackgroundColor || hasSetBorderColor || hasSetBackgroundShadow);
		}

		/// <summary>
		/// Passing null for either argument restores the XML value for that property.
		/// </summary>
		public void ModifyCallout(string labelValue = null, string labelTextColor = null)
		{
			ModifyCalloutText(labelValue);
			ModifyCalloutColor(labelTextColor);
		}

		private void ModifyCalloutText(string labelValue)
		{
			_modifiedLabelValue = labelValue;
			if (_modifiedLabelValue != null) {
				text = _modifiedLabelValue;
				return;
			}

			// No value passed?  Use the initial value from XML
			_textFieldBaseComponent.text = _xml.GetString("value").CleanUp();
		}

		private void ModifyCalloutColor(string labelTextColor)
		{
			_modifiedLabelTextColor = labelTextColor;
			if (_modifiedLabelTextColor != null) {
				textColor = _modifiedLabelTextColor.ToColor();
				return;
			}

			// No color passed?  Use the initial color from XML
			_textFieldBaseComponent.color = _xml.GetString("@color", "0x282828").ToColor();
		}

		private void ConfigureTextFieldBaseComponentFromXml()
		{
			switch (_xml.GetString("@halign"))
			{
				case "left": _textFieldBaseComponent.align = TextFieldAlign.Left; break;
				case "right": _textFieldBaseComponent.align = TextFieldAlign.Right; break;
				case "center": _textFieldBaseComponent.align = TextFieldAlign.Center; break;
				default: _textFieldBaseComponent.align = TextFieldAlign.Center; break;
			}

			switch (_xml.GetString("@valign"))
			{
				case "bottom": _textFieldBaseComponent.valign = TextFieldVerticalAlign.Bottom; break;
				case "center": _textFieldBaseComponent.valign = TextFieldVerticalAlign.Middle; break;
				case "top": _textFieldBaseComponent.valign = TextFieldVerticalAlign.Top; break;
				default: _textFieldBaseComponent.valign = TextFieldVerticalAlign.Middle; break;
			}

			if (_modifiedLabelTextColor != null) _textFieldBaseComponent.color = _modifiedLabelTextColor.ToColor();
			else _textFieldBaseComponent.color = _xml.GetString("@color", "0x282828").ToColor();

			// Scalable callouts use half the font size, so @size 20 becomes 10.
			if (_xml.GetBool("@scalable")) _textFieldBaseComponent.fontSize = _xml.GetInt("@size", DEFAULT_FONT_SIZE) * 0.50f;
			else _textFieldBaseComponent.fontSize = _xml.GetInt("@size", DEFAULT_FONT_SIZE);

			switch (_xml.GetString("@style"))
			{
				case "regular": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.Normal; break;
				case "bold": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.Bold; break;
				case "italic": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.Italic; break;
				case "underline": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.Underline; break;
				case "bold italic": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.BoldItalic; break;
				case "bold underline": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.BoldUnderline; break;
				case "italic underline": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.ItalicUnderline; break;
				case "bold italic underline": _textFieldBaseComponent.fontStyle = TextFieldFontStyle.BoldItalicUnderline; break;
				default: _textFieldBaseComponent.fontStyle = TextFieldFontStyle.Bold; break;
			}

			_textFieldBaseComponent.rotation = _xml.GetFloat("@rotation", 0f);

			if (_modifiedLabelValue != null) _textFieldBaseComponent.text = _modifiedLabelValue.CleanUp();
			else _textFieldBaseComponent.text = _xml.GetString("value").CleanUp();

			_textFieldBaseComponent.constantSize = !_xml.GetBool("@scalable");
			// Text wraps only when a width is fixed, and autosizes only when both width and height
			// are fixed.
			_textFieldBaseComponent.multiline = _fixedWidth;

			_textFieldBaseComponent.width = _xml.GetFloat("@width");
			_textFieldBaseComponent.height = _xml.GetFloat("@height");

			_textFieldBaseComponent.fontAutosize = ((_fixedWidth) && (_fixedHeight));
		}

		/// <summary>
		/// These checks are delegated to XML helper extensions on the callout node.
		/// </summary>
		public bool hasCalloutArrow { get { return _xml.NodeHasCalloutArrow(); } }
		public bool hasCalloutText { get { return _xml.NodeHasCalloutText(); } }
		public bool hasTypeWithDrawnBackground { get { return _xml.NodeHasCalloutArrowWithDrawnBackground(); } }

		/// <summary>
		/// Starts from the text rect's centre and moves half the background size opposite the
		/// alignment. For left-aligned text centred at 0 with background width 100, the centre
		/// becomes 50.
		/// </summary>
		private Vector2 GetBackgroundCenter()
		{
			var center = new Vector2(0, 0);
			var size = GetBackgroundSize();

			center.x = _textFieldBaseComponent.rectTransform.rect.center.x;
			switch (_textFieldBaseComponent.align)
			{
				case TextFieldAlign.Left: center.x += (size.x * 0.5f); break;
				case TextFieldAlign.Center: break;
				case TextFieldAlign.Right: center.x -= (size.x * 0.5f); break;
				case TextFieldAlign.Justified: break;
			}

			center.y = _textFieldBaseComponent.rectTransform.rect.center.y;
			switch (_textFieldBaseComponent.valign)
			{
				case TextFieldVerticalAlign.Bottom: center.y += (size.y * 0.5f); break;
				case TextFieldVerticalAlign.Middle: break;
				case TextFieldVerticalAlign.Top: center.y -= (size.y * 0.5f); break;
			}

			return center;
		}

		private Vector2 GetBackgroundSize()
		{
			var size = new Vector2(0, 0);

			var paddingScaled = (_scalable) ? _padding : _padding * unscaleFactor;

			if (_fitToText && _allowFitToText)
			{
				size.x = _textFieldBaseComponent.textWidth + paddingScaled * 2f;
				size.y = _textFieldBaseComponent.textHeight + paddingScaled * 2f;
				return size;
			} else {
				if (_fixedWidth && _hasVisibleBackground)
					size.x = ((_scalable) ? _xml.GetFloat("@width") : _xml.GetFloat("@width") * unscaleFactor) + paddingScaled * 2f;
				else
					size.x = _textFieldBaseComponent.textWidth + paddingScaled * 2f;

				if (_fixedHeight && _hasVisibleBackground)
					size.y = ((_scalable) ? _xml.GetFloat("@height") : _xml.GetFloat("@height") * unscaleFactor) + paddingScaled * 2f;
				else
					size.y = _textFieldBaseComponent.textHeight + paddingScaled * 2f;
				return size;
			}
		}

		/// <summary>
		/// Read from the parent transform, so the callout must be parented before any size or
		/// redraw is computed.
		/// </summary>
		private float unscaleFactor { get { return _rectTransformComponent.parent.UnscaleFactor(); } }

		public string text
		{
			get
			{
				return _textFieldBaseComponent.text;
			}
			set
			{
				// CleanUp runs on every assigned value, so the getter returns the cleaned text.
				_textFieldBaseComponent.text = value.CleanUp();
			}
		}

		public Color textColor
		{
			get
			{
				return _textFieldBaseComponent.color;
			}
			set
			{
				_textFieldBaseComponent.color = value;
			}
		}

		public void HighlightBranch(int branchNumber, bool respondingToControl)
		{
			if (PlatformSettings.disableLabelsScripts) return;
			if (PlatformSettings.renderAllBranchesAsTextOnly) return;
			if (!hasBranchNumber) return;

			if (this.branchNumber != branchNumber) return;

			var action = xml.GetString("@branchHoverAction");
			switch (action)
			{
				case "show": visible = true; return;
				case "hide": visible = false; return;
			}
		}

		/// <summary>
		/// Unlike hover, the unhover action applies to a branch-bound callout whatever its branch
		/// number is.
		/// </summary>
		public void UnhighlightAllBranches()
		{
			if (PlatformSettings.disableLabelsScripts) return;
			if (PlatformSettings.renderAllBranchesAsTextOnly) return;
			if (!hasBranchNumber) return;

			var action = xml.GetString("@branchUnhoverAction");
			switch (action)
			{
				case "show": visible = true; return;
				case "hide": visible = false; return;
			}
		}

		private bool hasBranchNumber { get { return _xml.NodeHasValue("@branch"); } }
		private int branchNumber { get { return _xml.GetInt("@branch"); } }

		public bool hasScript
		{
			get
			{
				if (_xml.SelectNodes("script/command").Count > 0) return true;
				return false;
			}
		}

		public void PlaybackStarted(long frame)
		{
		}

		public void PlaybackStopped(long frame)
		{
		}

		/// <summary>
		/// The text and colour reset is skipped while the text field does not exist yet.
		/// Exact-frame commands then run in document order, and a value starting with + or - is
		/// added to the current value instead of replacing it.
		/// </summary>
		public void SetFrame(long frame)
		{
			if (frame == 1)
			{
				alpha = 1f;

				if (_textFieldBaseComponent != null) {
					ModifyCalloutText(null);
					ModifyCalloutColor(null);
				}

				visible = true;
				x = _xml.GetFloat("@textX");
				y = _xml.GetFloat("@textY");
			}

			foreach (System.Xml.XmlNode command in _xml.SelectNodes("script/command"))
			{
				if (command.GetUint("frame") == frame)
				{
					var variable = command.GetString("variable");
					switch (variable)
					{
						case "alpha":
							if (isRelative(command.GetString("value"))) alpha += command.GetFloat("value");
							else alpha = command.GetFloat("value");
							break;
						case "textColor":
							ModifyCalloutColor(command.GetString("value"));
							break;
						case "text":
							ModifyCalloutText(command.GetString("value"));
							break;
						case "visible":
							visible = command.GetBool("value");
							break;
						case "x":
							if (isRelative(command.GetString("value"))) x += command.GetFloat("value");
							else x = command.GetFloat("value");
							break;
						case "y":
							if (isRelative(command.GetString("value"))) y += command.GetFloat("value");
							else y = command.GetFloat("value");
							break;
					}
				}
			}

			// Only commands at or after this frame are considered. The first xLerp, yLerp or
			// alphaLerp found claims its variable even when it is then skipped, so later Lerp
			// commands for that variable are not tried.
			bool alreadyLerpedX = false;
			bool alreadyLerpedY = false;
			bool alreadyLerpedAlpha = false;

			foreach (System.Xml.XmlNode command in _xml.SelectNodes("script/command"))
			{
				if (command.GetUint("frame") < frame) continue;

				var variable = command.GetString("variable");

				switch (variable)
				{
					case "xLerp":
						if (alreadyLerpedX) continue;
						alreadyLerpedX = true;

						var currentIndex = command.NodeIndexOfType();

						// The start frame is the nearest earlier command for the variable or its
						// Lerp, or frame 1. The start value is the nearest earlier absolute value,
						// or @textX. Example: x=20 at frame 2 and xLerp 100 at frame 10 give x =
						// 60 at frame 6.
						var indexOfPreviousX = IndexOfPreviousCommand("x", currentIndex);

						var frameOfDesiredX = (indexOfPreviousX < 0) ? 1 : _xml.SelectNodes("script/command")[indexOfPreviousX].GetUint("frame");
						var valueOfDesiredX = (indexOfPreviousX < 0) ? _xml.GetFloat("@textX") : GetValueToLerpFrom("x", currentIndex, _xml.GetFloat("@textX"));

						// If the start frame is not before the current frame, there is nothing to
						// interpolate.
						if (frameOfDesiredX >= frame) continue;

						var frameToLerpToX = command.GetUint("frame");
						var valueToLerpToX = command.GetFloat("value");
						var lerpTValueX = Mathf.InverseLerp(frameOfDesiredX, frameToLerpToX, frame);

						x = Mathf.Lerp(valueOfDesiredX, valueToLerpToX, lerpTValueX);
						break;
					case "yLerp":
						if (alreadyLerpedY) continue;
						alreadyLerpedY = true;

						var currentIndexY = command.NodeIndexOfType();

						var indexOfPreviousY = IndexOfPreviousCommand("y", currentIndexY);

						var frameOfDesiredY = (indexOfPreviousY < 0) ? 1 : _xml.SelectNodes("script/command")[indexOfPreviousY].GetUint("frame");
						var valueOfDesiredY = (indexOfPreviousY < 0) ? _xml.GetFloat("@textY") : GetValueToLerpFrom("y", currentIndexY, _xml.GetFloat("@textY"));

						if (frameOfDesiredY >= frame) continue;

						var frameToLerpToY = command.GetUint("frame");
						var valueToLerpToY = command.GetFloat("value");
						var lerpTValueY = Mathf.InverseLerp(frameOfDesiredY, frameToLerpToY, frame);

						y = Mathf.Lerp(valueOfDesiredY, valueToLerpToY, lerpTValueY);
						break;
					case "alphaLerp":
						if (alreadyLerpedAlpha) continue;
						alreadyLerpedAlpha = true;

						var currentIndexAlpha = command.NodeIndexOfType();

						var indexOfPreviousAlpha = IndexOfPreviousCommand("alpha", currentIndexAlpha);

						var frameOfDesiredAlpha = (indexOfPreviousAlpha < 0) ? 1 : _xml.SelectNodes("script/command")[indexOfPreviousAlpha].GetUint("frame");
						// Alpha starts from 1 when no earlier alpha command exists.
						var valueOfDesiredAlpha = (indexOfPreviousAlpha < 0) ? 1f : GetValueToLerpFrom("alpha", currentIndexAlpha, 1f);

						if (frameOfDesiredAlpha >= frame) continue;

						var frameToLerpToAlpha = command.GetUint("frame");
						var valueToLerpToAlpha = command.GetFloat("value");
						var lerpTValueAlpha = Mathf.InverseLerp(frameOfDesiredAlpha, frameToLerpToAlpha, frame);

						alpha = Mathf.Lerp(valueOfDesiredAlpha, valueToLerpToAlpha, lerpTValueAlpha);
						break;
				}
			}
		}

		/// <summary>
		/// Walks backwards from just before currentIndex. It returns the value of the nearest
		/// absolute command for the variable or its Lerp form, skipping relative ones, or
		/// defaultValue if none is found.
		/// </summary>
		float GetValueToLerpFrom(string variableName, int currentIndex, float defaultValue)
		{
			var value = defaultValue;

			var lerpVariableName = variableName + "Lerp";

			for (var i = currentIndex - 1; i >= 0; i--)
			{
				System.Xml.XmlNode command = _xml.SelectNodes("script/command")[i];

				if (command.GetString("variable") != variableName && command.GetString("variable") != lerpVariableName) continue;

				if (!isRelative(command.GetString("value"))) {
					value = command.GetFloat("value");
					break;
				}
			}

			return value;
		}

		/// <summary>
		/// Returns the index of the nearest earlier command for the variable or its Lerp form, or
		/// -1. With matchEvenWhenRelative false, relative commands are passed over.
		/// </summary>
		int IndexOfPreviousCommand(string variableName, int currentIndex, bool matchEvenWhenRelative = true)
		{
			var index = -1;

			var lerpVariableName = variableName + "Lerp";

			for (var i = currentIndex - 1; i >= 0; i--)
			{
				System.Xml.XmlNode command = _xml.SelectNodes("script/command")[i];

				if (command.GetString("variable") != variableName && command.GetString("variable") != lerpVariableName) continue;

				if (matchEvenWhenRelative)
				{
					index = i;
					break;
				}

				if (!isRelative(command.GetString("value"))) {
					index = i;
					break;
				}
			}

			return index;
		}

		/// <summary>
		/// Only the first character decides, so a value like "-5" is added rather than assigned.
		/// </summary>
		internal static bool isRelative(string value)
		{
			return (value.CharAt(0) == "+" || value.CharAt(0) == "-");
		}

		public float alpha {
			set
			{
				_alpha = value;
				SetEffectiveVisiblity();
			}
			get
			{
				return _alpha;
			}
		}

		public bool visible
		{
			set
			{
				_visible = value;
				SetEffectiveVisiblity();
			}
			get
			{
				return _visible;
			}
		}

		/// <summary>
		/// Setting either coordinate moves the RectTransform immediately.
		/// </summary>
		public float x { get { return _x; } private set { _x = value; SetPosition(); } }
		public float y { get { return _y; } private set { _y = value; SetPosition(); } }

		/// <summary>
		/// A hidden callout always gets opacity 0, whatever its alpha.
		/// </summary>
		private void SetEffectiveVisiblity()
		{
			if (_visible) _canvasGroupComponent.alpha = _alpha;
			else _canvasGroupComponent.alpha = 0f;
		}

		private void SetPosition()
		{
			// Y is negated, so XML y grows downward: textY 30 becomes anchored y -30.
			_rectTransformComponent.anchoredPosition = new Vector2(_x, -_y);
		}

		/// <summary>
		/// The Distort component is added once, on the text mesh's game object; later calls only
		/// replace its quadrilateral reference.
		/// </summary>
		private void SetControlFillQuadrilateralDistortComponent()
		{
			if (_textFieldBaseComponent != null && _controlFillQuadrilateralDistort != null) {
				if (_distortComponent == null) _distortComponent = _textFieldBaseComponent.textMeshProUGuiComponent.gameObject.AddComponent<TextField.Distort>();
				_distortComponent.controlFillQuadrilateralDistortComponent = _controlFillQuadrilateralDistort;
			}
		}

		/// <summary>
		/// Explicit interface implementation that exposes the MonoBehaviour's own gameObject.
		/// </summary>
		UnityEngine.GameObject IXmlDriven.gameObject { get { return gameObject; } }
   }
}
