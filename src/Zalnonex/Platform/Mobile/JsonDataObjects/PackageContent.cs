/*
 * PackageContent adds nothing to BaseContent. Its list wrapper uses this.packageContent because
 * the loop variable shadows the field name.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class PackageContent : BaseContent
    {
    }

    [Serializable]
    public class PackageContentList : IJsonDataObjectList
    {
        public List<PackageContent> packageContent = new List<PackageContent>();

        public void Unescape()
        {
            foreach (PackageContent packageContent in this.packageContent)
            {
                ((IJsonDataObject)packageContent).Unescape();
            }
        }
    }
}
