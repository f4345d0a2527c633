/*
 * MatchingCourse adds nothing to BaseCourse. SearchScreen lists these as search results, and
 * MatchingCourseList unescapes each entry in order.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class MatchingCourse : BaseCourse
    {
    }

    [Serializable]
    public class MatchingCourseList : IJsonDataObjectList
    {
        public List<MatchingCourse> matchingCourses = new List<MatchingCourse>();

        public void Unescape()
        {
            foreach (var matchingCourse in matchingCourses)
            {
                ((IJsonDataObject)matchingCourse).Unescape();
            }
        }
    }
}
