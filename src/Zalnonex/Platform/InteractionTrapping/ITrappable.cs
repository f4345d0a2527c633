using System;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// An object that traps the student until its required action is done; OnTrapReleased fires then.
	/// </summary>
	public interface ITrappable
	{
		event Action<ITrappable> OnTrapReleased;
	}
}
