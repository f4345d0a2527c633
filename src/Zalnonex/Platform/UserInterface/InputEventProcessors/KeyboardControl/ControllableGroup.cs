/*
 * A MonoBehaviour implementing IControllableGroup with no members of its own.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public class ControllableGroup : MonoBehaviour, IControllableGroup
	{
		public ControllableGroup()
		{
		}
	}
}
