using System;
using UnityEngine;

namespace Zalnonex.Platform.UnityCallbackDispatchers
{
	/// <summary>
	/// Tells its listeners when its GameObject is destroyed.
	/// </summary>
	public class OnDestroyDispatcher : MonoBehaviour
	{
		public event Action<OnDestroyDispatcher> OnDestroyInvoked;

		private void OnDestroy()
		{
			if (OnDestroyInvoked != null)
				OnDestroyInvoked(this);
			OnDestroyInvoked = null;
		}
	}
}
