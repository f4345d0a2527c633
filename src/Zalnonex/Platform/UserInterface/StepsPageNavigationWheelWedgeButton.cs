/*
 * Builds one wedge of a circular navigation wheel at runtime and draws its states. The arc,
 * rotation, size and highlight colour setters must be called before Start, which uses them to
 * build a filled donut sector, a thin outer highlight ring, the step title curved inward from the
 * rim, the step header curved outward from the hole, optional media between them, and five corner
 * markers. The layout passes share radii through fields: the title records where it ends, the
 * header checks against that, and the media fills the gap. SetStates recolours the two donuts from
 * the button's interaction flags, and rect bounds the corner markers for focus drawing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Xml;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.VectorGraphics;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
	public class StepsPageNavigationWheelWedgeButton : StepsPageNavigationBaseButton, IFocusRectProvider
	{
		/// <summary>
		/// Inner radius of the fill donut as a fraction of the wheel radius.
		/// </summary>
		private const float FILL_HOLE_PERCENT = 0.4f;
		/// <summary>
		/// Inner radius of the highlight donut as a fraction of the wheel radius, so the highlight
		/// is a ring covering the outer 4%.
		/// </summary>
		private const float HIGHLIGHT_HOLE_PERCENT = 0.96f;

		private float _arc;
		private float _rotation;
		private float _size;
		private Color _highlightColor;

		private RawImageDonut _rawImageDonutComponentFill;
		private RawImageDonut _rawImageDonutComponentHighlight;

		private float _wheelRadius;
		private float _highlightRadius;
		private float _holeRadius;
		private float _radiusAtBottomOfTitle;
		private float _radiusAtTopOfStepNumber;

		/// <summary>
		/// A hit counts only if the base check passes and the point also falls inside the fill
		/// donut's shape, so clicks in the wedge's hole or outside its arc are rejected.
		/// </summary>
		public override bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			return base.IsRaycastLocationValid(sp, eventCamera) &&
				_rawImageDonutComponentFill.IsRaycastLocationValid(transform as RectTransform, sp, eventCamera);
		}

		public Rect rect {
			// Axis-aligned world-space bounds of the corner markers. It depends on AddCorners
			// having run; before Start the list is empty and the min/max seeds are returned
			// unchanged.
			get {
				float minX = float.MaxValue;
				float maxX = float.MinValue;
				float minY = float.MaxValue;
				float maxY = float.MinValue;

				foreach (RectTransform corner in _corners) {
					// Corners are children of the rotated wheel object, so their world positions
					// already include the wedge's rotation.
					Vector2 position = corner.position;

					minX = Mathf.Min(minX, position.x);
					maxX = Mathf.Max(maxX, position.x);
					minY = Mathf.Min(minY, position.y);
					maxY = Mathf.Max(maxY, position.y);
				}

				return new Rect(minX, minY, maxX - minX, maxY - minY);
			}
		}

		private List<RectTransform> _corners = new List<RectTransform>();

		public float arc {
			// Angular width of the wedge in radians; it is added to kHALF_PI throughout, and the
			// wedge is centred on straight up before rotation.
			set { _arc = value; }
		}

		public float rotation {
			// Degrees about Z, applied once in Start via Rotate.
			set { _rotation = value; }
		}

		public float size {
			// Size is the wheel diameter, and the radii below are derived from it. For example,
			// 400 gives a wheel radius of 200, a highlight radius of 192 and a hole radius of 80.
			set {
				_size = value;
				_wheelRadius = _size * 0.5f;
				_highlightRadius = _wheelRadius * HIGHLIGHT_HOLE_PERCENT;
				_holeRadius = _wheelRadius * FILL_HOLE_PERCENT;
			}
		}

		public Color highlightColor {
			set { _highlightColor = value; }
		}

		// ============================================================================================= protected methods

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
		}

		protected override void Start()
		{
			base.Start();

			// The rest of Start has an order that matters. The title must run before the header
			// because the header tests against _radiusAtBottomOfTitle. Media needs both recorded
			// radii. SetStates needs both donuts to exist.
			RectTransform rt = gameObject.AddComponent<RectTransform>() as RectTransform;
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(_size, _size);
			rt.Rotate(0f, 0f, _rotation);

			_rawImageDonutComponentFill = AddFill();
			_rawImageDonutComponentHighlight = AddHighlight();

			AddStepTitle();
			AddStepHeader();
			AddMedia();
			AddCorners();

			SetStates();
		}

		private RawImageDonut AddFill()
		{
			GameObject fillObj = new GameObject("Fill");
			fillObj.transform.SetParent(gameObject.transform, false);
			RectTransform rt = fillObj.AddComponent<RectTransform>() as RectTransform;
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(_size, _size);

			RawImageDonut imageDonutFill = fillObj.AddComponent<RawImageDonut>() as RawImageDonut;
			// The sector is centred on π/2. For an arc of π/3, it runs from 2π/3 down to π/6.
			imageDonutFill.beginAngle = MathUtilities.kHALF_PI + (_arc * 0.5f);
			imageDonutFill.endAngle = MathUtilities.kHALF_PI - (_arc * 0.5f);
			imageDonutFill.holePercent = FILL_HOLE_PERCENT;
			// This colour is only initial; SetStates replaces it with the theme's fill_color.
			imageDonutFill.color = "0x282828".ToColor();
			imageDonutFill.strokeType = RawImageDonut.StrokeType.Center;
			imageDonutFill.strokeWeight = 2f;
			imageDonutFill.strokeColor = new Color(1f, 1f, 1f, 1f);

			return imageDonutFill;
		}

		private RawImageDonut AddHighlight()
		{
			GameObject highlightObj = new GameObject("Highlight");
			highlightObj.transform.SetParent(gameObject.transform, false);
			RectTransform rt = highlightObj.AddComponent<RectTransform>() as RectTransform;
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(_size, _size);

			RawImageDonut imageDonutHighlight = highlightObj.AddComponent<RawImageDonut>() as RawImageDonut;
			imageDonutHighlight.beginAngle = MathUtilities.kHALF_PI + (_arc * 0.5f);
			imageDonutHighlight.endAngle = MathUtilities.kHALF_PI - (_arc * 0.5f);
			imageDonutHighlight.holePercent = HIGHLIGHT_HOLE_PERCENT;
			imageDonutHighlight.color = _highlightColor;
			imageDonutHighlight.strokeType = RawImageDonut.StrokeType.Center;
			// Only the two radial edges are stroked, so the ring has no outline along its arcs.
			imageDonutHighlight.strokeWeights = new RawImageDonut.StrokeWeights() {
				innerRadius = 0f,
				outerRadius = 0f,
				beginEdge = 2f,
				endEdge = 2f
			};
			imageDonutHighlight.strokeColor = new Color(1f, 1f, 1f, 1f);

			return imageDonutHighlight;
		}

		/// <summary>
		/// Lays the title out one character at a time along arcs, starting at the highlight radius
		/// and moving one text height inward per wrapped line. Each character's angular width is
		/// the central angle of a chord 0.8 of its width, taken at the radius of the character's
		/// base.
		/// </summary>
		private void AddStepTitle()
		{
			string localStepTitle = stepTitle;
			float beginAngle = (MathUtilities.kHALF_PI + _arc * 0.5f) * MathUtilities.Rad2Deg;
			float endAngle = (MathUtilities.kHALF_PI - _arc * 0.5f) * MathUtilities.Rad2Deg;

			float curAngle = beginAngle;
			float curRadius = _highlightRadius;

			GameObject lineContainer = AddLineContainer();

			char[] chars = localStepTitle.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				// Stops once the lines have reached the hole. Characters that do not fit are
				// dropped.
				if (curRadius < _holeRadius) {
					curRadius = _holeRadius;
					break;
				}

				string text = chars[i].ToString();
				// Leading spaces on a new line are skipped.
				if (lineContainer.transform.childCount == 0 && text == " ")
					continue;

				// The container has a bottom pivot at the centre and a height equal to the radius,
				// so rotating it swings the top-aligned character around the wheel centre.
				GameObject characterContainerObj = MakeCharacterContainer(text, curRadius, lineContainer);
				GameObject characterObj = MakeCharacter(text, false, characterContainerObj, false);

				// Characters run from beginAngle on the left toward endAngle on the right.
				// Rotation is curAngle−90 degrees, so 120° becomes a 30° counter‑clockwise tilt.
				float theta = (curAngle - 90f) * MathUtilities.Deg2Rad;

				TextFieldBase textFieldComponent = characterObj.GetComponent<TextFieldBase>();
				float textWidth = textFieldComponent.textWidth;
				float textHeight = textFieldComponent.textHeight;

				float hyp = curRadius - textHeight;
				float angle = MathUtilities.CentralAngleOfChord(textWidth * 0.8f, hyp) * MathUtilities.Rad2Deg;

				curAngle -= angle;

				// Wraps when one more character of this width would pass endAngle.
				if (curAngle - angle < endAngle) {
					bool foundSpace = false;
					for (int j = lineContainer.transform.childCount - 1; j >= 0; j--) {
						if (lineContainer.transform.GetChild(j).gameObject.name == " ") {
							foundSpace = true;
							break;
						}
					}

					if (foundSpace) {
						// Walks back to the last space. It un-places each later character,
						// restores its angle and decrements i so it is laid out again on the next
						// line. Destroy is deferred, so child indices stay stable during this
						// loop. The space itself is detached first.
						for (int j = lineContainer.transform.childCount - 1; j >= 0; j--) {
							GameObject obj = lineContainer.transform.GetChild(j).gameObject;

							if (obj.name == " ") {
								obj.transform.SetParent(null);
								GameObject.Destroy(obj);
								break;
							} else {
								i--;

								textWidth = obj.transform.GetChild(0).GetComponent<TextFieldBase>().textWidth;
								textHeight = obj.transform.GetChild(0).GetComponent<TextFieldBase>().textHeight;

								hyp = curRadius - textHeight;
								angle = MathUtilities.CentralAngleOfChord(textWidth * 0.8f, hyp) * MathUtilities.Rad2Deg;

								curAngle += angle;

								GameObject.Destroy(obj);
							}
						}
					}

					(lineContainer.transform as RectTransform).localEulerAngles = new Vector3(0f, 0f, ((endAngle - (curAngle + angle)) * 0.5f));

					// Starts a new line one text height inward. The i-- re-queues the character
					// that did not fit, and its container is discarded.
					lineContainer = AddLineContainer();
					curAngle = beginAngle;
					curRadius -= textHeight;
					i--;
					GameObject.Destroy(characterContainerObj);
				} else {
					(characterContainerObj.transform as RectTransform).localEulerAngles = new Vector3(0f, 0f, theta * MathUtilities.Rad2Deg);
				}

				// Records the radius just inside the last placed line. The header and media use
				// this value.
				_radiusAtBottomOfTitle = curRadius - textHeight;
			}

			(lineContainer.transform as RectTransform).localEulerAngles = new Vector3(0f, 0f, ((endAngle - curAngle) * 0.5f));
		}

		private void AddStepHeader()
		{
			AddStepHeaderRadiused();
		}

		/// <summary>
		/// Places the combined header along a single arc just outside the hole, centre-aligned. If
		/// the header does not fit in the arc, it is replaced by the step number alone.
		/// </summary>
		private void AddStepHeaderRadiused()
		{
			string localStepHeader = stepHeaderCombined;
			float beginAngle = (MathUtilities.kHALF_PI + _arc * 0.5f) * MathUtilities.Rad2Deg;
			float endAngle = (MathUtilities.kHALF_PI - _arc * 0.5f) * MathUtilities.Rad2Deg;

			float curAngle = beginAngle;
			float curRadius = _holeRadius + 4f;
			GameObject lineContainer = AddLineContainer();

			char[] chars = localStepHeader.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				string text = chars[i].ToString();
				if (lineContainer.transform.childCount == 0 && text == " ")
					continue;

				GameObject characterContainerObj = MakeCharacterContainer(text, curRadius, lineContainer);
				GameObject characterObj = MakeCharacter(text, false, characterContainerObj, true);

				float theta = (curAngle - 90f) * MathUtilities.Deg2Rad;

				TextFieldBase textFieldComponent = characterObj.GetComponent<TextFieldBase>();
				float textWidth = textFieldComponent.textWidth;
				float textHeight = textFieldComponent.textHeight;

				float hyp = curRadius - textHeight;
				float angle = MathUtilities.CentralAngleOfChord(textWidth * 0.8f, hyp) * MathUtilities.Rad2Deg;

				curAngle -= angle;

				(characterContainerObj.transform as RectTransform).sizeDelta = new Vector2(0f, curRadius + textHeight);

				if (curAngle - angle < endAngle) {
					// On overflow the whole partial line is removed and only stepHeaderNumber is
					// drawn, unrotated and therefore centred at the top.
					GameObject.Destroy((lineContainer as UnityEngine.Object));

					lineContainer = AddLineContainer();
					characterContainerObj = MakeCharacterContainer(stepHeaderNumber, curRadius, lineContainer);
					characterObj = MakeCharacter(stepHeaderNumber, false, characterContainerObj, true);

					(characterContainerObj.transform as RectTransform).sizeDelta = new Vector2(0f, curRadius + characterObj.GetComponent<TextFieldBase>().textHeight);

					// Zeroing both angles makes the centring rotation below zero.
					endAngle = 0f;
					curAngle = 0f;

					_radiusAtTopOfStepNumber = curRadius + characterObj.GetComponent<TextFieldBase>().textHeight;

					break;
				} else {
					(characterContainerObj.transform as RectTransform).localEulerAngles = new Vector3(0f, 0f, theta * MathUtilities.Rad2Deg);
					_radiusAtTopOfStepNumber = curRadius + textHeight;
				}
			}

			(lineContainer.transform as RectTransform).localEulerAngles = new Vector3(0f, 0f, ((endAngle - curAngle) * 0.5f));

			// If the header would reach into the title, it is dropped entirely and the media area
			// starts at the hole instead.
			if (_radiusAtTopOfStepNumber > _radiusAtBottomOfTitle) {
				GameObject.Destroy(lineContainer);
				_radiusAtTopOfStepNumber = _holeRadius;
			}
		}

		/// <summary>
		/// Zero-sized holder at the wheel centre, so rotating it turns a whole line of characters
		/// around the centre.
		/// </summary>
		private GameObject AddLineContainer()
		{
			GameObject lineContainer = new GameObject("Line Container");
			lineContainer.transform.SetParent(gameObject.transform, false);
			RectTransform rt = lineContainer.AddComponent<RectTransform>() as RectTransform;
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = new Vector2(0f, 0f);

			return lineContainer;
		}

		private GameObject MakeCharacterContainer(string name, float radius, GameObject lineContainer)
		{
			GameObject characterContainerObj = new GameObject(name);
			characterContainerObj.transform.SetParent(lineContainer.transform, false);
			RectTransform rt = characterContainerObj.AddComponent<RectTransform>() as RectTransform;
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = new Vector2(0.5f, 0f);
			rt.sizeDelta = new Vector2(0f, radius);

			return characterContainerObj;
		}

		/// <summary>
		/// Every character is white bold 16pt, top-aligned. centerAlign is true for header text and
		/// false for title text.
		/// </summary>
		private GameObject MakeCharacter(string text, bool multiline, GameObject characterContainer, bool centerAlign)
		{
			GameObject characterObj = new GameObject();
			characterObj.transform.SetParent(characterContainer.transform, false);
			TextFieldBase textField = characterObj.AddComponent<TextFieldBase>() as TextFieldBase;
			textField.color = new Color(1f, 1f, 1f, 1f);
			textField.text = text;
			textField.fontStyle = TextFieldFontStyle.Bold;
			textField.fontSize = 16;
			textField.multiline = multiline;

			if (centerAlign) {
				textField.align = TextFieldAlign.Center;
				textField.halign = TextFieldHorizontalAlign.Center;
			} else {
				textField.align = TextFieldAlign.Left;
				textField.halign = TextFieldHorizontalAlign.Left;
			}

			textField.valign = TextFieldVerticalAlign.Top;

			return characterObj;
		}

		private void AddMedia()
		{
			if (media.IsDisplayableMedia()) {
				// The media square is limited by two values: the chord across the arc at the
				// header's outer radius, and the radial gap between header and title minus a
				// 10-unit margin. If the result is zero or negative, nothing is added.
				float maxMediaSize = Mathf.Min(MathUtilities.ChordLength(_arc, _radiusAtTopOfStepNumber), _radiusAtBottomOfTitle - _radiusAtTopOfStepNumber - 10f);

				if (maxMediaSize > 0f) {
					GameObject mediaContainerObj = new GameObject("Media Container");
					mediaContainerObj.transform.SetParent(gameObject.transform, false);
					RectTransform rt = mediaContainerObj.AddComponent<RectTransform>() as RectTransform;
					rt.anchorMin = new Vector2(0.5f, 0.5f);
					rt.anchorMax = new Vector2(0.5f, 0.5f);
					rt.pivot = new Vector2(0.5f, 0f);
					// Bottom pivot at the header's outer radius, so the media sits on the header
					// along the wedge's centre line.
					rt.anchoredPosition = new Vector2(0f, _radiusAtTopOfStepNumber);
					rt.sizeDelta = new Vector2(maxMediaSize, maxMediaSize);

					mediaContainerObj.AddComponent<OverlapLayoutGroup>();

					GameObject loadedMediaObj = new GameObject();
					LoadedMedia loadedMedia = loadedMediaObj.AddComponent<LoadedMedia>() as LoadedMedia;
					loadedMedia.fullThemeXml = fullThemeXml;
					loadedMedia.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
					loadedMedia.xml = media;
					loadedMedia.graphicsPath = Location.graphicsPath;
					loadedMedia.xmlsPath = Location.xmlsPath;
					loadedMedia.startVisible = true;
					loadedMedia.useTransition = false;
					// The media is displayed only once it reports ready. It is parented after
					// being configured.
					loadedMedia.OnReadyToDisplay += OnMediaReadyToDisplay;
					loadedMediaObj.transform.SetParent(mediaContainerObj.transform, false);
				}
			}
		}

		private void OnMediaReadyToDisplay(PageContentObject target)
		{
			// The handler unsubscribes first, so Display is triggered once per media object.
			target.OnReadyToDisplay -= OnMediaReadyToDisplay;
			target.Display();
		}

		private void AddCorners()
		{
			// These angles are measured from straight up: subtracting π/2 gives ±arc/2, matching
			// the sin/cos order used in AddCorner.
			float beginAngle = (MathUtilities.kHALF_PI + _arc * 0.5f) - MathUtilities.kHALF_PI;
			float endAngle = (MathUtilities.kHALF_PI - _arc * 0.5f) - MathUtilities.kHALF_PI;

			// Five markers are added: the outer arc's midpoint, both outer ends and both inner
			// ends. The midpoint captures the outer arc's bulge, which the end points alone would
			// miss.
			AddCorner(_wheelRadius, (beginAngle + endAngle) * 0.5f);
			AddCorner(_wheelRadius, beginAngle);
			AddCorner(_wheelRadius, endAngle);
			AddCorner(_holeRadius, beginAngle);
			AddCorner(_holeRadius, endAngle);
		}

		private void AddCorner(float radius, float theta)
		{
			GameObject cornerObj = new GameObject();
			cornerObj.transform.SetParent(gameObject.transform, false);
			RectTransform cornerRT = cornerObj.AddComponent<RectTransform>() as RectTransform;
			// The x value uses sin and the y value uses cos, so θ = 0 points up and positive θ
			// leans right.
			cornerRT.anchoredPosition = new Vector2(radius * Mathf.Sin(theta), radius * Mathf.Cos(theta));
			cornerRT.sizeDelta = new Vector2(0f, 0f);
			_corners.Add(cornerRT);
		}

		protected override void SetStates()
		{
			// Skips calls that come before Start has created both donuts.
			if (_rawImageDonutComponentFill != null && _rawImageDonutComponentHighlight != null) {
				Color fillColor = localThemeXml.GetColor("fill_color");
				Color highlightColor = _highlightColor;

				// Branches are checked in priority order and only the first match applies. For
				// example, a button that is hovered and selected gets the hovered treatment. A
				// press without hover falls through to the later branches, and the visited and
				// default cases produce the same colours.
				if (!interactable) {
					highlightColor = highlightColor.Blend(fillColor, 0.6f);
				} else if (pressed && hovered) {
					highlightColor = highlightColor.Blend(fillColor, 0.8f);
				} else if (hovered) {
					fillColor = fillColor.Blend("0xFFFFFF", 0.2f);
				} else if (selected) {
					fillColor = fillColor.Blend("0xFFFFFF", 0.2f);
				} else if (visited) {
					highlightColor = highlightColor.Blend(fillColor, 0.6f);
				} else {
					highlightColor = highlightColor.Blend(fillColor, 0.6f);
				}

				_rawImageDonutComponentFill.color = fillColor;
				_rawImageDonutComponentHighlight.color = highlightColor;
			}
		}
	}
}
