/*
 * Runs a multiple-choice page. On Start it loads a second XML file, named by the page's media
 * parameter, and builds a list of questions from it. Each question node is shown in turn through
 * ProcessXml. An answer, from an Answers component or from hotspot clicks routed through a
 * QuestionManager, opens a remediation window. When that window reports final remediation, the
 * question's remediation content is shown or the controls are released, and then either the Next
 * Question button is enabled or the interaction is dispatched complete.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using Zalnonex.Platform.UserInterface.Buttons;
using System.Xml;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.PagePresenters
{
    public class MultipleChoicePage : PagePresenterBase
    {
        #region FIELDS

        private XmlNode _multipleChoiceXml;

        /// <summary>
        /// Questions not yet displayed. The front item is removed as each one is shown, so a Count
        /// of 0 means the current question is the last.
        /// </summary>
        private List<XmlNode> _questionsToAsk;
        private XmlNode _currentQuestion;
        private int _currentQuestionNodeIndex;
        /// <summary>
        /// Set once when the file loads. A value above 1 turns on the Next Question button.
        /// </summary>
        private int _numberOfQuestionsToAsk;
        /// <summary>
        /// Taken before the current question is removed, so it counts that question too. With 3
        /// questions the displays set it to 3, 2, then 1. It drops to 0 on completion without
        /// remediation.
        /// </summary>
        private int _numberOfQuestionsRemaining;

        /// <summary>
        /// Holds either the current question node or its remediation child. AllItemsDisplayed and
        /// GetInteractionInstructions compare its LocalName with "remediation".
        /// </summary>
        private XmlNode _currentProcessXml;

        private QuestionManager _questionManager;

        #endregion FIELDS

        #region INITIALIZATION
        protected override void Start()
        {
            base.Start();

            XmlFile xmlFile = new XmlFile(this);
            xmlFile.OnComplete += OnMultipleChoiceXmlFileLoaded;
            // The question flow begins only when OnComplete fires with the loaded file.
            xmlFile.Load(fileName);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Restores media controls that final remediation may have turned off.
            layoutPanelMediaComponent.enableControls = true;
        }

        #endregion INITIALIZATION

        #region ABSTRACT OVERRIDE METHODS
        protected override bool PreProcessNode(XmlNode child)
        {
            // Only the answers node of a hotspot question is flagged. For such questions, answers
            // arrive as hotspot clicks through the QuestionManager.
            if (child.LocalName == "answers" && _currentQuestion.GetBool("@hasHotspots"))
            {
                return true;
            }

            return false;
        }

        protected override void PostProcessNode(XmlNode child, GameObject currentObject)
        {
            if (currentObject != null)
            {
                if (child.LocalName == "answers")
                {
                    if (currentObject.TryGetComponent<Answers>(out Answers answers))
                    {
                        // Answers components report to the same handler that the QuestionManager
                        // uses.
                        answers.OnAnswerSubmitted += OnAnswerSubmitted;
                    }
                }
                else if (child.LocalName == "media")
                {
                    if (currentObject.TryGetComponent<LoadedMedia>(out LoadedMedia media))
                    {
                        media.OnControlClickHotspot += OnControlClickHotspot;
                    }
                }
            }
        }

        protected override void PostProcessRootNode(XmlNode node)
        {
        }

        protected override void AllItemsDisplayed()
        {
            base.AllItemsDisplayed();

            // Completes only once the last question's remediation has finished displaying. A last
            // question with no remediation completes in OnDismissedShowFinalRemediation instead.
            if (_questionsToAsk.Count == 0 && _currentQuestion.NodeHasValue("remediation") && _currentProcessXml.LocalName == "remediation")
            {
                DispatchInteractionComplete();
            }
        }

        protected override void OnClickNextQuestion(ButtonBase target)
        {
            // Shows the front of the remaining list. The button stays disabled until the current
            // question's final remediation has been dismissed.
            SelectAndDisplayQuestion();
        }
        #endregion ABSTRACT OVERRIDE METHODS

        #region LOAD FILE/XML LOADED METHODS
        private void OnMultipleChoiceXmlFileLoaded(XmlFile target)
        {
            _multipleChoiceXml = target.xml;

            _questionsToAsk = _multipleChoiceXml.SelectSingleNode("questions[1]").GetQuestionsToAsk();
            _numberOfQuestionsToAsk = _questionsToAsk.Count;
            
            // Makes the button visible but disabled, so it cannot be pressed before the first
            // question is answered.
            if (showButtons)
            {
                ShowButton(InteractionButtonMessage.Types.NextQuestion);
                DisableButton(InteractionButtonMessage.Types.NextQuestion);
            }

            
            SelectAndDisplayQuestion();
        }

        private void SelectAndDisplayQuestion()
        {
            if (showButtons)
            {
                DisableButton(InteractionButtonMessage.Types.NextQuestion);
            }

            if (_questionsToAsk.Count > 0)
            {
                _currentQuestion = _questionsToAsk[0];

                _currentQuestionNodeIndex = _currentQuestion.NodeIndexOfType();

                if (_currentQuestion.GetBool("@hasHotspots"))
                {
                    int maxNumberOfAnswerButton = _currentQuestion.SelectNodes("answers/answer").Count;
                    // Attempts are capped at the number of answers. With 4 answers and maxTries 2,
                    // this gives 2. With maxTries missing, it defaults to 4. With maxTries 6, it
                    // is still 4.
                    int maxNumberOfAttempts = Mathf.Min(maxNumberOfAnswerButton, _currentQuestion.GetInt("answers/@maxTries", maxNumberOfAnswerButton));
                    _questionManager = new QuestionManager(maxNumberOfAttempts);
                    _questionManager.OnAnswerSubmitted += OnAnswerSubmitted;
                }

                _currentProcessXml = _currentQuestion;

                    ProcessXml(_currentProcessXml, true, false, true);
                // Recorded before RemoveAt, so the count includes the question just shown.
                numberOfQuestionsRemaining = _questionsToAsk.Count;
                _questionsToAsk.RemoveAt(0);

                // Re-enables controls that the previous question's ending may have disabled.
                layoutPanelMediaComponent.enableControls = true;
            }
        }
        #endregion LOAD FILE/XML LOADED METHODS

        #region PROPERTIES
        /// <summary>
        /// Files with a single question never show the Next Question button.
        /// </summary>
        private bool showButtons { get { return _numberOfQuestionsToAsk > 1; } }
        public string fileName { get { return xml.GetString("media/parameters/value"); } }
        public XmlNode multipleChoiceXml { get { return _multipleChoiceXml; } }
        public XmlNode currentQuestion { get { return _currentQuestion; } }
        public int currentQuestionNodeIndex { get { return _currentQuestionNodeIndex; } }
        public int numberOfQuestionsToAsk { get { return _numberOfQuestionsToAsk; } }
        public int numberOfQuestionsRemaining { get { return _numberOfQuestionsRemaining; } private set { _numberOfQuestionsRemaining = value; } }

        #endregion PROPERTIES

        #region INTERACTION METHODS
        private void OnControlClickHotspot(Control target)
        {
            // The clicked hotspot control's id number, as a string, is the submitted answer.
            _questionManager.SubmitAnswer(target.idNumber.ToString());
        }

        private void OnAnswerSubmitted(IQuestionManager target)
        {
            // The window receives the full theme, the question and the submitter, plus a handler
            // for incorrect-answer dismissal and one for final remediation.
            Main.Instance.gameObject.ShowAnswersRemediationWindow(fullThemeXml, _currentQuestion, target, OnDismissedHandleIncorrectAnswer, OnDismissedShowFinalRemediation);
        }

        private void OnDismissedHandleIncorrectAnswer(AnswersRemediationWindow target)
        {
            
        }

        private void OnDismissedShowFinalRemediation(AnswersRemediationWindow target)
        {
            // Detaches both handlers so this window cannot call back again for the question.
            target.OnDismissed -= OnDismissedHandleIncorrectAnswer;
            target.OnDismissedShowFinalRemediation -= OnDismissedShowFinalRemediation;
            
            if (_currentQuestion.NodeHasValue("remediation"))
            {
                _currentProcessXml = _currentQuestion.SelectSingleNode("remediation");

                ProcessXml(_currentProcessXml, true, false, true);
            }
            else
            {
                // With no remediation to show, media interaction is turned off and control traps
                // are released.
                layoutPanelMediaComponent.enableControls = false;
                layoutPanelMediaComponent.ReleaseControlTraps();
            }

            if (_questionsToAsk.Count > 0)
            {
                if (showButtons)
                {
                    EnableButton(InteractionButtonMessage.Types.NextQuestion);
                    AnnounceButtons();
                }
            }
            else
            {
                if (showButtons)
                {
                    DisableButton(InteractionButtonMessage.Types.NextQuestion);
                }

                // When remediation exists, completion waits for AllItemsDisplayed after the
                // remediation content has been displayed.
                if (!_currentQuestion.NodeHasValue("remediation"))
                {
                    numberOfQuestionsRemaining = 0;
                    DispatchInteractionComplete();
                }
            }
        }

        public override bool requiresInteractionIcon { get { return true; } }

        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

            // Returns an empty list once the page is completed or while remediation is on screen.
            // Otherwise it uses the base instructions, falling back to the defaults when the base
            // returns none.
            if (!completed && _currentProcessXml.LocalName != "remediation")
            {
                interactionInstructions.AddRange(base.GetInteractionInstructions(mainInstructionText));

                if (interactionInstructions.Count == 0)
                {
                    interactionInstructions.AddRange(GetDefaultInstructions(mainInstructionText));

                }
            }

            return interactionInstructions;
        }
        #endregion INTERACTION METHODS
    }
}
