/*
 * Package is a Course with no extra members, so it carries group_by_unit. PackageCategoryContent
 * is an empty subclass of Library, and PackageList unescapes each package in order.
 */
using System;
using System.Collections.Generic;
using Zalnonex.Platform.Utilities.JSON.DataObjects;

namespace Zalnonex.Platform.Mobile.JsonDataObjects
{
    [Serializable]
    public class Package : Course
    {
    }

    [Serializable]
    public class PackageCategoryContent : Library
    {
        
    }

    [Serializable]
    public class PackageList : IJsonDataObjectList
    {
        public List<Package> packages = new List<Package>();

        public void Unescape()
        {
            foreach (var package in packages)
            {
                ((IJsonDataObject)package).Unescape();
            }
        }
    }
}
