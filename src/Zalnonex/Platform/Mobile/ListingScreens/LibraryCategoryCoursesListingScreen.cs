/*
 * Lists the courses in one category of a library. Start chains two LMS calls: first the library
 * description, then the category content for the libraryId and categoryId pair. It adds one list
 * button per course, each with an icon chosen from its title. The getters are protected, so
 * outside code can set both ids but not read them back.
 */
using Zalnonex.Platform.Mobile.JsonDataObjects;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class LibraryCategoryCoursesListingScreen : ListingScreenBase
    {
        private string _libraryId;
        private string _categoryId;

        public string libraryId
        {
            protected get
            {
                return _libraryId;
            }
            set
            {
                _libraryId = value;
            }
        }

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

        /// <summary>
        /// Both ids must be set before Unity calls Start; the base checks run first, so the theme,
        /// LMS and title are verified too.
        /// </summary>
        override protected void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_libraryId != null, "_libraryId is not null");
            Contract.Requires(_categoryId != null, "_categoryId is not null");
        }

        override protected void Start()
        {
            base.Start();
            zalnonexLms.GetLibraryDescription(libraryId, (string courseDescription) =>
            {
                zalnonexLms.GetLibraryCategoryContent(libraryId, categoryId, (List<LibraryCategoryContent> courses) =>
                {
                    // Only a non-empty list sets the description and hides the loading message;
                    // otherwise the no-content message replaces it.
                    if (HasContent(courses))
                    {
                        description = courseDescription;
                        foreach (LibraryCategoryContent course in courses)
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
            }, (error) =>
            {
                ShowErrorMessage(error);
                HandleError(error);
            });
        }
    }
}
