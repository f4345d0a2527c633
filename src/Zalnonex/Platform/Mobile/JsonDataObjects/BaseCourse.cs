/*
 * Common course fields (an int id, number, title, list title and description), inherited by
 * Course, Library, MatchingCourse and RecentCourse.
 */
using System;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class BaseCourse : BaseJsonDataObject
    {
        public int id;
        public string number;
        public string title;
        public string list_title;
        public string description;
    }
}
