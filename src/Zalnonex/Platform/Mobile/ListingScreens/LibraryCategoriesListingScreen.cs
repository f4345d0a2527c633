/*
 * Lists the contents of one library. After the base screen builds its layout and shows the loading
 * message, Start asks the LMS for the library description. Only once that succeeds does it ask for
 * the library content, so both results are in hand when buttons are added. Each failure path shows
 * the error text and raises OnError through HandleError.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.Mobile.JsonDataObjects;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class LibraryCategoriesListingScreen : ListingScreenBase
    {
        /// <summary>
        /// Used by both LMS requests; it must be assigned before Unity calls Start, because
        /// VerifyDependencies checks it there.
        /// </summary>
        private string _libraryId;

        public string libraryId
        {
            get
            {
                return _libraryId;
            }
            set
            {
                _libraryId = value;
            }
        }

        override protected void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_libraryId != null, "_libraryId is not null");
        }

        override protected void Start()
        {
            base.Start();
            zalnonexLms.GetLibraryDescription(libraryId, (string courseDescription) =>
            {
                zalnonexLms.GetLibraryContent(libraryId, (List<LibraryContent> libraries) =>
                {
                    // The description is applied only when content exists; an empty or null list
                    // leaves it blank and replaces the loading text with the no-content message.
                    if (HasContent(libraries))
                    {
                        description = courseDescription;
                        foreach (LibraryContent library in libraries)
                        {
                            AddListButton(library);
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
