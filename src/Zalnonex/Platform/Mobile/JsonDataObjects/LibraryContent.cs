/*
 * LibraryContent adds no members to BaseContent. Its list wrapper reaches the field as
 * this.libraryContent because the loop variable has the same name.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class LibraryContent : BaseContent
    {
    }

    [Serializable]
    public class LibraryContentList : IJsonDataObjectList
    {
        public List<LibraryContent> libraryContent = new List<LibraryContent>();

        public void Unescape()
        {
            foreach (LibraryContent libraryContent in this.libraryContent)
            {
                ((IJsonDataObject)libraryContent).Unescape();
            }
        }
    }
}
