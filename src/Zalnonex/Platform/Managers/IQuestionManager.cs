using System;

namespace Zalnonex.Platform.Managers
{
	/// <summary>
	/// Keeps the answer a student submitted to a question, and the tries left.
	/// </summary>
	public interface IQuestionManager
	{
		event Action<IQuestionManager> OnAnswerSubmitted;

		string submittedAnswer { get; }

		bool submittedAnswerIsCorrect { get; }

		int numberOfTriesRemaining { get; }
	}
}
