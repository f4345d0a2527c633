/*
 * RecentCourse adds nothing to BaseCourse. RecentCoursesListingScreen receives these entries and
 * adds one list button for each, while RecentCourseList unescapes them in order.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class RecentCourse : BaseCourse
    {
    }

    [Serializable]
    public class RecentCourseList : IJsonDataObjectList
    {
        public List<RecentCourse> recentCourses = new List<RecentCourse>();

        public void Unescape()
        {
            foreach (var recentCourse in recentCourses)
            {
                ((IJsonDataObject)recentCourse).Unescape();
            }
        }
    }
}
