/*
 * Builds a search bar in the fixed container: an input box, a Search button and a Clear button,
 * with Enter mapped to search and Escape mapped to clear. A search empties the old results, shows
 * a loading message, requests matches for the sanitized text and lists at most 18 of them, adding
 * a truncation note when there are more. The last typed text is kept in a static field, so a newly
 * created screen starts with it, while OnDestroy resets searchTerm.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    public class SearchScreen : ListingScreenBase
    {
        /// <summary>
        /// Static, so the text outlives this screen and refills the input box of the next
        /// SearchScreen; OnDestroy does not reset it.
        /// </summary>
        static string _lastSearchTerm = "";
        protected override void Start()
        {
            base.Start();
            MakeUserInterface();
        }
        void OnDestroy()
        {
            searchTerm = "";
        }
        
        void MakeUserInterface()
        {
            GameObject searchContainer = new GameObject("Search Container");
            AddToFixedContainer(searchContainer);
            HorizontalLayoutGroup searchContainerHLG = searchContainer.AddComponent<HorizontalLayoutGroup>();
            searchContainerHLG.padding = new RectOffset(20, 20, 20, 20);
            searchContainerHLG.childForceExpandWidth = false;
            searchContainerHLG.spacing = 20;
            searchContainerHLG.childAlignment = TextAnchor.MiddleCenter;
            // The following code adds the "Input box" or "Search box" or whatever you wish to call it 
            // to the array that the user enters search terms into, so as to search through 
            // the Catalog of available titles. 
            GameObject inputObject = new GameObject();
            inputObject.transform.SetParent(searchContainer.transform, false);
            var inputBoxComponent = inputObject.AddComponent<UserInterface.InputBox>();
                inputBoxComponent.x = 0.0f;
                inputBoxComponent.y = 0.0f;
                inputBoxComponent.width = -1.0f;
                inputBoxComponent.height = -1.0f;
                inputBoxComponent.prompt = fullThemeXml.GetString("mobile/strings/search_prompt/display_text");
                // Restores the text from the last screen, even if that text was never searched.
                inputBoxComponent.text = _lastSearchTerm;
                inputBoxComponent.contentType = TMPro.TMP_InputField.ContentType.Standard;
                inputBoxComponent.restrict = "";
                inputBoxComponent.limitDecimalInput = false;
                inputBoxComponent.interactable = true;
                inputBoxComponent.onFocusSelectAll = true;
                inputBoxComponent.unscalingFactor = 1.0f;
                inputBoxComponent.fadeWhenNotInteractable = false;
                // Copies every edit, so _lastSearchTerm always matches the box's current contents.
                inputBoxComponent.OnValueChanged += (target) => 
                {
                    _lastSearchTerm = inputBoxComponent.text;
                };

            // A flexible width of 1 lets the input take the remaining width, while the buttons
            // keep their preferred width because their container does not force-expand.
            var inputLayoutComponent = inputBoxComponent.gameObject.AddComponent<LayoutElement>();
                inputLayoutComponent.flexibleWidth = 1.0f; 

            GameObject buttonContainerObject = new GameObject("Button Container");
            buttonContainerObject.transform.SetParent(searchContainer.transform, false);
            HorizontalLayoutGroup buttonContainerObjectHLG = buttonContainerObject.AddComponent<HorizontalLayoutGroup>();
            buttonContainerObjectHLG.childForceExpandWidth = false;
            buttonContainerObjectHLG.childForceExpandHeight = false;
            buttonContainerObjectHLG.spacing = 4;
            buttonContainerObjectHLG.childAlignment = TextAnchor.MiddleCenter;
            Action<ButtonBase> onSearch = (target) =>
                {
                    // searchTerm records the raw text, while the request uses the sanitized form.
                    searchTerm = inputBoxComponent.text;
                    // Blocks further Enter and Escape handling until one of the callbacks sets
                    // interactable back to true.
                    interactable = false;
                    // Old results are removed before the request, so only the new results or a
                    // message are shown afterwards.
                    DestroyAddedItemsInScrollableContainer();
                    ShowLoadingMessage();
                    zalnonexLms.GetSearchResults(inputBoxComponent.text.Sanitize(),
                        delegate(List<MatchingCourse> searchResults)
                        {
                            if (HasContent(searchResults))
                            {
                                // index starts at 1 and is raised before the check, so results 1
                                // to 18 get indexes 2 to 19 and are added. The 19th result reaches
                                // 20 and triggers the note; with exactly 18 results, no note
                                // appears.
                                int index = 1;
                                foreach (MatchingCourse searchResult in searchResults)
                                {
                                    index += 1;
                                    if (index < 20)
                                    {
                                        AddListButton(searchResult);
                                    }
                                    else
                                    {
                                        AddTextToScrollableContainer(fullThemeXml.GetString("mobile/strings/search_results_truncated/display_text"));
                                        break;
                                    }
                                }
                                HideMessage();
                            }
                            else
                            {
                                ShowNoContentMessage();
                            }
                            // Both the success and the error paths re-enable the screen.
                            interactable = true;
                        },
                        delegate(ZalnonexLmsError error)
                        {
                            ShowErrorMessage(error);
                            HandleError(error);
                            interactable = true;
                        });
                    };
            // Clearing sends no request; it only empties the text and the results, then returns
            // focus to the input.
            Action<ButtonBase> onClear = (target) =>
                {
                    searchTerm = "";
                    inputBoxComponent.text = "";
                    DestroyAddedItemsInScrollableContainer();
                    inputBoxComponent.Select();
                };
            MakeButton(fullThemeXml.GetString("mobile/buttons/search/text_field_base/text"), -1, "", ButtonStyle.Default,
                onSearch).gameObject.transform.SetParent(buttonContainerObject.transform, false);
            MakeButton(fullThemeXml.GetString("mobile/buttons/clear/text_field_base/text"), -1, "", ButtonStyle.Default,
                onClear).gameObject.transform.SetParent(buttonContainerObject.transform, false);
            // Keys are ignored while a search is running. Enter and Escape call the same actions
            // as the buttons, passing null because neither action reads its target.
            Keyable keyable = gameObject.AddComponent<Keyable>();
            keyable.priority = InputEventPriority.NORMAL;
            keyable.OnKeyDown += (target) => 
            {
                if (interactable)
                {
                    if (keyable.currentEvent.keyCode.IsEnterKey())
                    {
                        onSearch(null);
                    }
                    else if (keyable.currentEvent.keyCode == KeyCode.Escape)
                    {
                        onClear(null);
                    }
                }
            };
            // The screen starts with no results and no message.
            HideMessage();
        }
    }
}
