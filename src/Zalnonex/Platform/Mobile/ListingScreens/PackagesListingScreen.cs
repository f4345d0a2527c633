/*
 * Top-level screen listing every package the LMS returns. It needs no ids beyond the base
 * dependencies and adds one list button per package keyed by its id, falling back to the
 * no-content or error message.
 */
using Zalnonex.Platform.Mobile.JsonDataObjects;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class PackagesListingScreen : ListingScreenBase
    {
        override protected void Start()
        {
            base.Start();
            zalnonexLms.GetPackages((List<Package> packages) =>
            {
                if (HasContent(packages))
                {
                    foreach (Package package in packages)
                    {
                        AddListButton(package);
                    }
                    HideMessage();
                }
                else
                {
                    ShowNoContentMessage();
                }
            }, (error) =>
            {
                ShowErrorMessage(error);
                HandleError(error);
            });
        }
    }
}
