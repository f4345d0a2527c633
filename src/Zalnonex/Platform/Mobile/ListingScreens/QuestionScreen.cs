/*
 * Shows one question and saves the user's answer to it. On Start it asks zalnonexLms for the
 * question's details and builds a vertical container with one TextBox per "[br/]" segment of the
 * text, then an Answers component built from the answer list, then an optional image. When an
 * answer is submitted or cleared, OnAnswerSubmitted locks the answers and sends either a reset or
 * a store request carrying the running submission count. On success it unlocks the answers and
 * raises OnQuestionAnswerChanged. themeGraphicsPath and questionId must be set before use, since
 * VerifyDependencies requires both to be non-null.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.Messages;
using Zalnonex.Platform.UserInterface.Screens;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class QuestionScreen : ListingScreenBase
    {
        string _themeGraphicsPath;
        string _questionId;
        bool _flagged;
        /// <summary>
        /// The submission count sent with each stored answer. Start seeds it from the server, and
        /// every submit or reset adds one to it.
        /// </summary>
        int _timesSubmitted;
        /// <summary>
        /// A private backing event behind the public add and remove accessors, so only this class
        /// can raise it.
        /// </summary>
        event Action<QuestionScreen> _onQuestionAnswerChanged;
        public event Action<QuestionScreen> OnQuestionAnswerChanged
        {
            add
            {
                _onQuestionAnswerChanged += value;
            }
            remove
            {
                _onQuestionAnswerChanged -= value;
            }
        }
        /// <summary>
        /// The setter is public so the creator can supply the path, while the getter is protected.
        /// Every question TextBox receives this path.
        /// </summary>
        public string themeGraphicsPath
        {
            protected get
            {
                return _themeGraphicsPath;
            }
            set
            {
                _themeGraphicsPath = value;
            }
        }
        /// <summary>
        /// The same id is sent with GetQuestionDetails, ResetQuestion and StoreQuizAnswers.
        /// </summary>
        public string questionId
        {
            protected get
            {
                return _questionId;
            }
            set
            {
                _questionId = value;
            }
        }
        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
            Contract.Requires(_questionId != null, "_questionId is not null");
        }
        protected override void Start()
        {
            base.Start();
            zalnonexLms.GetQuestionDetails(questionId.ToString(),
            delegate(ZalnonexLmsResponse response)
            {
                // A null or empty question text builds nothing and shows the no-content message
                // instead.
                if ((response.questionText != null) && (response.questionText != ""))
                {
                    GameObject questionContainer = new GameObject("Question Container");
                    VerticalLayoutGroup verticalLayoutGroup = questionContainer.AddComponent<VerticalLayoutGroup>();
                    verticalLayoutGroup.padding = new RectOffset(20, 20, 20, 20);
                    verticalLayoutGroup.spacing = 20;
                    AddToScrollableContainer(questionContainer);
                    // This block deals with the case where the response text contains 
                    // the string '[br/] that indicates a line break. 
                    if (response.questionText.Contains("[br/]"))
                    {
                        // Each segment becomes its own TextBox, added in order; for example
                        // "A[br/]B" gives a box for "A" followed by a box for "B".
                        foreach (var segment in response.questionText.Split("[br/]")) 
                        {
                            CreateQuestionGameObject(questionContainer, segment); 
                        }
                    }
                    else
                    {
                        CreateQuestionGameObject(questionContainer, response.questionText);
                    }
                    // Children are added in the order text, then answers, then image, so the
                    // vertical layout shows them in that order from top to bottom.
                    GameObject answersContainer = new GameObject();
                    answersContainer.transform.SetParent(questionContainer.transform, false);
                    Answers answersObject = answersContainer.AddComponent<Answers>();
                    answersObject.fullThemeXml = fullThemeXml;
                    answersObject.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/answers");
                    // Builds the answers XML from the server's list; the answers get IDs 0, 1, 2
                    // and so on in list order.
                    answersObject.xml = CreateQuestionContent(response.answers);
                    answersObject.startVisible = true;
                    answersObject.useTransition = false;
                    answersObject.OnAnswerSubmitted += OnAnswerSubmitted;
                    answersObject.gradeWhenAnswerChosen = false;
                    // A value of "-1" leaves submittedAnswer unset; any other value, such as "2",
                    // is restored as the answer already given.
                    if (response.answerSelected != "-1")
                    {
                        answersObject.submittedAnswer = response.answerSelected;
                    }
                    // Clamps negative counts to zero, so -1 becomes 0 and 3 stays 3.
                    _timesSubmitted = response.timesSubmitted > 0 ? response.timesSubmitted : 0;
                    if ((response.image != null) && (response.image != ""))
                    {
                        // Wraps the image file name in a media node and parents the result under
                        // the question container, after the answers.
                        LoadMedia(("<media><file>" + response.image + "</file></media>").Create()).transform.SetParent(questionContainer.transform, false);
                    }
                    // The loading message is hidden only after the whole question has been built.
                    HideMessage();
                }
                else
                {
                    ShowNoContentMessage();
                }
            }, 
            delegate(ZalnonexLmsError error)
            {
                // Failures both display the error and pass it to HandleError.
                ShowErrorMessage(error);
                HandleError(error);
            });
        }
        /// <summary>
        /// Creates one TextBox under the container for a single text segment, themed from the
        /// textbox node of the full theme.
        /// </summary>
        void CreateQuestionGameObject(GameObject questionContainer, string questionText) 
        {
            GameObject questionsObject = new GameObject();
            questionsObject.transform.SetParent(questionContainer.transform, false);
            TextBox questionTextBox = questionsObject.AddComponent<TextBox>();
            questionTextBox.fullThemeXml = fullThemeXml;
            questionTextBox.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/textbox");
            questionTextBox.xml = CreateQuestionText(questionText);
            questionTextBox.themeGraphicsPath = themeGraphicsPath;
            questionTextBox.startVisible = true;
            questionTextBox.useTransition = false;
        }
        /// <summary>
        /// Returns an unparented media object; the caller decides where to attach it.
        /// </summary>
        GameObject LoadMedia(XmlNode xml)
        {
            GameObject media = new GameObject();
            LoadedMedia loadedMedia = media.AddComponent<LoadedMedia>();
            loadedMedia.fullThemeXml = fullThemeXml;
            loadedMedia.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
            loadedMedia.xml = xml;
            // serverUrl is joined directly to the folder path with no separator added.
            loadedMedia.graphicsPath = zalnonexLms.serverUrl+"content/quiz_images/";
            loadedMedia.xmlsPath = Location.xmlsPath;
            loadedMedia.startVisible = true;
            loadedMedia.useTransition = false;
            return media;
        }
        /// <summary>
        /// Locks the answers until the server replies. An empty submittedAnswer means the answer
        /// was cleared, so the question is reset; otherwise the chosen answer is stored.
        /// </summary>
        void OnAnswerSubmitted(IQuestionManager target)
        {
            ((Answers)target).interactable = false;
            if (((Answers)target).submittedAnswer == "")
            {
                // The count goes up before the reset request is sent and is not rolled back if
                // that request fails.
                _timesSubmitted += 1;
                zalnonexLms.ResetQuestion(questionId,
                delegate(bool answerSaved)
                {
                    // This is the case when the user has clicked on an answer 
                    // and the application has been able to reset that answer 
                    // by contacting the backend services. 
                    if (answerSaved)
                    {
                        ((Answers)target).interactable = true;
                        // The event is raised only after the server confirms the change, so
                        // listeners never see unsaved state.
                        if (_onQuestionAnswerChanged != null)
                        {
                            _onQuestionAnswerChanged(this);
                        }
                    }
                    // This is the case where the application could not reset the 
                    // user's answer by contacting the backend services, in this 
                    // case the application tells the user about the problem. 
                    else
                    {
                        gameObject.ShowOkCancelWindow(fullThemeXml, "Error", "Answer was NOT saved.");
                    }
                }, 
                delegate(ZalnonexLmsError error)
                {
                    ((Answers)target).interactable = true;
                    ShowErrorMessage(error);
                    HandleError(error);
                });
            }
            else
            {
                // The prefix increment sends the updated count; for example, if _timesSubmitted is
                // 2, the value 3 is sent and kept.
                zalnonexLms.StoreQuizAnswers(questionId, target.submittedAnswer, ++_timesSubmitted,
                delegate(bool answerSaved)
                {
                    // This is the case when the user has chosen an answer, the 
                    // application has stored the chosen answer, and the 
                    // application has sent this answer to the backend services. 
                    if (answerSaved)
                    {
                        ((Answers)target).interactable = true;
                        if (_onQuestionAnswerChanged != null)
                        {
                            _onQuestionAnswerChanged(this);
                        }
                    }
                    // In this case the application was unable to deliver the 
                    // users answer to the backend services, the application 
                    // will tell the user. 
                    else
                    {
                        gameObject.ShowOkCancelWindow(fullThemeXml, "Error", "Answer was NOT saved.");
                    }
                }, 
                delegate(ZalnonexLmsError error)
                {
                    ((Answers)target).interactable = true;
                    ShowErrorMessage(error);
                    HandleError(error);
                });
            }
        }
        /// <summary>
        /// Delegates to the Answers component that Start creates under this screen.
        /// </summary>
        public void Reset()
        {
            GetComponentInChildren<Answers>().Reset();
        }
        /// <summary>
        /// A flag stored only in memory; nothing in this class reads it or sends it to the server.
        /// </summary>
        public bool flagged 
        { 
            get 
            { 
                return _flagged; 
            } 
            set 
            { 
                _flagged = value; 
            } 
        }
        /// <summary>
        /// True only when an Answers child exists and its submittedAnswer is neither null nor
        /// empty, so it is false before the question has loaded.
        /// </summary>
        public bool answerSelected
        {
            get
            {
                return (GetComponentInChildren<Answers>() != null) && 
                    (GetComponentInChildren<Answers>().submittedAnswer != null) && 
                    (GetComponentInChildren<Answers>().submittedAnswer != "");
            }
        }
        /// <summary>
        /// Inserts the text into the node as-is, so any markup in the text becomes part of the
        /// resulting XML.
        /// </summary>
        internal static XmlNode CreateQuestionText(string questionText)
        {
            return ("<TB disableGlossaryHighlighting=\"true\"><text>" + questionText + "</text></TB>").Create();
        }
        internal static XmlNode CreateQuestionContent(List<AssessmentAnswer> assessmentAnswers)
        {
            // Allows up to 1000 tries and keeps the answers in server order, which keeps the ID
            // assigned to each answer stable.
            XmlNode result = "<answers maxTries=\"1000\" randomized=\"false\"></answers>".Create();
            int id = 0;
            foreach (AssessmentAnswer answer in assessmentAnswers)
            {
                result.AppendChild(CreateAnswer(id, answer.answer_text));
                id += 1;
            }
            return result;
        }
        /// <summary>
        /// For example, CreateAnswer(1, "Yes") yields an answer with ID "1" and a TB whose text is
        /// "Yes". The correct attribute and the remediation block are added only when their
        /// arguments are given, and CreateQuestionContent passes neither.
        /// </summary>
        internal static XmlNode CreateAnswer(int answerId, string answerText, bool isCorrectAnswer = false, string remediationText = null)
        {
            return ("<answer ID=\"" + answerId + "\"" +(isCorrectAnswer? " correct=\"true\"" : "") + 
                ">" +
                "<TB disableGlossaryHighlighting=\"true\"><text>" + answerText + "</text></TB>" +
                (remediationText != null ? "<remediation><TB disableGlossaryHighlighting=\"true\"><text>" + remediationText + "</text></TB></remediation>" : "") +
                "</answer>").Create();
        }
    }
}
