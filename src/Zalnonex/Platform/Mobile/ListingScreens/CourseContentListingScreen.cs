/*
 * Shows a course's description and its contents as numbered list buttons. courseId must be set
 * before startup. Start chains two requests: the description first, then the content list only
 * after the description succeeds. The description is applied only when content exists; an empty
 * list shows the no-content message instead. A failure in either request goes to the same handler,
 * which shows and handles the error.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing a course description (html) and table of contents.
     */
    public class CourseContentListingScreen : ListingScreenBase
    {
        private string _courseId;

        // **************************************************************************************
        //                                         ACCESSORS
        // **************************************************************************************

        public string courseId
        {
            get { return _courseId; }
            set { _courseId = value; }
        }

        // **************************************************************************************
        //                                  PUBLIC METHODS
        // **************************************************************************************

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            // courseId feeds both chained requests in Start, so it must be set before startup.
            Contract.Requires(_courseId != null, "_courseId is not null");
        }

        // **************************************************************************************
        //                                 PROTECTED METHODS
        // **************************************************************************************
        
        protected override void Start()
        {
            base.Start();
            zalnonexLms.GetCourseDescription(courseId, delegate(string courseDescription)
                {
                    zalnonexLms.GetCourseContent(courseId, delegate(List<CourseContent> courseContent)
                        {
                            if (HasContent(courseContent))
                            {
                                // The description is assigned only inside the non-empty branch, so
                                // a course with no content shows just the no-content message.
                                description = HighlightSearchTerm(courseDescription, false);
                                // Numbering starts at 1 and follows list order; three items get 1,
                                // 2 and 3.
                                int i = 1;
                                foreach (CourseContent content in courseContent)
                                {
                                    AddListButton(content, i++);
                                }
                                HideMessage();
                            }
                            else
                            {
                                ShowNoContentMessage();
                            }
                        },
                        HandleTocSearchError);
                },
                HandleTocSearchError);
        }

        /// <summary>
        /// Shared by both chained requests, so either failure shows the error message and passes
        /// the error on in the same way.
        /// </summary>
        private void HandleTocSearchError(ZalnonexLmsError error)
        {
            ShowErrorMessage(error);
            HandleError(error);
        }
    }
}
