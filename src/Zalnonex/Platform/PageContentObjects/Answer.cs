/*
 * Builds one selectable answer row of a multiple-choice question. On Start it reads its id and
 * correctness from its XML, creates a check box child and an indented text child, and then either
 * draws its initial state or becomes clickable. The parent sets selectedAnswerId, answerLetter and
 * gradeWhenAnswerChosen before Start, because Start reads them once to choose between a graded
 * result, a previewed selection or a fresh clickable row. Every Draw method and ClearMark keep
 * _isMarked in step with the check box, and the Draw methods refresh the screen-reader value from
 * the box's mark style. A click grades or toggles the mark and then raises OnAnswerSubmitted so
 * the parent question can react.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Clickable choice within a <see cref="MultipleChoiceQuestion"/>.  Displays a check-box
    /// and a <c>TextFieldBase</c> containing the answer text; UI highlights the answer when
    /// the student selects it (correct/incorrect) or as a live preview of their selection.
    /// Communicates the selected/marked state to the parent question via an Action.
    /// </summary>
    public class Answer : PageContentObject, IDisablable
    {
        //References
        private event Action<Answer> _onAnswerSubmitted;

        //Members
        private string _selectedAnswerId;
        /// <summary>
        /// Prefix written in front of the answer text in CreateText; the parent sets it before
        /// Start.
        /// </summary>
        private string _answerLetter;

        /// <summary>
        /// When true, a click reveals correctness at once and locks the row; when false, clicks
        /// only toggle a neutral square mark as a preview.
        /// </summary>
        private bool _gradeWhenAnswerChosen = true;


        /// <summary>
        /// These three children are built in CreateCheckbox and CreateText during Start. The layout
        /// methods skip their work while the text field is still null.
        /// </summary>
        private GameObject _checkbox;
        private UnityEngine.UI.RawImageCheckBox _rawImageCheckBoxComponent;
        private TextFieldBase _textFieldBaseComponent;

        /// <summary>
        /// Read from the XML id attribute in Start and compared with selectedAnswerId to find the
        /// row that was chosen.
        /// </summary>
        private string _id;
        /// <summary>
        /// Taken from the XML correct attribute; it decides whether a graded click draws a check or
        /// an X.
        /// </summary>
        private bool _isCorrectAnswer;
        /// <summary>
        /// True while the check box shows any mark. Every Draw method sets it and ClearMark resets
        /// it, which is how a click on a marked row is told apart from a first click.
        /// </summary>
        private bool _isMarked;



        //Properties
        public event Action<Answer> OnAnswerSubmitted
        {
            // Forwards to the private event so only this class can raise it; OnDestroy drops all
            // subscribers.
            add { _onAnswerSubmitted += value; }
            remove { _onAnswerSubmitted -= value; }
        }
        /// <summary>
        /// Write-only from outside: the id of the answer already chosen for this question, or null
        /// or empty when there is none. Start reads it once, so it only affects the initial drawing
        /// if it is set before Start.
        /// </summary>
        public string selectedAnswerId
        {
            private get { return _selectedAnswerId; }
            set { _selectedAnswerId = value; }
        }
        public string answerLetter
        {
            private get { return _answerLetter; }
            set { _answerLetter = value; }
        }
        /// <summary>
        /// Start reads this to choose the initial drawing, and every click reads it again. A change
        /// after Start therefore alters click behaviour but not what was first drawn.
        /// </summary>
        public bool gradeWhenAnswerChosen
        {
            private get { return _gradeWhenAnswerChosen; }
            set { _gradeWhenAnswerChosen = value; }
        }

        //Methods
        public override void CalculateLayoutInputHorizontal()
        {
            if (_textFieldBaseComponent != null)
            {
                // Takes the text field's layout sizes as its own, then widens the preferred width
                // to the check box if that is wider. For example, a text of 300 beside a box of 24
                // gives 300. Until the text field exists, the previous values are kept.
                preferredWidth = _textFieldBaseComponent.preferredWidth;
                minWidth = _textFieldBaseComponent.minWidth;
                flexibleWidth = _textFieldBaseComponent.flexibleWidth;

                if (_checkbox != null && _checkbox.GetComponent<RectTransform>() != null)
                {
                    preferredWidth = Mathf.Max(preferredWidth, _checkbox.GetComponent<RectTransform>().rect.width);
                }
            }
        }
        public override void CalculateLayoutInputVertical()
        {
            if (_textFieldBaseComponent != null)
            {
                // Works the same way vertically: a one-line text with preferred height 18 beside a
                // 24-high check box gives 24, so the box always fits.
                preferredHeight = _textFieldBaseComponent.preferredHeight;
                minHeight = _textFieldBaseComponent.minHeight;
                flexibleHeight = _textFieldBaseComponent.flexibleHeight;

                if (_checkbox != null && _checkbox.GetComponent<RectTransform>() != null)
                {
                    preferredHeight = Mathf.Max(preferredHeight, _checkbox.GetComponent<RectTransform>().rect.height);
                }
            }
        }

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
        }
        protected override void Awake()
        {
            base.Awake();

            // Stretches the row over its parent and pivots on the top-left corner, so the row
            // grows downward from the top.
            rectTransformComponent.anchorMin = new Vector2(0, 0);
            rectTransformComponent.anchorMax = new Vector2(1, 1);
            rectTransformComponent.pivot = new Vector2(0, 1);
        }
        protected override void Start()
        {
            base.Start();

            interactable = false; //has to be false so it doesn't run Update until after default initializations are done

            // The id and correctness must be read before the drawing branches below, which compare
            // against them.
            _id = xml.GetIdAttribute();
            _isCorrectAnswer = xml.GetBool("@correct");
            _isMarked = false;

            // The check box must exist before any Draw call. SetAccessibleValue reads both the box
            // and the text field without null checks.
            CreateCheckbox();
            CreateText();

            
            // Rows stay clickable in preview mode, or in grading mode while nothing has been
            // chosen. Once a graded choice exists, no row is clickable.
            if (!gradeWhenAnswerChosen || (selectedAnswerId == null || selectedAnswerId == ""))
            {
                MakeClickable();
            }

			if (selectedAnswerId != null && selectedAnswerId != "")
			{
                // Example in grading mode with selectedAnswerId "b": the correct row draws a
                // check, row "b" draws an X if it is wrong, and every other row stays blank. In
                // preview mode only the row whose id is "b" gets the square.
                if (gradeWhenAnswerChosen)
                {
                    //Correct Answer
                    if (isCorrectAnswer == true)
                        DrawCorrect();
                    else if (selectedAnswerId == _id)
                        DrawIncorrect();
                }
                else
                {
                    //preview the selection
                    if (selectedAnswerId == _id)
                        DrawSelected();
                }
			}

            //Debug mode reveals the correct answer
            if (isCorrectAnswer == true && PlatformSettings.knowledgeCheckDebugMode)
            {
                // Runs after the branches above. In debug mode the correct row therefore shows the
                // check even when nothing was chosen, replacing a selection square if there was
                // one.
                DrawCorrect();
            }

            //Crafts the Value Field to what we want to present in the screen reader
            base.gameObject.AddAccessible(IAccessible.ObjectType.Answer, xml, null, xml.GetString("TB/text"), null);

            //Client is not interested in interactivity changes.
            base.gameObject.AddInteractableStatusIgnorer();


            //Make sure the new information is fed to the screen reader
            SetAccessibleValue();

            // Comes last, so the row is only reported ready after its mark and accessible value
            // are set.
            DispatchReadyToDisplay();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Drops the parent question's handlers so the event keeps no references once the row
            // is gone.
            _onAnswerSubmitted = null;
        }

        private void CreateCheckbox()
        {
            _checkbox = new GameObject("Checkbox");
            // worldPositionStays false keeps the local values applied from the theme's
            // rect_transform node.
            _checkbox.transform.SetParent(gameObject.transform, false);
            _checkbox.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("checkbox/rect_transform"));
            _rawImageCheckBoxComponent = _checkbox.AddComponent<RawImageCheckBox>();
        }
        private void CreateText()
        {
            GameObject gameObject2 = new GameObject();
            gameObject2.transform.SetParent(gameObject.transform, false);

            // Example: a theme indent of "24", answerLetter "B) " and text "Paris" give
            // "<indent=24>B) Paris</indent>". The indent pushes the text right, past the check
            // box.
            _textFieldBaseComponent = gameObject2.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
            
            // Manually indent the text to position it where we want it relative to the check box.
            _textFieldBaseComponent.text = "<indent=" + localThemeXml.GetString("indent") + ">" +
                (answerLetter != "" ? answerLetter : "") + xml.GetString("TB/text").CleanUp() + "</indent>";
        }

        private void MakeClickable()
        {
            // interactable only turns true here, after the Start defaults are done. The three
            // components added below are the ones DisableInteractivity destroys.
            interactable = true;
            gameObject.AddComponent<FingerCursor>();
            var clickableComponent = gameObject.AddComponent<Clickable>();
            // The Clickable's id is taken from the correct attribute, not from the answer id.
            clickableComponent.id = xml.GetString("@correct");
            clickableComponent.OnLeftClick += OnClickableLeftClickAnswer;

            gameObject.AddComponent<ClickableSound>();
        }

        protected override void FadeInComplete()
        {
            DispatchDisplayComplete();
        }
        private void OnClickableLeftClickAnswer(Clickable target)
        {
            // In grading mode the click components are removed first. The isMarked branch then
            // clears a mark that is already present, such as one drawn through MarkAsCorrect.
            if (gradeWhenAnswerChosen)
            {
                DisableInteractivity();

                if (isMarked)
                {
                    //re-clicking means you want to actually remove the mark
                    ClearMark();
                }
                else
                {
                    //draw the correctness
                    if (_isCorrectAnswer)
                    {
                        DrawCorrect();
                    }
                    else
                    {
                        DrawIncorrect();
                    }
                }
            }
            else
            {
                // Preview mode toggles: a marked row is cleared and an unmarked row gets the
                // square.
                if (isMarked)
                {
                    ClearMark();
                }
                else
                {
                    DrawSelected();
                }
            }

            if (_onAnswerSubmitted != null)
            {
                // Raised after the mark has changed, so handlers can read isMarked and id from the
                // sender.
                _onAnswerSubmitted(this);
            }

            // Keeps the click from reaching parent objects.
            target.StopPropagation();
        }

        private void DrawSelected()
        {
            // A black square is the neutral selection preview. SetAccessibleValue adds no
            // correctness announcement for this style.
            _isMarked = true;

            if (_rawImageCheckBoxComponent != null)
            {
                _rawImageCheckBoxComponent.markStyle = UnityEngine.UI.RawImageCheckBox.MarkStyle.Square;
                _rawImageCheckBoxComponent.markColor = new Color(0f, 0f, 0f);

                _rawImageCheckBoxComponent.selected = true;
            }

            SetAccessibleValue();
        }

        private void DrawCorrect()
        {
            // A check in the theme's correct colour; SetAccessibleValue adds the marked-correct
            // announcement for it.
            _isMarked = true;

            if (_rawImageCheckBoxComponent != null)
            {
                _rawImageCheckBoxComponent.markStyle = UnityEngine.UI.RawImageCheckBox.MarkStyle.Check;
                _rawImageCheckBoxComponent.markColor = localThemeXml.GetColor("checkbox/correct/color");

                _rawImageCheckBoxComponent.selected = true;
            }

            SetAccessibleValue();
        }
        private void DrawIncorrect()
        {
            // An X in the theme's incorrect colour; SetAccessibleValue adds the marked-incorrect
            // announcement for it.
            _isMarked = true;

            if (_rawImageCheckBoxComponent != null)
            {
                _rawImageCheckBoxComponent.markStyle = UnityEngine.UI.RawImageCheckBox.MarkStyle.X;
                _rawImageCheckBoxComponent.markColor = localThemeXml.GetColor("checkbox/incorrect/color");

                _rawImageCheckBoxComponent.selected = true;
            }

            SetAccessibleValue();
        }

        public void DisableInteractivity()
        {
            // Unity destroys components at the end of the current frame, not immediately, so they
            // are only gone from the next frame on.
            interactable = false;

            Destroy(gameObject.GetComponent<FingerCursor>());
            Destroy(gameObject.GetComponent<Clickable>());
            Destroy(gameObject.GetComponent<ClickableSound>());
        }

        //Query functions for properties
        public string id { get { return _id; } }
        public bool isCorrectAnswer { get { return _isCorrectAnswer; } }
        public bool isMarked { get { return _isMarked; } }

        //Command functions for answer behavior
        public void MarkAsCorrect() { DrawCorrect(); }
        public void ClearMark()
        {
            // Only resets the flag and unticks the box. The mark style and colour are left as they
            // were until the next Draw call overwrites them.
            _isMarked = false;

            if (_rawImageCheckBoxComponent != null)
            {
                _rawImageCheckBoxComponent.selected = false;
            }
        }
        public Rect rectText
        {
            get
            {
                // World-space bounds of the rendered text, or the row's own rect while the text
                // field does not exist.
                return _textFieldBaseComponent != null ? _textFieldBaseComponent.worldTextBounds : rect;
            }
        }

        private void SetAccessibleValue()
        {
            // Builds the screen-reader value from the XML accessibility text, followed by the text
            // field content, each joined with the theme separator. When the box is ticked, it also
            // adds the marked-correct announcement for a Check or the marked-incorrect one for an
            // X.
            string accessibilitySeparator      = fullThemeXml.GetString("accessibility/announcements/separator/display_text");

            //Screen Reader Feed for the Wrong/Right and Select/Not Selected

            //adds Right or Wrong status
            string accessibilityValue = xml.GetAccessibilityValueText();
            accessibilityValue = accessibilityValue.Join(_textFieldBaseComponent.text, accessibilitySeparator);

            //adds the current name information to the answer, stopped in case markStyle is not empty and the checkbox actually marked the answer
            if (_rawImageCheckBoxComponent.selected)
            {
                //Checks wether its right or wrong to add information
                if (_rawImageCheckBoxComponent.markStyle == UnityEngine.UI.RawImageCheckBox.MarkStyle.Check)
                {
                    accessibilityValue = accessibilityValue.Join(fullThemeXml.GetString("accessibility/announcements/marked_correct/display_text"), accessibilitySeparator);
                }
                else if (_rawImageCheckBoxComponent.markStyle == UnityEngine.UI.RawImageCheckBox.MarkStyle.X)
                {
                    accessibilityValue = accessibilityValue.Join(fullThemeXml.GetString("accessibility/announcements/marked_incorrect/display_text"), accessibilitySeparator);
                }
            }

            gameObject.UpdateAccessible(null, accessibilityValue, null);
        }
    }
}
