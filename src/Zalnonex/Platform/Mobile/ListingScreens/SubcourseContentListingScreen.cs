/*
 * Loads one course's subcourse listing with two chained requests. The description is fetched
 * first, and only once it arrives is the content requested. The description is applied only when
 * the content list passes HasContent, and a failure in either request goes to ProcessError.
 * VerifyDependencies requires courseId to be set, and Start begins the fetch.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING
using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class SubcourseContentListingScreen : ListingScreenBase
    {
        string _courseId;
        public string courseId
        {
            get
            {
                return _courseId;
            }
            set
            {
                _courseId = value;
            }
        }

        void FetchContent()
        {
            zalnonexLms.GetSubCourseDescription(courseId,
            (courseDescription) =>
            {
                zalnonexLms.GetSubcourseContent(courseId,
                delegate(List<SubcourseContent> subcourseContent)
                {
                    if (HasContent(subcourseContent))
                    {
                        // Assigned only here, so an empty content list leaves the description
                        // unassigned and shows the no-content message.
                        description = courseDescription;
                        foreach (SubcourseContent content in subcourseContent)
                        {
                            AddListButton(content);
                        }
                        HideMessage();
                    }
                    else
                    {
                        ShowNoContentMessage();
                    }
                }, 
                
                ProcessError);
            }, 
                
                ProcessError);
        }

        /// <summary>
        /// Shared by both requests: it shows the error and then passes it to HandleError.
        /// </summary>
        void ProcessError(ZalnonexLmsError error)
        {
            ShowErrorMessage(error);
            HandleError(error);
        }

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_courseId != null, "_courseId is not null");
        }

        protected override void Start()
        {
            base.Start();
            FetchContent();
        }
    }
}
