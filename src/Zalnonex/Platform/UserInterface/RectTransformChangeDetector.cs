/*
 * Each LateUpdate compares the RectTransform's rect, world position and lossy scale with the
 * values last remembered. On any difference it stores the new values, then raises OnChange, so one
 * change gives one notification.
 */
using System;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// Tells its listeners when the rectangle of its RectTransform changes (size, position or scale).
	/// </summary>
	public class RectTransformChangeDetector : MonoBehaviour
	{
		public event Action OnChange;

		private RectTransform _rectTransformComponent;
		private Rect _rect;
		private Vector3 _position;
		private Vector3 _scale;

		private void Awake()
		{
			_rectTransformComponent = gameObject.GetComponent<RectTransform>();
			Remember();
		}

		private void LateUpdate()
		{
			// Repeats the lookup in case no RectTransform existed at Awake; Remember did nothing
			// in that case.
			if (_rectTransformComponent == null)
				_rectTransformComponent = gameObject.GetComponent<RectTransform>();
			if (_rectTransformComponent != null && (_rectTransformComponent.rect != _rect || _rectTransformComponent.position != _position || _rectTransformComponent.lossyScale != _scale))
			{
				// The new baseline is stored before listeners run, so changes they make are picked
				// up on the next frame.
				Remember();
				if (OnChange != null)
					OnChange();
			}
		}

		private void Remember()
		{
			if (_rectTransformComponent != null)
			{
				_rect = _rectTransformComponent.rect;
				_position = _rectTransformComponent.position;
				_scale = _rectTransformComponent.lossyScale;
			}
		}

		private void OnDestroy()
		{
			OnChange = null;
		}
	}
}
