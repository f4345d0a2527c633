/*
 * Shared base for LibraryContent and PackageContent, giving each an id, a list title, a category
 * id and a group_by_unit flag.
 */
using System;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class BaseContent : BaseJsonDataObject
    {
        public string id;
        public string list_title;
        public string category_id;
        public bool group_by_unit;
    }
}
