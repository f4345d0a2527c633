/*
 * Carries the same five field names as BaseCourse, but in a separate class whose id is a string
 * rather than an int. SubcourseContentList stores its entries in a field named courseContent and
 * unescapes each one.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class SubcourseContent : BaseJsonDataObject
    {
        public string id;
        public string number;
        public string title;
        public string list_title;
        public string description;
    }

    [Serializable]
    public class SubcourseContentList : IJsonDataObjectList
    {
        public List<SubcourseContent> courseContent = new List<SubcourseContent>();

        public void Unescape()
        {
            foreach (SubcourseContent item in courseContent)
            {
                ((IJsonDataObject)item).Unescape();
            }
        }
    }
}
