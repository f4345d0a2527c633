/*
 * Course adds its own group_by_unit flag to the BaseCourse fields, and Package inherits it through
 * Course. The list wrapper unescapes each course in order.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class Course : BaseCourse
    {
        public bool group_by_unit;
    }

    [Serializable]
    public class CoursesList : IJsonDataObjectList
    {
        public List<Course> courses = new List<Course>();

        public void Unescape()
        {
            foreach (Course item in courses)
            {
                ((IJsonDataObject)item).Unescape();
            }
        }
    }
}
