using System.Collections.Generic;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /**
     * Presents a list screen containing a list of all libraries the user is allowed to see.
     * The list should consist of library button which launch subsequent screens with instructions on accessing the
     * learning resources within the library.
     */
    public class LibrariesListingScreen : ListingScreenBase
    {
        protected override void Start()
        {
            base.Start();
            // Every library received gets one button, in list order, and an empty result shows the
            // no-content message. Errors are displayed and also passed to HandleError.
            zalnonexLms.GetLibraries(
                delegate (List<Library> libraries)
                {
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
                delegate(ZalnonexLmsError error)
                {
                    ShowErrorMessage(error);
                    HandleError(error);
                });
        }
    }
}
