/*
 * Shows inline questions taken from xml, one at a time, as a vertical stack of generated children.
 * If xml has a remediation node but no question, it only opens a remediation window and completes
 * when that window is dismissed. Otherwise ProcessXml builds headers, text boxes, bulleted text,
 * media and answers for the current question into a PageContentObjectDisplayer. That displayer
 * drives ready-to-display, and once FadeInComplete has run, the display itself. A submitted answer
 * opens a remediation window. Dismissing it calls QuestionCompleted, which either advances through
 * _questionsToAsk via DisplayNext or calls Complete. Complete releases the interaction trap and
 * dispatches display complete. A question without answers becomes click-to-continue.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

using Zalnonex.Platform;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.PageContentObjects.Decorations;
using Zalnonex.Platform.InteractionTrapping;

using UnityEngine.UI;

using System;

namespace Zalnonex.Platform.PageContentObjects
{
    public class InlineQuestions : PageContentObject, ITrappable, IInstructable, IKeyboardNavigationDynamicAccepter
    {
        #region Public Properties
        private string _themeGraphicsPath;

        public string themeGraphicsPath
        {
            set
            {
                _themeGraphicsPath = value;
            }
        }
        #endregion
        #region Public Properties
        private bool? _alwaysOnTop;

        /// <summary>
        /// The getter reads Value directly, so an unset flag throws InvalidOperationException;
        /// VerifyDependencies requires it to be set.
        /// </summary>
        public bool alwaysOnTop
        {
            private get
            {
                return _alwaysOnTop.Value;
            }
            set
            {
                _alwaysOnTop = value;
            }
        }
        #endregion
        #region Public Properties
        private bool? _autoAdvanceQuestions;

        public bool autoAdvanceQuestions
        {
            private get
            {
                return _autoAdvanceQuestions.Value;
            }
            set
            {
                _autoAdvanceQuestions = value;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Defaults to true. When false, OnAllItemsDisplayed dispatches display complete as soon as
        /// the items have shown, without waiting for an answer.
        /// </summary>
        private bool? _waitForAnswer = true;

        public bool waitForAnswer
        {
            private get
            {
                return _waitForAnswer.Value;
            }
            set
            {
                _waitForAnswer = value;
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Defaults to false. When true, the screen reader announces every child after each
        /// question's items have displayed.
        /// </summary>
        private bool? _announceAll = false;

        public bool announceAll
        {
            private get
            {
                return _announceAll.Value;
            }
            set
            {
                _announceAll = value;
            }
        }
        #endregion

        private VerticalLayoutGroup _verticalLayoutGroupComponent;
        private PageContentObjectDisplayer _pageContentObjectDisplayer;
        /// <summary>
        /// Holds the questions not yet shown. Start and DisplayNext each remove the head after
        /// building it, so its count is numberOfQuestionsRemaining. For example, with three
        /// questions it holds two after Start.
        /// </summary>
        private List<XmlNode> _questionsToAsk;
        /// <summary>
        /// Set in FadeInComplete; together with _completed it limits GetInteractionInstructions to
        /// the period while the questions are active.
        /// </summary>
        private bool _started;
        private bool _completed;

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();

            Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
            Contract.Requires(_alwaysOnTop.HasValue, "_alwaysOnTop is not null");
            Contract.Requires(_autoAdvanceQuestions.HasValue, "_autoAdvanceQuestions is not null");
            Contract.Requires(_waitForAnswer.HasValue, "_waitForAnswer is not null");
            Contract.Requires(_announceAll.HasValue, "_announceAll is not null");
        }

        /// <summary>
        /// Reports the vertical layout group's sizes as this object's own, so a parent layout sizes
        /// it to the stacked children. In the remediation-only branch the group is never added and
        /// the values are left unchanged.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            if (_verticalLayoutGroupComponent != null)
            {
                preferredWidth = _verticalLayoutGroupComponent.preferredWidth;
                minWidth = _verticalLayoutGroupComponent.minWidth;
                flexibleWidth = _verticalLayoutGroupComponent.flexibleWidth;
            }
        }

        public override void CalculateLayoutInputVertical()
        {
            if (_verticalLayoutGroupComponent != null)
            {
                preferredHeight = _verticalLayoutGroupComponent.preferredHeight;
                minHeight = _verticalLayoutGroupComponent.minHeight;
                flexibleHeight = _verticalLayoutGroupComponent.flexibleHeight;
            }
        }

        #region ITrappable
        private event Action<ITrappable> _onTrapReleased;

        #region ITrappable
        public event Action<ITrappable> OnTrapReleased
        {
            add
            {
                _onTrapReleased += value;
            }
            remove
            {
                _onTrapReleased -= value;
            }
        }
        #endregion
        #region ITrappable
        /// <summary>
        /// Invokes the subscribers once and then clears them, so any later call, such as from
        /// Complete after Start has already released, does nothing.
        /// </summary>
        public void ReleaseTrap()
        {
            if (_onTrapReleased != null)
            {
                _onTrapReleased(this);
                _onTrapReleased = null;
            }
        }
        #endregion
        #endregion

        #region Public Event Handler
        private event Action<InlineQuestions> _onAnswerRemediated;

        /// <summary>
        /// Raised each time an answers remediation window is dismissed, before QuestionCompleted
        /// runs.
        /// </summary>
        public event Action<InlineQuestions> OnAnswerRemediated
        {
            add
            {
                _onAnswerRemediated += value;
            }
            remove
            {
                _onAnswerRemediated -= value;
            }
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            // Remediation-only case. The window shows remediation/TB/text and the correct flag,
            // which defaults to false when missing. No layout group, displayer or question list is
            // created, so the layout overrides do nothing and numberOfQuestionsRemaining is 0.
            if (!xml.NodeExists("question") && xml.NodeExists("remediation"))
            {
                Main.Instance.gameObject.ShowRemediationWindow(fullThemeXml, null, xml.GetString("remediation/TB/text"), xml.GetBool("remediation/@correct", false), OnDismissedRemediation);
            }
            else
            {
                RawImageRounded rawImageRounded = gameObject.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("inline_questions/raw_image_rounded"));

                _verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>(localThemeXml.SelectSingleNode("inline_questions/vertical_layout_group"));

                // A nested Canvas with overrideSorting, set one above the highest sorting order
                // found in the hierarchy (for example 5 gives 6), draws this object above its
                // siblings. The GraphicRaycaster lets that canvas still receive pointer input.
                if (alwaysOnTop)
                {
                    Canvas canvasComponent = gameObject.AddComponent<Canvas>();
                    canvasComponent.overrideSorting = true;
                    canvasComponent.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
                    canvasComponent.vertexColorAlwaysGammaSpace = true;

                    gameObject.AddComponent<GraphicRaycaster>();
                }

                // The handlers are subscribed before the first ProcessXml, so the ready and
                // displayed events for the first question reach them.
                _pageContentObjectDisplayer = new PageContentObjectDisplayer();
                _pageContentObjectDisplayer.OnAllItemsReadyToDisplay += OnAllItemsReadyToDisplay;
                _pageContentObjectDisplayer.OnAllItemsDisplayed += OnAllItemsDisplayed;

                _questionsToAsk = xml.GetQuestionsToAsk();

                // The first question is built at once and then removed, so the list keeps only the
                // questions still to come.
                ProcessXml(_questionsToAsk[0]);

                _questionsToAsk.RemoveAt(0);

                // The trap is released immediately when there is nothing to answer or click. That
                // means the current question has no answers, xml is its parent's last child, and
                // xml holds at most one question, matching the case where OnAllItemsDisplayed
                // completes on its own.
                if (_currentQuestion.SelectNodes("answers/answer").Count <= 0 && xml == xml.ParentNode.LastChild && xml.SelectNodes("question").Count <= 1)
                {
                    ReleaseTrap();
                }
            }

            // Runs in both branches; the container is registered for accessibility but is not
            // focusable itself.
            gameObject.AddAccessible(IAccessible.ObjectType.InlineQuestion, xml).focusable = false;
            gameObject.AddInteractableStatusIgnorer();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Destroy(_verticalLayoutGroupComponent);
        }

        private XmlNode _currentQuestion;
        private XmlNode _submittedAnswer;
        private bool _currentQuestionIsComplete;
        private int _currentQuestionXmlNodeIndex;
        private bool _submittedAnswerIsCorrect;
        private int _numberOfTriesRemaining;
        private Answers _answersComponent;

        /// <summary>
        /// Resets all per-question state, removes the previous question's children and clears the
        /// displayer. It then creates one child per recognised node of currentQuestion, in document
        /// order, and finally tells the displayer that adding is finished.
        /// </summary>
        private void ProcessXml(XmlNode currentQuestion)
        {
            _currentQuestion = currentQuestion;
            _submittedAnswer = null;
            _currentQuestionIsComplete = false;
            // Exposed through currentQuestionXmlNodeIndex for whoever needs the position of the
            // question among nodes of its type.
            _currentQuestionXmlNodeIndex = currentQuestion.NodeIndexOfType();
            _submittedAnswerIsCorrect = false;
            _numberOfTriesRemaining = 0;
            _answersComponent = null;

            RemoveItems();

            _pageContentObjectDisplayer.Clear();

            // The type header depends on @type of the whole xml, not of the question, so it is
            // rebuilt for every question. Its content is a synthetic H4 node with a text child
            // created in the question's document. For an unlisted @type the header's theme and
            // text are left unset.
            if (xml.NodeHasValue("@type"))
            {
                GameObject childGameObject = new GameObject();

                Header header = childGameObject.AddComponent<Header>();
                // The header is not interactable, and its object is also excluded from
                // interactable status once parented.
                header.interactable = false;

                _pageContentObjectDisplayer.Add(header);

                XmlNode displayTextNode = currentQuestion.OwnerDocument.CreateNode(XmlNodeType.Element, "H4", currentQuestion.NamespaceURI);
                XmlNode textNode = displayTextNode.OwnerDocument.CreateNode(XmlNodeType.Element, "text", currentQuestion.NamespaceURI);

                displayTextNode.AppendChild(textNode);

                if (xml.GetString("@type") == "knowledge_check")
                {
                    header.fullThemeXml = fullThemeXml;
                    header.localThemeXml = localThemeXml.SelectSingleNode("header");
                    textNode.InnerText = localThemeXml.GetString("inline_questions/type_header_knowledge_check/display_text");
                }
                else if (xml.GetString("@type") == "knowledge_pretest")
                {
                    header.fullThemeXml = fullThemeXml;
                    header.localThemeXml = localThemeXml.SelectSingleNode("header");
                    textNode.InnerText = localThemeXml.GetString("inline_questions/type_header_knowledge_pretest/display_text");
                }
                else if (xml.GetString("@type") == "knowledge_expansion")
                {
                    header.fullThemeXml = fullThemeXml;
                    header.localThemeXml = localThemeXml.SelectSingleNode("header");
                    textNode.InnerText = localThemeXml.GetString("inline_questions/type_header_knowledge_expansion/display_text");
                }

                header.xml = displayTextNode;
                header.startVisible = startVisible;
                header.useTransition = useTransition;

                // Parenting happens after the component is configured; this same order is used for
                // every child built below.
                childGameObject.transform.SetParent(gameObject.transform, false);

                childGameObject.AddInteractableStatusIgnorer();
            }

            for (int index = 0; index < currentQuestion.ChildNodes.Count; ++index)
            {
                XmlNode childNode = currentQuestion.ChildNodes[index];

                if (childNode.LocalName == "TB")
                {
                    // A devnote text box appears only when showDevnotes is on and the site is not
                    // the early-access site; other text boxes always appear.
                    if (childNode.GetString("@type") != "devnote" || (PlatformSettings.showDevnotes && !Location.isRunningFromEarlyAccessSite))
                    {
                        GameObject childGameObject = new GameObject();

                        TextBox textBox = childGameObject.AddComponent<TextBox>();

                        _pageContentObjectDisplayer.Add(textBox);

                        textBox.fullThemeXml = fullThemeXml;
                        textBox.localThemeXml = localThemeXml.SelectSingleNode("textbox");
                        textBox.xml = childNode;
                        textBox.themeGraphicsPath = _themeGraphicsPath;
                        textBox.startVisible = startVisible;
                        textBox.useTransition = useTransition;

                        childGameObject.transform.SetParent(gameObject.transform, false);

                        childGameObject.AddInteractableStatusIgnorer();
                    }
                }
                else if (childNode.NodeIsHeaderType())
                {
                    GameObject childGameObject = new GameObject();

                    Header header = childGameObject.AddComponent<Header>();

                    _pageContentObjectDisplayer.Add(header);

                    header.fullThemeXml = fullThemeXml;
                    header.localThemeXml = localThemeXml.SelectSingleNode("header");
                    header.xml = childNode;
                    header.startVisible = startVisible;
                    header.useTransition = useTransition;

                    childGameObject.transform.SetParent(gameObject.transform, false);

                    childGameObject.AddInteractableStatusIgnorer();
                }
                else if (childNode.LocalName == "bulletedtextbox")
                {
                    GameObject childGameObject = new GameObject();

                    BulletedTextBox bulletedTextBox = childGameObject.AddComponent<BulletedTextBox>();

                    _pageContentObjectDisplayer.Add(bulletedTextBox);

                    bulletedTextBox.fullThemeXml = fullThemeXml;
                    bulletedTextBox.localThemeXml = localThemeXml.SelectSingleNode("bulleted_textbox");
                    bulletedTextBox.xml = childNode;
                    bulletedTextBox.startVisible = startVisible;
                    bulletedTextBox.useTransition = useTransition;

                    childGameObject.transform.SetParent(gameObject.transform, false);

                    childGameObject.AddInteractableStatusIgnorer();
                }
                else if (childNode.LocalName == "media")
                {
                    GameObject childGameObject = new GameObject();

                    LoadedMedia loadedMedia = childGameObject.AddComponent<LoadedMedia>();

                    _pageContentObjectDisplayer.Add(loadedMedia);

                    loadedMedia.fullThemeXml = fullThemeXml;
                    loadedMedia.localThemeXml = localThemeXml.SelectSingleNode("graphic");
                    loadedMedia.xml = childNode;
                    // Media inside questions uses the global Location paths rather than paths
                    // passed to this object.
                    loadedMedia.graphicsPath = Location.graphicsPath;
                    loadedMedia.xmlsPath = Location.xmlsPath;
                    loadedMedia.startVisible = startVisible;
                    loadedMedia.useTransition = useTransition;

                    childGameObject.transform.SetParent(gameObject.transform, false);

                    childGameObject.AddInteractableStatusIgnorer();
                }
                else if (childNode.LocalName == "answers")
                {
                    GameObject childGameObject = new GameObject();

                    // Unlike the other children, the answers object gets no interactable status
                    // ignorer. It is kept as _answersComponent, so if a question has several
                    // answers nodes, the last one wins.
                    Answers answers = childGameObject.AddComponent<Answers>();

                    _pageContentObjectDisplayer.Add(answers);

                    answers.fullThemeXml = fullThemeXml;
                    answers.localThemeXml = localThemeXml.SelectSingleNode("answers");
                    answers.xml = childNode;
                    answers.startVisible = startVisible;
                    answers.useTransition = useTransition;
                    answers.OnAnswerSubmitted += OnAnswerSubmitted;

                    childGameObject.transform.SetParent(gameObject.transform, false);

                    _answersComponent = answers;
                }
            }

            // After this call the displayer may raise OnAllItemsReadyToDisplay once every added
            // item is ready.
            _pageContentObjectDisplayer.FinishedAdding();
        }

        /// <summary>
        /// Display of the first question's items starts only after this object's own fade-in; later
        /// questions start from the handler set in DisplayNext.
        /// </summary>
        protected override void FadeInComplete()
        {
            _started = true;

            _pageContentObjectDisplayer.BeginDisplay();
        }

        private void OnAllItemsReadyToDisplay(PageContentObjectDisplayer target)
        {
            DispatchReadyToDisplay();
        }

        /// <summary>
        /// Chooses what follows display. A question with answers requests instructions. Without
        /// answers, if xml is not the last sibling or questions remain, the object becomes
        /// click-to-continue. Otherwise the question completes immediately.
        /// </summary>
        private void OnAllItemsDisplayed(PageContentObjectDisplayer target)
        {
            if (_currentQuestion.SelectNodes("answers/answer").Count > 0)
            {
                RequestInteractionInstructions();
            }
            else if (xml != xml.ParentNode.LastChild)
            {
                gameObject.AddComponent<FingerCursor>();
                gameObject.AddComponent<Clickable>().OnLeftClick += OnClickableLeftClick;
                gameObject.AddComponent<ClickableSound>();

                RequestInteractionInstructions();
            }
            else if (numberOfQuestionsRemaining > 0)
            {
                gameObject.AddComponent<FingerCursor>();
                gameObject.AddComponent<Clickable>().OnLeftClick += OnClickableLeftClick;
                gameObject.AddComponent<ClickableSound>();

                RequestInteractionInstructions();
            }
            else
            {
                QuestionCompleted(true);
            }

            // Screenshot mode completes right away, whichever case was chosen above.
            if (PlatformSettings.screenshotMode)
            {
                Complete();
            }

            // Lets the page move on while the question is still open, instead of waiting for
            // Complete.
            if (!waitForAnswer)
            {
                DispatchDisplayComplete();
            }

            if (announceAll && ScreenReader.Instance != null)
            {
                ScreenReader.Instance.AnnounceAllChildren(this, true);
            }
        }

        /// <summary>
        /// The handler unsubscribes itself and destroys the click components, so the click acts
        /// once and keyboard navigation stops accepting. The completion is forced, and
        /// StopPropagation keeps the click from reaching parent clickables.
        /// </summary>
        private void OnClickableLeftClick(Clickable target)
        {
            target.OnLeftClick -= OnClickableLeftClick;
            Destroy(gameObject.GetComponent<FingerCursor>());
            Destroy(gameObject.GetComponent<Clickable>());
            Destroy(gameObject.GetComponent<ClickableSound>());

            QuestionCompleted(true);

            target.StopPropagation();
        }

        /// <summary>
        /// The question is complete when the answer is correct or no tries remain. For example, a
        /// wrong answer with one try left is not complete, so the later QuestionCompleted(false)
        /// does nothing and the answers stay open; a correct answer with two tries left is
        /// complete.
        /// </summary>
        private void OnAnswerSubmitted(IQuestionManager target)
        {
            _submittedAnswer = AnswersRemediationWindow.GetAnswer(_currentQuestion.SelectSingleNode("answers"), target.submittedAnswer);
            _submittedAnswerIsCorrect = target.submittedAnswerIsCorrect;
            _numberOfTriesRemaining = target.numberOfTriesRemaining;
            _currentQuestionIsComplete = (_submittedAnswerIsCorrect || _numberOfTriesRemaining == 0);

            // The window receives two dismissal callbacks; both lead to the same follow-up here.
            Main.Instance.gameObject.ShowAnswersRemediationWindow(fullThemeXml, _currentQuestion, target, OnDismissedHandleIncorrectAnswer, OnDismissedShowFinalRemediation);
        }

        /// <summary>
        /// Does nothing when no questions remain. Otherwise a LayoutElement pins the current width
        /// and height, so the object does not collapse while the old children are removed and the
        /// next question's children are built.
        /// </summary>
        public void DisplayNext()
        {
            if (_questionsToAsk.Count > 0)
            {
                LayoutElement layoutElementComponent = gameObject.AddComponent<LayoutElement>();
                layoutElementComponent.preferredWidth = rectTransformComponent.rect.width;
                layoutElementComponent.preferredHeight = rectTransformComponent.rect.height;

                // Declared as null first so that the delegate can unsubscribe itself, making it a
                // one-shot handler.
                Action<PageContentObjectDisplayer> onAllItemsReadyToDisplay = null;
                onAllItemsReadyToDisplay = delegate (PageContentObjectDisplayer target)
                {
                    _pageContentObjectDisplayer.OnAllItemsReadyToDisplay -= onAllItemsReadyToDisplay;
                    // The pin is removed and the layout is rebuilt immediately, so the rect has
                    // its new size before ClampToScreen moves it inside the screen with a margin
                    // of 10. Display of the new question then begins.
                    GameObject.DestroyImmediate(layoutElementComponent);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransformComponent);
                    LayoutRebuilder.MarkLayoutForRebuild(rectTransformComponent);
                    rectTransformComponent.ClampToScreen(10f);

                    _pageContentObjectDisplayer.BeginDisplay();
                };
                // Subscribed before ProcessXml, because ProcessXml's FinishedAdding may trigger
                // the ready event. The permanent handler also runs and dispatches ready again.
                _pageContentObjectDisplayer.OnAllItemsReadyToDisplay += onAllItemsReadyToDisplay;

                ProcessXml(_questionsToAsk[0]);
                _questionsToAsk.RemoveAt(0);
            }
        }

        private void RemoveItems()
        {
            gameObject.RemoveChildren();
        }

        private void OnDismissedRemediation(RemediationWindow target)
        {
            Complete();
        }

        /// <summary>
        /// Reports the remediation, then advances only if OnAnswerSubmitted marked the question
        /// complete.
        /// </summary>
        private void OnDismissedHandleIncorrectAnswer(AnswersRemediationWindow target)
        {
            DispatchOnAnswerRemediated();
            QuestionCompleted(false);
        }

        private void OnDismissedShowFinalRemediation(AnswersRemediationWindow target)
        {
            // Same sequence as OnDismissedHandleIncorrectAnswer: report the remediation, then
            // advance only if the question is complete.
            DispatchOnAnswerRemediated();
            QuestionCompleted(false);
        }

        private void DispatchOnAnswerRemediated()
        {
            if (_onAnswerRemediated != null)
            {
                _onAnswerRemediated(this);
            }
        }

        /// <summary>
        /// Does nothing unless the question is complete or completion is forced. If questions
        /// remain, the next one is shown only when autoAdvanceQuestions is set; otherwise it waits
        /// for an external DisplayNext call. With none remaining, it calls Complete.
        /// </summary>
        private void QuestionCompleted(bool forceComplete = false)
        {
            if (currentQuestionIsComplete || forceComplete)
            {
                if (numberOfQuestionsRemaining > 0)
                {
                    if (autoAdvanceQuestions)
                    {
                        DisplayNext();
                    }
                }
                else
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// _completed is set first so that GetInteractionInstructions returns an empty list from
        /// here on. The trap is then released and display complete is dispatched.
        /// </summary>
        private void Complete()
        {
            _completed = true;

            ReleaseTrap();

            DispatchDisplayComplete();
        }

        #region IKeyboardNavigationDynamicAccepter
        /// <summary>
        /// Keyboard navigation is accepted only while a Clickable exists, which means only during
        /// the click-to-continue state.
        /// </summary>
        public bool acceptKeyboardNavigation
        {
            get
            {
                return enabled && interactable && gameObject.GetComponent<Clickable>() != null;
            }
        }

        GameObject IKeyboardNavigationDynamicAccepter.gameObject
        {
            get
            {
                return gameObject;
            }
        }
        #endregion

        public XmlNode submittedAnswer
        {
            get
            {
                return _submittedAnswer;
            }
        }

        public bool submittedAnswerIsCorrect
        {
            get
            {
                return _submittedAnswerIsCorrect;
            }
        }

        public int numberOfTriesRemaining
        {
            get
            {
                return _numberOfTriesRemaining;
            }
        }

        public int numberOfQuestionsRemaining
        {
            get
            {
                // Null before Start and in the remediation-only branch, where this returns 0.
                if (_questionsToAsk != null)
                {
                    return _questionsToAsk.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool currentQuestionIsComplete
        {
            get
            {
                return _currentQuestionIsComplete;
            }
        }

        public int currentQuestionXmlNodeIndex
        {
            get
            {
                return _currentQuestionXmlNodeIndex;
            }
        }

        private void RequestInteractionInstructions()
        {
            // Text comes from the question's @interaction_instructions, falling back to the one on
            // xml. An answers component builds the instructions itself; otherwise this object's
            // own GetInteractionInstructions does.
            if (_answersComponent != null && _currentQuestion != null)
            {
                RequestInteractionInstructions(_answersComponent.GetInteractionInstructions(_currentQuestion.GetString("@interaction_instructions", xml.GetString("@interaction_instructions"))));
            }
            else if (_answersComponent != null)
            {
                RequestInteractionInstructions(_answersComponent.GetInteractionInstructions(xml.GetString("@interaction_instructions")));
            }
            else if (_currentQuestion != null)
            {
                RequestInteractionInstructions(GetInteractionInstructions(_currentQuestion.GetString("@interaction_instructions")));
            }
            else
            {
                RequestInteractionInstructions(GetInteractionInstructions(""));
            }
        }

        #region IInstructable
        public bool requiresInteractionIcon
        {
            get
            {
                // Mirrors OnAllItemsDisplayed. An icon is needed when any question has answers or
                // there are several questions; otherwise it is needed only when xml is not its
                // parent's last child.
                if (xml.SelectNodes("question/answers/answer").Count > 0)
                {
                    return true;
                }

                if (xml.SelectNodes("question").Count > 1)
                {
                    return true;
                }

                if (xml == xml.ParentNode.LastChild)
                {
                    return false;
                }

                return true;
            }
        }

        private List<InteractionInstruction> _interactionInstructions = new List<InteractionInstruction>();

        /// <summary>
        /// Returns an empty list before FadeInComplete and after Complete. mainInstructionText is
        /// used only when an answers component exists.
        /// </summary>
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

            if (_started && !_completed)
            {
                if (_answersComponent != null)
                {
                    interactionInstructions.AddRange(_answersComponent.GetInteractionInstructions(mainInstructionText));
                }
                else
                {
                    // The caption comes from xml's @interaction_instructions, or else the theme's
                    // click-to-continue message, cleaned and trimmed; an empty result produces no
                    // instruction.
                    string caption = xml.GetString("@interaction_instructions", localThemeXml.GetString("inline_questions/click_to_continue_message/display_text")).CleanUp(false).Trim();

                    if (caption != "")
                    {
                        int direction = 0;

                        // Picks 4 when the rect's centre lies right of the screen's middle and 8
                        // otherwise; @instruction overrides either. For example, on a 1920-wide
                        // screen a centre x of 1200 exceeds 960 and gives 4.
                        if (rect.center.x > Screen.width * 0.5f)
                        {
                            direction = 4;
                        }
                        else
                        {
                            direction = 8;
                        }

                        direction = xml.GetInt("@instruction", direction);

                        Vector2 pointTo = InteractionInstruction.GetWorldPointTo(rectTransformComponent, direction);

                        GameObject childGameObject = new GameObject();

                        childGameObject.transform.SetParent(gameObject.transform, false);

                        InteractionInstruction interactionInstructionComponent = childGameObject.AddComponent<InteractionInstruction>();
                        interactionInstructionComponent.fullThemeXml = fullThemeXml;
                        // The local theme comes from the full theme's template path, not from
                        // localThemeXml.
                        interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                        interactionInstructionComponent.caption = caption;
                        interactionInstructionComponent.pointTo = pointTo;
                        interactionInstructionComponent.direction = direction;
                        interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;

                        interactionInstructions.Add(interactionInstructionComponent);
                    }
                }
            }

            return interactionInstructions;
        }
        #endregion
    }
}
