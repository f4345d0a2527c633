/*
 * Tracks whether the pointer is over this UI element and raises enter and exit events once per
 * transition, storing the event data and a snapshot of modifier keys first. Each pointer callback
 * hands the event on through the Propagate extension whether or not the hover state changed. With
 * touch input, a release schedules a synthetic exit at the end of the frame if the element is
 * still hovered.
 */
using System;
using System.Collections;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public class Hoverable : Mouseable, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IKeyboardNavigationDynamicAccepter
    {
        private bool _isHovered;

        private event Action<Hoverable> _onHoverableEnter;
        public event Action<Hoverable> OnHoverableEnter
        {
            add { _onHoverableEnter += value; }
            remove { _onHoverableEnter -= value; }
        }
        private event Action<Hoverable> _onHoverableExit;
        public event Action<Hoverable> OnHoverableExit
        {
            add { _onHoverableExit += value; }
            remove { _onHoverableExit -= value; }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The _isHovered guard ignores repeated enters; a used event or a disabled component
            // changes nothing, but the event is still propagated.
            if (_isHovered == false && interactivityEnabled && enabled && eventData.used == false)
            {
                // With touch input, an enter while no finger is down returns early, so it is
                // neither handled nor propagated.
                if (usingTouchInput && Input.touchCount == 0)
                    return;
                _isHovered = true;
                StoreEventData(eventData);
                SetModifierKeyFlags();
                if (_onHoverableEnter != null)
                    _onHoverableEnter(this);
            }
            this.Propagate<IPointerEnterHandler>(eventData);

        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_isHovered && interactivityEnabled && enabled && eventData.used == false)
            {
                _isHovered = false;
                StoreEventData(eventData);
                SetModifierKeyFlags();
                if (_onHoverableExit != null)
                    _onHoverableExit(this);
            }
            this.Propagate<IPointerExitHandler>(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this.Propagate<IPointerDownHandler>(eventData);
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            if (usingTouchInput)
                StartCoroutine(ExecutePointerExitAtEndOfCurrentFrameRoutine());
            this.Propagate<IPointerUpHandler>(eventData);
        }

        /// <summary>
        /// Replaces the stored event data with one at this object's transform position, then passes
        /// the same guards as a real enter.
        /// </summary>
        public void DoSimulatedOnPointerEnter()
        {
            eventData = new PointerEventData(EventSystem.current);
            eventData.position = gameObject.transform.position;
            OnPointerEnter(eventData);
        }
        public void DoSimulatedOnPointerExit()
        {
            eventData = new PointerEventData(EventSystem.current);
            eventData.position = gameObject.transform.position;
            OnPointerExit(eventData);
        }

        private IEnumerator ExecutePointerExitAtEndOfCurrentFrameRoutine()
        {
            yield return new WaitForEndOfFrame();
            if (_isHovered)
                this.ExecuteFakeEvent<IPointerExitHandler>(ExecuteEvents.pointerExitHandler);
        }

        /// <summary>
        /// Raises exit for any subscriber even if the element was not hovered, then drops all
        /// subscribers.
        /// </summary>
        private void OnDestroy()
        {
            if (gameObject != null && _onHoverableExit != null)
                _onHoverableExit(this);
            _onHoverableEnter = null;
            _onHoverableExit = null;
        }

        /// <summary>
        /// Keyboard navigation follows only the component's enabled flag.
        /// </summary>
        public bool acceptKeyboardNavigation
        {
            get
            {
                return enabled;
            }
        }

        GameObject IKeyboardNavigationDynamicAccepter.gameObject
        {
            get
            {
                return gameObject;
            }
        }
    }
}
