/*
 * Supplies a single Rect through a read-only rect property.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IFocusRectProvider
	{
		Rect rect { get; }
	}
}
