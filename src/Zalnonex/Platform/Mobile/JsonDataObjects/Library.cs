/*
 * Library extends BaseCourse with a string category_id, and LibraryCategoryContent adds nothing
 * further to Library. LibraryList holds Library entries and unescapes each one in list order.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class Library : BaseCourse
    {
        public string category_id;
    }

    [Serializable]
    public class LibraryCategoryContent : Library
    {
        
    }

    [Serializable]
    public class LibraryList : IJsonDataObjectList
    {
        public List<Library> libraries = new List<Library>();

        public void Unescape()
        {
            foreach (var library in libraries)
            {
                ((IJsonDataObject)library).Unescape();
            }
        }
    }
}
