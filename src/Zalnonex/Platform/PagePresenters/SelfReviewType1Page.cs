/*
 * Builds a drag-and-drop matching review from page XML. The root node creates a container for the
 * answers. Each "answer" child becomes a draggable item inside that container, and each "question"
 * child becomes a drop target added as text. After parsing, each question is paired with its
 * correct answer. Dropping an answer on a question that can take one assigns it; otherwise the
 * answer goes back to the pool. Checking counts the correct questions and shows remediation, and
 * once the page is completed with every question correct, all interaction is disabled.
 */
using System.Collections.Generic;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Extensions;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// Shows the answers which the student will drag and drop into the question slots, plus the questions, and
	/// the buttons which control everything.
	/// </summary>
	public class SelfReviewType1Page : SelfReview
	{
		private GridLayoutGroup _layoutGroupForAnswers;

		private VerticalLayoutGroup _layoutGroupForQuestions;

		/// <summary>
		/// The container GameObject which holds all of the answers.  Responsible for arranging them.
		/// </summary>
		private GameObject _answersContainer;

		/// <summary>
		/// GameObjects holding SelfReviewType1Question.
		/// </summary>
		private List<GameObject> _questions;

		/// <summary>
		/// GameObjects holding SelfReviewType1Answer.
		/// </summary>
		private List<GameObject> _answers;

		/// <summary>
		/// The lists are created before ProcessXml because PreProcessNode appends to them.
		/// ArrangeItems runs only after parsing, so it sees every answer already parented to the
		/// container.
		/// </summary>
		protected override void ContinueLoading()
		{
			_questions = new List<GameObject>();
			_answers = new List<GameObject>();

			ProcessXml(xml, true);

			_answersContainer.GetComponent<SelfReviewType1AnswerContainer>().ArrangeItems();

			// Find and set the correct answers on each question:
			foreach (GameObject question in _questions)
			{
				// Each question keeps the first answer, in XML order, for which IsCorrrectAnswer
				// returns true; the break skips any later match. A question that matches no answer
				// has correctAnswer left unset here.
				foreach (GameObject answer in _answers)
				{
					if (question.GetComponent<SelfReviewType1Question>().IsCorrrectAnswer(answer.GetComponent<SelfReviewType1Answer>()))
					{
						question.GetComponent<SelfReviewType1Question>().correctAnswer = answer.GetComponent<SelfReviewType1Answer>();
						break;
					}
				}
			}
		}

		/// <summary>
		/// PreProcessNode reads this container's child count and parents answers to it, so the
		/// container must exist before any answer node is handled.
		/// </summary>
		protected override bool PreProcessRootNode(XmlNode node)
		{
			_answersContainer = new GameObject();
			SelfReviewType1AnswerContainer pageContentObject = _answersContainer.AddComponent<SelfReviewType1AnswerContainer>();
			pageContentObject.fullThemeXml = fullThemeXml;
			pageContentObject.localThemeXml = localThemeXml;
			pageContentObject.interactionInstructions = localThemeXml.GetString("self_review_type_1_page/instructions/display_text");
			AddMedia(_answersContainer);

			return false; // Don't continue on to the children.
		}

		protected override bool PreProcessNode(XmlNode child)
		{
			GameObject pageContentObjectGameObject;

			if (child.LocalName == "answer")
			{
				pageContentObjectGameObject = new GameObject();
				SelfReviewType1Answer pageContentObject = pageContentObjectGameObject.AddComponent<SelfReviewType1Answer>();
				pageContentObjectDisplayer.Add(pageContentObject);
				pageContentObject.fullThemeXml = fullThemeXml;
				pageContentObject.localThemeXml = localThemeXml.SelectSingleNode("self_review_type_1_page/answer");
				pageContentObject.xml = child;
				pageContentObject.startVisible = false;
				pageContentObject.useTransition = false;
				pageContentObject.answerNumber = _answersContainer.transform.childCount + 1;
				pageContentObjectGameObject.AddComponent<FingerCursor>();
				Draggable draggable = pageContentObjectGameObject.AddComponent<Draggable>();
				draggable.OnDraggableBeginDrag += OnBeginDragAnswer;
				draggable.OnDraggableEndDrag += OnEndDragAnswer;
				draggable.OnDraggableDrag += OnDraggingAnswer;
				_answers.Add(pageContentObjectGameObject);
				pageContentObjectGameObject.transform.SetParent(_answersContainer.transform, false);
			}
			else if (child.LocalName == "question")
			{
				pageContentObjectGameObject = new GameObject();
				SelfReviewType1Question pageContentObject = pageContentObjectGameObject.AddComponent<SelfReviewType1Question>();
				pageContentObjectDisplayer.Add(pageContentObject);
				pageContentObject.fullThemeXml = fullThemeXml;
				pageContentObject.localThemeXml = localThemeXml.SelectSingleNode("self_review_type_1_page/question");
				pageContentObject.xml = child;
				pageContentObject.questionNumber = _questions.Count + 1;
				pageContentObject.startVisible = false;
				pageContentObject.useTransition = false;
				_questions.Add(pageContentObjectGameObject);
				AddText(pageContentObjectGameObject);
			}

			// Returns true for every child, including ones that are neither answers nor questions.
			return true;
		}

		protected override void AllItemsDisplayed()
		{
			// The Check Answers button is shown before the base handling runs.
			ShowButton(InteractionButtonMessage.Types.CheckAnswers);
			base.AllItemsDisplayed();
		}

		private void OnBeginDragAnswer(Draggable target)
		{
			// Keep the size of the rect transform so it doesn't squish when removed from the AnswerContainer; we need to reset
			// it not in the same frame as we move it:
			RectTransform rectTransform = target.gameObject.GetComponent<RectTransform>();
			Vector2 savedSize = rectTransform.sizeDelta;

			target.gameObject.GetComponent<SelfReviewType1Answer>().RemoveFromAnswerPool();

			// We have to explicitly rebuild the layout, because we need the canvas size to be able to
			// reset the RectTransform sizeDelta, otherwise it doesn't take effect until the canvas rebuilds.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform.parent.gameObject.GetComponent<RectTransform>());

			// Restore the rect transform size:
			rectTransform.sizeDelta = savedSize;
		}

		private void OnEndDragAnswer(Draggable target)
		{
			RectTransform targetRectTransform = target.gameObject.GetComponent<RectTransform>();

			// Questions are tried in list order. A question that overlaps the answer but cannot
			// accept one is skipped and the search goes on. If no question takes the answer, it
			// falls through to ReturnToAnswerPool.
			for (int i = 0; i < _questions.Count; i++)
			{
				if (targetRectTransform.Intersects(_questions[i].GetComponent<RectTransform>()))
				{
					SelfReviewType1Question question = _questions[i].GetComponent<SelfReviewType1Question>();

					// Only accept it if the question can take an answer:
					if (question.canAcceptAnswer)
					{
						question.selectedAnswer = target.gameObject.GetComponent<SelfReviewType1Answer>();
						// Clears the question's remediation flag after a new answer is placed. The
						// flag is set again for all questions the next time
						// numberOfQuestionsCorrect is read.
						question.showRemediation = false;
						return;
					}
				}
			}

			target.gameObject.GetComponent<SelfReviewType1Answer>().ReturnToAnswerPool();
		}

		private void OnDraggingAnswer(Draggable target)
		{
			// Adding dragOffset keeps the answer at the same spot relative to the pointer where it
			// was grabbed.
			target.gameObject.GetComponent<RectTransform>().position = (Vector3)target.eventData.position + target.dragOffset;
		}

		protected override void OnClickCheckAnswers(ButtonBase target)
		{
			// Reading numberOfQuestionsCorrect also sets showRemediation on every question before
			// the window is shown.
			ShowRemediation(_questions.Count, numberOfQuestionsCorrect, localThemeXml.SelectSingleNode("self_review_type_1_page/remediation"));
		}

		protected override void OnDismissedRemediationWindow(RemediationWindow target)
		{
			base.OnDismissedRemediationWindow(target);

			// Interaction is locked only when the page is completed and every question counts as
			// correct. Otherwise the student can keep rearranging answers and check again.
			if (completed && numberOfQuestionsCorrect == _questions.Count)
			{
				DisableButton(InteractionButtonMessage.Types.CheckAnswers);
				_answersContainer.GetComponent<SelfReviewType1AnswerContainer>().DisableInteractivity();

				foreach (GameObject question in _questions)
				{
					question.GetComponent<SelfReviewType1Question>().DisableInteractivity();
				}
			}
		}

		/// <summary>
		/// Has a side effect: every read sets showRemediation to true on all questions while
		/// counting those whose hasCorrectAnswer is true. With three questions and two matched, it
		/// returns 2.
		/// </summary>
		private int numberOfQuestionsCorrect
		{
			get
			{
				int numberOfQuestionsCorrect = 0;

				for (int i = 0; i < _questions.Count; i++)
				{
					_questions[i].GetComponent<SelfReviewType1Question>().showRemediation = true;

					if (_questions[i].GetComponent<SelfReviewType1Question>().hasCorrectAnswer)
					{
						numberOfQuestionsCorrect++;
					}
				}

				return numberOfQuestionsCorrect;
			}
		}

		public override List<Zalnonex.Platform.InteractionTrapping.InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<Zalnonex.Platform.InteractionTrapping.InteractionInstruction> interactionInstructions = new List<InteractionTrapping.InteractionInstruction>();

			// Once the page is completed, the list is empty and none of the base instructions are
			// added.
			if (!completed)
			{
				interactionInstructions.AddRange(base.GetInteractionInstructions(mainInstructionText));
			}

			return interactionInstructions;
		}
	}
}
