/*
 * Declares a single GameObject property; SliderControl implements it explicitly.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IKeyboardNavigationAccepter
	{
		GameObject gameObject { get; }
	}
}
