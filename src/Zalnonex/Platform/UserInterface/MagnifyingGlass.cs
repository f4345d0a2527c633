/*
 * Builds the magnifier entirely in Awake: a canvas sorted on top, a child RawImage showing a
 * 300-pixel render texture, a rounded black rim, and a disabled orthographic camera writing into
 * that texture. Each LateUpdate moves the object and its camera to
 * KeyboardNavigation.virtualMousePosition, then renders the camera by hand. OnDestroy releases the
 * texture.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// A round lens that follows the (virtual) mouse and shows the screen under it magnified, drawn by a camera of
	/// its own into a render texture. While it is open the arrow keys move the virtual mouse (KeyboardNavigation).
	/// </summary>
	public class MagnifyingGlass : MonoBehaviour
	{
		private const float SIZE = 300f;
		private const float MAGNIFICATION = 2f;

		private RectTransform _rectTransformComponent;
		private Camera _cameraComponent;
		private RenderTexture _renderTexture;

		private void Awake()
		{
			// The added RectTransform gives the object a sizeDelta, used here to make a 300 by 300
			// box.
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			_rectTransformComponent.sizeDelta = new Vector2(SIZE, SIZE);

			Canvas canvasComponent = gameObject.AddComponent<Canvas>();
			canvasComponent.overrideSorting = true;
			// short.MaxValue places this canvas above any canvas with a lower sorting order.
			canvasComponent.sortingOrder = short.MaxValue;

			_renderTexture = new RenderTexture((int)SIZE, (int)SIZE, 0);
			GameObject lens = new GameObject("Lens");
			lens.transform.SetParent(transform, false);
			RectTransform lensRectTransform = lens.AddComponent<RectTransform>();
			lensRectTransform.anchorMin = new Vector2(0f, 0f);
			lensRectTransform.anchorMax = new Vector2(1f, 1f);
			lensRectTransform.sizeDelta = new Vector2(0f, 0f);
			RawImage lensImage = lens.AddComponent<RawImage>();
			lensImage.texture = _renderTexture;
			lensImage.raycastTarget = false;

			RawImageRounded rim = gameObject.AddComponent<RawImageRounded>();
			rim.color = Color.clear;
			rim.strokeColor = Color.black;
			rim.strokeWeight = 4f;
			rim.radius = SIZE * 0.5f;
			rim.raycastTarget = false;

			GameObject cameraObject = new GameObject("Magnifying Glass Camera");
			cameraObject.transform.SetParent(transform, false);
			_cameraComponent = cameraObject.AddComponent<Camera>();
			_cameraComponent.orthographic = true;
			_cameraComponent.targetTexture = _renderTexture;
			// Disabled so the camera does not render on its own; LateUpdate calls Render once per
			// frame after the positions are set.
			_cameraComponent.enabled = false;
		}

		private void LateUpdate()
		{
			Vector3 center = KeyboardNavigation.virtualMousePosition;
			transform.position = center;
			// Half the visible height is 300 * 0.5 / 2 = 75 units. That puts 150 units into the
			// 300-pixel texture, so each unit is drawn twice as large.
			_cameraComponent.orthographicSize = SIZE * 0.5f / MAGNIFICATION;
			// The z of -1 sets the camera back from the z = 0 plane it looks at, while x and y
			// follow the pointer.
			_cameraComponent.transform.position = new Vector3(center.x, center.y, -1f);
			_cameraComponent.Render();
		}

		private void OnDestroy()
		{
			if (_renderTexture != null)
				_renderTexture.Release();
		}
	}
}
