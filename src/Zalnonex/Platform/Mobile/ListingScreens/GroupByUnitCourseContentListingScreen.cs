/*
 * Lists only the course contents whose course_number equals courseContentNumber, as numbered list
 * buttons. courseId and courseContentNumber must be set before startup. Start requests the course
 * description and, only after that succeeds, the content list, which it then filters. A failure in
 * either request goes to the same handler, which shows and handles the error.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing a list of CourseContent button grouped by unit.
     */
    public class GroupByUnitCourseContentListingScreen : ListingScreenBase
    {
        private string _courseId;
        private string _courseContentNumber;

        // **************************************************************************************
        //                                         ACCESSORS
        // **************************************************************************************

        public string courseId
        {
            get { return _courseId; }
            set { _courseId = value; }
        }

        /// <summary>
        /// Outside callers can set this but not read it; it is used only as the filter value in
        /// Start.
        /// </summary>
        public string courseContentNumber
        {
            set { _courseContentNumber = value; }
        }

        // **************************************************************************************
        //                                  PUBLIC METHODS
        // **************************************************************************************

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            
            Contract.Requires(_courseId != null, "_courseId is not null");
            Contract.Requires(_courseContentNumber != null, "_courseContentNumber is not null");
        }

        // **************************************************************************************
        //                                 PROTECTED METHODS
        // **************************************************************************************

        protected override void Start()
        {
            base.Start();
            zalnonexLms.GetCourseDescription(courseId, delegate(string courseDescription)
                {
                    zalnonexLms.GetCourseContent(courseId, delegate(List<CourseContent> courseContents)
                        {
                            // HasContent tests the whole list before filtering. If items exist but
                            // none match, the message is hidden and no buttons appear, rather than
                            // the no-content message being shown.
                            if (HasContent(courseContents))
                            {
                                // The counter advances only on matches, so matches at list
                                // positions 2 and 5 are numbered 1 and 2.
                                int i = 1;
                                foreach (CourseContent content in courseContents)
                                {
                                    // The match is an exact string comparison; for example, "3"
                                    // does not match "03".
                                    if (content.course_number == _courseContentNumber)
                                    {
                                        AddListButton(content, i++);
                                    }
                                }
                                HideMessage();
                            }
                            else
                            {
                                ShowNoContentMessage();
                            }
                        },
                        HandleContentError);
                },
                HandleContentError);
        }

        /// <summary>
        /// Shared by both chained requests, so either failure shows the error message and passes
        /// the error on in the same way.
        /// </summary>
        private void HandleContentError(ZalnonexLmsError error)
        {
            ShowErrorMessage(error);
            HandleError(error);
        }
    }
}
