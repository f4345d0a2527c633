/*
 * Scrolls a truncated TextMeshPro label back and forth while the pointer hovers over it, so the
 * hidden part can be read. Start forces ellipsis overflow and registers hover and text-change
 * handlers. On hover enter with truncated text, a RawImage and Mask are added where missing, to
 * clip the text, and MarqueeCoroutine switches to overflow mode and slides the text rect. Hover
 * exit stops the coroutine, removes the added components, and restores the x position and the
 * ellipsis. The class also tells keyboard navigation when the field can be skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.UserInterface.Accessibility;
using TMPro;

namespace Zalnonex.Platform.TextField
{
	[RequireComponent(typeof(TextFieldBase))]
	public class TextFieldBaseMarquee : MonoBehaviour, IKeyboardNavigationDynamicIgnorer
	{
		public bool showBackgroundWhenHovered { set { _showBackgroundWhenHovered = value; } }
		public Color backgroundColor { set { _backgroundColor = value; } }

		/// <summary>
		/// Navigation skips the field unless its text overflows. When a screen reader is enabled
		/// and the object has an IAccessible, the field is never skipped.
		/// </summary>
		public bool ignoreKeyboardNavigation
		{
			get
			{
				bool screenReaderEnabled = ScreenReader.Instance != null && ScreenReader.Instance.enabled;
				IAccessible accessible;

				if (screenReaderEnabled && gameObject.TryGetComponent(out accessible))
				{
					return false;
				}

				return !isOverflowing;
			}
		}

		/// <summary>
		/// True while the text is truncated, or while the RawImage added by OnHoverableEnter still
		/// exists.
		/// </summary>
		bool isOverflowing { get { return _textMeshProUGuiComponent.isTextTruncated || _rawImageComponent != null; } }
		TextMeshProUGUI _textMeshProUGuiComponent;
		RectTransform _textFieldRectTransformComponent;
		Hoverable _hoverableComponent;
		TextOverflowModes _initialOverflowMode;
		float _initialX;
		RawImage _rawImageComponent;
		Mask _maskComponent;
		ContentSizeFitter _contentSizeFitterComponent;
		Color _backgroundColor = new Color(1, 1, 1);
		Coroutine _marqueeCoroutine;
		bool _showBackgroundWhenHovered;

		void Start ()
		{
			// The text may sit on a child object. The original overflow mode is saved so that
			// OnDestroy can restore it.
			_textMeshProUGuiComponent = gameObject.GetComponentInChildren<TextMeshProUGUI>();
			_textFieldRectTransformComponent = _textMeshProUGuiComponent.rectTransform;
			_initialOverflowMode = _textMeshProUGuiComponent.overflowMode;
			_textMeshProUGuiComponent.overflowMode = TextOverflowModes.Ellipsis;
			_hoverableComponent = gameObject.AddComponent<Hoverable>();
			_hoverableComponent.OnHoverableEnter += OnHoverableEnter;
			_hoverableComponent.OnHoverableExit += OnHoverableExit;
			_contentSizeFitterComponent = gameObject.AddComponent<ContentSizeFitter>();
			_contentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
		}

		void OnDestroy ()
		{
			TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);

			if (_marqueeCoroutine != null)
			{
				StopCoroutine(_marqueeCoroutine);
			}

			Destroy(_hoverableComponent);
			Destroy(_rawImageComponent);
			Destroy(_maskComponent);
			Destroy(_contentSizeFitterComponent);
			_textMeshProUGuiComponent.overflowMode = _initialOverflowMode;
		}

		/// <summary>
		/// Swaps non-breaking hyphens for plain ones in this field only. Setting the text raises
		/// the event again, but the second pass finds none and stops.
		/// </summary>
		void OnTextChanged (Object target)
		{
			if (target == _textMeshProUGuiComponent && _textMeshProUGuiComponent.text.Contains(Character.NON_BREAKING_HYPHEN))
			{
				_textMeshProUGuiComponent.text = _textMeshProUGuiComponent.text.Replace(Character.NON_BREAKING_HYPHEN, "-");
			}
		}

		/// <summary>
		/// Starts a marquee only when none is running and the text is truncated. With no Graphic on
		/// the object, a RawImage in _backgroundColor is added as the mask graphic, shown only if
		/// showBackgroundWhenHovered is set. If a Graphic already exists, only a missing Mask is
		/// added.
		/// </summary>
		void OnHoverableEnter (Hoverable target)
		{
			if (_marqueeCoroutine == null)
			{
				// The starting x is saved so that hover exit can put the text back.
				_initialX = _textFieldRectTransformComponent.localPosition.x;

				if (_textMeshProUGuiComponent.isTextTruncated)
				{
					if (gameObject.GetComponent<Graphic>() == null)
					{
						_rawImageComponent = gameObject.AddComponent<RawImage>();
						_rawImageComponent.color = _backgroundColor;

						if (gameObject.GetComponent<Mask>() == null)
						{
							_maskComponent = gameObject.AddComponent<Mask>();
							_maskComponent.showMaskGraphic = _showBackgroundWhenHovered;
						}
					}
					else if (gameObject.GetComponent<Mask>() == null)
					{
						_maskComponent = gameObject.AddComponent<Mask>();
					}

					_marqueeCoroutine = StartCoroutine(MarqueeCoroutine(_initialX));
				}
			}
		}

		void OnHoverableExit (Hoverable target)
		{
			if (_marqueeCoroutine != null)
			{
				StopCoroutine(_marqueeCoroutine);
				_marqueeCoroutine = null;
				Destroy(_rawImageComponent);
				_rawImageComponent = null;
				Destroy(_maskComponent);
				_maskComponent = null;
				Vector3 localPosition = _textFieldRectTransformComponent.localPosition;
				localPosition.x = _initialX;
				_textFieldRectTransformComponent.localPosition = localPosition;
				_textMeshProUGuiComponent.overflowMode = TextOverflowModes.Ellipsis;
			}
		}
		/// <summary>
		/// Measures the rendered width with the ellipsis, then in overflow mode. deltaX is how far
		/// the text must slide left for its end to show, plus the left and right margins. Centred
		/// text grows on both sides, so its start moves by half the growth; right-aligned text
		/// moves by all of it. Example: rendered width 500, rect 300, no margins gives deltaX 200.
		/// At 200 units per second that is a one-second slide, a 2-second pause, a one-second
		/// return and a 2-second pause, repeated.
		/// </summary>
		IEnumerator MarqueeCoroutine (float initialX)
		{
			float seconds = 2;
			float ratio;
			float velocity = 200;
			float delaySeconds = 2;
			_textMeshProUGuiComponent.ForceMeshUpdate();
			float initialWidth = _textMeshProUGuiComponent.renderedWidth;
			_textMeshProUGuiComponent.overflowMode = TextOverflowModes.Overflow;
			_textMeshProUGuiComponent.ForceMeshUpdate();
			UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(_textFieldRectTransformComponent);
			float deltaWidth = _textMeshProUGuiComponent.renderedWidth - initialWidth;
			Vector3 localPosition = _textFieldRectTransformComponent.localPosition;
			float deltaX = _textMeshProUGuiComponent.renderedWidth - _textFieldRectTransformComponent.rect.width;
			deltaX += _textMeshProUGuiComponent.margin.x + _textMeshProUGuiComponent.margin.z;

			if (_textMeshProUGuiComponent.IsCenterAligned())
			{
				initialX += deltaWidth * 0.5f;
			}
			else if (_textMeshProUGuiComponent.IsRightAligned())
			{
				initialX += deltaWidth;
			}

			seconds = deltaX / velocity;

			// A gap of 6 or less does not scroll. The text is held at its start and the coroutine
			// idles, which keeps _marqueeCoroutine set, so hovering again does not restart it.
			if (deltaX > 6)
			{
				while (true)
				{
					for (float t = 0; t < seconds; t += Time.deltaTime)
					{
						ratio = t / seconds;
						localPosition.x = Mathf.Lerp(initialX, initialX - deltaX, ratio);
						_textFieldRectTransformComponent.localPosition = localPosition;
						yield return null;
					}

					// The time loop stops short of ratio 1, so the text is snapped to the exact
					// end point.
					localPosition.x = Mathf.Lerp(initialX, initialX - deltaX, 1);
					_textFieldRectTransformComponent.localPosition = localPosition;

					for (float t = 0; t < delaySeconds; t += Time.deltaTime)
					{
						yield return null;
					}

					for (float t = 0; t < seconds; t += Time.deltaTime)
					{
						ratio = t / seconds;
						localPosition.x = Mathf.Lerp(initialX, initialX - deltaX, 1 - ratio);
						_textFieldRectTransformComponent.localPosition = localPosition;
						yield return null;
					}

					localPosition.x = Mathf.Lerp(initialX, initialX - deltaX, 0);
					_textFieldRectTransformComponent.localPosition = localPosition;

					for (float t = 0; t < delaySeconds; t += Time.deltaTime)
					{
						yield return null;
					}
				}
			}
			else
			{
				localPosition.x = initialX;
				_textFieldRectTransformComponent.localPosition = localPosition;

				while (true)
				{
					yield return null;
				}
			}
		}

		GameObject IKeyboardNavigationDynamicIgnorer.gameObject { get { return gameObject; } }
	}
}
