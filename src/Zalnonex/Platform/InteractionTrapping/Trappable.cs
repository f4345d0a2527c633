/*
 * A MonoBehaviour component whose ReleaseTrap raises OnTrapReleased with itself and then drops all
 * listeners; destroying the component also drops them.
 */
using System;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Trappable object
	/// </summary>
	public class Trappable
		: UnityEngine.MonoBehaviour
		, ITrappable
	{
		private event Action<ITrappable> _onTrapReleased;

		public event Action<ITrappable> OnTrapReleased
		{
			add
			{
				_onTrapReleased += value;
			}
			remove
			{
				_onTrapReleased -= value;
			}
		}

		/// <summary>
		/// Release trap
		/// </summary>
		public void ReleaseTrap()
		{
			if (_onTrapReleased != null)
			{
				_onTrapReleased(this);
				// Clearing after the call makes each subscription fire at most once, so repeat
				// calls do nothing until handlers are added again.
				_onTrapReleased = null;
			}
		}

		private void OnDestroy()
		{
			_onTrapReleased = null;
		}
	}
}
