using System.Collections.Generic;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// An object that gives interaction instructions, shown from the interaction icon.
	/// </summary>
	public interface IInstructable
	{
		bool requiresInteractionIcon { get; }

		List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText);
	}
}
