/*
 * Delivers IMGUI key presses and releases to the first-ranked Keyable, raising the Enter or Escape
 * events, then the general key event, and then deciding whether the key stays here or moves down
 * the ranking. When this object carries an InputBox or ComboBox that is the current component,
 * that control's settings decide per key whether Event.current gets back its unused type so the
 * control can act on it, or the key is propagated. A key from the on-screen keyboard runs both the
 * press and release paths on the given event.
 */
using System;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Scripting;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public class Keyable : Eventable<Keyable>
    {
        /// <summary>
        /// Holds the name of the handler below, for callers that reach it by name.
        /// </summary>
        public static readonly string MESSAGE_TARGET_ON_KEY_FROM_ONSCREEN_KEYBOARD = "OnKeyFromOnscreenKeyboard";

        /// <summary>
        /// Answers from the selected GameObject's InputBox: when that box is the current component
        /// its allowEnterKey setting decides; no event system, no selection, or a box that is not
        /// current gives false.
        /// </summary>
        public static bool EnterKeyShouldBeHandledByCurrentlyFocusedObject()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
            {
                InputBox inputBox = eventSystem.currentSelectedGameObject.GetComponent<InputBox>();
                if (inputBox.IsCurrentComponent())
                    return inputBox.allowEnterKey;
            }
            return false;
        }

        private event Action<Keyable> _onKeyDown;
        public event Action<Keyable> OnKeyDown
        {
            add { _onKeyDown += value; }
            remove { _onKeyDown -= value; }
        }
        private event Action<Keyable> _onKeyUp;
        public event Action<Keyable> OnKeyUp
        {
            add { _onKeyUp += value; }
            remove { _onKeyUp -= value; }
        }

        private event Action<Keyable> _onEnterKeyDown;
        public event Action<Keyable> OnEnterKeyDown
        {
            add { _onEnterKeyDown += value; }
            remove { _onEnterKeyDown -= value; }
        }
        private event Action<Keyable> _onEnterKeyUp;
        public event Action<Keyable> OnEnterKeyUp
        {
            add { _onEnterKeyUp += value; }
            remove { _onEnterKeyUp -= value; }
        }

        private event Action<Keyable> _onEscapeKeyDown;
        public event Action<Keyable> OnEscapeKeyDown
        {
            add { _onEscapeKeyDown += value; }
            remove { _onEscapeKeyDown -= value; }
        }
        private event Action<Keyable> _onEscapeKeyUp;
        public event Action<Keyable> OnEscapeKeyUp
        {
            add { _onEscapeKeyUp += value; }
            remove { _onEscapeKeyUp -= value; }
        }

        /// <summary>
        /// Leaves the shared ranking, then drops the general key subscribers.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _onKeyDown = null;
            _onKeyUp = null;
        }

        /// <summary>
        /// [Preserve] keeps Unity's code stripping from removing this method. It skips the ranking
        /// check and the interactivity and enabled tests, works on the passed event itself rather
        /// than a copy, and restores the previously held event afterwards so an event in progress
        /// is not lost.
        /// </summary>
        [Preserve]
        private void OnKeyFromOnscreenKeyboard(Event keyboardEvent)
        {
            Event originalEvent = currentEvent;
            currentEvent = keyboardEvent;
            ProcessKeyDown();
            ProcessKeyUp();
            currentEvent = originalEvent;
        }

        protected override bool IsEventTypeToHandle(UnityEngine.EventType eventType)
        {
            return (eventType == UnityEngine.EventType.KeyDown || eventType == UnityEngine.EventType.KeyUp);
        }

        /// <summary>
        /// As in GlobalClickable, Use() acts on the incoming event through the shadowing parameter
        /// while handlers get the unused copy; a release is skipped if this component's last press
        /// was stopped.
        /// </summary>
        protected override void ExecuteEvent(Event currentEvent, bool forPropagation)
        {
            if (forPropagation == false && IsFirstItemToProcess(this) == false)
                return;

            this.currentEvent = new Event(currentEvent);

            if (interactivityEnabled && enabled && this.currentEvent != null && this.currentEvent.type != EventType.Used)
            {
                if (this.currentEvent.type == UnityEngine.EventType.KeyDown)
                {
                    stoppedPropagationOnDownEvent = false;
                    currentEvent.Use();
                    ProcessKeyDown();
                }
                else if (this.currentEvent.type == UnityEngine.EventType.KeyUp && stoppedPropagationOnDownEvent == false)
                {
                    currentEvent.Use();
                    ProcessKeyUp();
                }
            }
        }

        /// <summary>
        /// Enter or Escape subscribers run before the general key subscribers, and any of them can
        /// use the event to end processing here, propagation included.
        /// </summary>
        private void ProcessKeyDown()
        {
            if (currentEvent.type != EventType.Used)
            {
                if (currentEvent.keyCode.IsEnterKey())
                {
                    if (_onEnterKeyDown != null)
                        _onEnterKeyDown(this);
                }
                else if (currentEvent.keyCode == KeyCode.Escape)
                {
                    if (_onEscapeKeyDown != null)
                        _onEscapeKeyDown(this);
                }
            }

            if (currentEvent.type != EventType.Used)
            {
                if (_onKeyDown != null)
                    _onKeyDown(this);
            }

            if (currentEvent.type != EventType.Used)
            {
                InputBox inputBox = gameObject.GetComponent<InputBox>();
                ComboBox comboBox = gameObject.GetComponent<ComboBox>();
                // The routing below applies only when the InputBox or ComboBox on this object is
                // the current component; otherwise the key simply moves to the next Keyable.
                if (inputBox.IsCurrentComponent() || comboBox.IsCurrentComponent())
                {
                    Keyable nextKeyable = GetNext();
                    // When the next Keyable sits on the same GameObject, the key goes to it and
                    // this component's InputBox or ComboBox rules are skipped.
                    if (nextKeyable != null && nextKeyable.gameObject == gameObject)
                    {
                        Propagate();
                    }
                    else if (inputBox != null)
                    {
                        // For Enter, Escape and Tab the box's allow flag decides between keeping
                        // the key here and propagating it; every other key stays here, so a letter
                        // typed into a current box is never propagated.
                        if (currentEvent.keyCode.IsEnterKey())
                        {
                            if (inputBox.allowEnterKey)
                                SetCurrentToThis();
                            else
                                Propagate();
                        }
                        else if (currentEvent.keyCode == KeyCode.Escape)
                        {
                            if (inputBox.allowEscapeKey)
                                SetCurrentToThis();
                            else
                                Propagate();
                        }
                        else if (currentEvent.keyCode == KeyCode.Tab)
                        {
                            if (inputBox.allowTabKey)
                                SetCurrentToThis();
                            else
                                Propagate();
                        }
                        else
                        {
                            SetCurrentToThis();
                        }
                        return;
                    }
                    else if (comboBox != null)
                    {
                        // A combo box keeps Enter, keeps Escape and also propagates it while
                        // collapsed, and propagates Tab and every other key.
                        if (currentEvent.keyCode.IsEnterKey())
                        {
                            SetCurrentToThis();
                        }
                        else if (currentEvent.keyCode == KeyCode.Escape)
                        {
                            SetCurrentToThis();
                            if (comboBox.isExpanded == false)
                                Propagate();
                        }
                        else if (currentEvent.keyCode == KeyCode.Tab)
                        {
                            Propagate();
                        }
                        else
                            Propagate();

                        return;
                    }

                    else
                    {
                        Propagate();
                    }
                }
                else
                {
                    Propagate();
                }
            }
        }

        /// <summary>
        /// The release path raises the up events and then routes the key the same way as a press.
        /// </summary>
        private void ProcessKeyUp()
        {
            if (currentEvent.type != EventType.Used)
            {
                if (currentEvent.keyCode.IsEnterKey())
                {
                    if (_onEnterKeyUp != null)
                        _onEnterKeyUp(this);
                }
                else if (currentEvent.keyCode == KeyCode.Escape)
                {
                    if (_onEscapeKeyUp != null)
                        _onEscapeKeyUp(this);
                }
            }

            if (currentEvent.type != EventType.Used)
            {
                if (_onKeyUp != null)
                    _onKeyUp(this);
            }

            if (currentEvent.type != EventType.Used)
            {
                InputBox inputBox = gameObject.GetComponent<InputBox>();
                ComboBox comboBox = gameObject.GetComponent<ComboBox>();
                if (inputBox.IsCurrentComponent() || comboBox.IsCurrentComponent())
                {
                    Keyable nextKeyable = GetNext();
                    if (nextKeyable != null && nextKeyable.gameObject == gameObject)
                    {
                        Propagate();
                    }
                    else if (inputBox != null)
                    {                        
                        if (currentEvent.keyCode.IsEnterKey())
                        {
                            if (inputBox.allowEnterKey)
                                SetCurrentToThis();
                            else
                                Propagate();
                        }
                        else if (currentEvent.keyCode == KeyCode.Escape)
                        {
                            if (inputBox.allowEscapeKey)
                                SetCurrentToThis();
                            else
                                Propagate();
                        }
                        else if (currentEvent.keyCode == KeyCode.Tab)
                        {
                            if (inputBox.allowTabKey)
                                SetCurrentToThis();
                            else
                                Propagate();
                        }
                        else
                        {
                            SetCurrentToThis();
                        }
                        return;
                    }
                    else if (comboBox != null)
                    {
                        // Unlike the press path, a current ComboBox keeps every released key and
                        // propagates none.
                        SetCurrentToThis();
                        return;
                    }
                    else
                    {
                        Propagate();
                    }
                }
                else
                {
                    Propagate();
                }
            }
        }

        /// <summary>
        /// Copies the copy's type back onto Event.current, undoing the Use() from ExecuteEvent; for
        /// a KeyDown, Event.current goes from Used back to KeyDown, so code reading it afterwards
        /// sees an unhandled key.
        /// </summary>
        private void SetCurrentToThis()
        {
            if (Event.current != null && currentEvent != null)
            {
                Event.current.type = currentEvent.type;
            }
        }
    }
}
