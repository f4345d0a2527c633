/*
 * Slides a menu bar up out of view when the mouse leaves the screen strip the bar covers, and back
 * in when the mouse returns; while PlatformSettings.autoHideMenu is off the bar is kept shown.
 * Start fills the fields one frame late and Update does nothing until then. Show and Hide flip
 * _menuVisible, so each change of state starts one tween rather than one per frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Tweening;

namespace Zalnonex.Platform.Devplat.UserInterface.Menus
{
	[RequireComponent(typeof(RectTransform))]
	public class MenuBarAutoHide : MonoBehaviour
	{
		private RectTransform _rectTransformComponent;
		private UnityTween _unityTween;
		private bool _menuVisible = true;

		private IEnumerator Start()
		{
			yield return null; //Wait for canvas and scaler to assign their values.
			_rectTransformComponent = gameObject.GetComponent<RectTransform>();
			_unityTween = gameObject.AddComponent<UnityTween>();
		}

		private void Update()
		{
			if (_rectTransformComponent == null) return;

			if (PlatformSettings.autoHideMenu)
			{
				Vector2 mousePosition = Input.mousePosition;
				// Bottom edge of the menu strip in screen pixels. For a 1080 pixel screen, a rect
				// 40 units tall and a lossy scale of 1.5, this is 1080 - 60 = 1020.
				float showMenuAtY = Screen.height - (_rectTransformComponent.rect.height * gameObject.transform.lossyScale.y);
				bool mouseOnScreen = mousePosition.x >= 0 && mousePosition.x <= Screen.width && mousePosition.y >= 0 && mousePosition.y <= Screen.height;

				bool mouseInMenuArea = mouseOnScreen && mousePosition.y >= showMenuAtY;
				// With the mouse off screen neither branch runs, so the bar keeps its current
				// state.
				if (mouseOnScreen)
				{
					if (mouseInMenuArea)
					{
						Show();
					}
					else
					{
						Hide();
					}
				}
			}
			else
			{
				Show();
			}
		}

		private void Show()
		{
			if (_menuVisible) return;
			_menuVisible = true;
			StartTween(_rectTransformComponent.anchoredPosition.y, 0, 0, 0.125f);
		}

		private void Hide()
		{
			if (!_menuVisible) return;
			_menuVisible = false;
			// Raises the bar by its own height after a two second delay. Showing has no delay and
			// a shorter tween.
			StartTween(_rectTransformComponent.anchoredPosition.y, 0 + _rectTransformComponent.rect.height, 2, 0.25f);
		}

		private void StartTween(float currentPositionY, float targetPositionY, float delay, float duration)
		{
			// Removing the running tween first lets a show cut off a pending or running hide.
			// Starting from the current y keeps the motion continuous.
			_unityTween.Remove();

			TweenFloatValue floatValue = new TweenFloatValue(Time.time);
			floatValue.delay = delay;
			floatValue.begin = currentPositionY;
			floatValue.finish = targetPositionY;
			floatValue.duration = duration;
			floatValue.ease = Tweening.Easing.Ease.EaseInOutQuad;
			floatValue.OnMotionChange += (target) =>
			{
				Vector2 newPosition = _rectTransformComponent.anchoredPosition;
				newPosition.y = ((TweenFloatValue)target).currentValue;
				_rectTransformComponent.anchoredPosition = newPosition;
			};

			_unityTween.Add(floatValue, false);
		}
	}
}
