/*
 * Describes one content entry inside a course by id, name, title, platform, icon_type, has_toc,
 * is_original_o2ed and course_number. CourseContentList starts with an empty list, and its
 * Unescape visits each entry through IJsonDataObject.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class CourseContent : BaseJsonDataObject
    {
        public string content_id;
        public string content_name;
        public string content_title;
        public string content_platform;
        public string icon_type;
        public bool has_toc;
        public bool is_original_o2ed;
        public string course_number;
    }

    [Serializable]
    public class CourseContentList : IJsonDataObjectList
    {
        public List<CourseContent> courseContent = new List<CourseContent>();

        public void Unescape()
        {
            foreach (CourseContent item in courseContent)
            {
                ((IJsonDataObject)item).Unescape();
            }
        }
    }
}
