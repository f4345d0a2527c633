/*
 * Declares only a GameObject property, with no flag to switch it off.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IKeyboardNavigationIgnorer
	{
		GameObject gameObject { get; }
	}
}
