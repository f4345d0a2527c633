/*
 * Moves a UI element with the pointer while the configured mouse button is held, and the
 * DoSimulated methods can drive it without a real pointer. A valid press records the pointer
 * position and the element-to-pointer offset. A drag start raises the element's Canvas to the
 * dragged-item sorting order. Each drag step either moves the element or, when OnDraggableDrag has
 * subscribers, only notifies them. The drag end restores the saved sorting. Start must have run
 * first, because the drag handlers use the Canvas it creates.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors {


using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;


public class Draggable
	: Mouseable
		, IPointerDownHandler
		, IPointerUpHandler
		, IBeginDragHandler
		, IDragHandler
		, IEndDragHandler
		, IKeyboardNavigationDynamicAccepter
	{
		// event-handling-related

		public event Action<Draggable>	OnDraggableBeginDrag;
		public event Action<Draggable>	OnDraggableDrag;
		public event Action<Draggable>	OnDraggableEndDrag;

		/// <summary>
		/// Set in Start; OnBeginDrag and OnEndDrag dereference it directly.
		/// </summary>
		private Canvas	_canvasComponent;
		private bool	_overrideSortingWhenDragging	= true;

		/// <summary>
		/// Sorting settings saved at every drag start and written back at the end, whether or not
		/// the override was applied.
		/// </summary>
		private bool	_overrideSortingValueWhenDragStarted;
		private int		_sortingOrderValueWhenDragStarted;

		private MouseButton	_mouseButton;
		/// <summary>
		/// Set by a press with the configured button and cleared on every pointer up; OnBeginDrag
		/// starts a drag only while it is set.
		/// </summary>
		private bool		_validMouseButtonDown;
		private bool		_dragging;

		private Vector2	_initialDraggerPosition;
		/// <summary>
		/// Element position minus pointer position at the press. Example: element (100,50), press
		/// (90,40) gives offset (10,10), so a pointer at (200,60) puts the element at (210,70).
		/// </summary>
		private Vector3	_dragOffset;

		private bool	_lockX;
		private bool	_lockY;

		public void	OnPointerDown(PointerEventData eventData)
		{
			if (interactivityEnabled && enabled && !eventData.used)
			{
				// With modifiers disallowed and one held, a left, middle or right press only
				// stores the event and flags; no press is recorded, so no drag can follow.
				if (!allowModifier && anyModifierPressed)
				{
					if (eventData.button == PointerEventData.InputButton.Left)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
					}
					else if (eventData.button == PointerEventData.InputButton.Middle)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
					}
					else if (eventData.button == PointerEventData.InputButton.Right)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
					}
				}
				else if (!_dragging && !_validMouseButtonDown)
				{
					if (eventData.button == PointerEventData.InputButton.Left && _mouseButton == MouseButton.Left)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
						_validMouseButtonDown = true;

						_initialDraggerPosition = eventData.position;
						_dragOffset = gameObject.transform.position - (Vector3)eventData.position;
					}
					else if (eventData.button == PointerEventData.InputButton.Middle && _mouseButton == MouseButton.Middle)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
						_validMouseButtonDown = true;

						_initialDraggerPosition = eventData.position;
						_dragOffset = gameObject.transform.position - (Vector3)eventData.position;
					}
					else if (eventData.button == PointerEventData.InputButton.Right && _mouseButton == MouseButton.Right)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
						_validMouseButtonDown = true;

						_initialDraggerPosition = eventData.position;
						_dragOffset = gameObject.transform.position - (Vector3)eventData.position;
					}
				}
			}

			if (_validMouseButtonDown)
			{
				StopPropagation();
			}

			this.Propagate(eventData);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// Releasing during a drag ends it here; a later OnEndDrag then finds _dragging false
			// and only propagates.
			if (_validMouseButtonDown && _dragging)
			{
				OnEndDrag(eventData);

				StopPropagation();
			}

			// Cleared on every release, valid or not.
			_validMouseButtonDown = false;

			this.Propagate(eventData);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (interactivityEnabled && enabled && !eventData.used)
			{
				// Same modifier rule as OnPointerDown: with modifiers disallowed and one held,
				// left, middle and right drags are refused, while other buttons pass.
				if (allowModifier || !anyModifierPressed || (
					eventData.button != PointerEventData.InputButton.Left
					&& eventData.button != PointerEventData.InputButton.Middle
					&& eventData.button != PointerEventData.InputButton.Right
				))
				{
					if (!_dragging && _validMouseButtonDown)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
						_dragging = true;

						// Saved before any override so OnEndDrag restores exactly the pre-drag
						// values.
						_overrideSortingValueWhenDragStarted = _canvasComponent.overrideSorting;
						_sortingOrderValueWhenDragStarted = _canvasComponent.sortingOrder;

						if (_overrideSortingWhenDragging)
						{
							_canvasComponent.overrideSorting = true;
							_canvasComponent.sortingOrder = SortingOrder.ITEMS_BEING_DRAGGED;
						}

						if (OnDraggableBeginDrag != null)
						{
							OnDraggableBeginDrag(this);
						}
					}
				}
			}

			this.Propagate(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (interactivityEnabled && enabled && !eventData.used)
			{
				if (allowModifier || !anyModifierPressed || (
					eventData.button != PointerEventData.InputButton.Left
					&& eventData.button != PointerEventData.InputButton.Middle
					&& eventData.button != PointerEventData.InputButton.Right
				))
				{
					if (_dragging)
					{
						// A locked axis takes the element's current coordinate minus the offset,
						// so the move below leaves it unchanged. Example: x 210, offset 10 gives
						// pointer x 200, and 200 + 10 is 210 again.
						if (lockX)
						{
							eventData.position = new Vector2(
								gameObject.GetComponent<RectTransform>().position.x - dragOffset.x,
								eventData.position.y
							);
						}

						if (lockY)
						{
							eventData.position = new Vector2(
								eventData.position.x,
								gameObject.GetComponent<RectTransform>().position.y - dragOffset.y
							);
						}

						StoreEventData(eventData);
						SetModifierKeyFlags();

						// When any handler is attached, it takes over positioning and the element
						// is not moved here.
						if (OnDraggableDrag != null)
						{
							OnDraggableDrag(this);
						}
						else
						{
							gameObject.GetComponent<RectTransform>().position = (Vector3)(eventData.position) + dragOffset;
						}
					}
				}
			}

			this.Propagate(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (interactivityEnabled && enabled && !eventData.used)
			{
				if (allowModifier || !anyModifierPressed || (
					eventData.button != PointerEventData.InputButton.Left
					&& eventData.button != PointerEventData.InputButton.Middle
					&& eventData.button != PointerEventData.InputButton.Right
				))
				{
					if (_dragging)
					{
						StoreEventData(eventData);
						SetModifierKeyFlags();
						_dragging = false;

						_canvasComponent.overrideSorting = _overrideSortingValueWhenDragStarted;
						_canvasComponent.sortingOrder = _sortingOrderValueWhenDragStarted;

						if (OnDraggableEndDrag != null)
						{
							OnDraggableEndDrag(this);
						}
					}
				}
			}

			this.Propagate(eventData);
		}

		public void DoSimulatedOnBeginDrag()
		{
			// Simulates a left press at the element's own position, giving an x/y offset of zero,
			// then a drag start; if mouseButton isn't Left or a modifier blocks it, no drag
			// begins.
			if (!_dragging)
			{
				eventData = new PointerEventData(EventSystem.current);
				eventData.button = PointerEventData.InputButton.Left;
				eventData.position = gameObject.transform.position;

				OnPointerDown(eventData);
				// Reset clears the event's used state before it is reused, since OnBeginDrag
				// ignores used events.
				eventData.Reset();
				OnBeginDrag(eventData);
			}
		}

		public void DoSimulatedOnDrag(Vector2 position)
		{
			if (_dragging)
			{
				eventData = new PointerEventData(EventSystem.current);
				eventData.delta = position - (Vector2)gameObject.transform.position;
				eventData.position = position;

				OnDrag(eventData);
			}
		}

		public void DoSimulatedOnEndDrag()
		{
			if (_dragging)
			{
				eventData = new PointerEventData(EventSystem.current);
				eventData.position = gameObject.transform.position;

				// OnPointerUp ends the drag itself while a press is held, leaving the following
				// OnEndDrag to only propagate.
				OnPointerUp(eventData);
				OnEndDrag(eventData);
			}
		}

		public void DoSimulatedOnCancelDrag()
		{
			if (_dragging)
			{
				// Moves back to the pointer position recorded at the press, which with the offset
				// returns the element to where it was grabbed, then ends the drag.
				DoSimulatedOnDrag(_initialDraggerPosition);
				DoSimulatedOnEndDrag();
			}
		}

		// internal-related

		private void	Start()
		{
			// Its own Canvas lets the sorting order be raised while dragging, and the
			// GraphicRaycaster keeps graphics under that Canvas receiving pointer events.
			_canvasComponent = gameObject.AddOrGetComponent<Canvas>();
			_canvasComponent.vertexColorAlwaysGammaSpace = true;
			gameObject.AddOrGetComponent<GraphicRaycaster>();
		}

		private void	OnDestroy()
		{
			// Drops all subscribers so no handler is kept referenced after destruction.
			OnDraggableBeginDrag =
					null;
			OnDraggableDrag =
					null;
			OnDraggableEndDrag =
					null;
		}

		// accessors -- IKeyboardNavigationDynamicAccepter-related

		GameObject	IKeyboardNavigationDynamicAccepter.gameObject
		{
			get => gameObject;
		}

		public bool	acceptKeyboardNavigation
		{
			// Keyboard navigation is accepted whenever this component is enabled.
			get => enabled;
		}

		public Vector3	dragOffset
		{
			get => _dragOffset;
		}

		public bool	lockX
		{
			get => _lockX;
			set => _lockX = value;
		}

		public bool	lockY
		{
			get => _lockY;
			set => _lockY = value;
		}

		public bool	overrideSortingWhenDragging
		{
			// Write-only; it defaults to true, so a drag raises sorting unless this is set false.
			set => _overrideSortingWhenDragging = value;
		}

		public MouseButton	mouseButton
		{
			get => _mouseButton;
			set => _mouseButton = value;
		}

		public Vector2	initialWorldMousePosition
		{
			// Returns the pointer position captured at the last valid press.
			get => _initialDraggerPosition;
		}
	}


} // namespace
