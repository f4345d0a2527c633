/*
 * Lists the libraries in one collection as buttons. collectionId must be set before startup. Start
 * requests that collection's libraries and adds one list button per library, then hides the
 * loading message. When HasContent rejects the result it shows the no-content message instead, and
 * on failure it shows and handles the error.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing a collection of all libraries within a collection.
     */
    public class CollectionLibrariesListingScreen : ListingScreenBase
    {
        private string _collectionId;

        // **************************************************************************************
        //                                         ACCESSORS
        // **************************************************************************************

        public string collectionId
        {
            get { return _collectionId; }
            set { _collectionId = value; }
        }

        // **************************************************************************************
        //                                  PUBLIC METHODS
        // **************************************************************************************

        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();

            // collectionId is forwarded directly to GetCollectionLibraries in Start, so it must be
            // set before the screen starts.
            Contract.Requires(_collectionId != null, "_collectionId is not null");
        }

        // **************************************************************************************
        //                                 PROTECTED METHODS
        // **************************************************************************************

        protected override void Start()
        {
            base.Start();
            zalnonexLms.GetCollectionLibraries(
                collectionId,
                delegate (List<Library> libraries)
                {
                    // HideMessage runs only after every library button has been added; the empty
                    // path replaces the message with the no-content text instead.
                    if (HasContent(libraries))
                    {
                        foreach (Library library in libraries)
                        {
                            AddListButton(library);
                        }
                        HideMessage();
                    }
                    else
                    {
                        ShowNoContentMessage();
                    }
                },
                delegate (ZalnonexLmsError error)
                {
                    ShowErrorMessage(error);
                    HandleError(error);
                });
        }
    }
}
