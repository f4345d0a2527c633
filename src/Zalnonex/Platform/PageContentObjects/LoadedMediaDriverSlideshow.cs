/*
 * Shows a set of loaded media items one at a time inside a slideshow frame, with a title bar, back
 * and forward buttons and an optional timed auto-advance. Start builds the masked images container
 * before the base class runs. ProcessLoadedXml then loads the media and builds the title bar,
 * header and buttons from the item XML and theme. Complete shows image 1 with no animation.
 * SwitchDisplay, overriding the base, picks an animation, stops or starts videos and schedules the
 * timed follow-up calls in InvokeFunctions. MoveToNextImage and MoveToPreviousImage set the two
 * force flags, so IsRightToLeft reports a fixed direction during the base move.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
    public class LoadedMediaDriverSlideshow : LoadedMediaDriverMultiImageSelectable, IInstructionRequester
    {
        /// <summary>
        /// Inset in pixels between the framed container's edge and the media, used only outside the
        /// fullscreen layout.
        /// </summary>
        private const int IMAGE_PADDING = 10;
        private const int OUTLINE_THICKNESS = 5;
        /// <summary>
        /// Seconds AutoPlayCoroutine waits before each automatic advance.
        /// </summary>
        private const int AUTO_CHANGE_TIME = 5;
        /// <summary>
        /// Despite its name, this is added to the width of the back and forward button containers
        /// in the fullscreen layout.
        /// </summary>
        private const int FULLSCREEN_PADDING_Y = 10;
        /// <summary>
        /// Horizontal inset applied to both sides of the title container in the fullscreen layout.
        /// </summary>
        private const int FULLSCREEN_HEADER_PADDING_X = 20;

        private GameObject _buttonsContainer;
        private GameObject _titleContainer;
        private GameObject _buttonRight;
        private CanvasGroup _buttonsContainerCanvasGroupComponent;
        private LoadedMediaDriverSlideshowHeader _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent;

        /// <summary>
        /// These are set only for the length of a MoveToNextImage or MoveToPreviousImage call.
        /// IsRightToLeft checks them before any numeric comparison, so an explicit move keeps its
        /// direction even when it wraps between the last image and the first. At most one of them
        /// is true at a time.
        /// </summary>
        private bool _forceRightToLeft = false;
        private bool _forceLeftToRight = false;

        protected override void Start()
        {
            // The images container stretches over the whole of container with zero size delta, and
            // the overlap layout stacks its children centred on each other so one item can animate
            // over another.
            imagesContainer = new GameObject("Images Container");
            RectTransform imagesContainerRectTransform = imagesContainer.AddComponent<RectTransform>();
            imagesContainerRectTransform.anchorMin = new Vector2(0f, 0f);
            imagesContainerRectTransform.anchorMax = new Vector2(1f, 1f);
            imagesContainerRectTransform.pivot = new Vector2(0.5f, 0.5f);
            imagesContainerRectTransform.sizeDelta = new Vector2(0f, 0f);
            imagesContainer.transform.SetParent(container.transform, false);
            OverlapLayoutGroup imageContainerLayoutGroupOverlap = imagesContainer.AddComponent<OverlapLayoutGroup>();
            imageContainerLayoutGroupOverlap.childAlignment = TextAnchor.MiddleCenter;

            // Fullscreen, non-floated slideshows get no padding and no visible frame. The Mask
            // hides its own graphic, so the RawImage only supplies the mask shape, and RectMask2D
            // clips the moving media to the container.
            if (isFullscreenLayout && isFloated == false)
            {
                imageContainerLayoutGroupOverlap.padding = new RectOffset(0, 0, 0, 0);
                imagesContainer.AddComponent<RawImage>();
                imagesContainer.AddComponent<Mask>().showMaskGraphic = false;
                imagesContainer.AddComponent<RectMask2D>();
            }
            else
            {
                // In the framed layout, media sit 10 pixels inside a rounded background so the
                // border stays visible around them.
                imageContainerLayoutGroupOverlap.padding = new RectOffset(IMAGE_PADDING, IMAGE_PADDING, IMAGE_PADDING, IMAGE_PADDING);
                RawImageRounded imagesContainerRawImageRoundedComponent = imagesContainer.AddComponent<RawImageRounded>();

                // logic for when to hide border
                if (xml.GetString("@show_border") != "false")
                {
                    // Any value of @show_border other than the string false draws the fixed-colour
                    // inner stroke of OUTLINE_THICKNESS pixels, and that includes a missing
                    // attribute.
                    imagesContainerRawImageRoundedComponent.strokeColor = StringExtensions.ToColor("0xE6E6E6");
                    imagesContainerRawImageRoundedComponent.strokeWeight = OUTLINE_THICKNESS;
                    imagesContainerRawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Inner;
                }
                
                // Here the Mask keeps its graphic visible, so the rounded background is drawn and
                // also clips the children to its shape.
                imagesContainer.AddComponent<Mask>();
                imagesContainer.AddComponent<RectMask2D>();
            }

            // The container is created first so that imagesContainer already exists when
            // base.Start runs.
            base.Start();
        }

        /// <summary>
        /// Keeps the images area clear of the title bar whenever this object's rect changes size.
        /// It does nothing until ProcessLoadedXml has built the title container.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (_titleContainer != null)
            {
                RectTransform titleContainerRectTransform = _titleContainer.GetComponent<RectTransform>();
                RectTransform imagesContainerRectTransform = imagesContainer.GetComponent<RectTransform>();

                if (isFullscreenLayout && isFloated == false)
                {
                    // move title bar up to the top
                    Vector2 currentPosition = titleContainerRectTransform.anchoredPosition;
                    currentPosition.y = 0f;
                    // In fullscreen the title is anchored at the vertical middle. Adding half the
                    // window height and subtracting the content rectangle's top offset lifts it to
                    // the top of the window content: a window 800 high with a top offset of 40
                    // gives y = 400 - 40 = 360.
                    currentPosition.y += base.gameObject.transform.GetWindowSize(true).y * 0.5f;
                    currentPosition.y -= base.gameObject.transform.GetWindowContentRectangleOffset().top;
                    titleContainerRectTransform.anchoredPosition = currentPosition;

                    // The fullscreen title floats over the media, so the images fill the whole
                    // container.
                    imagesContainerRectTransform.offsetMax = new Vector2(0f, 0f);
                }
                else
                {
                    // In the framed layout, the top edge of the images container is pulled down by
                    // the title's height. For example, a 40 pixel title makes the media area start
                    // 40 pixels below the top.
                    imagesContainerRectTransform.offsetMax = new Vector2(0f, -titleContainerRectTransform.rect.height);
                }
            }
        }

        protected override void ProcessLoadedXml()
        {
            LoadMedia(loadedXml);

            // load auto start
            if (xml.GetBool("@auto_start", false))
            {
                _unvisitedImageNumbers.Clear();
            }

            // load title container
            _titleContainer = new GameObject("Title Container");
            RectTransform titleContainerRectTransform = _titleContainer.AddComponent<RectTransform>();
            // Zero size delta with the anchors below makes the title span the anchored width; its
            // height comes from the ContentSizeFitter.
            titleContainerRectTransform.sizeDelta = new Vector2(0f, 0f);

            // position title bar
            if (isFullscreenLayout && isFloated == false)
            {
                titleContainerRectTransform.anchorMin = new Vector2(0f, 0.5f);
                titleContainerRectTransform.anchorMax = new Vector2(1f, 0.5f);
                // The title stretches across the middle line, inset 20 pixels on each side, and
                // OnRectTransformDimensionsChange later moves it to the top.
                titleContainerRectTransform.offsetMin = new Vector2(FULLSCREEN_HEADER_PADDING_X, titleContainerRectTransform.offsetMin.y);
                titleContainerRectTransform.offsetMax = new Vector2(-FULLSCREEN_HEADER_PADDING_X, titleContainerRectTransform.offsetMax.y);
            }
            else
            {
                // In the framed layout the title is pinned across the top edge of the container
                // with no inset.
                titleContainerRectTransform.anchorMin = new Vector2(0f, 1f);
                titleContainerRectTransform.anchorMax = new Vector2(1f, 1f);
                titleContainerRectTransform.offsetMin = new Vector2(0f, 0f);
                titleContainerRectTransform.offsetMax = new Vector2(0f, 0f);
            }
            // A top pivot makes the fitted height grow downward from the anchored edge.
            titleContainerRectTransform.pivot = new Vector2(0.5f, 1f);

            _titleContainer.AddComponent<HorizontalLayoutGroup>();
            ContentSizeFitter titleBarContentSizeFitter = _titleContainer.AddComponent<ContentSizeFitter>();
            // The title container's height follows the header's preferred height, which
            // OnRectTransformDimensionsChange reads back to offset the images.
            titleBarContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _titleContainer.transform.SetParent(container.transform, false);

            // load header
            GameObject headerGameObject = new GameObject();
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent = headerGameObject.AddComponent<LoadedMediaDriverSlideshowHeader>();
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent.fullThemeXml = fullThemeXml;
            // The header's theme is the header node of this slideshow's local theme.
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent.localThemeXml = localThemeXml.SelectSingleNode("header");
            // This is placeholder text until SetTitleBar writes the title of the image being
            // shown.
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent.title = "title";
            headerGameObject.transform.SetParent(_titleContainer.transform, false);

            _buttonsContainer = new GameObject("Buttons Container");
            _buttonsContainer.transform.SetParent(container.transform, false);
            RectTransform buttonsContainerRectTransform = _buttonsContainer.AddComponent<RectTransform>();
            buttonsContainerRectTransform.anchorMin = new Vector2(0f, 0.5f);
            buttonsContainerRectTransform.anchorMax = new Vector2(1f, 0.5f);
            // A zero-height strip across the vertical middle; the button containers position
            // themselves inside it from their theme rect transforms.
            buttonsContainerRectTransform.pivot = new Vector2(1f, 1f);
            buttonsContainerRectTransform.sizeDelta = new Vector2(0f, 0f);
            // The CanvasGroup lets DisableButtons and EnableButtons switch both buttons off and on
            // together during transitions.
            _buttonsContainerCanvasGroupComponent = _buttonsContainer.AddComponent<CanvasGroup>();
            _buttonsContainer.AddComponent<ControllableGroup>();

            // load back button container
            GameObject backButtonContainer = new GameObject("Left Button Container");
            backButtonContainer.transform.SetParent(_buttonsContainer.transform, false);
            RectTransform backContainerRectTransform = backButtonContainer.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("button_areas/back/rect_transform"));
            // The fullscreen layout widens each button area by FULLSCREEN_PADDING_Y pixels; other
            // layouts add nothing.
            backContainerRectTransform.sizeDelta += new Vector2((isFullscreenLayout && isFloated == false) ? FULLSCREEN_PADDING_Y : 0, 0f);
            backButtonContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("button_areas/back/raw_image_rounded"));

            // load foward button container
            GameObject forwardButtonContainer = new GameObject("Right Button Container");
            forwardButtonContainer.transform.SetParent(_buttonsContainer.transform, false);
            RectTransform forwardContainerRectTransform = forwardButtonContainer.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("button_areas/forward/rect_transform"));
            forwardContainerRectTransform.sizeDelta += new Vector2((isFullscreenLayout && isFloated == false) ? FULLSCREEN_PADDING_Y : 0, 0f);
            forwardButtonContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("button_areas/forward/raw_image_rounded"));

            // load left button
            GameObject leftButtonGameObject = new GameObject();
            leftButtonGameObject.transform.SetParent(backButtonContainer.transform, false);
            // Each button is built from its theme node, and clicks go to the matching move method,
            // which fixes the slide direction.
            ButtonInterface leftButtonInterface = leftButtonGameObject.MakeButton(localThemeXml.SelectSingleNode("back"), OnButtonInitialized);
            leftButtonInterface.OnClick += OnClickLeft;
            leftButtonGameObject.AddAccessible(IAccessible.ObjectType.SlideshowBackButton, localThemeXml.SelectSingleNode("back"));

            // load right button
            _buttonRight = new GameObject();
            _buttonRight.transform.SetParent(forwardButtonContainer.transform, false);
            ButtonInterface rightButtonInterface = _buttonRight.MakeButton(localThemeXml.SelectSingleNode("forward"), OnButtonInitialized);
            rightButtonInterface.OnClick += OnClickRight;
            _buttonRight.AddAccessible(IAccessible.ObjectType.SlideshowForwardButton, localThemeXml.SelectSingleNode("forward"));

            // load show controls
            if (xml.GetBool("@show_controls", true) == false)
            {
                // With @show_controls false only the two button areas are hidden; the buttons
                // container and its CanvasGroup stay in place.
                backButtonContainer.SetActive(false);
                forwardButtonContainer.SetActive(false);
            }

            // load show title
            if (!(xml.GetBool("@show_controls", true) == false && xml.GetBool("@show_title", false) == true) &&
                !(xml.GetBool("@show_controls", true) == true && xml.GetBool("@show_title", true) == true))
            {
                // The title stays visible in two cases: controls are hidden and @show_title is
                // explicitly true, or controls are shown and @show_title is true or missing. So
                // the default for a missing @show_title differs: show_controls=false with no
                // show_title hides the title, while neither attribute keeps it.
                _titleContainer.SetActive(false);
            }

            // auto start
            if (!PlatformSettings.screenshotMode && xml.GetBool("@auto_start", false) == true)
            {
                // Autoplay never starts in screenshot mode. Otherwise @auto_start, which defaults
                // to false, starts the timed loop.
                StartCoroutine(AutoPlayCoroutine());
            }
        }

        /// <summary>
        /// Each pass waits AUTO_CHANGE_TIME seconds, advances and starts a fresh copy of itself, so
        /// the chain ends only when the condition fails or the coroutine is stopped. Loopable
        /// slideshows, the default, keep advancing. A non-loopable one stops once
        /// currentImageNumber reaches the child count of the images container: with 4 children it
        /// goes 1, 2, 3, 4 and then stops.
        /// </summary>
        private IEnumerator AutoPlayCoroutine()
        {
            yield return new WaitForSeconds(AUTO_CHANGE_TIME);
            if (xml.GetBool("@loopable", true) == true || (!xml.GetBool("@loopable", true) && currentImageNumber < imagesContainer.transform.childCount))
            {
                MoveToNextImage();
                StartCoroutine(AutoPlayCoroutine());
            }
        }

        private void OnButtonInitialized(ButtonBase target)
        {
            // The handler removes itself after its first call, so it runs at most once per button.
            target.OnInitialized -= OnButtonInitialized;
        }

        /// <summary>
        /// Builds the texture at the given default size, resets to image 1, shows it with no
        /// animation and then signals that it is ready to display.
        /// </summary>
        protected override void Complete(Vector2 defaultTextureSize)
        {
            texture = CreateTextureFromXml(defaultTextureSize.x, defaultTextureSize.y, false);
            _currentImageNumber = 1;
            CheckIfComplete();
            // Passing the same number twice hides every other item. InvokeFunctions then skips the
            // screen reader announcement because nothing changed.
            SwitchDisplayNoTransition(currentImageNumber, currentImageNumber);
            DispatchReadyToDisplay();
        }

        private void OnClickLeft(ButtonBase target)
        {
            MoveToPreviousImage();
        }

        private void OnClickRight(ButtonBase target)
        {
            MoveToNextImage();
        }

        protected override void SwitchDisplay(int currentImageNumber, int newImageNumber)
        {
            if (xml.GetString("@slideshow_animation_type") == "corner_zoom")
            {
                SwitchDisplayCornerZoom(currentImageNumber, newImageNumber);
            }
            else if (xml.GetString("@slideshow_animation_type") == "crossfade")
            {
                SwitchDisplayCrossfade(currentImageNumber, newImageNumber);
            }
            else if (xml.GetString("@slideshow_animation_type") == "none")
            {
                SwitchDisplayNoTransition(currentImageNumber, newImageNumber);
            }
            else if (xml.GetString("@slideshow_animation_type") == "slide")
            {
                SwitchDisplaySlide(currentImageNumber, newImageNumber);
            }
            else
            {
                SwitchDisplaySlide(currentImageNumber, newImageNumber);
            }

            // Only media carrying a LoadedMediaDriverVideo component are stopped; images are
            // unaffected.
            if (GetLoadedMedia(currentImageNumber).GetComponent<LoadedMediaDriverVideo>() != null)
            {
                GetLoadedMedia(currentImageNumber).GetComponent<LoadedMediaDriverVideo>().Stop();
            }

            // The incoming item's own @auto_start defaults to true, so videos play on arrival
            // unless they set it to false or screenshot mode is on.
            if (!PlatformSettings.screenshotMode && GetLoadedMedia(newImageNumber).xml.GetBool("@auto_start", true))
            {
                if (GetLoadedMedia(newImageNumber).GetComponent<LoadedMediaDriverVideo>() != null)
                {
                    GetLoadedMedia(newImageNumber).GetComponent<LoadedMediaDriverVideo>().Play();
                }
            }
        }

        /// <summary>
        /// Animates over 0.25 seconds using the images container's size. The outgoing item zooms
        /// out and the incoming one zooms in, both in the direction from IsRightToLeft. Both stay
        /// visible while every other item is hidden, and the title bar updates at once.
        /// </summary>
        private void SwitchDisplayCornerZoom(int currentImageNumber, int newImageNumber)
        {
            float width = ((RectTransform)imagesContainer.transform).rect.width;
            float height = ((RectTransform)imagesContainer.transform).rect.height;

            bool isRightToLeft = IsRightToLeft(currentImageNumber, newImageNumber);

            // Image numbers are 1-based while _loadedMedia is 0-based, hence the minus one.
            _loadedMedia[currentImageNumber - 1].CornerZoom(0.25f, width, height, isRightToLeft, false);

            for (int i = 0; i < _loadedMedia.Count; ++i)
            {
                if (i == newImageNumber - 1)
                {
                    _loadedMedia[i].visible = true;
                    _loadedMedia[i].CornerZoom(0.25f, width, height, isRightToLeft, true);
                    SetTitleBar(newImageNumber);
                }
                else if (i == currentImageNumber - 1)
                {
                    _loadedMedia[i].visible = true;
                }
                else
                {
                    _loadedMedia[i].visible = false;
                }
            }

            InvokeFunctions(currentImageNumber, newImageNumber, 0.25f);
        }

        private void SwitchDisplayCrossfade(int currentImageNumber, int newImageNumber)
        {
            // Unlike slide and zoom, the incoming item is moved last among its siblings so it
            // draws above the others while fading in. Every other item fades out, including ones
            // already hidden.
            for (int i = 0; i < _loadedMedia.Count; ++i)
            {
                if (i == newImageNumber - 1)
                {
                    _loadedMedia[i].transform.SetAsLastSibling();
                    _loadedMedia[i].FadeIn(0.25f);
                    SetTitleBar(newImageNumber);
                }
                else
                {
                    _loadedMedia[i].FadeOut(0.25f);
                }
            }

            InvokeFunctions(currentImageNumber, newImageNumber, 0.25f);
        }

        /// <summary>
        /// Used for the none animation and for the first display in Complete. The new item goes to
        /// the top of the draw order and is shown at once, and InvokeFunctions gets a zero
        /// transition time.
        /// </summary>
        private void SwitchDisplayNoTransition(int currentImageNumber, int newImageNumber)
        {
            for (int i = 0; i < _loadedMedia.Count; ++i)
            {
                if (i == newImageNumber - 1)
                {
                    _loadedMedia[i].transform.SetAsLastSibling();
                    _loadedMedia[i].visible = true;
                    SetTitleBar(newImageNumber);
                }
                else
                {
                    _loadedMedia[i].visible = false;
                }
            }

            InvokeFunctions(currentImageNumber, newImageNumber, 0);
        }

        /// <summary>
        /// Same shape as SwitchDisplayCornerZoom but with a slide: the outgoing item slides out and
        /// the incoming one slides in, using the container's width and height, over 0.25 seconds.
        /// </summary>
        private void SwitchDisplaySlide(int currentImageNumber, int newImageNumber)
        {
            float width = ((RectTransform)imagesContainer.transform).rect.width;
            float height = ((RectTransform)imagesContainer.transform).rect.height;

            bool isRightToLeft = IsRightToLeft(currentImageNumber, newImageNumber);

            _loadedMedia[currentImageNumber - 1].Slide(0.25f, width, height, isRightToLeft, false);

            for (int i = 0; i < _loadedMedia.Count; ++i)
            {
                if (i == newImageNumber - 1)
                {
                    _loadedMedia[i].visible = true;
                    _loadedMedia[i].Slide(0.25f, width, height, isRightToLeft, true);
                    SetTitleBar(newImageNumber);
                }
                else if (i == currentImageNumber - 1)
                {
                    _loadedMedia[i].visible = true;
                }
                else
                {
                    _loadedMedia[i].visible = false;
                }
            }

            InvokeFunctions(currentImageNumber, newImageNumber, 0.25f);
        }

        /// <summary>
        /// The forced flags win. Otherwise a jump from 1 to the last image counts as backward and a
        /// jump from the last image to 1 as forward, so a jump across the ends animates as a single
        /// step. Other jumps compare the numbers: with 5 items, 1 to 5 gives false, 5 to 1 true, 2
        /// to 4 true and 4 to 2 false.
        /// </summary>
        private bool IsRightToLeft(int currentImageNumber, int newImageNumber)
        {
            bool isRightToLeft;

            if (_forceRightToLeft)
            {
                isRightToLeft = true;
            }
            else if (_forceLeftToRight)
            {
                isRightToLeft = false;
            }
            else
            {
                if ((currentImageNumber == 1) && newImageNumber == _loadedMedia.Count)
                {
                    isRightToLeft = false;
                }
                else if ((currentImageNumber == _loadedMedia.Count) && newImageNumber == 1)
                {
                    isRightToLeft = true;
                }
                else
                {
                    isRightToLeft = (newImageNumber > currentImageNumber);
                }
            }

            return isRightToLeft;
        }

        /// <summary>
        /// Pads the time by 0.001 s and reschedules the button lock, unlock and announcement,
        /// cancelling pending calls first so a transition started mid-animation restarts the
        /// timings instead of stacking them. Invoke and CancelInvoke find methods by name, so
        /// renaming DisableButtons, EnableButtons or ScreenReaderAnnounceCurrentMedia breaks them
        /// without a compile error. With 0.25 s the buttons lock after 0.001 s, unlock at 0.251 s,
        /// and the announcement fires at 0.252 s.
        /// </summary>
        private void InvokeFunctions(int currentImageNumber, int newImageNumber, float transitionTime)
        {
            transitionTime += 0.001f;

            CancelInvoke("DisableButtons");
            Invoke("DisableButtons", 0.001f);

            CancelInvoke("EnableButtons");
            Invoke("EnableButtons", transitionTime);

            // Instructions are requested with the same padded time as the button unlock.
            RequestInteractionInstructions(currentImageNumber, newImageNumber, transitionTime);

            CancelInvoke("ScreenReaderAnnounceCurrentMedia");
            // The announcement is cancelled every time but rescheduled only when the image
            // actually changed.
            if (currentImageNumber != newImageNumber)
            {
                Invoke("ScreenReaderAnnounceCurrentMedia", transitionTime + 0.001f);
            }
        }

        /// <summary>
        /// Turning off raycasts and interaction on the CanvasGroup disables both buttons at once
        /// without deactivating their objects.
        /// </summary>
        private void DisableButtons()
        {
            _buttonsContainerCanvasGroupComponent.blocksRaycasts = false;
            _buttonsContainerCanvasGroupComponent.interactable = false;
        }

        private void EnableButtons()
        {
            _buttonsContainerCanvasGroupComponent.blocksRaycasts = true;
            _buttonsContainerCanvasGroupComponent.interactable = true;
        }

        private void SetTitleBar(int newImageNumber)
        {
            // The total is the number of tabs/tab nodes in the loaded XML, not the count of loaded
            // media items.
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent.totalNumberOfImages = loadedXml.SelectNodes("tabs/tab").Count;
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent.currentImageNumber = newImageNumber;
            // XPath positions start at 1, matching the 1-based image numbers, so image 3 reads
            // tabs/tab[3]/title.
            _slideshowHeaderLoadedMediaDriverSlideshowHeaderComponent.title = loadedXml.GetString("tabs/tab[" + newImageNumber.ToString() + "]/title").CleanUp();
        }

        /// <summary>
        /// Forces a right-to-left transition for the base move, then clears both flags so later
        /// calls fall back to the numeric rule in IsRightToLeft.
        /// </summary>
        public override void MoveToNextImage()
        {
            _forceRightToLeft = true;
            _forceLeftToRight = false;
            base.MoveToNextImage();
            _forceRightToLeft = false;
            _forceLeftToRight = false;
        }

        /// <summary>
        /// Mirror of MoveToNextImage: forces left-to-right for the base move only.
        /// </summary>
        public override void MoveToPreviousImage()
        {
            _forceRightToLeft = false;
            _forceLeftToRight = true;
            base.MoveToPreviousImage();
            _forceRightToLeft = false;
            _forceLeftToRight = false;
        }

        // IInstructionRequester interface

        public override bool requiresInteractionIcon
        {
            get
            {
                // An interaction icon is wanted exactly when the navigation controls are shown,
                // which defaults to true.
                return xml.GetBool("@show_controls", true);
            }
        }

        /// <summary>
        /// Builds at most one arrow instruction pointing at the forward button, then appends the
        /// current image's own instructions.
        /// </summary>
        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

            // The item's @interaction_instructions overrides the theme's default text. If the
            // result is empty after cleaning and trimming, no arrow is made.
            string interactionInstructionsFromLocalXml = xml.GetString("@interaction_instructions", localThemeXml.GetString("instructions/display_text")).CleanUp().Trim();

            if (interactionInstructionsFromLocalXml != "" && _buttonRight != null && xml.GetBool("@show_controls", true))
            {
                // @instruction gives the arrow direction and defaults to 5.
                int direction = xml.GetInt("@instruction", 5);

                Vector2 pointTo;
                pointTo.x = (_buttonRight.transform as RectTransform).position.x;
                pointTo.y = (_buttonRight.transform as RectTransform).position.y;
                // Starts from the forward button's world position and lets AdjustForDirection
                // shift the point for the chosen direction.
                pointTo = InteractionInstruction.AdjustForDirection(pointTo, (_buttonRight.transform as RectTransform), direction, false);

                GameObject interactionInstructionGameObject = new GameObject();
                // The instruction object is parented under this slideshow. Its theme comes from a
                // fixed path in the full theme, not from the local theme.
                interactionInstructionGameObject.transform.SetParent(gameObject.transform, false);

                InteractionInstruction interactionInstructionComponent = interactionInstructionGameObject.AddComponent<InteractionInstruction>();
                interactionInstructionComponent.fullThemeXml = fullThemeXml;
                interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                interactionInstructionComponent.caption = interactionInstructionsFromLocalXml;
                interactionInstructionComponent.pointTo = pointTo;
                interactionInstructionComponent.direction = direction;
                interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;
                interactionInstructions.Add(interactionInstructionComponent);
            }

            // The current media's instructions are added even when no arrow was created, so the
            // list is empty only if both sources give nothing.
            interactionInstructions.AddRange(GetCurrentImageInteractionInstructions());

            return interactionInstructions;
        }
    }
}
