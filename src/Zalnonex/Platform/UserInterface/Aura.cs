/*
 * Pulses a stretched overlay on its parent. While both running and visible are set, Update
 * advances a one-second clock each frame, and SetPulse maps that clock to scale and alpha. The
 * running and visible setters only change their flag and redraw through SetPulse. So hiding the
 * aura freezes the clock, and showing it resumes the cycle where it stopped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// A glowing ellipse over its parent that pulses (grows and fades out, again and again) while it is running and visible,
	/// to draw the eye to the parent. It takes no pointer events.
	/// </summary>
	public class Aura : MonoBehaviour
	{
		private const float PULSE_SECONDS = 1f;
		private const float PULSE_GROWTH = 0.5f;

		private CanvasGroup _canvasGroupComponent;
		private RawImageAura _rawImageAuraComponent;
		private bool _running;
		private bool _visible = true;
		private float _time;

		public Color color
		{
			set { _rawImageAuraComponent.color = value; }
		}

		public bool fitUniform
		{
			set { _rawImageAuraComponent.fitUniform = value; }
		}

		public bool running
		{
			set
			{
				if (value && !_running)
				{
					// Only a start from stopped resets the cycle; setting true while already
					// running keeps the current phase.
					_time = 0f;
				}
				_running = value;
				SetPulse();
			}
		}

		public bool visible
		{
			set
			{
				_visible = value;
				SetPulse();
			}
		}

		private void Awake()
		{
			// Anchors 0..1 with zero sizeDelta stretch the rect to fill the parent exactly.
			RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0f, 0f);
			rectTransform.anchorMax = new Vector2(1f, 1f);
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
			rectTransform.sizeDelta = new Vector2(0f, 0f);

			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
			_canvasGroupComponent.blocksRaycasts = false;
			_canvasGroupComponent.interactable = false;

			_rawImageAuraComponent = gameObject.AddComponent<RawImageAura>();
			_rawImageAuraComponent.raycastTarget = false;

			SetPulse();
		}

		private void Update()
		{
			if (_running && _visible)
			{
				// The modulo wraps the clock, e.g. 0.9 + 0.2 gives 0.1, starting a fresh pulse.
				_time = (_time + Time.deltaTime) % PULSE_SECONDS;
				SetPulse();
			}
		}

		private void SetPulse()
		{
			float percent = _time / PULSE_SECONDS;
			// percent runs 0 to 1: at _time 0.25 the scale is 1.125 and the alpha 0.75, reaching
			// 1.5 times the size just as the alpha reaches zero.
			transform.localScale = Vector3.one * (1f + PULSE_GROWTH * percent);
			_canvasGroupComponent.alpha = _running && _visible ? 1f - percent : 0f;
		}
	}
}
