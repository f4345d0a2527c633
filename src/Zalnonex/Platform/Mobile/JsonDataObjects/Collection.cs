/*
 * Pairs a collection record, made of an int id and a list title, with a list wrapper whose
 * Unescape casts each collection to IJsonDataObject and unescapes it in list order. The list
 * starts empty, so an instance that is never filled loops zero times.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class Collection : BaseJsonDataObject
    {
        public int id;
        public string list_title;
    }

    [Serializable]
    public class CollectionsList : IJsonDataObjectList
    {
        public List<Collection> collections = new List<Collection>();

        public void Unescape()
        {
            foreach (var collection in collections)
            {
                ((IJsonDataObject)collection).Unescape();
            }
        }
    }
}
