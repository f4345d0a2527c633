/*
 * Builds a module's title page from its XML: a title text, a vertical list of numbered page
 * entries, and a background with gradient stripes and a theme image. The first entry uses a fixed
 * name from the theme, and the others take the titles of the page children of the root node's
 * parent. Every number is shifted by firstPageOffset for display, and clicking any entry except
 * the first raises OnNavigate with the unshifted number. firstPageOffset must be set before Start,
 * which checks it before ProcessXml runs the build through PreProcessRootNode. Once all items are
 * displayed, the page queues its entry sound effect and the narration.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.PagePresenters
{
    /// <summary>
    /// First section of a module.  Renders the module name/identifier, a list of
    /// sections as hyperlinks, and an optional background image.
    /// </summary>
    public class TitlePage : PagePresenterBase
    {
        //Constants
        private const float SPACING_Y = 4f;

        //References
        private event Action<NavigationTarget> _onNavigate;

        //Members
        private int? _firstPageOffset;

        //Properties
        public event Action<NavigationTarget> OnNavigate
        {
            add { _onNavigate += value; }
            remove { _onNavigate -= value; }
        }
        public int firstPageOffset
        {
            // Nullable's Value throws InvalidOperationException when the offset was never set;
            // VerifyDependencies checks for that first.
            private get { return _firstPageOffset.Value; }
            set { _firstPageOffset = value; }
        }

        //Methods
        private void VerifyDependencies()
        {
            Contract.Requires(_firstPageOffset.HasValue, "_firstPageOffset is not null");
        }
        protected override void Start()
        {
            base.Start();

            // Must run before ProcessXml, because building the entries reads firstPageOffset.
            VerifyDependencies();

            //the rest is common logic to all pages
            ProcessXml(xml);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _onNavigate = null;
        }
        protected override bool PreProcessRootNode(XmlNode node)
        {
            //get the remaining pages
            XmlNodeList pageNodes = node.ParentNode.SelectNodes("page");

            //create the container GameObjects
            GameObject titlesContainer = MakePageTitlesContainer();

            // Both containers are handed to AddText, the module title first and then the entry
            // list.
            GameObject titleContainer2 = MakeSoaTitleObject();

            //The text objects and wrapper (render) elements
            AddText(titleContainer2);
            AddText(titlesContainer);

            //The TOC part, this does hierarchy and group and link the system together
            GameObject titleObject = MakeTitlePageTitleObject(1, localThemeXml.GetString("title_page/strings/first_page_name"));
            // The first entry gets number 1 and no click handler, because it stands for this page.
            titleObject.transform.SetParent(titlesContainer.transform, false);

            titleObject.AddComponent<ControllableGroup>();


            for (int i = 0; i < pageNodes.Count; ++i)
            {
                // Page node i gets number i + 2. Example: an offset of 3 and three page nodes give
                // displayed numbers 4, 5, 6 and 7; clicking 6 (node i = 1) navigates to 6 - 3 = 3.
                GameObject titleObject2 = MakeTitlePageTitleObject(i + 2, pageNodes[i].GetString("title").CleanUp());
                titleObject2.transform.SetParent(titlesContainer.transform, false);

                // Every entry, the first included, gets its own ControllableGroup.
                titleObject2.AddComponent<ControllableGroup>();
            }

            //Last but not least the background image
            AddMedia(MakeBackgroundImageObject());

            return true;
        }
        protected override bool PreProcessNode(XmlNode child)
        {
            // No child node is filtered here; every child returns true.
            return true;
        }
        protected override void AllItemsDisplayed()
        {
            // The entry sound effect is queued ahead of the current narrator's voice for this
            // page.
            Sound.EnqueueSoundEffect(this, Sound.SoundEffectType.EnterSoa, fullThemeXml);
            Sound.EnqueueSound(this, xml.GetVoice(Main.Instance.currentNarrator));

            base.AllItemsDisplayed();
        }
         
        private GameObject MakePageTitlesContainer()
        {
            GameObject gameObject = new GameObject("PageTitlesContainer");
            // Entries are not stretched, so each keeps its preferred size, with SPACING_Y (4)
            // between them.
            VerticalLayoutGroup verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroupComponent.childForceExpandWidth = false;
            verticalLayoutGroupComponent.childForceExpandHeight = false;
            verticalLayoutGroupComponent.spacing = SPACING_Y;


            return gameObject;
        }
        private GameObject MakeSoaTitleObject()
        {
            GameObject gameObject = new GameObject();

            //the TextFieldBase
            TextFieldBase textFieldBaseComponent = gameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("title_page/soa_title/text_field_base"));

            // The title text comes from the page XML's title, not from the theme.
            textFieldBaseComponent.text = xml.GetString("title").CleanUp();

            // Registered as a content title for the screen reader, using the same text that is
            // shown.
            gameObject.AddAccessible(IAccessible.ObjectType.ContentTitle, xml, null, textFieldBaseComponent.text, null);

            return gameObject;
        }
        private GameObject MakeTitlePageTitleObject(int pageNumber, string pageTitle)
        {
            GameObject gameObject = new GameObject();

            TitlePageTitle titlePageTitleComponent = gameObject.AddComponent<TitlePageTitle>();
            titlePageTitleComponent.fullThemeXml = fullThemeXml;
            titlePageTitleComponent.localThemeXml = localThemeXml;
            // Stores the displayed number; the click handler subtracts the same offset to get back
            // the navigation number.
            titlePageTitleComponent.pageNumber = pageNumber + firstPageOffset;
            titlePageTitleComponent.pageTitle = pageTitle;

            if (pageNumber > 1)
            {
                titlePageTitleComponent.OnClick +=
                    delegate (TitlePageTitle target)
                    {
                        // The event is checked when the click happens, so subscribers added after
                        // the entries are built are still reached.
                        if (_onNavigate != null)
                                _onNavigate(new NavigationTarget(target.pageNumber - firstPageOffset));
                    };
            }

            return gameObject;
        }
        private GameObject MakeBackgroundImageObject()
        {
            GameObject wrapper = new GameObject("Background Container");
            // Children of this wrapper are aligned middle-right: the gradient, the title band and
            // the loaded media.
            OverlapLayoutGroup overlapLayoutGroup = wrapper.AddComponent<OverlapLayoutGroup>();
            overlapLayoutGroup.childAlignment = TextAnchor.MiddleRight;

            GameObject gameObject = new GameObject("Background Gradient");
            gameObject.transform.SetParent(wrapper.transform, false);
            RawImage backgroundRawImageComponent = gameObject.AddComponent<RawImage>(localThemeXml.SelectSingleNode("title_page/background/raw_image"));


            // Created a title background for the word "Title" as the first module page
            // The height of the background is relative to the "TitleText" height and doesnt contain padding
            GameObject backgroundTextLayout = new GameObject("Title Background");
            backgroundTextLayout.transform.SetParent(wrapper.transform, false);


            // Set RectTransform Component
            RectTransform rawImageRectTransformComponent = backgroundTextLayout.AddComponent<RectTransform>();
            // Stretches across the wrapper at its vertical middle with zero size. The two
            // FollowFitters below then set its position and height.
            rawImageRectTransformComponent.anchorMin = new Vector2(0f, 0.5f);
            rawImageRectTransformComponent.anchorMax = new Vector2(1f, 0.5f);
            rawImageRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            rawImageRectTransformComponent.sizeDelta = new Vector2(0, 0);


            // Creates a color for the rawImage component
            RawImage rawImage = backgroundTextLayout.AddComponent<RawImage>();

            rawImage.color = Color.white;

            
            //Defines the upper line height
            FollowFitter upperStripeSizeFitter = backgroundTextLayout.AddComponent<FollowFitter>();
            // Follows only the Y position of the text panel.
            upperStripeSizeFitter.target = layoutPanelTextComponent.GetComponent<RectTransform>();
            upperStripeSizeFitter.followPositionX = false;
            upperStripeSizeFitter.followPositionY = true;
            upperStripeSizeFitter.followSizeX = false;
            upperStripeSizeFitter.followSizeY = false;
            upperStripeSizeFitter.maxSizeLimiter = null;

            //Defines the lower line height
            FollowFitter lowerStripeSizeFitter = backgroundTextLayout.AddComponent<FollowFitter>();
            // Follows only the height of the text panel's container, capped by the panel's own
            // rect.
            lowerStripeSizeFitter.target = layoutPanelTextComponent.container.GetComponent<RectTransform>();
            lowerStripeSizeFitter.followPositionX = false;
            lowerStripeSizeFitter.followPositionY = false;
            lowerStripeSizeFitter.followSizeX = false;
            lowerStripeSizeFitter.followSizeY = true;
            lowerStripeSizeFitter.maxSizeLimiter = layoutPanelTextComponent.GetComponent<RectTransform>();

            // Paired lists of five colours and five integers, passed to MakeVerticalGradient for
            // both stripes.
            List<Color> colors = new List<Color>();
            List<int> alphas = new List<int>();


            colors.Add("0xFFFFFF".ToColor());
            alphas.Add(0);
            colors.Add("0xE4E4E4".ToColor());
            alphas.Add(219);
            colors.Add("0x7F7F3F".ToColor());
            alphas.Add(220);
            colors.Add("0x7F7F7F3F".ToColor());
            alphas.Add(221);
            colors.Add("0x7F7F7F00".ToColor());
            alphas.Add(255);


            GameObject upperStripe = new GameObject("Upper Stripe");
            upperStripe.transform.SetParent(backgroundTextLayout.transform, false);
            RectTransform upperStripeRectTransformComponent = upperStripe.AddComponent<RectTransform>();

            upperStripeRectTransformComponent.anchorMin = new Vector2(0f, 1f);
            upperStripeRectTransformComponent.anchorMax = new Vector2(1f, 1f);
            upperStripeRectTransformComponent.pivot = new Vector2(0.5f, 1);
            upperStripeRectTransformComponent.sizeDelta = new Vector2(0, 40);
            // A top pivot on the top anchor, moved up by its own height of 40, puts the stripe
            // directly above the band.
            upperStripeRectTransformComponent.anchoredPosition = new Vector2(0, 40);

            //Generates the upper "line", on the border between rawImageComponent and backgroundTextLayout
            upperStripe.AddComponent<RawImage>().MakeVerticalGradient(colors, alphas);

            // Reversed in place after the upper stripe is built, which gives the lower stripe the
            // mirrored gradient.
            colors.Reverse();
            alphas.Reverse();


            //Setup the lower line
            GameObject lowerStripe = new GameObject("Lower Stripe");
            lowerStripe.transform.SetParent(backgroundTextLayout.transform, false);

            RectTransform lowerStripeRectTransformComponent = lowerStripe.AddComponent<RectTransform>();

            lowerStripeRectTransformComponent.anchorMin = new Vector2(0f, 0f);
            lowerStripeRectTransformComponent.anchorMax = new Vector2(1f, 0f);
            lowerStripeRectTransformComponent.pivot = new Vector2(0.5f, 0);
            lowerStripeRectTransformComponent.sizeDelta = new Vector2(0, 40);
            // A bottom pivot on the bottom anchor, moved down 40, puts the stripe directly below
            // the band.
            lowerStripeRectTransformComponent.anchoredPosition = new Vector2(0, -40);

            //Generates the lower "line", on the border between rawImageComponent and backgroundTextLayout
            lowerStripe.AddComponent<RawImage>().MakeVerticalGradient(colors, alphas);


            //Setup the loaded background

            GameObject loadedMediaObject = new GameObject();
            LoadedMedia loadedMedia = loadedMediaObject.AddComponent<LoadedMedia>();
            pageContentObjectDisplayer.Add(loadedMedia);

            loadedMedia.fullThemeXml = fullThemeXml;
            loadedMedia.localThemeXml = localThemeXml.SelectSingleNode("graphic");

            // The media description comes from the theme, not the page XML. Both the graphics path
            // and the XML path point at the theme graphics folder.
            loadedMedia.xml = localThemeXml.SelectSingleNode("title_page/background/media");

            //relative to the xml path
            loadedMedia.graphicsPath = themeGraphicsPath;
            loadedMedia.xmlsPath = themeGraphicsPath;
            // Visible from the start with no transition; Display is called once the media reports
            // ready.
            loadedMedia.startVisible = true;
            loadedMedia.useTransition = false;

            loadedMedia.OnReadyToDisplay += OnMediaReadyToDisplay;
            loadedMediaObject.transform.SetParent(wrapper.transform, false);

            // Keeps keyboard navigation away from the background media.
            var focusPanelControlIgnorer = loadedMediaObject.AddComponent<KeyboardNavigationIgnorer>();



            return wrapper;
        }
        private void OnMediaReadyToDisplay(PageContentObject target)
        {
            // Unsubscribes before calling Display, so the handler acts once for each media object.
            target.OnReadyToDisplay -= OnMediaReadyToDisplay;

            target.Display();
        }

        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            var instructions = new List<InteractionInstruction>();

            //INITIAL_INSTRUCTION_TEXT is the 'main instruction'
            instructions.AddRange(base.GetInteractionInstructions(mainInstructionText));

            // Falls back to the default instructions only when the base returns none.
            if (instructions.Count == 0)
            {
                instructions.AddRange(GetDefaultInstructions(mainInstructionText));
            }

            return instructions;
        }
    }
}
