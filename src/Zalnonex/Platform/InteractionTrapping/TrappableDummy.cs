using System;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Trappable dummy
	///
	/// This is a specialized component that accepts explicit calls to
	/// release a TrappableTracker instance.  This is useful where its
	/// not desirable to put a Trappable component on a game object,
	/// but it is still desirable to use a TrappableTracker object.
	/// </summary>
	public class TrappableDummy
		: ITrappable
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
			// With no listeners this does nothing and nothing is latched, so a listener added
			// later still fires on the next call.
			if (_onTrapReleased != null)
			{
				_onTrapReleased(this);
				_onTrapReleased = null;
			}
		}
	}
}
