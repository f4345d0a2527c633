/*
 * On Start, asks zalnonexLms for the recent courses and adds one list button per course in the
 * order returned, then hides the message. When HasContent rejects the list, it shows the
 * no-content message instead, and any error is displayed and passed to HandleError.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class RecentCoursesListingScreen : ListingScreenBase
    {
        protected override void Start()
        {
            base.Start();
            zalnonexLms.GetRecentCourses(
            delegate(List<RecentCourse> recentCourses)
            {
                if (HasContent(recentCourses))
                {
                    foreach (RecentCourse recentCourse in recentCourses)
                    {
                        AddListButton(recentCourse);
                    }
                    HideMessage();
                }
                else
                {
                    ShowNoContentMessage();
                }
            }, 
            delegate(ZalnonexLmsError error)
            {
                ShowErrorMessage(error);
                HandleError(error);
            });
        }
    }
}
