/*
 * Shows a notice in place of eAssessment content, both at startup and whenever the screen becomes
 * interactable again, because SetInteractable clears the added items and reruns MakeUserInterface.
 * The class also has a button builder that maps a quiz type and a graded flag to a style, a label
 * and a click action. Each action clears interactable, copies the clicked button's id into
 * _courseId, and raises one of four events with the graded flag. courseId and contentId are
 * read-only from outside.
 */
using System;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing a eAssessment (end of the unit assessment).
     */
    public class EAssessmentListingScreen : ListingScreenBase
    {
        /// <summary>
        /// In each of these events, the bool is true when raised from a graded (ScoredQuiz) button
        /// and false from an ungraded one.
        /// </summary>
        private event Action<EAssessmentListingScreen, bool> _onEAssessmentSelected;
        private event Action<EAssessmentListingScreen, bool> _onEAssessmentExpressSelected;
        private event Action<EAssessmentListingScreen, bool> _onReAssessmentSelected;
        private event Action<EAssessmentListingScreen, bool> _onReAssessmentExpressSelected;

        private string _courseId;
        private string _contentId;

        // **************************************************************************************
        //                                         ACCESSORS
        // **************************************************************************************

        public event Action<EAssessmentListingScreen, bool> OnEAssessmentSelected
        {
            add { _onEAssessmentSelected += value; }
            remove { _onEAssessmentSelected -= value; }
        }

        public event Action<EAssessmentListingScreen, bool> OnEAssessmentExpressSelected
        {
            add { _onEAssessmentExpressSelected += value; }
            remove { _onEAssessmentExpressSelected -= value; }
        }

        public event Action<EAssessmentListingScreen, bool> OnReAssessmentSelected
        {
            add { _onReAssessmentSelected += value; }
            remove { _onReAssessmentSelected -= value; }
        }

        public event Action<EAssessmentListingScreen, bool> OnReAssessmentExpressSelected
        {
            add { _onReAssessmentExpressSelected += value; }
            remove { _onReAssessmentExpressSelected -= value; }
        }

        /// <summary>
        /// Read-only. Within the shown code, _courseId is written only by button actions, from the
        /// clicked button's id.
        /// </summary>
        public string courseId
        {
            get { return _courseId; }
        }

        public string contentId
        {
            get { return _contentId; }
        }

        // **************************************************************************************
        //                                 PROTECTED METHODS
        // **************************************************************************************

        protected override void Start()
        {
            base.Start();
            MakeUserInterface();
        }

        // **************************************************************************************
        //                                PRIVATE METHODS
        // **************************************************************************************

        private void MakeUserInterface()
        {
			// This text is the screen's only content, and the loading message is hidden right
			// after it.
			AddTextToScrollableContainer("Currently, eAssessments are not supported on mobile devices. Please use the web interface.");
            HideMessage();
        }

        /// <summary>
        /// Each of the three passes adds the same heading text and a row of two eAssessment
        /// buttons: one ungraded, and one graded showing "75". The loop value itself is not passed
        /// to CreateButton.
        /// </summary>
        private void MakeAssessmentButtons(string toc, ContentInfo contentInfo)
        {
            string[] eAssessmentTypes = new string[] {"eAssessment", "eAssessment Express", "Reassessment"};
            foreach (string eAssessmentType in eAssessmentTypes)
            {
                AddTextToScrollableContainer("This is the title of the course");

                GameObject topGameObject = new GameObject("Button Container");
                AddToScrollableContainer(topGameObject);
                HorizontalLayoutGroup gridHolder = topGameObject.AddComponent<HorizontalLayoutGroup>();

                // The row has 20-unit padding on the left, right and bottom, none on top, and 20
                // units between buttons, which stay left-aligned.
                gridHolder.padding = new RectOffset(20, 20, 0, 20);
                gridHolder.childForceExpandWidth = false;
                gridHolder.spacing = 20;
                gridHolder.childAlignment = TextAnchor.MiddleLeft;

                CreateButton("", "eAssessment", true, true, false, "").gameObject.transform
                    .SetParent(topGameObject.transform, false);
                CreateButton("", "eAssessment", true, true, true, "75").gameObject.transform
                    .SetParent(topGameObject.transform, false);
            }
            HideMessage();
        }

        /// <summary>
        /// Each launch helper checks for subscribers before raising its event, so a click with
        /// nothing attached only clears interactable.
        /// </summary>
        private void LaunchEAssessment(bool showReview)
        {
            if (_onEAssessmentSelected != null)
            {
                _onEAssessmentSelected(this, showReview);
            }
        }

        private void LaunchEAssessmentExpress(bool showReview)
        {
            if (_onEAssessmentExpressSelected != null)
            {
                _onEAssessmentExpressSelected(this, showReview);
            }
        }

        private void LaunchReAssessment(bool showReview)
        {
            if (_onReAssessmentSelected != null)
            {
                _onReAssessmentSelected(this, showReview);
            }
        }

        private void LaunchReAssessmentExpress(bool showReview)
        {
            if (_onReAssessmentExpressSelected != null)
            {
                _onReAssessmentExpressSelected(this, showReview);
            }
        }

        /// <summary>
        /// On re-enabling, the added items are destroyed first so the notice is not duplicated when
        /// MakeUserInterface runs again.
        /// </summary>
        protected override void SetInteractable()
        {
            base.SetInteractable();

            if (interactable)
            {
                DestroyAddedItems();
                MakeUserInterface();
            }
        }

        /*
         * Makes the correct type of button for the quiz at hand
         * Notes: quiz types should belong to either of the following categories: "Pre-Quiz", "Quiz", "eAssessment", "eAssessment Express" "Reassessment", "Reassessment Express"
         */
        private ButtonBase CreateButton(string id, string quizType, bool buttonVisible, bool interactable,
            bool hasGrade, string grade)
        {
            // These defaults (empty label, Default style, null action) remain for "Pre-Quiz",
            // "Quiz" and any unmatched type, which gives a blank button with no action.
            string textOnSolidButton = "";
            ButtonStyle style = ButtonStyle.Default;
            Action<ButtonBase> action = null;

            // A graded button uses ScoredQuiz style with the grade as its label; an ungraded one
            // uses Default style with the type name. For example, quiz type "eAssessment" with
            // hasGrade true and grade "75" gives a button labeled "75" that raises
            // OnEAssessmentSelected with true.
            if (hasGrade)
            {
                style = ButtonStyle.ScoredQuiz;
                switch (quizType)
                {
                    case "Pre-Quiz":
                        break;
                    case "Quiz":
                        break;
                    case "eAssessment":
                        textOnSolidButton = grade;
                        action = delegate(ButtonBase target)
                        {
                            // this.interactable refers to the screen's flag, not the parameter of
                            // the same name, which sets only this button's enabled state.
                            this.interactable = false;
                            // The clicked button's id is stored before the event is raised, so
                            // subscribers can read it through courseId.
                            _courseId = target.id;
                            LaunchEAssessment(true);
                        };
                        break;
                    case "eAssessment Express":
                        textOnSolidButton = grade;
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchEAssessmentExpress(true);
                        };
                        break;
                    case "Reassessment":
                        textOnSolidButton = grade;
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchReAssessment(true);
                        };
                        break;
                    case "Reassessment Express":
                        textOnSolidButton = grade;
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchReAssessmentExpress(true);
                        };
                        break;
                }
            }
            else
            {
                style = ButtonStyle.Default;
                switch (quizType)
                {
                    case "eAssessment":
                        textOnSolidButton = "eAssessment";
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchEAssessment(false);
                        };
                        break;
                    case "eAssessment Express":
                        textOnSolidButton = "eAssessment Express";
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchEAssessmentExpress(false);
                        };
                        break;
                    case "Reassessment":
                        textOnSolidButton = "Reassessment";
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchReAssessment(false);
                        };
                        break;
                    case "Reassessment Express":
                        textOnSolidButton = "Reassessment Express";
                        action = delegate(ButtonBase target)
                        {
                            this.interactable = false;
                            _courseId = target.id;
                            LaunchReAssessmentExpress(false);
                        };
                        break;
                    case "Pre-Quiz":
                        break;
                    case "Quiz":
                        break;
                }
            }
            // Every "+" is removed from the label. The id is set on the button, so each action's
            // target.id returns it.
            var button = MakeButton(textOnSolidButton.Replace("+",""), 300f, id, style, action);
            button.interactable = interactable;
            return button;
        }
    }
}
