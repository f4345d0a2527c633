/*
 * Shared base for the mobile listing screens, a Unity UI component that is configured once its
 * theme XML, LMS client and title are assigned. It then builds a vertical layout with an overlay
 * message, a title bar, a fixed container for extra controls, a description, and an accordion
 * panel holding a scrollable list of buttons. Subclasses call base.Start to build this layout,
 * then request data from the LMS and pass each item to an AddListButton overload, which turns it
 * into a themed button carrying an id and a list title. Clicking a list button stores that id and
 * title and raises OnItemSelected, while LMS failures are shown in the message area and raised
 * through OnError. The message area shows loading text from Start until a subclass hides it or
 * replaces it with no-content or error text.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Mobile.JsonDataObjects;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Mobile.ListingScreens
{
    /// <summary>
    /// fullThemeXml, localThemeXml, zalnonexLms and title must be set between AddComponent and the
    /// first Start, because Start checks them first and then builds every child object from them.
    /// </summary>
    public class ListingScreenBase : MonoBehaviour, IThemed
    {
        /// <summary>
        /// Values of a content item's content_platform; IsSupportedContentType compares against
        /// them exactly, including case, so "webgl" would not match WebGL.
        /// </summary>
        public static class ContentPlatform
        {
            public const string AUTHORWARE = "Authorware";
            public const string FLASH = "Flash";
            public const string O2ED = "O2Ed";
            public const string EBOOK = "eBook";
            public const string SCORM = "External SCORM Package";
            public const string WEBGL = "WebGL";
            public const string NA = "N/A";
        }

        /// <summary>
        /// Prepended to BaseContent ids so an OnItemSelected listener can tell from selectedItemId
        /// alone whether a category, a plain item or a unit-grouped item was chosen, e.g. "id_42"
        /// versus "category_id_7".
        /// </summary>
        public static class Prefix
        {
            public const string CATEGORY_ID_PREFIX = "category_id_";
            public const string ID_PREFIX = "id_";
            public const string GROUP_BY_UNIT_PREFIX = "group_by_unit_";
        }

        /// <summary>
        /// Chooses how MakeButton restyles the shared button theme; Default leaves it untouched.
        /// </summary>
        protected enum ButtonStyle
        {
            Default,
            ScoredQuiz
        }

        /// <summary>
        /// Whole theme document, read for the loading, no-content and error strings and for the
        /// accordion and button templates.
        /// </summary>
        private XmlNode _fullThemeXml;
        /// <summary>
        /// Screen-level theme section, read for the listing_screen text fields, the top bar height
        /// and the button definitions.
        /// </summary>
        private XmlNode _localThemeXml;
        private ZalnonexLms _zalnonexLms;
        /// <summary>
        /// Starts true to match a new CanvasGroup's default state, so the setter only acts on a
        /// real change.
        /// </summary>
        private bool _interactable = true;
        /// <summary>
        /// Kept so a description set before Start is applied when Start creates the description
        /// field.
        /// </summary>
        private string _description = "";
        /// <summary>
        /// Checked for null in VerifyDependencies; the title setter stores it even before the text
        /// field exists.
        /// </summary>
        private string _title;
        /// <summary>
        /// Filled by OnButtonClick just before OnItemSelected fires, so handlers read the clicked
        /// button's values.
        /// </summary>
        private string _selectedItemId;
        private string _selectedItemTitle;
        private CanvasGroup _canvasGroupComponent;
        private TextFieldBase _titleTextFieldBaseComponent;
        private TextFieldBase _descriptionTextFieldBaseComponent;
        /// <summary>
        /// Parent for extra controls a subclass places via AddToFixedContainer, outside the
        /// accordion.
        /// </summary>
        private GameObject _fixedContainer;
        /// <summary>
        /// Content of the accordion panel; every list button and added text block lands here, and
        /// DestroyAddedItemsInScrollableContainer clears it.
        /// </summary>
        private GameObject _scrollableContainer;
        private TextFieldBase _messageTextFieldBaseComponent;
        /// <summary>
        /// Static, so one search term is shared by every listing screen and used by
        /// HighlightSearchTerm on any of them.
        /// </summary>
        private static string _searchTerm = "";

        /// <summary>
        /// Raised with the screen itself, so handlers read selectedItemId and selectedItemTitle
        /// from it.
        /// </summary>
        public event Action<ListingScreenBase> OnItemSelected;
        /// <summary>
        /// Raised by HandleError after the error has been logged.
        /// </summary>
        public event Action<ZalnonexLmsError> OnError;

        /// <summary>
        /// The CanvasGroup lets SetInteractable switch input for the whole screen and all its
        /// children at once.
        /// </summary>
        private void Awake()
        {
            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
        }

        public XmlNode fullThemeXml
        {
            protected get
            {
                return _fullThemeXml;
            }
            set
            {
                _fullThemeXml = value;
            }
        }

        public XmlNode localThemeXml
        {
            protected get
            {
                return _localThemeXml;
            }
            set
            {
                _localThemeXml = value;
            }
        }

        public ZalnonexLms zalnonexLms
        {
            protected get
            {
                return _zalnonexLms;
            }
            set
            {
                _zalnonexLms = value;
            }
        }

        /// <summary>
        /// Write-only; before Start the value is only stored, and after Start it also updates the
        /// title text field.
        /// </summary>
        public string title
        {
            set
            {
                _title = value;
                if (_titleTextFieldBaseComponent != null)
                {
                    _titleTextFieldBaseComponent.text = _title;
                }
            }
        }

        /// <summary>
        /// Subclasses override this to add their own ids and must call the base, so these shared
        /// dependencies are checked too.
        /// </summary>
        virtual protected void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_zalnonexLms != null, "_zalnonexLms is not null");
            Contract.Requires(_title != null, "_title is not null");
        }

        /// <summary>
        /// Builds the screen once; overrides call this first and only then request data, since
        /// their callbacks add buttons to _scrollableContainer and change the message created here.
        /// </summary>
        virtual protected void Start()
        {
            VerifyDependencies();

            // create the main vertical layout group
            gameObject.AddComponent<VerticalLayoutGroup>();

            // create the container for the message
            GameObject messageContainerGameObject = new GameObject("TextField Container");
            // Passing false keeps the local position and scale rather than the world ones, as UI
            // children need.
            messageContainerGameObject.transform.SetParent(gameObject.transform, false);
            var messageContainerRectTransform = messageContainerGameObject.AddComponent<RectTransform>();
            messageContainerRectTransform.anchorMin = new Vector2(0, 0);
            // Anchors at both corners plus a zero sizeDelta stretch the container over the whole
            // screen, so the message overlays it.
            messageContainerRectTransform.anchorMax = new Vector2(1, 1);
            messageContainerRectTransform.sizeDelta = new Vector2(0, 0);
            // keep the container out of the layout group so it doesn't take up space
            var messageContainerLayoutElement = messageContainerGameObject.AddComponent<LayoutElement>();
            messageContainerLayoutElement.ignoreLayout = true;
            // make the container a vertical layout group (since the layout group's children cannot have their layout settings changed)
            messageContainerGameObject.AddComponent<VerticalLayoutGroup>();

            // create the message
            GameObject messageGameObject = new GameObject();
            messageGameObject.transform.SetParent(messageContainerGameObject.transform, false);
            // The message field is created and the loading text shown before the rest of the
            // layout, so the screen reads as loading until a subclass's LMS callback hides or
            // replaces it.
            _messageTextFieldBaseComponent = messageGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("listing_screen/message/text_field_base"));
            _messageTextFieldBaseComponent.interactable = false;
            ShowLoadingMessage();

            // create the container of the title area
            GameObject titleContainerGameObject = new GameObject("TextField Container");
            titleContainerGameObject.transform.SetParent(gameObject.transform, false);
            LayoutElement titleLayoutElement = titleContainerGameObject.AddComponent<LayoutElement>();
            // The top bar height from the theme becomes the title row's minimum height.
            titleLayoutElement.minHeight = _localThemeXml.GetFloat("main/top_bar/height");
            titleContainerGameObject.AddComponent<VerticalLayoutGroup>();

            // create the title area
            GameObject titleGameObject = new GameObject();
            titleGameObject.transform.SetParent(titleContainerGameObject.transform, false);
            _titleTextFieldBaseComponent = titleGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("listing_screen/title/text_field_base"));
            // Horizontal padding is forced to 20 on both sides, while the theme's top and bottom
            // padding are kept.
            _titleTextFieldBaseComponent.padding = new RectOffset(20, 20, _titleTextFieldBaseComponent.padding.top, _titleTextFieldBaseComponent.padding.bottom);
            _titleTextFieldBaseComponent.interactable = false;
            // Applies a title set before Start; later changes go through the title setter.
            _titleTextFieldBaseComponent.text = _title;

            // create the fixed container
            _fixedContainer = new GameObject("Fixed Container");
            _fixedContainer.transform.SetParent(gameObject.transform, false);
            _fixedContainer.AddComponent<RectTransform>();
            _fixedContainer.AddComponent<VerticalLayoutGroup>();

            // create the description
            GameObject descriptionGameObject = new GameObject();
            // Parented to the screen itself rather than the fixed container, so DestroyAddedItems
            // leaves the description in place.
            descriptionGameObject.transform.SetParent(gameObject.transform, false);
            _descriptionTextFieldBaseComponent = descriptionGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("listing_screen/description/text_field_base"));
            // Shows any description set earlier; subclasses normally set it later through the
            // description setter.
            _descriptionTextFieldBaseComponent.text = _description;
            _descriptionTextFieldBaseComponent.interactable = false;

            // create the results container
            AddButtonContainer();
        }

        /// <summary>
        /// Builds the accordion that holds the list: one panel whose content is
        /// _scrollableContainer, with an expand/collapse button and unfocused panels collapsing.
        /// </summary>
        private void AddButtonContainer()
        {
            GameObject accordionGameObject = new GameObject();
            accordionGameObject.gameObject.transform.SetParent(gameObject.transform, false);

            Accordion accordion = accordionGameObject.AddComponent<Accordion>();
            accordion.fullThemeXml = fullThemeXml;
            // The accordion's local theme comes from the full theme's template section, not from
            // this screen's theme.
            accordion.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/accordion");
            accordion.showExpandCollapseButton = true;
            accordion.collapseUnfocusedPanels = true;
            accordion.verticalAlignType = Accordion.VerticalAlign.top;

            // A large flexible height makes the accordion claim most of the height left over in
            // the parent vertical layout.
            accordionGameObject.AddComponent<LayoutElement>().flexibleHeight = 2000;

            _scrollableContainer = new GameObject("Button Container");
            var verticalLayoutGroup = _scrollableContainer.AddComponent<VerticalLayoutGroup>();
            // Buttons stretch to the container width but keep their own height, stacking from the
            // top.
            verticalLayoutGroup.childForceExpandWidth = true;
            verticalLayoutGroup.childForceExpandHeight = false;

            var rawImage = _scrollableContainer.AddComponent<RawImage>();
            rawImage.color = new Color(1f, 1f, 1f);  // opaque

            // An empty GameObject serves as the panel header; the list itself is the panel
            // content.
            accordion.AddAccordionPanel(new GameObject(), _scrollableContainer, false);
        }

        /*
         * Add a "list" button of type Library.
         */
        protected void AddListButton(Library library)
        {
            // Caption and list title are both the library's list_title, the id is its id as text,
            // and no icon is set.
            AddListButton(library.list_title, library.list_title, library.id.ToString());
        }

        /*
         * Add a "list" button of type LibraryCategoryContent.
         */
        protected void AddListButton(LibraryCategoryContent libraryCategoryContent)
        {
            // Unlike Library and Package buttons, this one gets an icon chosen from its title.
            MobilePlatformButton mobilePlatformButtonComponent = AddListButton(libraryCategoryContent.list_title, libraryCategoryContent.list_title, libraryCategoryContent.id.ToString());
            SetIconFromTitle(mobilePlatformButtonComponent, libraryCategoryContent.list_title);
        }

        /*
         * Add a "list" button of type Package.
         */
        protected void AddListButton(Package package)
        {
            // Package buttons keep the default of no icon.
            AddListButton(package.list_title, package.list_title, package.id.ToString());
        }

        /*
         * Add a "list" button of type BaseContent.
         */
        protected void AddListButton(BaseContent content)
        {
            // Unit-grouped content gets the group_by_unit_ prefix whatever its id, so the grouping
            // check comes before the empty-id check.
            if (content.group_by_unit)
            {
                var mobilePlatformButtonComponent = AddListButton(content.list_title, content.list_title, Prefix.GROUP_BY_UNIT_PREFIX + content.id);
                SetIconFromTitle(mobilePlatformButtonComponent, content.list_title);
            }
            else
            {
                MobilePlatformButton mobilePlatformButtonComponent;
                if (content.id == null || content.id == "")
                {
                    // Content with no id is treated as a category: its id becomes category_id_
                    // plus category_id and it keeps no icon, e.g. category_id 7 gives
                    // "category_id_7".
                    mobilePlatformButtonComponent = AddListButton(content.list_title, content.list_title, Prefix.CATEGORY_ID_PREFIX + content.category_id);
                }
                else
                {
                    // e.g. id "42" gives "id_42".
                    mobilePlatformButtonComponent = AddListButton(content.list_title, content.list_title, Prefix.ID_PREFIX + content.id);
                    SetIconFromTitle(mobilePlatformButtonComponent, content.list_title);
                }
            }
        }

        /*
         * Add a "list" button of type PackageCategoryContent.
         */
        protected void AddListButton(PackageCategoryContent packageCategoryContent)
        {
            MobilePlatformButton mobilePlatformButtonComponent = AddListButton(packageCategoryContent.list_title, packageCategoryContent.list_title, packageCategoryContent.id.ToString());
            SetIconFromTitle(mobilePlatformButtonComponent, packageCategoryContent.list_title);
        }

        /*
         * Add a "recent course" button.
         */
        protected void AddListButton(RecentCourse recentCourse)
        {
            MobilePlatformButton mobilePlatformButtonComponent = AddListButton(recentCourse.list_title, recentCourse.list_title, recentCourse.id.ToString());
            SetIconFromTitle(mobilePlatformButtonComponent, recentCourse.list_title);
        }

        /*
         * Add a "list" button of type Course.
         */
        protected void AddListButton(Course course)
        {
            // Unit-grouped courses get the group_by_unit_ prefix; others use the bare id, unlike
            // BaseContent, which always adds a prefix.
            if (course.group_by_unit)
            {
                var mobilePlatformButtonComponent = AddListButton(course.list_title, course.list_title, Prefix.GROUP_BY_UNIT_PREFIX + course.id);
                SetIconFromTitle(mobilePlatformButtonComponent, course.list_title);
            }
            else
            {
                var mobilePlatformButtonComponent = AddListButton(course.list_title, course.list_title, course.id.ToString());
                SetIconFromTitle(mobilePlatformButtonComponent, course.list_title);
            }
        }

        /*
         * Add a "course content" button.
         */
        protected void AddListButton(CourseContent courseContent, int count)
        {
            // The caption is numbered but listTitle is not, e.g. count 3 and title "Intro" show "3
            // Intro" while selectedItemTitle later reads "Intro".
            MobilePlatformButton mobilePlatformButtonComponent = AddListButton(
                count.ToString() + " " + courseContent.content_title, courseContent.content_title, courseContent.content_id);
            SetIconFromIconType(mobilePlatformButtonComponent, courseContent.icon_type);
            // Unsupported platforms such as Flash or Authorware still get a button, marked with a
            // warning icon.
            if (!IsSupportedContentType(courseContent.content_platform))
            {
                mobilePlatformButtonComponent.addWarningIcon = true;
            }
        }

        /*
         * Add a "sub-course" button.
         */
        protected void AddListButton(SubcourseContent subcourseContent)
        {
            // The subcourse number, not an id, becomes the button id.
            MobilePlatformButton mobilePlatformButtonComponent = AddListButton(subcourseContent.list_title, subcourseContent.list_title, subcourseContent.number);
            SetIconFromTitle(mobilePlatformButtonComponent, subcourseContent.list_title);
        }

        /*
         * Add a "search results" button.
         */
        protected void AddListButton(MatchingCourse searchResult)
        {
            // The caption carries [mark] tags around the current search term, while listTitle
            // keeps the plain title, so selectedItemTitle and the icon choice both use the
            // untagged text.
            MobilePlatformButton mobilePlatformButtonComponent = AddListButton(HighlightSearchTerm(searchResult.list_title), searchResult.list_title, searchResult.id.ToString());
            SetIconFromTitle(mobilePlatformButtonComponent, searchResult.list_title);
        }

        /// <summary>
        /// Maps lowercase icon_type strings to icons; matching is exact, so any other value, null
        /// included, gives no icon.
        /// </summary>
        private void SetIconFromIconType(MobilePlatformButton mobilePlatformButtonComponent, string iconType)
        {
            switch (iconType)
            {
                case "zalnonex":
                    mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.ZalnonexWithHardware;
                    break;
                case "ebook":
                    mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.Ebook;
                    break;
                case "o2ed":
                    mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.ZalnonexWithoutHardware;
                    break;
                case "ex_scorm":
                    mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.ExternalScormPackage;
                    break;
                default:
                    mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.None;
                    break;
            }
        }

        /// <summary>
        /// Chooses an icon from the shape of a title. A null or empty title, or one starting with
        /// WC in any case, gets no icon. Otherwise a second character of X or x gives
        /// CourseWithoutHardwareSkills and anything else gives CourseWithHardwareSkills. E.g.
        /// "AX101" gets the without-hardware icon, "AB101" the with-hardware one, and "wc12" none.
        /// </summary>
        private void SetIconFromTitle(MobilePlatformButton mobilePlatformButtonComponent, string title)
        {
            if (title == null || title == "")
            {
                mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.None;
            }
            else if (title.ToUpper().StartsWith("WC"))
            {
                mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.None;
            }
            else if (title.Length > 1 && title.CharAt(1).ToUpper() == "X")
            {
                mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.CourseWithoutHardwareSkills;
            }
            else
            {
                mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.CourseWithHardwareSkills;
            }
        }

        /// <summary>
        /// Core of every typed overload: it creates a themed MobilePlatformButton in
        /// _scrollableContainer with no icon, the caption as displayed title and the given id, and
        /// subscribes OnButtonClick. Callers set the icon afterwards on the returned button.
        /// </summary>
        private MobilePlatformButton AddListButton(string caption, string listTitle, string id)
        {
            GameObject buttonGameObject = new GameObject();
            buttonGameObject.transform.SetParent(_scrollableContainer.transform, false);
            MobilePlatformButton mobilePlatformButtonComponent = buttonGameObject.AddComponent<MobilePlatformButton>();
            mobilePlatformButtonComponent.fullThemeXml = fullThemeXml;
            mobilePlatformButtonComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/button");
            mobilePlatformButtonComponent.xml = localThemeXml.SelectSingleNode("buttons/list");
            mobilePlatformButtonComponent.iconType = MobilePlatformButton.Icon.None;
            mobilePlatformButtonComponent.title = caption;
            // A null listTitle falls back to the caption.
            mobilePlatformButtonComponent.listTitle = listTitle != null ? listTitle : caption;
            mobilePlatformButtonComponent.highlighted = false;
            mobilePlatformButtonComponent.id = id;
            // Only buttons made here are wired to OnButtonClick, which is why that handler can
            // cast its target to MobilePlatformButton.
            mobilePlatformButtonComponent.OnClick += OnButtonClick;
            return mobilePlatformButtonComponent;
        }

        /// <summary>
        /// Builds a standalone themed button for subclasses and leaves it unparented, so the caller
        /// must place it, for example with AddToFixedContainer or AddToScrollableContainer. Its
        /// clicks go only to onClickCallback, never to OnItemSelected.
        /// </summary>
        protected ButtonBase MakeButton(string caption, float width, string id, ButtonStyle buttonStyle, Action<ButtonBase> onClickCallback)
        {
            GameObject buttonGameObject = new GameObject();
            // XmlNode.Clone makes a deep copy, so the width, caption and style edits below do not
            // alter the shared theme node used by other buttons.
            XmlNode buttonThemeXml = _localThemeXml.SelectSingleNode("buttons/shared").Clone();

            // Width and caption are written into the copied theme, so the button is built already
            // sized and labelled.
            buttonThemeXml.SetInnerText("rect_transform/width", width.ToString());
            buttonThemeXml.SetInnerText("text_field_base/text", caption);

            switch (buttonStyle)
            {
                // ScoredQuiz gives dark text and a dark outline of weight 2 on white, and every
                // state color is white, so the background does not change on hover, press or
                // disable.
                case ButtonStyle.ScoredQuiz:
                    buttonThemeXml.SetInnerText("text_field_base/color", "0x282828");
                    buttonThemeXml.SetInnerText("raw_image_rounded/stroke/color", "0x282828");
                    buttonThemeXml.SetInnerText("raw_image_rounded/fill/color", "0xFFFFFF");
                    buttonThemeXml.SetInnerText("raw_image_rounded/stroke/weight", "2");
                    buttonThemeXml.SetInnerText("states/default", "0xFFFFFF");
                    buttonThemeXml.SetInnerText("states/hovered", "0xFFFFFF");
                    buttonThemeXml.SetInnerText("states/pressed", "0xFFFFFF");
                    buttonThemeXml.SetInnerText("states/disabled", "0xFFFFFF");
                    break;
                default:
                    // use the shared button XML as-is
                    break;
            }

            var buttonComponent = buttonGameObject.MakeButton(buttonThemeXml, null);
            buttonComponent.id = id;
            // A null callback leaves the button without a click handler.
            if (onClickCallback != null)
            {
                buttonComponent.OnClick += onClickCallback;
            }
            return buttonComponent;
        }

        /// <summary>
        /// Reparents an existing object into the fixed area, keeping its local layout values.
        /// </summary>
        protected void AddToFixedContainer(GameObject gameObject)
        {
            gameObject.transform.SetParent(_fixedContainer.transform, false);
        }

        /// <summary>
        /// Appends a non-interactive multiline text block to the list, styled like the description
        /// but with padding of 20 on every side.
        /// </summary>
        protected void AddTextToScrollableContainer(string text)
        {
            GameObject gameObject = new GameObject();
            gameObject.transform.SetParent(_scrollableContainer.transform, false);
            TextFieldBase textFieldBaseComponent = gameObject.AddComponent<TextFieldBase>(_localThemeXml.SelectSingleNode("listing_screen/description/text_field_base"));
            textFieldBaseComponent.multiline = true;
            textFieldBaseComponent.padding = new RectOffset(20, 20, 20, 20);
            textFieldBaseComponent.text = text;
            textFieldBaseComponent.interactable = false;
        }

        protected void AddToScrollableContainer(GameObject gameObject)
        {
            gameObject.transform.SetParent(_scrollableContainer.transform, false);
        }

        /// <summary>
        /// Stores the clicked button's id and list title before raising OnItemSelected, so handlers
        /// read them through selectedItemId and selectedItemTitle; the values are stored even with
        /// no subscribers.
        /// </summary>
        private void OnButtonClick(ButtonBase target)
        {
            _selectedItemId = target.id;
            _selectedItemTitle = ((MobilePlatformButton)target).listTitle;
            if (OnItemSelected != null)
            {
                OnItemSelected(this);
            }
        }

        protected void HideMessage()
        {
            // Deactivates the whole overlay container, not only the text field, so the stretched
            // message area stops covering the list.
            _messageTextFieldBaseComponent.gameObject.transform.parent.gameObject.SetActive(false);
        }

        protected void ShowLoadingMessage()
        {
            // Like the no-content and unable-to-load strings, this text comes from the full theme.
            ShowMessage(fullThemeXml.GetString("mobile/strings/loading/display_text"));
        }

        protected void ShowNoContentMessage()
        {
            ShowMessage(fullThemeXml.GetString("mobile/strings/no_content/display_text"));
        }

        protected void ShowErrorMessage(ZalnonexLmsError error)
        {
            // A non-empty error message is shown after CleanUpReturnedMessage; a null or empty one
            // falls back to the theme's unable-to-load text.
            ShowMessage(error.message != null && error.message != "" ? error.message.CleanUpReturnedMessage() : fullThemeXml.GetString("mobile/strings/unable_to_load/display_text"));
        }

        private void ShowMessage(string message)
        {
            // Reactivates the container HideMessage switched off, so a later message can still
            // appear after the list was shown.
            _messageTextFieldBaseComponent.gameObject.transform.parent.gameObject.SetActive(true);
            _messageTextFieldBaseComponent.text = message;
        }

        protected void HandleError(ZalnonexLmsError error)
        {
            // Logs through Unity before notifying listeners; subclasses call ShowErrorMessage
            // first, so the error is on screen too.
            Debug.LogError(error.ToString());
            if (OnError != null)
            {
                OnError(error);
            }
        }

        protected bool HasContent(IList list)
        {
            // Null and empty both count as no content, which subclasses answer with the no-content
            // message.
            return list != null && list.Count > 0;
        }

        public bool interactable
        {
            protected get
            {
                return _interactable;
            }
            set
            {
                // Equal values are ignored, so SetInteractable runs only on a real change.
                if (_interactable != value)
                {
                    _interactable = value;
                    SetInteractable();
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can also disable their own controls; the base toggles
        /// blocksRaycasts and interactable together on the CanvasGroup.
        /// </summary>
        virtual protected void SetInteractable()
        {
            if (_interactable)
            {
                _canvasGroupComponent.blocksRaycasts = true;
                _canvasGroupComponent.interactable = true;
            }
            else
            {
                _canvasGroupComponent.blocksRaycasts = false;
                _canvasGroupComponent.interactable = false;
            }
        }

        protected string description
        {
            set
            {
                // Null becomes an empty string and other values are trimmed, e.g. "  Intro  "
                // becomes "Intro".
                if (value != null)
                {
                    _description = value.Trim();
                }
                else
                {
                    _description = "";
                }
                // Before Start only the field is stored, and Start applies it.
                if (_descriptionTextFieldBaseComponent != null)
                {
                    _descriptionTextFieldBaseComponent.text = _description;
                }
            }
        }

        public string selectedItemId
        {
            get
            {
                return _selectedItemId;
            }
        }

        public string selectedItemTitle
        {
            get
            {
                return _selectedItemTitle;
            }
        }

        /// <summary>
        /// Clears everything subclasses added to both containers while keeping the containers,
        /// title, description and message. Unity's Destroy takes effect at the end of the frame, so
        /// the children are still present until then.
        /// </summary>
        protected void DestroyAddedItems()
        {
            foreach (Transform transform in _fixedContainer.transform)
            {
                Destroy(transform.gameObject);
            }
            DestroyAddedItemsInScrollableContainer();
        }

        protected void DestroyAddedItemsInScrollableContainer()
        {
            foreach (Transform transform in _scrollableContainer.transform)
            {
                Destroy(transform.gameObject);
            }
        }

        /// <summary>
        /// Write-only and static, so setting it on one screen changes highlighting on all of them.
        /// </summary>
        protected static string searchTerm
        {
            set
            {
                _searchTerm = value;
            }
        }

        /// <summary>
        /// Wraps each match of the search term in [mark] and [/mark]; Regex.Escape makes the term
        /// literal, and a null term counts as empty. With the term "pump" and the default
        /// caseSensitive of false, "Pump Basics" becomes "[mark]Pump[/mark] Basics". Null or empty
        /// text is returned unchanged.
        /// </summary>
        protected static string HighlightSearchTerm(string text, bool caseSensitive = false)
        {
            if (text == null || text == "")
            {
                return text;
            }
            else
            {
                return text.ReplaceRegex("(" + Regex.Escape(_searchTerm ?? "") + ")", "[mark]$1[/mark]", caseSensitive, false);
            }
        }

        /* Whether or not the given content is of a supported type.
         */
        protected static bool IsSupportedContentType(string contentType)
        {
            // Only WebGL, eBook and External SCORM Package return true; Flash, O2Ed, Authorware,
            // N/A, any other string and null all return false.
            switch (contentType)
            {
                case ContentPlatform.WEBGL:
                    return true;
                case ContentPlatform.FLASH:
                    return false;
                case ContentPlatform.O2ED:
                    return false;
                case ContentPlatform.AUTHORWARE:
                    return false;
                case ContentPlatform.EBOOK:
                    return true;
                case ContentPlatform.SCORM:
                    return true;
                case ContentPlatform.NA:
                default:
                    return false;
            }
        }
    }
}
