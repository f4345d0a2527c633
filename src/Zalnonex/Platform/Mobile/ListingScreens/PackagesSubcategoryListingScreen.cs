/*
 * Lists the contents of one package. Start fetches the package description, then the package
 * content inside that success callback, so a failed description request keeps the list from
 * loading. Each entry goes through the AddListButton overload matching its type. Errors from
 * either request show their message and raise OnError.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.Mobile.JsonDataObjects;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class PackagesSubcategoryListingScreen : ListingScreenBase
    {
        private string _packageId;

        public string packageId
        {
            get
            {
                return _packageId;
            }
            set
            {
                _packageId = value;
            }
        }

        /// <summary>
        /// packageId must be assigned before Unity calls Start, since both requests use it.
        /// </summary>
        override protected void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_packageId != null, "_packageId is not null");
        }

        override protected void Start()
        {
            base.Start();
            zalnonexLms.GetPackageDescription(packageId, (string courseDescription) =>
            {
                zalnonexLms.GetPackageContent(packageId, (List <PackageContent> packageContents) =>
                {
                    // The description is shown only alongside a non-empty list; otherwise the
                    // no-content message replaces the loading text.
                    if (HasContent(packageContents))
                    {
                        description = courseDescription;
                        foreach (PackageContent packageContent in packageContents)
                        {
                            AddListButton(packageContent);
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
            }, (error) =>
            {
                ShowErrorMessage(error);
                HandleError(error);
            });
        }
    }
}
