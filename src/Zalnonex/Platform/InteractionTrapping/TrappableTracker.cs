/*
 * Collects ITrappable objects, either from a GameObject's components or passed in one by one, and
 * raises OnAllTrapsReleased when every tracked object has released its trap. Each release
 * unsubscribes that object, removes it from the list and rechecks. The event fires only after
 * Begin has been called and while the list is empty, so calling Begin with nothing added fires it
 * at once. Clear starts a fresh list and resets the started flag.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using UnityEngine;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Trappable tracker
	/// </summary>
	public class TrappableTracker
		: MonoBehaviour
	{
		private event Action<TrappableTracker> _onAllTrapsReleased;

		public event Action<TrappableTracker> OnAllTrapsReleased
		{
			add
			{
				_onAllTrapsReleased += value;
			}
			remove
			{
				_onAllTrapsReleased -= value;
			}
		}

		private List<ITrappable> _trappableObjects = new List<ITrappable>();

		private bool _begin;

		private void OnDestroy()
		{
			_onAllTrapsReleased = null;
			_trappableObjects.Clear();
		}

		/// <summary>
		/// Add trappables objects on specified object
		/// </summary>
		/// <param name="currentObject">Current GameObject to handle</param>
		public void Add(GameObject currentObject)
		{
			if (currentObject != null)
			{
				foreach (var trappableComponent in currentObject.GetComponents<ITrappable>())
				{
					AddTrappableComponent(trappableComponent);
				}
			}
		}

		/// <summary>
		/// Begin tracking
		/// </summary>
		public void Begin()
		{
			_begin = true;
			CheckTrappableComponents();
		}

		/// <summary>
		/// Get count
		/// </summary>
		public int Count
		{
			get
			{
				return _trappableObjects.Count;
			}
		}

		/// <summary>
		/// Clear trappables objects
		/// </summary>
		public void Clear()
		{
			_trappableObjects = new List<ITrappable>();
			_begin = false;
		}

		/// <summary>
		/// Add trappable object
		/// </summary>
		/// <param name="trappableComponent">Trappable component</param>
		public void Add(ITrappable trappableComponent)
		{
			if (trappableComponent != null)
			{
				AddTrappableComponent(trappableComponent);
			}
		}

		//==============================  Trappable Components  ===============================//

		private void AddTrappableComponent(ITrappable trappableComponent)
		{
			// Removing the handler before adding it keeps a single subscription when the same
			// object is added twice, and AddUnique keeps the list free of duplicates.
			trappableComponent.OnTrapReleased -= OnTrappableComponentTrapReleased;
			trappableComponent.OnTrapReleased += OnTrappableComponentTrapReleased;
			_trappableObjects.AddUnique(trappableComponent);
		}

		private void OnTrappableComponentTrapReleased(ITrappable target)
		{
			target.OnTrapReleased -= OnTrappableComponentTrapReleased;
			_trappableObjects.Remove(target);
			// If Begin has been called, releasing the last object fires OnAllTrapsReleased. Before
			// Begin, the list only shrinks, and the event waits for Begin to run the check.
			CheckTrappableComponents();
		}

		//==============================  Trap Helpers  ===============================//

		private void CheckTrappableComponents()
		{
			if (_begin)
			{
				if (_trappableObjects.Count == 0)
				{
					if (_onAllTrapsReleased != null)
					{
						_onAllTrapsReleased(this);
					}
				}
			}
		}
	}
}
