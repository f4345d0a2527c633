/*
 * Copies the screen pixels under a RectTransform's world rectangle into a new texture once the
 * frame has been drawn, and passes it to the callback at that frame's end. The target needs a
 * MonoBehaviour to run the coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Captures what an object shows: the screen pixels under its rectangle, read once the frame is drawn.
	/// </summary>
	public static class ScreenshotUtilities
	{
		public static void CaptureScreenshot(GameObject target, Action<Texture2D> onComplete)
		{
			target.GetComponent<MonoBehaviour>().StartCoroutine(CaptureCoroutine(target, onComplete));
		}

		private static IEnumerator CaptureCoroutine(GameObject target, Action<Texture2D> onComplete)
		{
			yield return new WaitForEndOfFrame();

			Rect rect = ((RectTransform)target.transform).GetWorldRect();
			int x = Mathf.Clamp(Mathf.FloorToInt(rect.xMin), 0, Screen.width);
			int y = Mathf.Clamp(Mathf.FloorToInt(rect.yMin), 0, Screen.height);
			// The rectangle is clamped to the screen and kept at least 1 pixel: xMin -3.2, xMax
			// 50.4 on a 40-pixel-wide screen gives x 0, width 40.
			int width = Mathf.Max(1, Mathf.Clamp(Mathf.CeilToInt(rect.xMax), 0, Screen.width) - x);
			int height = Mathf.Max(1, Mathf.Clamp(Mathf.CeilToInt(rect.yMax), 0, Screen.height) - y);
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.ReadPixels(new Rect(x, y, width, height), 0, 0);
			texture.Apply();
			onComplete(texture);
		}
	}
}
