using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.UserInterface.Accessibility;
using UnityEngine;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// A series of problems presented sequentially.  When all the problems are answered, the student is shown
	/// indicators for each problem showing which was correct and which was incorrect.
	/// </summary>
	public class SelfReviewType2Page : SelfReview, ISelfAnnouncer
	{
		/// <summary>
		/// All the questions, having already applied randomization to the order.
		/// </summary>
		private List<GameObject> _questions;

		/// <summary>
		/// Which question the student is currently answering, starting at 1.
		/// </summary>
		private int _currentQuestionNumber;

		/// <summary>
		/// Keep track of how many the student gets correct, so we know whether they passed.
		/// </summary>
		private int _numberOfQuestionsCorrect;

		/// <summary>
		/// The xml containing the question the student is working on right now.
		/// </summary>
		private XmlNode _currentQuestion;

		/// <summary>
		/// This tells us which child node in the questions xml node the i-th question actually is, to take into account question randomization.
		/// So if there are 3 questions and the list is [2, 3, 1], so the 0th element is 2, 1st is 3, 2nd is 1, this means the first question is the 2nd question in
		/// the xml, and so on.
		/// In python something like this would be easier:
		/// map = [2, 3, 1]
		/// first_question_node = xml.nodes.questions[map[0]]
		/// </summary>
		private List<int> _questionNumberToXmlMap;

		/// <summary>
		/// A list of random numbers that correspond to each question, which is needed to randomize answers for multiple-choice questions after the student submits a wrong answer once.
		/// </summary>
		private List<int> _answerRandomizationSeeds;

		/// <summary>
		/// AllItemsDisplayed runs again after every ShowQuestion. This flag makes the first run do
		/// the one-time setup.
		/// </summary>
		private bool _firstPass = true;

		/// <summary>
		/// The student must complete all of the questions before this is true, which gives them access to the Completed button.
		/// </summary>
		private bool _allQuestionsAnswered;

		/// <summary>
		/// Used for accessibility, so we know when to announce the page contents again, since the entire page content gets replaced when
		/// transitioning between questions.
		/// </summary>
		private bool _questionIndicatorWasClicked;

		protected override void ContinueLoading()
		{
			ProcessXml(xml, true);
		}

		protected override bool PreProcessNode(XmlNode child)
		{
			GameObject pageContentObjectGameObject;

			if (child.LocalName == "questions")
			{
				//
				// Example xml:
				//	<questions questionsMaxToAsk="4" randomized="true">
				//		<question>
				//

				// Create space for the indicators:
				pageContentObjectGameObject = new GameObject("QuestionsIndicatorsContainer");
				SelfReviewType2QuestionIndicatorContainer questionContainer = pageContentObjectGameObject.AddComponent<SelfReviewType2QuestionIndicatorContainer>();
				questionContainer.fullThemeXml = fullThemeXml;
				questionContainer.localThemeXml = localThemeXml;
				questionContainer.interactionInstructions = localThemeXml.GetString("self_review_type_2_page/review_buttons/review_instructions/display_text");
				AddText(pageContentObjectGameObject);

				// Create the questions in order, where randomization indicates what the xml node and the number the student sees while answering.

				_questions = new List<GameObject>();
				_questionNumberToXmlMap = new List<int>();
				_answerRandomizationSeeds = new List<int>();

				// One seed per question is drawn here, whether or not the order is shuffled. Each
				// position therefore keeps the same answer order every time it is revisited.
				System.Random random = new System.Random();

				// Do randomization:
				for (int i = 0; i < xml.SelectNodes("questions/question").Count; i++)
				{
					// XPath positions are 1-based, so the map holds i + 1. Three questions give
					// [1, 2, 3] before shuffling.
					_questionNumberToXmlMap.Add(i + 1);

					_answerRandomizationSeeds.Add(random.Next());
				}

				// If we're randomized, randomize:
				if (!PlatformSettings.knowledgeCheckDebugMode && xml.GetBool("questions/@randomized", false))
				{
					_questionNumberToXmlMap.Shuffle();
				}

				// Figure out how many questions we ask:
				int numberOfQuestionsToAsk = _questionNumberToXmlMap.Count;
				if (!PlatformSettings.knowledgeCheckDebugMode && xml.NodeHasValue("questions/@questionsMaxToAsk"))
				{
					// The cap only lowers the count. With 6 questions and questionsMaxToAsk="4",
					// the first 4 entries of the map are asked. A cap larger than the question
					// count asks all of them.
					numberOfQuestionsToAsk = Mathf.Min(numberOfQuestionsToAsk, xml.GetInt("questions/@questionsMaxToAsk"));
				}

				// Add the indicators:
				for (int i = 0; i < numberOfQuestionsToAsk; i++)
				{
					// The map entries are 1-based, which matches the XPath position predicate.
					XmlNode questionXml = xml.SelectSingleNode("questions/question[" + _questionNumberToXmlMap[i].ToString() + "]");

					GameObject gameObject = new GameObject();
					SelfReviewType2QuestionIndicator questionIndicator = gameObject.AddComponent<SelfReviewType2QuestionIndicator>();
					pageContentObjectDisplayer.Add(questionIndicator);
					questionIndicator.fullThemeXml = fullThemeXml;
					questionIndicator.localThemeXml = localThemeXml.SelectSingleNode("self_review_type_2_page/review_buttons/answers");
					questionIndicator.xml = questionXml;
					questionIndicator.questionNumber = i + 1;
					questionIndicator.startVisible = true;
					questionIndicator.useTransition = false;
					questionIndicator.OnClick += OnClickQuestionIndicator;
					_questions.Add(gameObject);
					gameObject.transform.SetParent(pageContentObjectGameObject.transform, false);
				}
			}

			return true;
		}

		protected override void AllItemsDisplayed()
		{
			if (_firstPass)
			{
				_firstPass = false;

				_currentQuestionNumber = 1;
				_numberOfQuestionsCorrect = 0;
				ShowQuestion();

				// This overload runs only on the first pass. Later passes use the call at the end
				// of the else branch.
				AllItemsDisplayed(true, false, false, false);
			}
			else
			{
				// If a question indicator was clicked, re-announce the page, since the entire page will reset, unless the student has completed the activity,
				// in which case the page will stay the same when the student clicks a question indicator:
				if (_allQuestionsAnswered)
				{
					if (_questionIndicatorWasClicked)
					{
						_questionIndicatorWasClicked = false;
						if (ScreenReader.Instance != null)
						{
							ScreenReader.Instance.AnnounceAllChildren(layoutPanelMediaComponent, true);
						}
					}
				}
				else
				{
					// When the page is show for the first time by the menu system, the questionsIndicator is put into the textContainer, which is announced first.  We
					// don't want to announce it twice, so we delay the reading when a question is shown, which moves it the mediaContainer, and triggers the
					// associated animation to show it again:
					if (ScreenReader.Instance != null)
					{
						ScreenReader.Instance.AnnounceAllChildrenDelayed(this, true);
					}
				}

				// The second argument is true only while the quiz is unfinished and the first
				// question is showing.
				AllItemsDisplayed(false, !_allQuestionsAnswered && _currentQuestionNumber == 1, false, _allQuestionsAnswered);
			}
		}

		private void OnClickQuestionIndicator(SelfReviewType2QuestionIndicator target)
		{
			_questionIndicatorWasClicked = true;

			_currentQuestionNumber = target.questionNumber;
			ShowQuestion(target.submittedAnswer);
		}

		// When submittedAnswer is specified, the student has already answered the question and it is shown with that answer.
		private void ShowQuestion(string submittedAnswer = "")
		{
			// The whole media panel is rebuilt for each question, so the old content is cleared
			// first.
			pageContentObjectDisplayer.Clear();
			layoutPanelMediaComponent.RemoveItems();

			// Mark the current indicator as active, and all others as inactive:
			for (int i = 0; i < _questions.Count; i++)
			{
				SelfReviewType2QuestionIndicator questionIndicator = _questions[i].GetComponent<SelfReviewType2QuestionIndicator>();

				// _currentQuestionNumber is 1-based, while i is 0-based.
				if (i + 1 == _currentQuestionNumber)
				{
					questionIndicator.MarkActive();
				}
				else
				{
					questionIndicator.MarkInactive();
				}
			}

			// This local shadows the field and is copied into it on the next line, which keeps the
			// currentQuestion property current.
			XmlNode _currentQuestion = xml.SelectSingleNode("questions/question[" + _questionNumberToXmlMap[_currentQuestionNumber - 1].ToString() + "]");
			this._currentQuestion = _currentQuestion;

			// The question:
			GameObject gameObject = new GameObject();
			SelfReviewType2Question question = gameObject.AddComponent<SelfReviewType2Question>();
			pageContentObjectDisplayer.Add(question);
			question.fullThemeXml = fullThemeXml;
			question.localThemeXml = localThemeXml.SelectSingleNode("self_review_type_2_page/question");
			question.xml = _currentQuestion;
			question.questionNumber = _currentQuestionNumber;
			// Seeds are indexed by asked position, not by xml position, matching how they were
			// drawn.
			question.randomizationSeed = _answerRandomizationSeeds[_currentQuestionNumber - 1];
			question.OnAnswerSubmitted += OnAnswerSubmitted;
			// An indicator that has never been answered may give null. Null is normalised to "",
			// which means "not yet answered".
			question.submittedAnswer = submittedAnswer!=null?submittedAnswer:"";
			question.startVisible = false;
			question.useTransition = false;
			AddMedia(gameObject);

			// The graphic (if it exists):
			if (_currentQuestion.NodeHasValue("media") || _currentQuestion.GetString("media/@type") == "reference" )
			{
				gameObject = new GameObject();
				LoadedMedia loadedMedia = gameObject.AddComponent<LoadedMedia>();
				pageContentObjectDisplayer.Add(loadedMedia);
				loadedMedia.fullThemeXml = fullThemeXml;
				loadedMedia.localThemeXml = localThemeXml.SelectSingleNode("graphic");
				loadedMedia.xml = _currentQuestion.SelectSingleNode("media"); // Pass media instead of graphic, so that the graphic can control its layout appropriately.
				loadedMedia.graphicsPath = graphicsPath;
				loadedMedia.xmlsPath = xmlsPath;
				loadedMedia.allowShowAltText = true;
				loadedMedia.allowPrint = true;
				loadedMedia.allowZoom = true;
				loadedMedia.startVisible = false;
				loadedMedia.useTransition = false;
				AddMedia(gameObject);
			}

			pageContentObjectDisplayer.FinishedAdding();
		}

		private void OnAnswerSubmitted(IQuestionManager target)
		{
			if (target.submittedAnswerIsCorrect)
			{
				_numberOfQuestionsCorrect++;
				_questions[_currentQuestionNumber - 1].GetComponent<SelfReviewType2QuestionIndicator>().MarkCorrect();
			}
			else
			{
				_questions[_currentQuestionNumber - 1].GetComponent<SelfReviewType2QuestionIndicator>().MarkIncorrect();
			}

			// Save the answer the student submitted:
			_questions[_currentQuestionNumber - 1].GetComponent<SelfReviewType2QuestionIndicator>().submittedAnswer = target.submittedAnswer;

			// The answer is recorded at the old index before the number advances.
			_currentQuestionNumber++;

			// End of quiz:
			if (_currentQuestionNumber > _questions.Count)
			{
				_allQuestionsAnswered = true;

				// Make it easy for the student to click back and forth between the questions:
				for (int i = 0; i < _questions.Count; i++)
				{
					_questions[i].GetComponent<SelfReviewType2QuestionIndicator>().EnableInteractivity();
				}

				ShowRemediation(_questions.Count, _numberOfQuestionsCorrect, localThemeXml.SelectSingleNode("self_review_type_2_page/remediation"));

				// Move back to the first question for review:
				_currentQuestionNumber = 1;
				// Review restarts at question 1 with its saved answer, so the first pass must have
				// asked at least one question.
				ShowQuestion(_questions[0].GetComponent<SelfReviewType2QuestionIndicator>().submittedAnswer);

			}
			else
			{
				ShowQuestion();
			}
		}

		public XmlNode currentQuestion
		{
			get
			{
				return _currentQuestion;
			}
		}

		public bool isFirstQuestion
		{
			get
			{
				return _currentQuestionNumber == 1;
			}
		}

		public bool allQuestionsAnswered
		{
			get
			{
				return _allQuestionsAnswered;
			}
		}

		public override List<Zalnonex.Platform.InteractionTrapping.InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<Zalnonex.Platform.InteractionTrapping.InteractionInstruction> interactionInstructions = new List<InteractionTrapping.InteractionInstruction>();

			if (_allQuestionsAnswered)
			{
				// This provides access to tab out once the student has looked over their answers, because it happens after we dispatch that they've completed this page:
				interactionInstructions.AddRange(layoutPanelTextComponent.GetInteractionInstructions(mainInstructionText));
			}
			else
			{
				interactionInstructions.AddRange(layoutPanelMediaComponent.GetInteractionInstructions(mainInstructionText));
			}

			return interactionInstructions;
		}

		protected override void OnDismissedRemediationWindow(RemediationWindow target)
		{
			// This unsubscribes so that a later dismissal does not dispatch completion again.
			// Unlike SelfReviewType1Page, it does not call the base handler.
			target.OnDismissed -= OnDismissedRemediationWindow;

			// Accessibility:
			DispatchShowInteractionInstructions(false);
			DispatchInteractionComplete();
		}
	}
}
