using System;
using System.Collections.Generic;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// An object that asks, on its own, for interaction instructions to be shown.
	/// </summary>
	public interface IInstructionRequester
	{
		event Action<List<InteractionInstruction>> OnInstructionsRequested;
	}
}
