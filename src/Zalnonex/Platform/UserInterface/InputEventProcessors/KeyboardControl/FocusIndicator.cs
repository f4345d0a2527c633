/*
 * Draws one focus marker: a rounded outline around a world-space rect, plus a label at the rect's
 * top-right corner showing the number converted by ToAlphanumericKey. The property setters only
 * mark the indicator dirty; Update then applies every setting at once through SetFromProperties,
 * once Awake has built the child objects. The style chooses stroke weight and colours.
 * ShowAllFocused also starts a coroutine that repeatedly fades the outline out and back in.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public class FocusIndicator : MonoBehaviour
	{
		public enum Style
		{
			Default,
			Focused,
			ShowAllFocused,
			ShowAllOther,
			Selected,
		}

		/// <summary>
		/// Focused, show-all-focused and show-all-other share the same red stroke and differ only
		/// by weight and fill, where show-all-focused alone gets a translucent yellow fill;
		/// Selected is green.
		/// </summary>
		readonly Color COLOR_FOCUSED = new Color(0.8f, 0, 0);
		readonly Color COLOR_SHOW_ALL_FOCUSED = new Color(0.8f, 0, 0);
		readonly Color COLOR_SHOW_ALL_OTHER = new Color(0.8f, 0, 0);
		readonly Color COLOR_SELECTED = new Color(0, 0.8f, 0);
		readonly Color FILL_COLOR_FOCUSED = Color.clear;
		readonly Color FILL_COLOR_SHOW_ALL_FOCUSED = new Color(1, 1, 0, 0.25f);
		readonly Color FILL_COLOR_SHOW_ALL_OTHER = Color.clear;
		readonly Color FILL_COLOR_SELECTED = Color.clear;

		readonly float STROKE_WEIGHT_FOCUSED = 2f;
		readonly float STROKE_WEIGHT_SHOW_ALL_FOCUSED = 6f;
		readonly float STROKE_WEIGHT_SHOW_ALL_OTHER = 2.0f;
		readonly float STROKE_WEIGHT_SELECTED = 4f;

		private CanvasGroup _canvasGroupComponent;
		private CanvasGroup _canvasGroupComponentForRectagle;
		private RectTransform _rawImageRoundedectTransformComponent;
		private RawImageRounded _rawImageRoundedComponent;
		private Canvas _rawImageRoundedCanvasComponent;
		private TextFieldBase _textFieldBaseComponent;

		private bool _isInitialized;
		private bool _isDirty;

		private int _number;
		private Rect _rect;
		private Style _style;
		private bool _showNumber;
		private int _sortingOrder;
		private bool _visible = true;

		private void Awake()
		{
			// This root group's alpha shows or hides the whole indicator, outline and label
			// together, and it neither blocks raycasts nor takes interaction.
			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
			_canvasGroupComponent.blocksRaycasts = false;
			_canvasGroupComponent.interactable = false;

			var rectGameObject = new GameObject("Rectangle");
			rectGameObject.transform.SetParent(gameObject.transform, false);

			_rawImageRoundedectTransformComponent = rectGameObject.AddComponent<RectTransform>();
			// Centred anchors and pivot let SetFromProperties place the outline by setting
			// position to the rect centre and sizeDelta to its size.
			_rawImageRoundedectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			_rawImageRoundedectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			_rawImageRoundedectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			_rawImageRoundedectTransformComponent.sizeDelta = new Vector2(0, 0);

			_rawImageRoundedComponent = rectGameObject.AddComponent<RawImageRounded>();
			_rawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Outer;
			_rawImageRoundedComponent.radius = 5;
			_rawImageRoundedComponent.raycastTarget = false;

			// A nested canvas with overrideSorting lets sortingOrder lift the outline above the
			// content it surrounds.
			_rawImageRoundedCanvasComponent = rectGameObject.AddComponent<Canvas>();
			_rawImageRoundedCanvasComponent.overrideSorting = true;
			_rawImageRoundedCanvasComponent.sortingOrder = _sortingOrder;
			_rawImageRoundedCanvasComponent.vertexColorAlwaysGammaSpace = true;

			// A separate group on the outline lets the blinker fade only the rectangle, leaving
			// the label and the root alpha untouched.
			_canvasGroupComponentForRectagle = rectGameObject.AddComponent<CanvasGroup>();
			_canvasGroupComponentForRectagle.blocksRaycasts = false;
			_canvasGroupComponentForRectagle.interactable = false;

			var numberGameObject = new GameObject();
			numberGameObject.transform.SetParent(gameObject.transform, false);

			_textFieldBaseComponent = numberGameObject.AddComponent<TextFieldBase>();

			_textFieldBaseComponent.text = "";
			_textFieldBaseComponent.align = TextFieldAlign.Center;
			_textFieldBaseComponent.valign = TextFieldVerticalAlign.Middle;
			_textFieldBaseComponent.background = true;
			_textFieldBaseComponent.color = Color.white;
			_textFieldBaseComponent.padding = new RectOffset(4, 4, 0, 0);
			_textFieldBaseComponent.fontStyle = TextFieldFontStyle.Bold;
			_textFieldBaseComponent.interactable = false;

			_textFieldBaseComponent.canvas.overrideSorting = true;
			// The label is kept one sorting order above the outline so it draws on top.
			_textFieldBaseComponent.canvas.sortingOrder = _sortingOrder + 1;

			_isInitialized = true;
			// Marking the indicator dirty makes the first Update apply the current properties.
			_isDirty = true;
		}

		private void OnEnable()
		{
			_isDirty = true;
		}

		/// <summary>
		/// Hides the indicator at once, because Update will not run again to apply visibility. It
		/// also stops any blink and resets the blink alpha, so the next SetFromProperties shows the
		/// outline fully opaque.
		/// </summary>
		private void OnDisable()
		{
			_canvasGroupComponent.alpha = 0;

			if (_blinker != null)
			{
				StopCoroutine(_blinker);
				_blinker = null;
			}

			_blinkerAlpha = 1.0f;
		}

		private void Update()
		{
			// _isInitialized guards against applying properties before Awake has created the
			// components.
			if (_isDirty && _isInitialized)
			{
				_isDirty = false;
				SetFromProperties();
			}
		}

		/// <summary>
		/// This setter and the ones below mark the indicator dirty only on a real change, so
		/// several changes made in one frame cost one SetFromProperties.
		/// </summary>
		public int number
		{
			get { return _number; }
			set
			{
				if (_number != value)
				{
					_number = value;
					_isDirty = true;
				}
			}
		}

		public Rect rect
		{
			get { return _rect; }
			set
			{
				if (_rect != value)
				{
					_rect = value;
					_isDirty = true;
				}
			}
		}

		public Style style
		{
			get { return _style; }
			set
			{
				if (_style != value)
				{
					_style = value;
					_isDirty = true;
				}
			}
		}

		public bool showNumber
		{
			get { return _showNumber; }
			set
			{
				if (_showNumber != value)
				{
					_showNumber = value;
					_isDirty = true;
				}
			}
		}

		public int sortingOrder
		{
			get { return _sortingOrder; }
			set
			{
				if (_sortingOrder != value)
				{
					_sortingOrder = value;
					_isDirty = true;
				}
			}
		}

		public bool visible
		{
			get { return _visible; }
			set
			{
				if (_visible != value)
				{
					_visible = value;
					_isDirty = true;
				}
			}
		}

		private void SetFromProperties()
		{
			// Falls back to the shared font asset when the label's text component has none
			// assigned.
			if (_textFieldBaseComponent.textMeshProUGuiComponent.font == null)
			{
				_textFieldBaseComponent.textMeshProUGuiComponent.font = FontAssets.Instance.fontAsset;
			}

			_canvasGroupComponent.alpha = _visible ? 1 : 0;
			_canvasGroupComponentForRectagle.alpha = _blinkerAlpha;

			// rect is in world coordinates. Position takes its centre, and the size comes from
			// InverseTransformRect on the outline's own transform.
			_rawImageRoundedectTransformComponent.position = rect.center;
			_rawImageRoundedectTransformComponent.sizeDelta = _rawImageRoundedectTransformComponent.InverseTransformRect(rect).size;

			_rawImageRoundedCanvasComponent.sortingOrder = _sortingOrder;

			_textFieldBaseComponent.text = _number.ToAlphanumericKey();
			// (xMax, yMax) is the top-right corner in world space, where the label's centre is
			// placed.
			_textFieldBaseComponent.gameObject.transform.position = new Vector3(rect.xMax, rect.yMax, 0);
			_textFieldBaseComponent.canvas.sortingOrder = _sortingOrder + 1;

			// The label appears only when numbers are on, the indicator is visible and the
			// converted text is non-empty.
			_textFieldBaseComponent.alpha = _showNumber && _visible && _textFieldBaseComponent.text != "" ? 1 : 0;

			// Focused has no case of its own and shares the Default branch.
			switch (_style)
			{
				case Style.ShowAllFocused:
					_rawImageRoundedComponent.strokeWeight = STROKE_WEIGHT_SHOW_ALL_FOCUSED;
					_rawImageRoundedComponent.strokeColor = COLOR_SHOW_ALL_FOCUSED;
					_rawImageRoundedComponent.color = FILL_COLOR_SHOW_ALL_FOCUSED;
					_textFieldBaseComponent.backgroundColor = COLOR_SHOW_ALL_FOCUSED;
					break;
				case Style.ShowAllOther:
					_rawImageRoundedComponent.strokeWeight = STROKE_WEIGHT_SHOW_ALL_OTHER;
					_rawImageRoundedComponent.strokeColor = COLOR_SHOW_ALL_OTHER;
					_rawImageRoundedComponent.color = FILL_COLOR_SHOW_ALL_OTHER;
					_textFieldBaseComponent.backgroundColor = COLOR_SHOW_ALL_OTHER;
					break;
				case Style.Selected:
					_rawImageRoundedComponent.strokeWeight = STROKE_WEIGHT_SELECTED;
					_rawImageRoundedComponent.strokeColor = COLOR_SELECTED;
					_rawImageRoundedComponent.color = FILL_COLOR_SELECTED;
					_textFieldBaseComponent.backgroundColor = COLOR_SELECTED;
					break;
				case Style.Default:
				default:
					_rawImageRoundedComponent.strokeWeight = STROKE_WEIGHT_FOCUSED;
					_rawImageRoundedComponent.strokeColor = COLOR_FOCUSED;
					_rawImageRoundedComponent.color = FILL_COLOR_FOCUSED;
					_textFieldBaseComponent.backgroundColor = COLOR_FOCUSED;
					break;

			}

			SetBlinker();
		}

		private Coroutine _blinker;
		private float _blinkerAlpha = 1.0f;

		/// <summary>
		/// Starts a blink only if none is running, the indicator is visible and the style is
		/// ShowAllFocused, and stops it when the style changes. Setting visible to false does not
		/// stop a running blink; the root alpha hides it instead.
		/// </summary>
		private void SetBlinker()
		{
			if (_blinker == null && _visible && _style == Style.ShowAllFocused)
			{
				StartBlinker();
				return;
			}
			else if (_blinker != null && style != Style.ShowAllFocused)
			{
				StopBlinker();
			}
		}

		private void StartBlinker()
		{
			_blinker = StartCoroutine(RunBlinker());
		}

		private void StopBlinker()
		{
			if (_blinker != null)
			{
				StopCoroutine(_blinker);
				_blinker = null;
			}

			_blinkerAlpha = 1.0f;
			_canvasGroupComponentForRectagle.alpha = _blinkerAlpha;
		}

		/// <summary>
		/// Waits 2 s, then cycles while enabled. At 4 alpha per second, a fade from 1 to 0 takes
		/// about 0.25 s; the outline then holds 0.25 s, fades back in over about 0.25 s and holds
		/// 0.5 s, so one cycle is roughly 1.25 s.
		/// </summary>
		private IEnumerator RunBlinker()
		{
			yield return new WaitForSeconds(2.0f);

			while (this.enabled)
			{
				while (_blinkerAlpha > 0 && this.enabled)
				{
					_blinkerAlpha -= 4f * Time.deltaTime;
					_blinkerAlpha = Mathf.Clamp01(_blinkerAlpha);
					_canvasGroupComponentForRectagle.alpha = _blinkerAlpha;
					yield return null;
				}

				if (this.enabled)
				{
					yield return new WaitForSeconds(0.25f);
				}

				while (_blinkerAlpha < 1 && this.enabled)
				{
					_blinkerAlpha += 4f * Time.deltaTime;
					_blinkerAlpha = Mathf.Clamp01(_blinkerAlpha);
					_canvasGroupComponentForRectagle.alpha = _blinkerAlpha;
					yield return null;
				}

				if (this.enabled)
				{
					yield return new WaitForSeconds(0.5f);
				}
			}

			// Resets the outline to full alpha and clears _blinker once the loop ends.
			StopBlinker();
		}
	}
}
