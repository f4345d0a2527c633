using System;

namespace Zalnonex.Platform.Managers
{
	/// <summary>
	/// Question manager for answers given by id from outside an Answers object (e.g. media hotspots).
	/// Each submitted answer uses a try; which answer is correct is read from the question's XML by whoever shows the remediation.
	/// </summary>
	public class QuestionManager : IQuestionManager
	{
		private event Action<IQuestionManager> _onAnswerSubmitted;

		private string _submittedAnswer = "";
		private int _numberOfTriesRemaining;

		public QuestionManager(int maxAttempts)
		{
			_numberOfTriesRemaining = maxAttempts;
		}

		public event Action<IQuestionManager> OnAnswerSubmitted
		{
			add
			{
				_onAnswerSubmitted += value;
			}
			remove
			{
				_onAnswerSubmitted -= value;
			}
		}

		public void SubmitAnswer(string id)
		{
			if (_numberOfTriesRemaining <= 0)
			{
				return;
			}

			_numberOfTriesRemaining--;
			_submittedAnswer = id;

			if (_onAnswerSubmitted != null)
			{
				_onAnswerSubmitted(this);
			}
		}

		public string submittedAnswer
		{
			get
			{
				return _submittedAnswer;
			}
		}

		// The manager does not know the answers.
		public bool submittedAnswerIsCorrect
		{
			get
			{
				return false;
			}
		}

		public int numberOfTriesRemaining
		{
			get
			{
				return _numberOfTriesRemaining;
			}
		}
	}
}
