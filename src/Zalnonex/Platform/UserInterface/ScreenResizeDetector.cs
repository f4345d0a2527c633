/*
 * Polls Screen.width and Screen.height each Update against the size saved in Awake, stores any new
 * size and raises OnResize once per change; OnDestroy drops its listeners.
 */
using System;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface
{
	/// <summary>
	/// Tells its listeners when the screen size changes.
	/// </summary>
	public class ScreenResizeDetector : MonoBehaviour
	{
		public event Action OnResize;

		private int _width;
		private int _height;

		private void Awake()
		{
			_width = Screen.width;
			_height = Screen.height;
		}

		private void Update()
		{
			if (Screen.width != _width || Screen.height != _height)
			{
				_width = Screen.width;
				_height = Screen.height;
				if (OnResize != null)
					OnResize();
			}
		}

		private void OnDestroy()
		{
			OnResize = null;
		}
	}
}
