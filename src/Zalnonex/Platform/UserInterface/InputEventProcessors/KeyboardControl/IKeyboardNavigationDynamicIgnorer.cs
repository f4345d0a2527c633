/*
 * Pairs a GameObject with an ignoreKeyboardNavigation flag read as a property each time.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IKeyboardNavigationDynamicIgnorer
	{
		bool ignoreKeyboardNavigation { get; }
		GameObject gameObject { get; }
	}
}
