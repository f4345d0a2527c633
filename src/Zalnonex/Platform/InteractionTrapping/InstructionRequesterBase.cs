using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Base of the objects that ask for interaction instructions to be shown, and pass on the requests of their children.
	/// The instructions last requested are kept so they can be dismissed.
	/// </summary>
	public abstract class InstructionRequesterBase : MonoBehaviour, IInstructionRequester
	{
		private event Action<List<InteractionInstruction>> _onInstructionsRequested;

		private List<InteractionInstruction> _requestedInstructions = new List<InteractionInstruction>();

		public event Action<List<InteractionInstruction>> OnInstructionsRequested
		{
			add
			{
				_onInstructionsRequested += value;
			}
			remove
			{
				_onInstructionsRequested -= value;
			}
		}

		protected void RequestInteractionInstructions(List<InteractionInstruction> interactionInstructions)
		{
			_requestedInstructions = new List<InteractionInstruction>(interactionInstructions);

			if (_onInstructionsRequested != null)
			{
				_onInstructionsRequested(interactionInstructions);
			}
		}

		protected void DismissInteractionInstructions()
		{
			foreach (InteractionInstruction interactionInstruction in _requestedInstructions)
			{
				if (interactionInstruction != null)
				{
					interactionInstruction.Dismiss();
				}
			}
			_requestedInstructions.Clear();
		}

		protected void OnInstructionsRequestedListener(List<InteractionInstruction> interactionInstructions)
		{
			if (_onInstructionsRequested != null)
			{
				_onInstructionsRequested(interactionInstructions);
			}
		}
	}
}
