/*
 * A navigation entry with a string id, title and type, plus a list wrapper that unescapes each
 * entry in order.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class NavOption : BaseJsonDataObject
    {
        public string id;
        public string title;
        public string type;

        /// <summary>
        /// Named string codes for navigation ids. Because they are const fields, their values are
        /// copied into the code that uses them, so changing one requires that code to be rebuilt.
        /// </summary>
        public static class ID
        {
            public const string RECENT_COURSES = "rc";
            public const string E_ASSESSMENT = "e";
            public const string COURSES = "c";
            public const string LIBRARIES = "l";
            public const string PACKAGED_COURSES = "pc";
            public const string SEARCH = "Search";
        }
    }

    [Serializable]
    public class NavOptionList : IJsonDataObjectList
    {
        public List<NavOption> nav = new List<NavOption>();

        public void Unescape()
        {
            foreach (var navProject in nav)
            {
                ((IJsonDataObject)navProject).Unescape();
            }
        }
    }
}
