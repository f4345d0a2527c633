using System;

namespace Zalnonex.Platform.ExternalInteractions
{
	/// <summary>
	/// A message requesting that a button in the web browser be changed.
	/// </summary>
	public class ExternalInteractionButtonMessage
	{
		/// <summary>
		/// List of web browser buttons.
		/// </summary>
		public enum Types
		{
			/// <summary>
			/// Button to initiate checking answers.
			/// </summary>
			CheckAnswers,

			/// <summary>
			/// Button to move along to the next availaable step. This is only sensible to do in a linear progression.
			/// </summary>
			NextQuestion,

			/// <summary>
			/// Button to request a retry of a completed step. Not sensible in a linear progression.
			/// </summary>
			TryAgain,

			/// <summary>
			/// Button to show the correct answers to the question.
			/// </summary>
			ShowAnswers,

			/// <summary>
			/// Button to show the answers provided by the student.
			/// </summary>
			ShowMyAnswers
		}

		/// <summary>
		/// List of requested actions.
		/// </summary>
		public enum Actions
		{
			/// <summary>
			/// Instructs the viewer to show the identified button.
			/// </summary>
			Show,

			/// <summary>
			/// Instructs the viewer to hide the identifier button.
			/// </summary>
			Hide,

			/// <summary>
			/// Instructs the viewer to enable the identified button so it can be clicked.
			/// </summary>
			Enable,

			/// <summary>
			/// Instructs the viewer to disable the identified button. This can prohibit the user from clicking the button.
			/// </summary>
			Disable
		}

		/// <summary>
		/// These are assigned only by the public constructor and exposed through getters, so a
		/// message never changes after it is built.
		/// </summary>
		private Types _type;
		private Actions _action;
		/// <summary>
		/// May be null. Nothing here checks it, so receivers must test it before invoking.
		/// </summary>
		private Action _onClickCallback;

		/// <summary>
		/// The button that is either hidden or shown depending on the requested action.
		/// </summary>
		public Types type => _type;

		/// <summary>
		/// The action taken on the button's visibility or clickable status.
		/// </summary>
		public Actions action => _action;

		/// <summary>
		/// The viewer is expected to register an action to perform when the button is pressed.
		/// </summary>
		public Action onClickCallback => _onClickCallback;

		/// <summary>
		/// Prevents use of default constructor.
		/// </summary>
		private ExternalInteractionButtonMessage() { }

		/// <summary>
		/// Initializes the instance with values.
		/// </summary>
		/// <param name="type">Target button value.</param>
		/// <param name="action">Request button action.</param>
		/// <param name="onClickCallback">Callback for when the button is pressed, if shown and enabled.</param>
		public ExternalInteractionButtonMessage(Types type, Actions action, Action onClickCallback)
		{
			// No validation is done. Any enum value, including an integer cast outside the
			// declared members, is stored as given.
			_type = type;
			_action = action;
			_onClickCallback = onClickCallback;
		}
	}
}
