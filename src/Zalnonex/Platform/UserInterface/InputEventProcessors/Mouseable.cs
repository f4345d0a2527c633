/*
 * Holds pointer event data and a snapshot of modifier keys for pointer-driven components, offering
 * modifier flags, an id and a world-space mouse position like Eventable does. Subclasses store the
 * event and take the snapshot when they handle a pointer callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;
using UnityEngine.UI;
using UnityEngine.Scripting;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public abstract class Mouseable : BaseInputEventProcessor
    {
        /// <summary>
        /// Stays set after handling, so the properties below keep using it.
        /// </summary>
        private PointerEventData _eventData;
        private string _id;
        private bool _alt;
        private bool _control;
        private bool _shift;

        [SerializeField] private bool _allowModifier = true;

        /// <summary>
        /// Marks the stored pointer event used once; does nothing before any event is stored.
        /// </summary>
        public void StopPropagation()
        {
            if (_eventData != null && _eventData.used == false)
                _eventData.Use();
        }
        protected void StoreEventData(PointerEventData eventData)
        {
            _eventData = eventData;
        }
        protected void SetModifierKeyFlags()
        {
            _alt = InputX.AltPressed();
            _control = InputX.ControlPressed();
            _shift = InputX.ShiftPressed();
        }

        public PointerEventData eventData
        {
            get { return _eventData; }
            protected set { _eventData = value; }
        }
        public bool allowModifier
        {
            get { return _allowModifier; }
            set { _allowModifier = value; }
        }
        /// <summary>
        /// Before any event is stored these read live key state; afterwards they return the
        /// snapshot from the last SetModifierKeyFlags call, not the current keys.
        /// </summary>
        public bool anyModifierPressed
        {
            get
            {
                if (_eventData == null)
                    return InputX.AnyModifierPresssed();
                return _alt || _control || _shift;
            }
        }
        public bool altPressed
        {
            get
            {
                if (_eventData == null)
                    return InputX.AltPressed();
                return _alt;
            }
        }
        public bool controlPressed
        {
            get
            {
                if (_eventData == null)
                    return InputX.ControlPressed();
                return _control;
            }
        }
        public bool shiftPressed
        {
            get
            {
                if (_eventData == null)
                    return InputX.ShiftPressed();
                return _shift;
            }
        }
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// PointerEventData.position already uses the bottom-left screen origin of
        /// Input.mousePosition, so unlike Eventable no y flip is needed before Camera.main converts
        /// it.
        /// </summary>
        public Vector2 worldMousePosition
        {
            get
            {
                Vector2 mousePosition;
                if (_eventData != null)
                    mousePosition = _eventData.position;
                else
                    mousePosition = Input.mousePosition;
                return Camera.main.ScreenToWorldPoint(mousePosition);
            }
        }
    }
}
