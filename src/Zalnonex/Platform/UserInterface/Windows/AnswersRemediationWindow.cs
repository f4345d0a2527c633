using Zalnonex.Platform.Extensions;
using System;
using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.Windows
{
    /// <summary>Window which is displayed when the user submits an answer to a question with question branching or a question which presents remediation, and
    /// presents a window with specific remediation based on whether the user submitted a correct answer or not (determined by the XML in this window). Remediation windows are
	/// dismissed by the user.</summary>
    public class AnswersRemediationWindow : MonoBehaviour, Theming.IThemed
    {
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        private XmlNode _answers;
        private string _submittedAnswerId;
        private int _numberOfTriesRemaining;

		[field:NonSerialized] private event Action<AnswersRemediationWindow> _onDismissed;
		/// <summary>Invoked after the user dismisses a remediation window due to selecting an incorrect answer. Not invoked if the user selected the
		/// correct answer or has no remaining tries.</summary>
		public event Action<AnswersRemediationWindow> OnDismissed
		{
			add
			{
				_onDismissed += value;
			}
			remove
			{
				_onDismissed -= value;
			}
		}

		[field:NonSerialized] private event Action<AnswersRemediationWindow> _onDismissedShowFinalRemediation;
		/// <summary>Invoked after the user dismisses a remediation window when they have either selected the correct answer or they have no remaining tries.
		/// In contrast to OnDismissed, this event handles the correct course of action for any user after they answer a question.</summary>
		public event Action<AnswersRemediationWindow> OnDismissedShowFinalRemediation
		{
			add
			{
				_onDismissedShowFinalRemediation += value;
			}
			remove
			{
				_onDismissedShowFinalRemediation -= value;
			}
		}

        /// <summary>Gets or sets the full theme for this window, which contains the entire theme
        /// that will be applied to the platform.</summary>
        public XmlNode fullThemeXml { private get { return _fullThemeXml; } set { _fullThemeXml = value; } }

        /// <summary>Gets or sets the local theme for this window, as a subset of the full XML theme
        /// that will be used to initialize the platform. Therefore, the local theme has only a small subset
        /// of the information that the full theme does.</summary>
        public XmlNode localThemeXml { private get { return _localThemeXml; } set { _localThemeXml = value; } }

        /// <summary>Sets the XML object which holds the answers, and their remediation, of the question.</summary>
        public XmlNode answers { set { _answers = value; } }

        /// <summary>Sets the ID of the answer which the user submitted.</summary>
        public string submittedAnswerId { set { _submittedAnswerId = value; } }

        /// <summary>
        /// Zero or less selects the last-try branch when the answer is incorrect.
        /// </summary>
        public int numberOfTriesRemaining { set { _numberOfTriesRemaining = value; } }

        /// <summary>Determines whether all members of this object which are required for the program to use this object are set and are OK.
        /// Asserts if contract assertions are enabled.</summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_answers != null, "_answers is not null");
        }

        private void Start()
        {
            // Runs before any XML is read, because Start dereferences _answers and the theme
            // without further checks.
            VerifyDependencies();

            string title = "";
            string content = "";
            bool isCorrect = false;
            Action<RemediationWindow> onDismissed = null;

            XmlNode submittedAnswer = null;
            XmlNode correctAnswer = null;

            // correctAnswer ends as the last answer marked correct, while submittedAnswer is the
            // first whose id matches. If no id matches, isCorrect stays false and the submission
            // is handled as incorrect.
            foreach (XmlNode answer in _answers.SelectNodes("answer"))
            {
                if(answer.GetBool("@correct"))
                {
                    correctAnswer = answer;
                }
                if(submittedAnswer == null && answer.GetIdAttribute() == _submittedAnswerId)
                {
                    isCorrect = answer.GetBool("@correct");
                    submittedAnswer = answer;
                }
            }
            // The "your answer" header and text appear only when the submitted answer was found
            // and has text.
            if(submittedAnswer != null && submittedAnswer.NodeHasValue("TB/text"))
            {
                content += localThemeXml.GetString("strings/answers_remediation_window/headers/your_answer/display_text");
                content += "\n";
                content += "\n";
                content += submittedAnswer.GetTextChildren();
            }

            // Adds a blank line only when earlier text exists, so the message never starts with
            // empty lines.
            if(content != "")
            {
                content += "\n";
                content += "\n";
            }

            // A correct answer wins over the tries count. Only an incorrect answer with tries left
            // raises OnDismissed. Every other case ends in OnDismissedShowFinalRemediation.
            if(isCorrect)
            {
                onDismissed = this.OnDismissedRemediationWindowCorrectAnswer;

                title = localThemeXml.GetString("strings/answers_remediation_window/titles/correct/display_text");
                content += localThemeXml.GetString("strings/answers_remediation_window/headers/correct/display_text");

                if(submittedAnswer != null && submittedAnswer.NodeHasValue("remediation/TB/text"))
                {
                    if(content != "")
                    {
                        content += "\n";
                        content += "\n";
                    }
                    content += submittedAnswer.SelectSingleNode("remediation").GetTextChildren();
                }
            }
            else if(_numberOfTriesRemaining > 0)
            {
                onDismissed = this.OnDismissedRemediationWindowIncorrectAnswer;

                title = localThemeXml.GetString("strings/answers_remediation_window/titles/incorrect/display_text");
                content += localThemeXml.GetString("strings/answers_remediation_window/headers/incorrect/display_text");

                if(submittedAnswer != null && submittedAnswer.NodeHasValue("remediation/TB/text"))
                {
                    if(content != "")
                    {
                        content += "\n";
                        content += "\n";
                    }
                    content += submittedAnswer.SelectSingleNode("remediation").GetTextChildren();
                }
            }
            else
            {
                // Last try or no tries left: shows the submitted answer's remediation, then
                // reveals the correct answer and its remediation.
                onDismissed = this.OnDismissedRemediationWindowLastTry;

                title = localThemeXml.GetString("strings/answers_remediation_window/titles/incorrect/display_text");
                content += localThemeXml.GetString("strings/answers_remediation_window/headers/incorrect/display_text");

                if (submittedAnswer != null && submittedAnswer.NodeHasValue("remediation/TB/text"))
                {
                    if(content != "")
                    {
                        content += "\n";
                        content += "\n";
                    }
                    content += submittedAnswer.SelectSingleNode("remediation").GetTextChildren();
                }

                // The whole correct-answer block is skipped when no answer is marked correct or
                // the correct one has no text. Its remediation is only shown inside this block.
                if(correctAnswer != null && correctAnswer.NodeHasValue("TB/text"))
                {
                    if(content != "")
                    {
                        content += "\n";
                        content += "\n";
                    }
                    content += localThemeXml.GetString("strings/answers_remediation_window/headers/correct_answer/display_text");
                    content += "\n";
                    content += "\n";
                    content += correctAnswer.GetTextChildren();

                    if(correctAnswer.NodeHasValue("remediation/TB/text"))
                    {
                        if(content != "")
                        {
                            content += "\n";
                            content += "\n";
                        }
                        content += correctAnswer.SelectSingleNode("remediation").GetTextChildren();
                    }
                }
            }

            // Each branch assigns onDismissed before this point, so the RemediationWindow on this
            // same object always gets a handler.
            var windowObject = gameObject.AddComponent<RemediationWindow>();
            windowObject.fullThemeXml = fullThemeXml;
            windowObject.localThemeXml = localThemeXml;
            windowObject.correct = isCorrect;
            windowObject.title = title;
            windowObject.message = content;
            windowObject.OnDismissed += onDismissed;
        }

        /// <summary>
        /// Drops all subscribers so handlers are not kept referenced after this component is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _onDismissed = null;
            _onDismissedShowFinalRemediation = null;
        }

        private void OnDismissedRemediationWindowCorrectAnswer(RemediationWindow target)
        {
            // Unsubscribes first, so a repeated dismissal of the same window cannot raise the
            // final remediation twice.
            target.OnDismissed -= OnDismissedRemediationWindowCorrectAnswer;
            ShowFinalRemediation();
        }

        private void OnDismissedRemediationWindowIncorrectAnswer(RemediationWindow target)
        {
            // Unsubscribes first, so a repeated dismissal cannot raise OnDismissed twice.
            target.OnDismissed -= OnDismissedRemediationWindowIncorrectAnswer;
            if(_onDismissed != null)
            {
                _onDismissed(this);
            }
        }

        private void OnDismissedRemediationWindowLastTry(RemediationWindow target)
        {
            target.OnDismissed -= OnDismissedRemediationWindowLastTry;
            ShowFinalRemediation();
        }

        private void ShowFinalRemediation()
        {
			if (_onDismissedShowFinalRemediation != null)
			{
				_onDismissedShowFinalRemediation(this);
			}
		}

        /// <summary>
        /// Returns the first answer whose id matches, the same rule Start uses, or null when none
        /// matches.
        /// </summary>
        public static XmlNode GetAnswer(XmlNode answers, string answerId)
        {
            XmlNode answer = null;
            foreach (XmlNode candidateAnswer in answers.SelectNodes("answer"))
            {
                if (candidateAnswer.GetIdAttribute() == answerId)
                {
                    answer = candidateAnswer;
                    break;
                }
            }
            return answer;
        }
    }
}
