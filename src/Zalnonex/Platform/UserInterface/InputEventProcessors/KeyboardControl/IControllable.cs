/*
 * Describes an item that keyboard control moves over: its GameObject, its kind (GameObject or
 * Link), one or several rectangles, a frame, ordering indices, selection, an accessibility node
 * and BeginCaching/EndCaching calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Accessibility;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IControllable
	{
		enum Type
		{
			GameObject,
			Link
		}

		GameObject gameObject { get; }
		Type type { get; }
		Rect rect { get; }
		List<Rect> rects { get; }
		Rect frame { get; }
		bool interactable { get; }
		int itemIndex { get; set; }
		bool selected { get; set; }
		int sortingOrder { get; }
		int tabIndex { get; set; }
		AccessibilityNode accessibilityNode { get; set; }

		void BeginCaching();
		void EndCaching();
	}
}
