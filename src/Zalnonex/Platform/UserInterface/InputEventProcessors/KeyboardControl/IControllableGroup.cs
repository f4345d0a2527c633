/*
 * Marker interface that declares no members at all.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
	public interface IControllableGroup
	{
	}
}
