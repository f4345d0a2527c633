/*
 * Polls an EventSystem every frame and raises an event with the previous and new selection when
 * its currently selected GameObject changes. If no event system was assigned before Start, the one
 * current at Start is used.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.UserInterface
{
    public class EventSystemEvents : MonoBehaviour
    {
        private EventSystem _eventSystem;
        public EventSystem eventSystem 
        { 
            get { return _eventSystem; }
            set
            {
                if (_eventSystem != value)
                {
                    _eventSystem = value;
                    // Forgets the old selection, so the next Update reports the new system's
                    // selection as a change from null.
                    _previousSelectedGameObject = null;
                }
            }
        }

        public event Action<GameObject, GameObject> OnCurrentSelectedGameObjectChanged;
        GameObject _previousSelectedGameObject;

        void Start()
        {
            if (_eventSystem == null)
            {
                _eventSystem = EventSystem.current;
            }
        }

        void Update()
        {
            // ReferenceEquals compares identity, so a destroyed object still counts as different
            // from null.
            if (_eventSystem != null && !ReferenceEquals(_previousSelectedGameObject, _eventSystem.currentSelectedGameObject))
            {
                OnCurrentSelectedGameObjectChanged?.Invoke(_previousSelectedGameObject, _eventSystem.currentSelectedGameObject);
                _previousSelectedGameObject = _eventSystem.currentSelectedGameObject;
            }
        }
    }
}
