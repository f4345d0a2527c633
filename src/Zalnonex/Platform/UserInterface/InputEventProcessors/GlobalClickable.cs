/*
 * Reports mouse button presses and releases to subscribers on whichever GlobalClickable ranks
 * first, then passes each event down the ranking. On a press it can first fill raycastResults by
 * querying every GraphicRaycaster in the scene, then raises the general down event followed by the
 * left, middle or right one. On a release it raises up, button-specific up, click and
 * button-specific click in that order. A handler calling StopPropagation skips the remaining
 * stages and the components below, and a stopped press also suppresses this component's next
 * release.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.UserInterface.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public class GlobalClickable : Eventable<GlobalClickable>
    {
        /// <summary>
        /// The same list object is handed out by raycastResults and is cleared at the start of each
        /// press, so its contents describe only the latest press.
        /// </summary>
        private List<RaycastResult> _raycastResults = new List<RaycastResult>();

        private event Action<GlobalClickable> _onDown;
        public event Action<GlobalClickable> OnDown
        {
            add { _onDown += value; }
            remove { _onDown -= value; }
        }
        private event Action<GlobalClickable> _onLeftDown;
        public event Action<GlobalClickable> OnLeftDown
        {
            add { _onLeftDown += value; }
            remove { _onLeftDown -= value; }
        }
        private event Action<GlobalClickable> _onMiddleDown;
        public event Action<GlobalClickable> OnMiddleDown
        {
            add { _onMiddleDown += value; }
            remove { _onMiddleDown -= value; }
        }
        private event Action<GlobalClickable> _onRightDown;
        public event Action<GlobalClickable> OnRightDown
        {
            add { _onRightDown += value; }
            remove { _onRightDown -= value; }
        }

        private event Action<GlobalClickable> _onUp;
        public event Action<GlobalClickable> OnUp
        {
            add { _onUp += value; }
            remove { _onUp -= value; }
        }
        private event Action<GlobalClickable> _onLeftUp;
        public event Action<GlobalClickable> OnLeftUp
        {
            add { _onLeftUp += value; }
            remove { _onLeftUp -= value; }
        }
        private event Action<GlobalClickable> _onMiddleUp;
        public event Action<GlobalClickable> OnMiddleUp
        {
            add { _onMiddleUp += value; }
            remove { _onMiddleUp -= value; }
        }
        private event Action<GlobalClickable> _onRightUp;
        public event Action<GlobalClickable> OnRightUp
        {
            add { _onRightUp += value; }
            remove { _onRightUp -= value; }
        }

        private event Action<GlobalClickable> _onClick;
        public event Action<GlobalClickable> OnClick
        {
            add { _onClick += value; }
            remove { _onClick -= value; }
        }
        private event Action<GlobalClickable> _onLeftClick;
        public event Action<GlobalClickable> OnLeftClick
        {
            add { _onLeftClick += value; }
            remove { _onLeftClick -= value; }
        }
        private event Action<GlobalClickable> _onMiddleClick;
        public event Action<GlobalClickable> OnMiddleClick
        {
            add { _onMiddleClick += value; }
            remove { _onMiddleClick -= value; }
        }
        private event Action<GlobalClickable> _onRightClick;
        public event Action<GlobalClickable> OnRightClick
        {
            add { _onRightClick += value; }
            remove { _onRightClick -= value; }
        }

        /// <summary>
        /// Write-only switch; turning it off empties the results at once, and while it is off each
        /// press leaves the list empty.
        /// </summary>
        private bool _generateRaycastResults;
        public bool generateRaycastResults
        {
            set
            {
                _generateRaycastResults = value;
                if (!_generateRaycastResults)
                    _raycastResults.Clear();
            }
        }
        public List<RaycastResult> raycastResults
        {
            get
            {
                return _raycastResults;
            }
        }

        /// <summary>
        /// Runs a left-button press and release as if they came from OnGUI, so they only act when
        /// this component ranks first; otherwise both are ignored.
        /// </summary>
        public void DoSimulatedOnPointerClick()
        {
            Event onPointerDown = new Event();
            onPointerDown.button = 0;
            onPointerDown.type = EventType.MouseDown;
            ExecuteEvent(onPointerDown, false);

            Event onPointerUp = new Event();
            onPointerUp.button = 0;
            onPointerUp.type = EventType.MouseUp;
            ExecuteEvent(onPointerUp, false);
        }

        /// <summary>
        /// Leaves the shared ranking first, then drops the click subscribers.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _onClick = null;
        }

        protected override bool IsEventTypeToHandle(EventType eventType)
        {
            return (eventType == EventType.MouseDown || eventType == EventType.MouseUp);
        }

        /// <summary>
        /// The parameter shadows the currentEvent property: Use() marks the incoming event, so
        /// other instances' OnGUI treat it as used, while handlers work on the unused copy in the
        /// property. A release is ignored if StopPropagation was called during this component's
        /// last press.
        /// </summary>
        protected override void ExecuteEvent(Event currentEvent, bool forPropagation)
        {
            if (forPropagation == false && IsFirstItemToProcess(this) == false)
                return;

            this.currentEvent = new Event(currentEvent);

            if (interactivityEnabled && enabled && this.currentEvent != null && this.currentEvent.type != EventType.Used)
            {
                if (this.currentEvent.type == EventType.MouseDown)
                {
                    // Reset on each press so the flag reflects only this press when its release
                    // arrives.
                    stoppedPropagationOnDownEvent = false;
                    currentEvent.Use();
                    ProcessMouseDown();
                }
                else if (this.currentEvent.type == EventType.MouseUp && stoppedPropagationOnDownEvent == false)
                {
                    currentEvent.Use();
                    ProcessMouseUp();
                }
            }
        }

        /// <summary>
        /// Raycasts run before any handler so down subscribers can read raycastResults. Each stage
        /// checks for Used, so a handler calling StopPropagation skips later stages; Propagate
        /// still runs, but the next component receives a used copy and does nothing. Button 0 is
        /// left, 1 right and 2 middle; other buttons reach only the general event.
        /// </summary>
        private void ProcessMouseDown()
        {
            CastRays();

            if (currentEvent.type != EventType.Used)
            {
                if (_onDown != null)
                    _onDown(this);
            }

            if (currentEvent.type != EventType.Used)
            {
                if (currentEvent.button == 0)
                {
                    if (_onLeftDown != null)
                        _onLeftDown(this);
                }
                else if (currentEvent.button == 2)
                {
                    if (_onMiddleDown != null)
                        _onMiddleDown(this);
                }
                else if (currentEvent.button == 1)
                {
                    if (_onRightDown != null)
                        _onRightDown(this);
                }
            }

            Propagate();
        }

        /// <summary>
        /// Click events fire on every release that reaches this component, right after the up
        /// events, with no check of where the press happened; a used event skips any remaining
        /// stage.
        /// </summary>
        private void ProcessMouseUp()
        {
            if (currentEvent.type != EventType.Used)
            {
                if (_onUp != null)
                    _onUp(this);
            }

            if (currentEvent.type != EventType.Used)
            {
                if (currentEvent.button == 0)
                {
                    if (_onLeftUp != null)
                        _onLeftUp(this);
                }
                else if (currentEvent.button == 2)
                {
                    if (_onMiddleUp != null)
                        _onMiddleUp(this);
                }
                else if (currentEvent.button == 1)
                {
                    if (_onRightUp != null)
                        _onRightUp(this);
                }
            }

            if (currentEvent.type != EventType.Used)
            {
                if (_onClick != null)
                    _onClick(this);
            }

            if (currentEvent.type != EventType.Used)
            {
                if (currentEvent.button == 0)
                {
                    if (_onLeftClick != null)
                        _onLeftClick(this);
                }
                else if (currentEvent.button == 2)
                {
                    if (_onMiddleClick != null)
                        _onMiddleClick(this);
                }
                else if (currentEvent.button == 1)
                {
                    if (_onRightClick != null)
                        _onRightClick(this);
                }
            }

            Propagate();
        }

        /// <summary>
        /// GraphicRaycaster.Raycast appends, so hits from all raycasters collect into one list in
        /// the instance-ID order returned by FindObjectsByType.
        /// </summary>
        private void CastRays()
        {
            if (_generateRaycastResults)
            {
                _raycastResults.Clear();
                GraphicRaycaster[] graphicRaycasters = GameObject.FindObjectsByType<GraphicRaycaster>(FindObjectsSortMode.InstanceID);
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                eventData.position = this.worldMousePosition;
                for (int i = 0; i < graphicRaycasters.Length; ++i)
                    graphicRaycasters[i].Raycast(eventData, _raycastResults);
            }
            else
                _raycastResults.Clear();
        }
    }
}
