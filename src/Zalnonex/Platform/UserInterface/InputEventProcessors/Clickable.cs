/*
 * Turns Unity pointer down, up and click events on this object into C# events, gated by
 * interactivityEnabled, the component's enabled flag, an event not yet marked used, and the
 * allowModifier/anyModifierPressed check. _isDown ties an up to an earlier accepted down. Each
 * handler calls Propagate afterwards whether or not it raised anything. The DoSimulated methods
 * push made-up left-button events through the same handlers, and OnDestroy drops all subscribers.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors {


using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;


public class Clickable
	: Mouseable
		, IPointerDownHandler
		, IPointerUpHandler
		, IPointerClickHandler
		, IKeyboardNavigationDynamicAccepter
	{
		// event-handling-related

		public event Action<Clickable>	OnLeftDown;
		public event Action<Clickable>	OnLeftUp;
		public event Action<Clickable>	OnClick;
		public event Action<Clickable>	OnLeftClick;

		/// <summary>
		/// Set only by a down that passed the gate and modifier check, and cleared by the next up,
		/// so OnLeftUp never fires for a press that began elsewhere or was refused.
		/// </summary>
		private bool	_isDown;

		public void	OnPointerDown(PointerEventData eventData)
		{
			if (interactivityEnabled && enabled && !eventData.used)
			{
				StoreEventData(eventData);
				SetModifierKeyFlags();

				if (allowModifier || !anyModifierPressed)
				{
					_isDown = true;

					if (eventData.button == PointerEventData.InputButton.Left && OnLeftDown != null)
					{
						OnLeftDown(this);
					}
				}
			}

			// Runs outside the gate, so Propagate sees every pointer down, handled here or not.
			this.Propagate<IPointerDownHandler>(eventData);
		}

		public void	OnPointerUp(PointerEventData eventData)
		{
			if (_isDown)
			{
				// Cleared before the gate check, so a refused up still ends the pending press.
				_isDown = false;

				if (interactivityEnabled && enabled && !eventData.used)
				{
					StoreEventData(eventData);
					SetModifierKeyFlags();

					if (eventData.button == PointerEventData.InputButton.Left && OnLeftUp != null)
					{
						OnLeftUp(this);
					}
				}
			}

			this.Propagate<IPointerUpHandler>(eventData);
		}

		public void	OnPointerClick(PointerEventData eventData)
		{
			if (interactivityEnabled && enabled && !eventData.used)
			{
				StoreEventData(eventData);
				SetModifierKeyFlags();

				if (allowModifier || !anyModifierPressed)
				{
					if (OnClick != null)
					{
						OnClick(this);
					}

					// Checks used again because an OnClick listener may mark the event used, which
					// then suppresses OnLeftClick.
					if (!eventData.used && eventData.button == PointerEventData.InputButton.Left && OnLeftClick != null)
					{
						OnLeftClick(this);
					}
				}
			}

			this.Propagate<IPointerClickHandler>(eventData);
		}

		public void	DoSimulatedOnPointerDown()
		{
			OnPointerDown(MakeSimulatedEventData());
		}

		public void	DoSimulatedOnPointerUp()
		{
			OnPointerUp(MakeSimulatedEventData());
		}

		public void	DoSimulatedOnPointerClick()
		{
			OnPointerClick(MakeSimulatedEventData());
		}

		private PointerEventData	MakeSimulatedEventData()
		{
			// A fresh event is unused and set to the left button, so simulated presses pass the
			// used check and also raise the Left events.
			PointerEventData simulatedEventData = new PointerEventData(EventSystem.current);
			simulatedEventData.button = PointerEventData.InputButton.Left;
			simulatedEventData.position = gameObject.transform.position;
			return simulatedEventData;
		}

		// internal-related

		private void	OnDestroy()
		{
			// Clearing the events releases every listener reference held by this destroyed
			// component.
			OnLeftDown =
					null;
			OnLeftUp =
					null;
			OnClick =
					null;
			OnLeftClick =
					null;
		}

		// accessors -- IKeyboardNavigationDynamicAccepter-related

		GameObject	IKeyboardNavigationDynamicAccepter.gameObject
		{
			get => gameObject;
		}

		public bool	acceptKeyboardNavigation
		{
			// Keyboard navigation follows only the component's enabled flag, not
			// interactivityEnabled.
			get => enabled;
		}
	}


} // namespace
