using System;
using UnityEngine;

namespace Zalnonex.Platform.UnityCallbackDispatchers
{
	/// <summary>
	/// Tells its listeners when the children of its GameObject change.
	/// </summary>
	public class OnTransformChildrenChangedDispatcher : MonoBehaviour
	{
		public event Action<OnTransformChildrenChangedDispatcher> OnOnTransformChildrenChanged;

		private void OnTransformChildrenChanged()
		{
			if (OnOnTransformChildrenChanged != null)
				OnOnTransformChildrenChanged(this);
		}

		private void OnDestroy()
		{
			OnOnTransformChildrenChanged = null;
		}
	}
}
