using UnityEngine;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Limits the instructions of an object: they are shown until the student has interacted with the object.
	/// </summary>
	public class InstructionLimiter : MonoBehaviour
	{
		private bool _interactedWith;

		public void ObjectWasInteractedWith()
		{
			_interactedWith = true;
		}

		/// <summary>
		/// Whether the instructions may be shown now.
		/// </summary>
		public bool allowInstructions
		{
			get
			{
				return !_interactedWith;
			}
		}

		/// <summary>
		/// The same answer, asked where the instructions themselves are not shown (e.g. to highlight the object).
		/// </summary>
		public bool peekAllowInstructions
		{
			get
			{
				return !_interactedWith;
			}
		}
	}
}
