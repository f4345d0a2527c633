/*
 * On Start, asks zalnonexLms for the courses and adds a list button for each in the order
 * returned, then hides the message. If HasContent rejects the list, it shows the no-content
 * message instead, and errors are displayed and passed to HandleError.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class StandaloneCoursesListingScreen : ListingScreenBase
    {
        protected override void Start()
        {
            base.Start();
            zalnonexLms.GetCourses(
            delegate(List<Course> courses)
            {
                if (HasContent(courses))
                {
                    foreach (Course course in courses)
                    {
                        AddListButton(course);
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
