/*
 * Supplies a list of GameObjects through a read-only property.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IGameObjectProvider
	{
		List<GameObject> gameObjects { get; }
	}
}
