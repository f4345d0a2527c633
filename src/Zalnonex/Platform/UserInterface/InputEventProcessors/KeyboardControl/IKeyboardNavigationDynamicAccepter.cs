/*
 * Pairs a GameObject with a flag read on demand; Clickable returns its enabled state.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IKeyboardNavigationDynamicAccepter
	{
		bool acceptKeyboardNavigation { get; }
		GameObject gameObject { get; }
	}
}
