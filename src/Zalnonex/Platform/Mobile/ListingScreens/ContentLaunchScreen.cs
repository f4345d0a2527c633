/*
 * Builds the launch screen for one content module from GetContentDetails: a row of up to three
 * buttons (pre-quiz, launch, quiz) in the fixed container, and the module's table of contents as
 * text in the scrollable container. Each button clears interactable and then raises one of the
 * events. Subscribers can then read courseId and contentId from the screen to open the next step.
 * When interactable becomes true again, SetInteractable destroys the added items and repeats the
 * request, so the row and text are rebuilt from fresh details. courseId and contentId must be set
 * before startup.
 */
using System;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.Responders.Factories;
using Zalnonex.Platform.UserInterface.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing the top-level table of contents for a single content module
     * (i.e. a single chapter/lesson within an instructor-led course or self-paced module)
     * The table of contents will serve as buttons for the user to launch subsequent screens.
     */
    public class ContentLaunchScreen : ListingScreenBase
    {
        private event Action<ContentLaunchScreen, bool> _onEAssessmentSelected; // deprecated, but reusing classes (does not follow Lowercamelback)
        /// <summary>
        /// The bool tells subscribers whether the pre-quiz button was built in the graded style.
        /// </summary>
        private event Action<ContentLaunchScreen, bool> _onPreQuizSelected; // prequiz is deprecated, but reusing classes (does not follow Lowercamelback)
        private event Action<ContentLaunchScreen> _onLaunchMultimediaContentSelected;
        private event Action<ContentLaunchScreen> _onLaunchEBookContentSelected;
        private event Action<ContentLaunchScreen> _onLaunchExternalScormPackageContentSelected;
        /// <summary>
        /// The bool tells subscribers whether the quiz button was built in the graded style.
        /// </summary>
        private event Action<ContentLaunchScreen, bool> _onQuizSelected;
        
        private string _courseId;
        private string _contentId;

        // **************************************************************************************
        //                                         ACCESSORS
        // **************************************************************************************

        public event Action<ContentLaunchScreen, bool> OnEAssessmentSelected // EAssessment on top-level content screen is deprecated, but reusing classes
        {
            add { _onEAssessmentSelected += value; }
            remove { _onEAssessmentSelected -= value; }
        }
        
        public event Action<ContentLaunchScreen, bool> OnPreQuizSelected // deprecated, but reusing classes
        {
            add { _onPreQuizSelected += value; }
            remove { _onPreQuizSelected -= value; }
        }

        public event Action<ContentLaunchScreen> OnLaunchEBookContentSelected
        {
            add { _onLaunchEBookContentSelected += value; }
            remove { _onLaunchEBookContentSelected -= value; }
        }

        public event Action<ContentLaunchScreen> OnLaunchExternalScormPackageContentSelected
        {
            add { _onLaunchExternalScormPackageContentSelected += value; }
            remove { _onLaunchExternalScormPackageContentSelected -= value; }
        }

        public event Action<ContentLaunchScreen> OnLaunchMultimediaContentSelected
        {
            add { _onLaunchMultimediaContentSelected += value; }
            remove { _onLaunchMultimediaContentSelected -= value; }
        }

        public event Action<ContentLaunchScreen, bool> OnQuizSelected
        {
            add { _onQuizSelected += value; }
            remove { _onQuizSelected -= value; }
        }

        public string courseId
        {
            get { return _courseId; }
            set { _courseId = value; }
        }

        public string contentId
        {
            get { return _contentId; }
            set { _contentId = value; }
        }

        // **************************************************************************************
        //                                  PUBLIC METHODS
        // **************************************************************************************

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_courseId != null, "_courseId is not null");
            Contract.Requires(_contentId != null, "_contentId is not null");
        }

        // **************************************************************************************
        //                                 PROTECTED METHODS
        // **************************************************************************************

        protected override void Start()
        {
            base.Start();
            // The build lives in its own method so that SetInteractable can run it again after
            // clearing the screen.
            MakeUserInterface();
        }

        // **************************************************************************************
        //                                PRIVATE METHODS
        // **************************************************************************************

        private void MakeUserInterface()
        {
            zalnonexLms.GetContentDetails(courseId, contentId, delegate(string toc,
                    ContentInfo contentInfo)
                {
                        // The button row goes into the fixed container, apart from the table of
                        // contents added to the scrollable container at the end.
                        GameObject topGameObject = new GameObject("Button Container");
                        AddToFixedContainer(topGameObject);
                        HorizontalLayoutGroup gridHolder = topGameObject.AddComponent<HorizontalLayoutGroup>();
                        // The row has 20-unit padding on every side and 20 units between buttons.
                        // Buttons keep their own widths because childForceExpandWidth is off, and
                        // they are centered.
                        gridHolder.padding = new RectOffset(20, 20, 20, 20);
                        gridHolder.childForceExpandWidth = false;
                        gridHolder.spacing = 20;
                        gridHolder.childAlignment = TextAnchor.MiddleCenter;                        

                        // The pre-quiz button appears unless it is hidden or its label is exactly
                        // "Reference". Every "+" is removed from its label.
                        if (!contentInfo.prequiz_hidden && contentInfo.prequiz_button_text != "Reference")
                        {
                            // A graded pre-quiz gets the ScoredQuiz style and raises the event
                            // with true; the ungraded branch below uses Default style and false.
                            if (contentInfo.prequiz_button_has_grade==true)
                            {
                                var button = MakeButton(contentInfo.prequiz_button_text.Replace("+",""), 300f, "",
                                    ButtonStyle.ScoredQuiz, delegate { interactable = false; LaunchPreQuiz(true); });
                                // The button is disabled when the details mark it disabled or when
                                // its grade is the string "-1".
                                button.interactable = (!contentInfo.prequiz_disabled) && (contentInfo.prequiz_button_grade != "-1");
                                button.gameObject.transform.SetParent(topGameObject.transform, false);
                            }
                            else
                            {
                                var button = MakeButton(contentInfo.prequiz_button_text.Replace("+",""), 300f, "",
                                    ButtonStyle.Default, delegate { interactable = false; LaunchPreQuiz(false); });
                                button.interactable = (!contentInfo.prequiz_disabled) && (contentInfo.prequiz_button_grade != "-1");
                                button.gameObject.transform.SetParent(topGameObject.transform, false);
                            }
                        }

                        if (!contentInfo.launch_hidden)
                        {
                            // The handler branches on the button's id, which is set to
                            // content_platform after creation; the handler runs only on a click,
                            // so it always sees that id. interactable is cleared before the
                            // switch, including on the error paths.
                            var button = MakeButton(contentInfo.launch_button_text, 300f, "", ButtonStyle.Default,
                                delegate(ButtonBase target)
                                {
                                    interactable = false;
                                    switch(target.id)
                                    {
                                        // WebGL, eBook and External SCORM Package raise their
                                        // launch events. Flash, O2Ed and Authorware show the
                                        // unavailable-on-this-device dialog. "N/A" and any other
                                        // value show the unrecognized-content-type dialog. Dialog
                                        // text comes from the theme XML.
                                        case "WebGL":
                                            LaunchMultimediaContent();
                                            break;
                                        case "Flash":
                                            HandleError(new ZalnonexLmsError(fullThemeXml.GetString("mobile/dialog_boxes/error_module_unavailable_on_this_device/title/display_text"),
                                                fullThemeXml.GetString("mobile/dialog_boxes/error_module_unavailable_on_this_device/message/display_text")));
                                            break;
                                        case "O2Ed":
                                            HandleError(new ZalnonexLmsError(fullThemeXml.GetString("mobile/dialog_boxes/error_module_unavailable_on_this_device/title/display_text"),
                                                fullThemeXml.GetString("mobile/dialog_boxes/error_module_unavailable_on_this_device/message/display_text")));
                                            break;
                                        case "Authorware":
                                            HandleError(new ZalnonexLmsError(fullThemeXml.GetString("mobile/dialog_boxes/error_module_unavailable_on_this_device/title/display_text"),
                                                fullThemeXml.GetString("mobile/dialog_boxes/error_module_unavailable_on_this_device/message/display_text")));
                                            break;
                                        case "eBook":
                                            LaunchEBookContent();
                                            break;
                                        case "External SCORM Package":
                                            LaunchExternalScormPackageContent();
                                            break;
                                        case "N/A":
                                            HandleError(new ZalnonexLmsError(fullThemeXml.GetString("mobile/dialog_boxes/error_unrecognized_content_type/title/display_text"),
                                                fullThemeXml.GetString("mobile/dialog_boxes/error_unrecognized_content_type/message/display_text")));
                                            break;
                                        default:
                                            HandleError(new ZalnonexLmsError(fullThemeXml.GetString("mobile/dialog_boxes/error_unrecognized_content_type/title/display_text"),
                                                fullThemeXml.GetString("mobile/dialog_boxes/error_unrecognized_content_type/message/display_text")));
                                            break;
                                    }
                                });
                            button.interactable = !contentInfo.launch_disabled;
                            button.gameObject.transform.SetParent(topGameObject.transform, false);
                            button.id = contentInfo.content_platform;
                        }

                        // The quiz button follows the same visibility, label and style rules as
                        // the pre-quiz button, but only quiz_disabled can disable it.
                        if (!contentInfo.quiz_hidden && contentInfo.quiz_button_text != "Reference")
                        {
                            if (contentInfo.quiz_button_has_grade==true)
                            {
                                var button = MakeButton(contentInfo.quiz_button_text.Replace("+",""), 300f, "",
                                    ButtonStyle.ScoredQuiz, delegate { interactable = false; LaunchQuiz(true); });
                                button.interactable = !contentInfo.quiz_disabled;
                                button.gameObject.transform.SetParent(topGameObject.transform, false);
                            }
                            else
                            {
                                var button = MakeButton(contentInfo.quiz_button_text.Replace("+",""), 300f, "",
                                    ButtonStyle.Default, delegate { interactable = false; LaunchQuiz(false); });
                                button.interactable = !contentInfo.quiz_disabled;
                                button.gameObject.transform.SetParent(topGameObject.transform, false);
                            }
                        }

                        // Closing paragraph tags become newlines and opening tags are removed, so
                        // "<p>Intro</p><p>Part 1</p>" becomes "Intro\nPart 1\n".
                        toc = toc.Replace("</p>", "\n");
                        toc = toc.Replace("<p>", "");
                        // The bracket-marked notice is prepended only when the platform is
                        // unsupported and launch is also disabled.
                        if (!IsSupportedContentType(contentInfo.content_platform) && contentInfo.launch_disabled)
                        {
                            toc = "[mark][b]" + fullThemeXml.GetString(
                                      "mobile/buttons/content_type_tooltips/will_not_be_updated") +
                                  "[/b][/mark]\n\n" + toc;
                        }

						// calling FromUtf8 will do general text conversions afterwards, which requires rebasing the
						// SOFT_HYPHENS from the content to NON_BREAKING_HYPHENS
                        toc = toc.FromUtf8();
                        toc = toc.Replace(Character.SOFT_HYPHEN, Character.NON_BREAKING_HYPHEN);

                        // The text is added last, after the button row has been fully built.
                        AddTextToScrollableContainer(toc);
                        HideMessage();
                },
                delegate(ZalnonexLmsError error)
                {
                    ShowErrorMessage(error);
                    HandleError(error);
                });
        }

        /// <summary>
        /// Each launch helper checks for subscribers first, so a click with no handler attached
        /// does nothing beyond clearing interactable.
        /// </summary>
        private void LaunchPreQuiz(bool showReview)
        {
            if (_onPreQuizSelected != null)
            {
                _onPreQuizSelected(this, showReview);
            }
        }

        private void LaunchQuiz(bool showReview)
        {
            if (_onQuizSelected != null)
            {
                _onQuizSelected(this, showReview);
            }
        }

        private void LaunchMultimediaContent()
        {
            if (_onLaunchMultimediaContentSelected != null)
            {
                _onLaunchMultimediaContentSelected(this);
            }
        }

        private void LaunchEBookContent()
        {
            if (_onLaunchEBookContentSelected != null)
            {
                _onLaunchEBookContentSelected(this);
            }
        }

        private void LaunchExternalScormPackageContent()
        {
            if (_onLaunchExternalScormPackageContentSelected != null)
                _onLaunchExternalScormPackageContentSelected(this);
        }

        /// <summary>
        /// On re-enabling, the screen rebuilds itself from a fresh content-details request.
        /// </summary>
        protected override void SetInteractable()
        {
            base.SetInteractable();

            if (interactable)
            {
                // The old items are destroyed before rebuilding, so the row and text are not added
                // a second time.
                DestroyAddedItems();
                MakeUserInterface();
            }
        }
    }
}
