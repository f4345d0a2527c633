/*
 * Base MonoBehaviour for UI input processors: static flags shared by every instance hold a global
 * interactivity switch and whether touch was the most recent input.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors {
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;


public class BaseInputEventProcessor
	: MonoBehaviour
{
	// event-handling-related

	private static bool	_interactivityEnabled	= true;
	private static bool	_usingTouchInput		= false;

	private void	Update()
	{
		// Any touch sets touch mode and a key or mouse press with no touches clears it; frames
		// with neither keep the previous value.
		if (Input.touchCount > 0)
		{
			_usingTouchInput = true;
		}
		else if (Input.anyKeyDown)
		{
			_usingTouchInput = false;
		}
	}

	/// <summary>
	/// Sends a fresh, empty pointer event to this GameObject's T handlers, so no real position or
	/// button is carried.
	/// </summary>
	protected void	ExecuteFakeEvent<T>(ExecuteEvents.EventFunction<T> functor)
		where T : IEventSystemHandler
	{
		ExecuteEvents.Execute(
			gameObject,
			new PointerEventData(EventSystem.current),
			functor
		);
	}

	// public-interface

	public static bool	interactivityEnabled
	{
		get => _interactivityEnabled;
		set => _interactivityEnabled = value;
	}

	public static bool	usingTouchInput
	{
		get => _usingTouchInput;
	}
}


} // namespace
