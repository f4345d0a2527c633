/*
 * Builds and manages a multiple-choice answer block from an XML node. Start reads each "answer"
 * child, shuffles the list when randomization applies (seeded when a seed is set), and creates one
 * Answer component per option under a vertical layout group. A PageContentObjectDisplayer tracks
 * those children so the block reports ready and display-complete only after they all have, and it
 * starts them once the block's own fade-in ends. Every child's submission goes through
 * OnAnswerSubmittedFromAnswerObject, which updates the shared selection, correctness and
 * remaining-try state and then raises OnAnswerSubmitted. GetInteractionInstructions builds a
 * pointer instruction around the options' text bounds while every option is still interactable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Managers;
using Zalnonex.Platform.InteractionTrapping;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Object that wraps around a series of components for answering some prompt,
    /// and handles the actual layout of those components.
    /// </summary>
    public class Answers : PageContentObject, IQuestionManager, IInstructable
    {
        /// <summary>
        /// Null until a seed is assigned. Start shuffles with the seed only when it has a value and
        /// otherwise uses an unseeded shuffle, so the same seed gives the same option order.
        /// </summary>
        private int? _randomizationSeed = null;
        /// <summary>
        /// Id of the latest submitted answer. Start hands it to each child, so it must be set
        /// before Start to carry a prior selection. Reset and an empty multi-select set it to an
        /// empty string.
        /// </summary>
        private string _selectedAnswerId;
        private VerticalLayoutGroup _verticalLayoutGroupComponent;
        private PageContentObjectDisplayer _pageContentObjectDisplayer;
        private bool _selectedAnswerIsCorrect = false;
        private bool _gradeWhenAnswerChosen = true;
        private int _numberOfTriesRemaining = 0;
        /// <summary>
        /// Children in their displayed order, which may be shuffled; stays null until Start runs.
        /// </summary>
        private List<Answer> _answerComponents;
        /// <summary>
        /// Backing delegate for OnAnswerSubmitted; OnDestroy sets it to null, which drops every
        /// subscriber.
        /// </summary>
        private event Action<IQuestionManager> _onAnswerSubmitted;
        
        /// <summary>
        /// Occurs the moment some answer component is selected by a user
        /// </summary>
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

        #region Public Properties

        override protected void VerifyDependencies()
        {
            base.VerifyDependencies();
        }
        
        /// <summary>
        /// Specifies the randomization seed. This seed is important for allowing
        /// the answer options to be randomized, but also persist through the current Knowledge Check evaluation.
        /// </summary>
        public int randomizationSeed
        {
            // Casts the nullable field, so reading it before a seed is assigned throws; Start
            // reads it only after checking HasValue.
            private get { return (int)_randomizationSeed; }
            set { _randomizationSeed = value; }
        }
        
        /// <summary>
        /// Gets the submitted answer in the form of an answer ID string
        /// </summary>
        public string submittedAnswer
        {
            get { return _selectedAnswerId; }
            set { _selectedAnswerId = value; }
        }

        /// <summary>
        /// Specifies whether just selecting an answer or actually checking it is what triggers
        /// feedback to be graded in grading methods (such as grading Asterises/Equals).
        /// 
        /// This is true by default because single-select answers do not otherwise have a way to 
        /// check an answer, making feedback illusive in grading methods.
        /// 
        /// This value also prohibits the student from checking off/selecting any additional answers.
        /// </summary>
        public bool gradeWhenAnswerChosen
        {
            // Start copies this to each child, so a later change does not reach answers already
            // created, though it still picks the grading branch in
            // OnAnswerSubmittedFromAnswerObject.
            private get { return _gradeWhenAnswerChosen; }
            set { _gradeWhenAnswerChosen = value; }
        }

        #endregion //Public Properties

        public override void CalculateLayoutInputHorizontal()
        {
            // The layout group is added in Start, so before then the inherited layout values are
            // left as they are; after that the block reports the group's sizes as its own.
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

        #region MonoBehavior Lifespan Events

        override protected void Awake()
        {
            base.Awake();
        }
        
        override protected void Start()
        {
            //We want it so that any child answer objects do not animate when appearing.
            //We only want the initial answers object to animate on appear, not the options.
            bool newUseTransition = useTransition;
            // The block's own transition flag is turned off before base.Start runs, and the
            // original value is kept in newUseTransition and given to each child answer below.
            useTransition = false;
            base.Start();
            _verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();
            // Children stack vertically at their preferred heights instead of stretching to fill
            // the block.
            _verticalLayoutGroupComponent.childForceExpandHeight = false;

            _pageContentObjectDisplayer = new PageContentObjectDisplayer();
            // Handlers are attached before any child is added; when the displayer reports all
            // tracked children ready or displayed, the block dispatches its own matching event.
            _pageContentObjectDisplayer.OnAllItemsReadyToDisplay += OnAllItemsReadyToDisplay;
            _pageContentObjectDisplayer.OnAllItemsDisplayed += OnAllItemsDisplayed;

            // The option count caps the tries. With 4 answers and maxTries=2 this gives 2. With no
            // @maxTries it gives 4, and maxTries=6 still gives 4.
            _numberOfTriesRemaining = Mathf.Min(xml.SelectNodes("answer").Count, xml.GetInt("@maxTries", xml.SelectNodes("answer").Count));
            List<System.Xml.XmlNode> randomization = new List<System.Xml.XmlNode>();

            //Instantiate a series of child answer components
            _answerComponents = new List<Answer>();

            foreach (System.Xml.XmlNode xmlAnswer in xml.SelectNodes("answer"))
            {
                randomization.Add(xmlAnswer);
            }

            // Shuffling is skipped in knowledge-check debug mode or when @randomized is false,
            // which leaves the XML order.
            if (!PlatformSettings.knowledgeCheckDebugMode && xml.GetBool("@randomized", true))
            {
                if (_randomizationSeed.HasValue)
                {
                    randomization.Shuffle(randomizationSeed);
                }
                else
                {
                    randomization.Shuffle();
                }
            }

            // Holds the character code of the next letter label. It advances only when letters are
            // shown, so the options read A., B., C. in display order.
            int letterSequence = 'A';

            foreach (System.Xml.XmlNode xmlAnswer in randomization)
            {
                GameObject newChild = new GameObject();
                
                Answer newAnswerComponent = newChild.AddComponent<Answer>();

                // Add the answer component so it's accounted for when waiting 
                // for the answers to finish showing
                _pageContentObjectDisplayer.Add(newAnswerComponent);

                //Configure newly instantiated PageContentObject
                newAnswerComponent.fullThemeXml = fullThemeXml;
                newAnswerComponent.localThemeXml = localThemeXml;
                newAnswerComponent.xml = xmlAnswer;
                newAnswerComponent.startVisible = startVisible;
                newAnswerComponent.useTransition = newUseTransition;
                // Every child reports to this one handler, which tracks tries, selection and
                // grading.
                newAnswerComponent.OnAnswerSubmitted += OnAnswerSubmittedFromAnswerObject;
                newAnswerComponent.gradeWhenAnswerChosen = gradeWhenAnswerChosen;

                // Parenting with worldPositionStays false keeps the child in local coordinates
                // inside the layout group.
                newChild.transform.SetParent(gameObject.transform, false);

                // Each child receives the stored selection id, which is null unless
                // submittedAnswer was set before Start.
                newAnswerComponent.selectedAnswerId = _selectedAnswerId;

                if (localThemeXml.GetBool("show_letter", false))
                {
                    newAnswerComponent.answerLetter = ((char)letterSequence).ToString() + ". ";
                    letterSequence++;
                }

                //Then add it to an internal list of instantiated answers
                _answerComponents.Add(newAnswerComponent);
            }

            // Marks the end of registration, after the loop has added every child to the
            // displayer.
            _pageContentObjectDisplayer.FinishedAdding();
        }

        override protected void OnDestroy()
        {
            base.OnDestroy();
            _onAnswerSubmitted = null;
        }

        override protected void FadeInComplete()
        {
            // Children start displaying only after this block's own fade-in finishes.
            _pageContentObjectDisplayer.BeginDisplay();
        }

        #endregion //MonoBehavior Lifespan Events

        /// <summary>
        /// Passes the displayer's combined state on as this block's own ready and complete
        /// notifications.
        /// </summary>
        private void OnAllItemsReadyToDisplay(PageContentObjectDisplayer target)
        {
            DispatchReadyToDisplay();
        }

        private void OnAllItemsDisplayed(PageContentObjectDisplayer target)
        {
            DispatchDisplayComplete();
        }

        /// <summary>
        /// This function will get called if the specified answer tagged component gets chosen
        /// </summary>
        /// <param name="target">Answer component responsible for this event</param>
        private void OnAnswerSubmittedFromAnswerObject(Answer target)
        {
            // Every submission uses up a try, in either grading mode, before the result is
            // recorded.
            _numberOfTriesRemaining -= 1;
            _selectedAnswerId = target.id;
            _selectedAnswerIsCorrect = target.isCorrectAnswer;
            
            if (gradeWhenAnswerChosen)
            {
                // Grading becomes final on a correct choice or when tries run out. With 2 tries, a
                // wrong pick leaves 1 and the options stay open. A second wrong pick reaches 0, so
                // each correct option is marked and all options are locked.
                if (_numberOfTriesRemaining == 0 || target.isCorrectAnswer)
                {
                    foreach (Answer answer in _answerComponents)
                    {
                        if (answer.isCorrectAnswer)
                        {
                            answer.MarkAsCorrect();
                        }

                        answer.DisableInteractivity();
                    }
                }
            }
            else //Allow multi-select
            {
                // In multi-select mode the marks on every option except the one just submitted are
                // cleared. subMarked records whether any option, including ones about to be
                // cleared, was marked when the loop reached it.
                bool subMarked = false;
                foreach (Answer answer in _answerComponents)
                {
                    if (answer.isMarked)
                    {
                        subMarked = true;
                    }

                    if (answer != target)
                    {
                        answer.ClearMark();
                    }
                }

                // When nothing is marked, the selection becomes an empty id and not correct, so
                // listeners see no answer.
                if (!subMarked)
                {
                    _selectedAnswerId = "";
                    _selectedAnswerIsCorrect = false;
                }
            }

            // Listeners are told only after the state is updated, so they read the new
            // submittedAnswer and correctness.
            if (_onAnswerSubmitted != null)
            {
                _onAnswerSubmitted(this);
            }
        }

        /// <summary>
        /// Clears every mark and the selection, then raises OnAnswerSubmitted so listeners see the
        /// empty state. The try count and child interactivity are not changed.
        /// </summary>
        public void Reset()
        {
            foreach (Answer answer in _answerComponents)
            {
                answer.ClearMark();
            }

            _selectedAnswerId = "";
            _selectedAnswerIsCorrect = false;

            if (_onAnswerSubmitted != null)
            {
                _onAnswerSubmitted(this);
            }
        }

        public bool submittedAnswerIsCorrect
        {
            get
            {
                return _selectedAnswerIsCorrect;
            }
        }

        public int numberOfTriesRemaining
        {
            get
            {
                return _numberOfTriesRemaining;
            }
        }

        public bool requiresInteractionIcon
        {
            get
            {
                return true;
            }
        }
        
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> instructions = new List<InteractionInstruction>();

            // The &= makes this true only when every option is still interactable, and also true
            // when there are no options. Once grading disables the options, no instruction is
            // produced.
            bool anyAnswersAreStillUnchecked = true;
            
            foreach (Answer answer in _answerComponents)
            {
                anyAnswersAreStillUnchecked &= answer.interactable;
            }

            if (anyAnswersAreStillUnchecked)
            {
                // The text is chosen in order: the block's @interaction_instructions, then the
                // cleaned main instruction text, then the theme's instructions/display_text. An
                // empty result means no instruction is created.
                string answerInstructionsText = xml.GetString("@interaction_instructions", mainInstructionText.CleanUp().Trim()).CleanUp().Trim();

                if (answerInstructionsText == "")
                {
                    answerInstructionsText = localThemeXml.GetString("instructions/display_text").CleanUp().Trim();
                }

                if (answerInstructionsText != "")
                {
                    int defaultInstruction = 0;

                    // The default direction depends on which half of the screen holds the block's
                    // center. The theme's instructions/@instruction overrides it, and the block's
                    // own @instruction overrides that.
                    if (rect.center.x > Screen.width * 0.5f)
                    {
                        defaultInstruction = 4;
                    }
                    else
                    {
                        defaultInstruction = 8;
                    }

                    defaultInstruction = localThemeXml.GetInt("instructions/@instruction", defaultInstruction);
                    int instruction = xml.GetInt("@instruction", defaultInstruction);

                    Vector2 endPoint = new Vector2();
                    // The bounds start inverted so the first option's box replaces them. If no
                    // child has an Answer component, these extremes reach GetWorldPointTo
                    // unchanged.
                    float left = float.MaxValue;
                    float right = float.MinValue;
                    float bottom = float.MaxValue;
                    float top = float.MinValue;

                    foreach (Transform transform in this.transform)
                    {
                        Answer answerComponent = transform.gameObject.GetComponent<Answer>();

                        if (answerComponent != null)
                        {
                            // Scales the 20-unit decoration sizes to pixels. At scale 0.5 both
                            // become 10, so text spanning 100 to 300 horizontally widens the box
                            // to 80 on the left and 310 on the right.
                            float lineWorksWidthToPixels = rectTransformComponent.GetMinLossyScaleSafe();

                            //The width and height of these lineworks are both 20
                            float radiusOfCircle = 20f * lineWorksWidthToPixels;
                            float triangleHeight = 20f * lineWorksWidthToPixels;

                            left = Mathf.Min(left, answerComponent.rectText.xMin - radiusOfCircle - triangleHeight);
                            right = Mathf.Max(right, answerComponent.rectText.xMax + radiusOfCircle );
                            bottom = Mathf.Min(bottom, answerComponent.rectText.yMin - radiusOfCircle);
                            top = Mathf.Max(top, answerComponent.rectText.yMax + radiusOfCircle );
                        }
                    }

                    // The pointer target comes from the combined box of all options and the chosen
                    // direction.
                    endPoint = InteractionInstruction.GetWorldPointTo(left, bottom, right, top, instruction);

                    //Now add text
                    GameObject newInteractionInstructionGameObject = new GameObject();
                    newInteractionInstructionGameObject.transform.SetParent(gameObject.transform, false);
                    InteractionInstruction newInteractionInstructionComponent = newInteractionInstructionGameObject.AddComponent<InteractionInstruction>();
                    newInteractionInstructionComponent.fullThemeXml = fullThemeXml;
                    // The instruction takes its style from the shared interaction_instructions
                    // theme node, not from this block's local theme.
                    XmlNode interactionInstructionsLocalThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");

                    newInteractionInstructionComponent.localThemeXml = interactionInstructionsLocalThemeXml;
                    newInteractionInstructionComponent.caption = answerInstructionsText;
                    newInteractionInstructionComponent.pointTo = endPoint;
                    newInteractionInstructionComponent.direction = instruction;
                    newInteractionInstructionComponent.flags = InteractionInstruction.Flags.Normal;

                    instructions.Add(newInteractionInstructionComponent);
                }
            }

            return instructions;
        }
    }
}
