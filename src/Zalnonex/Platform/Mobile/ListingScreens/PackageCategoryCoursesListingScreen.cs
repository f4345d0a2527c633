/*
 * Lists the courses in one category of a package with a single LMS request. Unlike the library
 * screens, it fetches no description, so the description field stays empty. Each course becomes a
 * list button keyed by its id, with an icon from its title. An empty result shows the no-content
 * message, and a failure shows the error and raises OnError.
 */
using Zalnonex.Platform.Mobile.JsonDataObjects;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class PackageCategoryCoursesListingScreen : ListingScreenBase
    {
        private string _categoryId;
        private string _packageId;

        public string categoryId
        {
            protected get
            {
                return _categoryId;
            }
            set
            {
                _categoryId = value;
            }
        }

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
        /// categoryId and packageId must both be assigned before Unity calls Start.
        /// </summary>
        override protected void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_categoryId != null, "_categoryId is not null");
            Contract.Requires(_packageId != null, "_packageId is not null");
        }

        override protected void Start()
        {
            base.Start();
            zalnonexLms.GetPackageCategoryContent(packageId, categoryId, (List<PackageCategoryContent> courses) =>
            {
                // Null or empty results leave the loading text replaced by the no-content message.
                if (HasContent(courses))
                {
                    foreach (PackageCategoryContent course in courses)
                    {
                       AddListButton(course);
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
