/*
 * Routes IMGUI events to one component at a time among the live instances of a subclass T, which
 * share a static stack. OnGUI forwards matching events to ExecuteEvent, and the subclass acts only
 * when IsFirstItemToProcess finds this component at the top of the list from GetSortedComponents.
 * Propagate walks that same list to pass the event to the next active, enabled component. The top
 * entry is cached per instance until LateUpdate.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.Windows;
using UnityEngine;
using UnityEngine.Scripting;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    /// <summary>
    /// T is the subclass itself, so each subclass has its own static stack and components of
    /// different subclasses never compete.
    /// </summary>
    public abstract class Eventable<T> : BaseInputEventProcessor where T : Eventable<T>
    {
        /// <summary>
        /// Higher priority sorts first: a at 5 and b at 10 returns 1, placing a after b; equal
        /// priorities give 0.
        /// </summary>
        internal static int ComparePriorities(T a, T b)
        {
            if (a.priority < b.priority)
                return 1;
            if (a.priority > b.priority)
                return -1;
            return 0;
        }

        public Event currentEvent
        {
            get { return _currentEvent; }
            protected set { _currentEvent = value; }
        }
        /// <summary>
        /// Reads live key state through InputX until an event has been handled; after that it reads
        /// the held event's flags, which are never cleared here.
        /// </summary>
        public bool anyModifierPressed
        {
            get
            {
                if (_currentEvent == null)
                    return InputX.AnyModifierPresssed();
                return _currentEvent.alt || _currentEvent.control || _currentEvent.shift;
            }
        }
        public bool altPressed
        {
            get
            {
                if (_currentEvent == null)
                    return InputX.AltPressed();
                return _currentEvent.alt;
            }
        }
        public bool controlPressed
        {
            get
            {
                if (_currentEvent == null)
                    return InputX.ControlPressed();
                return _currentEvent.control;
            }
        }
        public bool shiftPressed
        {
            get
            {
                if (_currentEvent == null)
                    return InputX.ShiftPressed();
                return _currentEvent.shift;
            }
        }
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        public InputEventPriority priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
        /// <summary>
        /// IMGUI y grows downward from the top, so it is flipped against Screen.height to match the
        /// bottom-left origin of Input.mousePosition; at a height of 1080, an event y of 100
        /// becomes 980.
        /// </summary>
        public Vector2 worldMousePosition
        {
            get
            {
                Vector2 mousePosition;
                if (_currentEvent != null)
                {
                    mousePosition = _currentEvent.mousePosition;
                    mousePosition.y = Screen.height - mousePosition.y;
                }
                else
                    mousePosition = Input.mousePosition;
                return Camera.main.ScreenToWorldPoint(mousePosition);
            }
        }

        /// <summary>
        /// Components join in Start and leave in OnDestroy, so one that has not started yet is
        /// never ranked.
        /// </summary>
        private static Stack<T> _eventableComponents = new Stack<T>();

        protected virtual void Start()
        {
            _eventableComponents.Push(this as T);
        }

        /// <summary>
        /// Runs on every instance for each event; the subclasses' ExecuteEvent rejects all but the
        /// top component and marks the incoming event used, so later OnGUI calls skip it.
        /// </summary>
        private void OnGUI()
        {
            if (IsEventTypeToHandle(Event.current.type))
                ExecuteEvent(Event.current, false);
        }

        /// <summary>
        /// Clears the cached top entry each frame so ranking changes take effect on the next frame.
        /// </summary>
        private void LateUpdate()
        {
            _storedFirstEnabledComponent = null;
        }
        protected virtual void OnDestroy()
        {
            _eventableComponents.Remove(this as T);
        }

        /// <summary>
        /// False for a null item, an inactive GameObject, or when no ranked component is enabled.
        /// </summary>
        protected bool IsFirstItemToProcess(T item)
        {
            if (item == null)
                return false;

            if (item.gameObject == null)
                return false;

            if (!item.gameObject.activeSelf)
                return false;

            T firstEnabledComponent = GetFirstEnabledComponent();
            if (firstEnabledComponent == null)
                return false;

            if (item == firstEnabledComponent)
                return true;

            return false;
        }
        /// <summary>
        /// When nothing is enabled the cache stays null, so the scan repeats on every call.
        /// </summary>
        private T GetFirstEnabledComponent()
        {
            if (_storedFirstEnabledComponent != null)
                return _storedFirstEnabledComponent;

            T firstEnabledComponent = null;
            T[] eventableComponents = GetSortedComponents();
            foreach (T element in eventableComponents)
            {
                if (element != null && element.enabled)
                {
                    firstEnabledComponent = element;
                    break;
                }
            }
            _storedFirstEnabledComponent = firstEnabledComponent;
            return firstEnabledComponent;
        }

        /// <summary>
        /// Rebuilt on each call. While a window is focused, only components inside it or at
        /// priority 10000 and above stay in. Stack.ToArray puts the most recently started component
        /// first, which is the order sorting starts from.
        /// </summary>
        private T[] GetSortedComponents()
        {
            // Pass one ranks by priority across GameObjects and treats components sharing a
            // GameObject as equal; pass two reorders only within one GameObject. A component at 20
            // on object Y ends up before one at 5 on object X.
            void SortEventableComponents(T[] eventableComponents)
            {
                eventableComponents.InsertionSort(PriorityComparisonGroupMatchingGameObjects);
                eventableComponents.InsertionSort(PriorityComparisonSameGameObjectOnly);
            }

            int PriorityComparisonGroupMatchingGameObjects(T g, T h)
            {
                if (g.gameObject == h.gameObject)
                    return 0;
                return PriorityComparison(g, h);
            }
            int PriorityComparisonSameGameObjectOnly(T i, T l)
            {
                if (i.gameObject == l.gameObject)
                    return PriorityComparison(i, l);
                return 0;
            }
            int PriorityComparison(T n, T o)
            {
                if (n.priority < o.priority)
                    return 1;
                if (n.priority > o.priority)
                    return -1;
                return 0;
            }

            _eventableComponents.RemoveDestroyedComponents();
            T[] arrayOut;
            Window focusedWindow = Window.GetFocusedWindow();
            T[] arrayIn;
            if (focusedWindow != null)
            {
                List<T> listIn = new List<T>();
                foreach (var item in _eventableComponents)
                {
                    if ((int)item.priority >= 10000)
                    {
                        listIn.Add(item);
                    }
                    else if (focusedWindow == item.transform.GetContainingWindow())
                    {
                        listIn.Add(item);
                    }
                }
                arrayIn = listIn.ToArray();
            }
            else
                arrayIn = _eventableComponents.ToArray();

            SortEventableComponents(arrayIn);

            arrayOut = arrayIn;
            return arrayOut;

        }
        /// <summary>
        /// forPropagation true lets the receiver skip the top-of-list check; if a handler used the
        /// event, the receiver's copy is Used and it does nothing.
        /// </summary>
        protected void Propagate()
        {
            T next = GetNext();
            if (next != null)
                next.ExecuteEvent(this.currentEvent, true);
        }
        /// <summary>
        /// Returns null when this is last or was filtered out, for example by lying outside the
        /// focused window.
        /// </summary>
        protected T GetNext()
        {
            T[] eventableComponents = GetSortedComponents();
            bool foundCurrent = false;
            foreach (T element in eventableComponents)
            {
                if (!foundCurrent && element != null && this != null && element == this)
                {
                    foundCurrent = true;
                }
                else if (element != null && element.gameObject != null && this.gameObject != null && element.gameObject.activeSelf && element.enabled)
                    if (foundCurrent)
                        return element;
            }
            return null;
        }
        /// <summary>
        /// Use() sets the held event's type to Used, which subclasses check before each handler
        /// stage; stopping a press also makes this component ignore the matching release.
        /// </summary>
        public void StopPropagation()
        {
            if (_currentEvent != null)
            {
                if (_currentEvent.type == EventType.KeyDown || _currentEvent.type == EventType.MouseDown)
                    _stoppedPropagationOnDownEvent = true;
                _currentEvent.Use();
            }
        }

        protected bool stoppedPropagationOnDownEvent 
        {
            get { return _stoppedPropagationOnDownEvent; }
            set { _stoppedPropagationOnDownEvent = value; }
        }

        private Event _currentEvent = null;

        private string _id;
        [SerializeField] private InputEventPriority _priority;

        private bool _stoppedPropagationOnDownEvent = false;
        private T _storedFirstEnabledComponent = null;

        protected abstract bool IsEventTypeToHandle(EventType eventType);
        protected abstract void ExecuteEvent(Event currentEvent, bool forPropagation);
    }
}
