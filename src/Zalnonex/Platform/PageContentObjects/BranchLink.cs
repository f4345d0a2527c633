/*
 * Renders a clickable branch link on a page: a title text field, optionally with up to four images
 * (pre, normal, hovered, visited) and a check mark, all built from the link's XML and the theme
 * XML. Start builds the child objects and subscribes to their load events; two counters track
 * pending media and marks, and only when both reach zero is the link's own ready-to-display event
 * raised. After that, hover, highlight and visited flags feed one SetState routine that picks
 * which image shows, which glow material and text colour apply, and whether the check mark is
 * visible. Layout size comes from XML width and height, the loaded media and the text, clamped to
 * the window content height, and the same state also drives accessibility text, interaction
 * instructions and trap release.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.PageContentObjects
{
    #pragma warning disable 108, 114
    public class BranchLink : PageContentObject, ISizeLimited, IInstructable, ITrappable, IBranchingHighlight, IBranchingVisitable
    #pragma warning restore 108, 114
    {
        /// <summary>
        /// Gap in layout units used as vertical layout spacing, the glow size passed to MakeGlow,
        /// and the distance between a floated title and its media.
        /// </summary>
        private const float SPACING = 10.0f;

        /// <summary>
        /// These three are nullable so VerifyDependencies can insist each was assigned before use;
        /// reading the matching property while unset throws through Nullable.Value.
        /// </summary>
        private bool? _postList;
        private bool? _showMedia;
        private int? _branchNumber;

        /// <summary>
        /// Count of check-mark media still loading; together with _mediaToLoad it gates
        /// CheckDispatchReadyToDisplay.
        /// </summary>
        private int _marksToLoad;
        private GameObject _checkMark;
        private GameObject _textField;
        private TextFieldBase _textFieldBaseComponent;

        /// <summary>
        /// Count of content images still loading; stays 0 when the link has no media or showMedia
        /// is false.
        /// </summary>
        private int _mediaToLoad;
        private LoadedMedia _loadedMediaComponent;
        private LoadedMedia _loadedMediaComponentPreImage;
        private LoadedMedia _loadedMediaComponentHoveredImage;
        private LoadedMedia _loadedMediaComponentVisitedImage;

        private Material _glowMaterial;

        private event Action<BranchLink> _onClick;
        private event Action<BranchLink> _onEnter;
        private event Action<BranchLink> _onExit;
        private event Action<ITrappable> _onTrapReleased;

        private float _aspectRatio = 1.0f;
        private Vector2 _maxSize = new Vector2(0, 0);

        private bool _highlighted;
        private bool _hovered;
        private bool _visited;

        /// <summary>
        /// Window content size used to cap the link's height; it keeps this default until
        /// CheckDispatchReadyToDisplay captures the real size.
        /// </summary>
        private Vector2 _contentRectangleSize = new Vector2(1600, 1200);
        /// <summary>
        /// Title width when laid out on a single line, captured at ready time so a clamped layout
        /// never gets narrower than the title.
        /// </summary>
        private float _textWidthOnOneLine;

        /// <summary>
        /// Preferred width is the computed max width and the minimum is 10 percent of it, so a max
        /// width of 600 gives a minimum of 60.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            preferredWidth = maxSize.x;
            minWidth = preferredWidth * 0.1f;
        }

        /// <summary>
        /// Same rule vertically: a max height of 450 gives a minimum height of 45.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            preferredHeight = maxSize.y;
            minHeight = preferredHeight * 0.1f;
        }

        public event Action<BranchLink> OnClick
        {
            add { _onClick += value; }
            remove { _onClick -= value; }
        }

        public event Action<BranchLink> OnEnter
        {
            add { _onEnter += value; }
            remove { _onEnter -= value; }
        }

        public event Action<BranchLink> OnExit
        {
            add { _onExit += value; }
            remove { _onExit -= value; }
        }

        public event Action<ITrappable> OnTrapReleased
        {
            add { _onTrapReleased += value; }
            remove { _onTrapReleased -= value; }
        }

        /// <summary>
        /// Invokes every subscriber once, then clears the list, so a second call does nothing until
        /// something subscribes again.
        /// </summary>
        public void ReleaseTrap()
        {
            if (_onTrapReleased != null)
            {
                _onTrapReleased(this);
                _onTrapReleased = null;
            }
        }

        public bool postList
        {
            get { return _postList.Value; }
            set { _postList = value; }
        }

        public bool showMedia
        {
            // Only the getter is private; inside the class it is read through isAssociatedBranch
            // and directly in Start.
            private get { return _showMedia.Value; }
            set { _showMedia = value; }
        }

        public int branchNumber
        {
            get { return _branchNumber.Value; }
            set { _branchNumber = value; }
        }

        /// <summary>
        /// All three settings must be assigned by the creator before this check runs; missing ones
        /// fail the contract rather than throwing later from the property getters.
        /// </summary>
        protected override void VerifyDependencies()
        {
            base.VerifyDependencies();
            Contract.Requires(_postList != null, "_postList is not null");
            Contract.Requires(_showMedia != null, "_showMedia is not null");
            Contract.Requires(_branchNumber != null, "_branchNumber is not null");
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Builds the whole link. Order matters: media children are created before the text field
        /// so a vertical layout stacks image above title, and the check mark is loaded last so its
        /// counter only reaches zero after it loads.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // The glow material is created here and destroyed in OnDestroy; SetState applies it to
            // images while hovered or highlighted.
            _glowMaterial = new Color(1f, 1f, 0f, 0.85f).MakeGlow(SPACING, false, true);
            _visited = Location.HasBeenCompleted(xml);

            var clickable = gameObject.AddComponent<Clickable>();

            clickable.OnLeftClick += OnClickableLeftClick;

            var hoverable = gameObject.AddComponent<Hoverable>();
            hoverable.OnHoverableEnter += OnHoverableEnter;
            hoverable.OnHoverableExit += OnHoverableExit;
            gameObject.AddComponent<FingerCursor>();

            gameObject.AddComponent<ClickableSound>();

            // Post-list links start hidden without a fade; in this class only HighlightBranch sets
            // visible back to true.
            if (postList)
            {
                visible = false;
                useTransition = false;
            }

            // Centred text overlaps the media; any other position stacks media and text
            // vertically, and force-expand height is used only when neither @width nor @height is
            // given.
            if (showMedia && hasMedia)
            {
                if (xml.GetString("@textPosition") == "center")
                    gameObject.AddComponent<OverlapLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
                else
                {
                    VerticalLayoutGroup vLayout = gameObject.AddComponent<VerticalLayoutGroup>();
                    vLayout.childForceExpandHeight = !xml.NodeHasValue("@width") && !xml.NodeHasValue("@height");
                    vLayout.childForceExpandWidth = true;
                    vLayout.spacing = SPACING;
                    vLayout.padding = new RectOffset(0, 0, 0, 0);
                }

                // All image variants share one container with an overlap layout, so they sit on
                // top of each other and SetState chooses which is visible.
                var mediaContainer = new GameObject("Media Container");
                mediaContainer.transform.SetParent(gameObject.transform, false);
                mediaContainer.AddComponent<RectTransform>();
                mediaContainer.AddComponent<OverlapLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;

                _mediaToLoad = 0;

                // Each variant counts as present when its media node has a value or is typed
                // reference; each found one increments _mediaToLoad and later decrements it in
                // OnMediaReadyToDisplay.
                if (xml.NodeHasValue("preImage/media") || xml.GetString("preImage/media/@type") == "reference")
                {
                    _mediaToLoad++;

                    var mediaPImgContainer = new GameObject();
                    mediaPImgContainer.transform.SetParent(mediaContainer.transform, false);
                    _loadedMediaComponentPreImage = mediaPImgContainer.AddComponent<LoadedMedia>();
                    _loadedMediaComponentPreImage.fullThemeXml = fullThemeXml;
                    _loadedMediaComponentPreImage.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
                    _loadedMediaComponentPreImage.xml = xml.SelectSingleNode("preImage/media");
                    _loadedMediaComponentPreImage.graphicsPath = Location.graphicsPath;
                    _loadedMediaComponentPreImage.xmlsPath = Location.xmlsPath;
                    _loadedMediaComponentPreImage.OnReadyToDisplay += OnMediaReadyToDisplay;

                    // The pre-image ignores parent canvas groups so it stays drawn while the
                    // link's own group is faded out; SetState shows it only when that group's
                    // alpha is 0.
                    _loadedMediaComponentPreImage.gameObject.AddOrGetComponent<CanvasGroup>().ignoreParentGroups = true;
                }

                if (xml.NodeHasValue("media") || xml.GetString("media/@type") == "reference")
                {
                    _mediaToLoad++;

                    var mediaImgContainer = new GameObject();
                    mediaImgContainer.transform.SetParent(mediaContainer.transform, false);
                    _loadedMediaComponent = mediaImgContainer.AddComponent<LoadedMedia>();
                    _loadedMediaComponent.fullThemeXml = fullThemeXml;
                    _loadedMediaComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
                    _loadedMediaComponent.xml = xml.SelectSingleNode("media");
                    _loadedMediaComponent.graphicsPath = Location.graphicsPath;
                    _loadedMediaComponent.xmlsPath = Location.xmlsPath;
                    _loadedMediaComponent.OnReadyToDisplay += OnMediaReadyToDisplay;
                }

                if (xml.NodeHasValue("hoveredImage/media") || xml.GetString("hoveredImage/media/@type") == "reference")
                {
                    _mediaToLoad++;

                    var mediaHImgContainer = new GameObject();
                    mediaHImgContainer.transform.SetParent(mediaContainer.transform, false);
                    _loadedMediaComponentHoveredImage = mediaHImgContainer.AddComponent<LoadedMedia>();
                    _loadedMediaComponentHoveredImage.fullThemeXml = fullThemeXml;
                    _loadedMediaComponentHoveredImage.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
                    _loadedMediaComponentHoveredImage.xml = xml.SelectSingleNode("hoveredImage/media");
                    _loadedMediaComponentHoveredImage.graphicsPath = Location.graphicsPath;
                    _loadedMediaComponentHoveredImage.xmlsPath = Location.xmlsPath;
                    _loadedMediaComponentHoveredImage.OnReadyToDisplay += OnMediaReadyToDisplay;
                }

                if (xml.NodeHasValue("visitedImage/media") || xml.GetString("visitedImage/media/@type") == "reference")
                {
                    _mediaToLoad++;

                    var mediaVImgContainer = new GameObject();
                    mediaVImgContainer.transform.SetParent(mediaContainer.transform, false);
                    _loadedMediaComponentVisitedImage = mediaVImgContainer.AddComponent<LoadedMedia>();
                    _loadedMediaComponentVisitedImage.fullThemeXml = fullThemeXml;
                    _loadedMediaComponentVisitedImage.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
                    _loadedMediaComponentVisitedImage.xml = xml.SelectSingleNode("visitedImage/media");
                    _loadedMediaComponentVisitedImage.graphicsPath = Location.graphicsPath;
                    _loadedMediaComponentVisitedImage.xmlsPath = Location.xmlsPath;
                    _loadedMediaComponentVisitedImage.OnReadyToDisplay += OnMediaReadyToDisplay;
                }
            }
            else
            {
                // Without shown media the children are laid out in a row with no forced expansion.
                HorizontalLayoutGroup hLayout = gameObject.AddComponent<HorizontalLayoutGroup>();
                hLayout.childForceExpandHeight = false;
                hLayout.childForceExpandWidth = false;
            }

            _textField = new GameObject();
            _textField.transform.SetParent(gameObject.transform, false);

            // The text field is configured from the theme's default text_field_base node.
            _textFieldBaseComponent = _textField.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("default/text_field_base"));


            if (showMedia && hasMedia)
            {
                _textFieldBaseComponent.align = TextFieldAlign.Center;
                _textFieldBaseComponent.halign = TextFieldHorizontalAlign.Center;
            }

            // A floated associated branch takes its title out of layout; Update then positions it
            // relative to the main media each frame.
            if (isAssociatedBranch && isFloated)
                _textField.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;

            // Associated branches show the plain cleaned title; other links wrap it in indent and
            // line-indent rich text tags whose amounts come from the theme.
            if (isAssociatedBranch)
                _textFieldBaseComponent.text = xml.GetString("title").CleanUp();
            else
                _textFieldBaseComponent.text =
                    "<indent=" + localThemeXml.GetString("indent") + "><line-indent=" +
                    localThemeXml.GetString("line_indent") + ">" + xml.GetString("title").CleanUp() +
                    "</line-indent></indent>";

            if (xml.NodeHasValue("@textWidth"))
            {
                // XML widths are doubled into layout units, so @textWidth 150 gives a text width
                // of 300.
                _textFieldBaseComponent.width = xml.GetFloat("@textWidth") * 2.0f;
            }

            // @show_title defaults to true; when false the text object is both deactivated and its
            // component disabled.
            _textField.SetActive(xml.GetBool("@show_title", true));
            _textFieldBaseComponent.enabled = xml.GetBool("@show_title", true);
            // Pinning both vertical anchors to 0 attaches the title to the bottom edge of the
            // parent for associated branches.
            if (isAssociatedBranch)
            {
                _textFieldBaseComponent.GetComponent<RectTransform>().anchorMin =
                    new Vector2(_textFieldBaseComponent.GetComponent<RectTransform>().anchorMin.x, 0.0f);
                _textFieldBaseComponent.GetComponent<RectTransform>().anchorMax =
                    new Vector2(_textFieldBaseComponent.GetComponent<RectTransform>().anchorMax.x, 0.0f);
            }

            // An unavailable link cannot be clicked but is marked visited at once, which also
            // releases any trap, and shows the not-available message.
            if (notAvailable)
            {
                interactable = false;
                MarkAsVisited();
                AddNotAvailableMessage(gameObject);
            }

            // Reset before loading so that exactly one mark is pending when Start finishes.
            _marksToLoad = 0;
            LoadCheckMark();

            gameObject.AddAccessible(IAccessible.ObjectType.BranchLink, xml, keyboardCommandContext: _textFieldBaseComponent.text);
        }

        /// <summary>
        /// Raises ready-to-display only once nothing is pending, first capturing the content
        /// rectangle and the one-line title width that ComputeMaxSizeAndAspectRatio needs for
        /// clamping.
        /// </summary>
        private void CheckDispatchReadyToDisplay()
        {
            if (_marksToLoad == 0 && _mediaToLoad == 0)
            {
                _contentRectangleSize = gameObject.transform.GetWindowContentRectangle().size;
                _textWidthOnOneLine = _textFieldBaseComponent.widthOnOneLine;
                DispatchReadyToDisplay();
            }
        }

        /// <summary>
        /// Each content image unsubscribes itself, is displayed, and decrements the pending count;
        /// Update is called to place a floated title against the now-sized media before the ready
        /// check.
        /// </summary>
        private void OnMediaReadyToDisplay(PageContentObject target)
        {
            target.OnReadyToDisplay -= OnMediaReadyToDisplay;

            _mediaToLoad--;

            target.Display();

            Update();

            CheckDispatchReadyToDisplay();
        }

        /// <summary>
        /// Besides the per-frame call, OnMediaReadyToDisplay calls this directly. For floated
        /// associated branches it converts the main media's world position into the title's parent
        /// space and offsets it by text position.
        /// </summary>
        private void Update()
        {
            if (isAssociatedBranch && isFloated)
            {
                Vector3 pos = _loadedMediaComponent.gameObject.transform.position;
                Vector3 dpos = _textFieldBaseComponent.transform.parent.gameObject.GetComponentInChildren<RectTransform>()
                    .InverseTransformPoint(pos);
                string textPosition = xml.GetString("@textPosition", "bottom");
                switch (textPosition)
                {
                    case "center":
                        break;
                    // For "top" the title is moved up by half the media height plus half the text
                    // height plus SPACING; with media 200 high and text 40 high that is 100 + 20 +
                    // 10 = 130.
                    case "top":
                        dpos.y += _loadedMediaComponent.gameObject.GetComponent<RectTransform>().rect.height *
                                  0.5f;
                        dpos.y += _textFieldBaseComponent.textHeight * 0.5f + SPACING;
                        break;
                    // "bottom" is the default from GetString and mirrors "top" downward; "center"
                    // and unknown values leave the title on the media's centre.
                    case "bottom":
                        dpos.y -= _loadedMediaComponent.gameObject.GetComponent<RectTransform>().rect.height *
                                  0.5f;
                        dpos.y -= _textFieldBaseComponent.textHeight * 0.5f + SPACING;
                        break;
                }
                _textFieldBaseComponent.rectTransform.localPosition = dpos;
            }
        }

        /// <summary>
        /// Drops outside listeners and destroys the glow material created in Start.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _onClick = null;
            _onEnter = null;
            _onExit = null;

            Destroy(_glowMaterial);
        }

        /// <summary>
        /// Applies the visual and accessible state once visible. An already visited link releases
        /// its trap immediately; post-list links finish at once, others finish only after their
        /// voice playback ends through SoundPlaybackComplete.
        /// </summary>
        protected override void FadeInComplete()
        {
            SetState();
            SetAccessibleValue();

            if (_visited)
                ReleaseTrap();

            if (postList)
                DispatchDisplayComplete();
            else
                PlayVoice(xml, false);
        }

        protected override void SoundPlaybackComplete()
        {
            DispatchDisplayComplete();
        }

        /// <summary>
        /// Only the link whose branchNumber matches reacts, becoming visible and highlighted; the
        /// others keep their current highlight until UnhighlightAllBranches.
        /// </summary>
        public void HighlightBranch(int branchNumber, bool respondingToControl)
        {
            if (branchNumber == this.branchNumber)
            {
                this.visible = true;
                _highlighted = true;
                SetState();
                SetAccessibleValue();
            }
        }

        public void UnhighlightAllBranches()
        {
            _highlighted = false;
            SetState();
            SetAccessibleValue();
        }

        /// <summary>
        /// Builds a media XML node for the theme's check mark image, excludes it from layout so
        /// SetMarkAlignment can place it, and sizes it from the theme's size_delta.
        /// </summary>
        private void LoadCheckMark()
        {
            _checkMark =
                LoadCheckXMarkMedia(
                    (@"<media><file>" + localThemeXml.GetString("checkmark/image") + @"</file></media>").Create());
            _checkMark.transform.SetParent(gameObject.transform, false);
            _checkMark.AddComponent<LayoutElement>().ignoreLayout = true;

            SetMarkAlignment(_checkMark, localThemeXml.GetVector2("checkmark/size_delta"));
        }

        /// <summary>
        /// Creates a hidden, non-interactive media object for a mark and counts it as pending; it
        /// loads from the theme graphics path, unlike content images, which use the location's
        /// graphics path.
        /// </summary>
        private GameObject LoadCheckXMarkMedia(XmlNode xml)
        {
            _marksToLoad++;
            var markMedia = new GameObject();


            var loadedMediaComponent = markMedia.AddComponent<LoadedMedia>();
            loadedMediaComponent.fullThemeXml = fullThemeXml;
            loadedMediaComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
            loadedMediaComponent.xml = xml;
            loadedMediaComponent.graphicsPath = Location.themeGraphicsPath;
            loadedMediaComponent.xmlsPath = Location.xmlsPath;
            loadedMediaComponent.OnReadyToDisplay += OnMediaCheckXMarkReadyToDisplay;
            loadedMediaComponent.startVisible = true;
            loadedMediaComponent.useTransition = false;
            loadedMediaComponent.interactable = false;
            loadedMediaComponent.visible = false;

            return markMedia;
        }

        /// <summary>
        /// Sets anchors, pivot and size for the check mark. Plain links and associated branches
        /// without a title pin it to the top-left; an associated branch with a title moves it onto
        /// the title first.
        /// </summary>
        private void SetMarkAlignment(GameObject mark, Vector2 sizeDelta)
        {
            Vector2 anchor = new Vector2(),
                anchoredPosition = new Vector2(),
                pivot = new Vector2();
            if (isAssociatedBranch)
            {
                if (xml.GetBool("@show_title", true))
                {
                    // The mark is placed at the title's world position, then shifted left by half
                    // the text width and up by half the text height; a 300 by 40 title moves it
                    // 150 left and 20 up.
                    anchor.x = 0.5f;
                    anchoredPosition.x = 0.5f;
                    pivot.x = 1.0f;

                    anchor.y = 0.0f;
                    anchoredPosition.y = 0.0f;
                    pivot.y = 0.75f;
                    Vector2 pos = mark.gameObject.GetComponent<RectTransform>().position;
                    pos.x = _textFieldBaseComponent.rectTransform.position.x;
                    pos.y = _textFieldBaseComponent.rectTransform.position.y;
                    mark.gameObject.GetComponent<RectTransform>().position = pos;

                    Vector2 anchored = mark.gameObject.GetComponent<RectTransform>().anchoredPosition;
                    anchored.x -= _textFieldBaseComponent.textWidth * 0.5f;
                    anchored.y += _textFieldBaseComponent.textHeight * 0.5f;
                    mark.gameObject.GetComponent<RectTransform>().anchoredPosition = anchored;

                }
                else
                {
                    anchor.x = 0.0f;
                    anchoredPosition.x = 0.0f;
                    pivot.x = 0.0f;

                    anchor.y = 1.0f;
                    anchoredPosition.y = 1.0f;
                    pivot.y = 1.0f;
                }
            }
            else
            {
                anchor.x = 0.0f;
                anchoredPosition.x = 0.0f;
                pivot.x = 0.0f;

                anchor.y = 1.0f;
                anchoredPosition.y = 1.0f;
                pivot.y = 0.75f;
            }

            // The first vector becomes anchorMin and the second anchorMax, so both anchors share
            // the same point.
            mark.gameObject.GetComponent<RectTransform>().anchorMin = anchor;
            mark.gameObject.GetComponent<RectTransform>().anchorMax = anchoredPosition;
            mark.gameObject.GetComponent<RectTransform>().pivot = pivot;
            mark.gameObject.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Mark counterpart of OnMediaReadyToDisplay: displays the mark, decrements the pending
        /// marks and checks whether the link is ready.
        /// </summary>
        private void OnMediaCheckXMarkReadyToDisplay(PageContentObject target)
        {
            target.OnReadyToDisplay -= OnMediaCheckXMarkReadyToDisplay;

            target.Display();

            _marksToLoad--;

            CheckDispatchReadyToDisplay();
        }

        private bool checkMarkVisible
        {
            get { return _checkMark.GetComponent<LoadedMedia>().visible; }
            // Moving the mark to the last sibling makes it draw above the images; it is re-aligned
            // each time because the title size may have changed.
            set
            {
                if (_checkMark != null)
                {
                    _checkMark.transform.SetAsLastSibling();
                    _checkMark.GetComponent<LoadedMedia>().visible = value;

                    SetMarkAlignment(_checkMark, _checkMark.gameObject.GetComponent<RectTransform>().sizeDelta);
                }
            }
        }

        /// <summary>
        /// Both paths refresh state and accessibility, but only the first transition to visited
        /// releases the trap.
        /// </summary>
        public void MarkAsVisited()
        {
            if (!_visited)
            {
                _visited = true;
                SetState();
                SetAccessibleValue();
                ReleaseTrap();
            }
            else
            {
                _visited = true;
                SetState();
                SetAccessibleValue();
            }
        }

        public bool visited
        {
            get { return _visited; }
        }

        /// <summary>
        /// Starts by hiding every image variant except the pre-image, then shows one: hovered image
        /// when hovered, visited image when visited, else the normal image, falling back to the
        /// normal image when a variant is missing.
        /// </summary>
        private void SetState()
        {
            if (_loadedMediaComponent != null)
            {
                _loadedMediaComponent.visible = false;
            }
            if (_loadedMediaComponentPreImage != null)
            {
                _loadedMediaComponentPreImage.visible = true;
            }
            if (_loadedMediaComponentHoveredImage != null)
            {
                _loadedMediaComponentHoveredImage.visible = false;
            }
            if (_loadedMediaComponentVisitedImage != null)
            {
                _loadedMediaComponentVisitedImage.visible = false;
            }

            if (_hovered)
            {
                if (_loadedMediaComponentHoveredImage != null)
                    _loadedMediaComponentHoveredImage.visible = true;
                else if (_loadedMediaComponent != null)
                    _loadedMediaComponent.visible = true;
            }
            else if (_visited)
            {
                if (_loadedMediaComponentVisitedImage != null)
                    _loadedMediaComponentVisitedImage.visible = true;
                else if (_loadedMediaComponent != null)
                    _loadedMediaComponent.visible = true;
            }
            else
            {
                if (_loadedMediaComponent != null)
                    _loadedMediaComponent.visible = true;
            }

            // The pre-image is visible only while the link's canvas group alpha is exactly 0,
            // which overrides the earlier setting.
            if (_loadedMediaComponentPreImage != null)
            {
                _loadedMediaComponentPreImage.visible = (canvasGroupComponent.alpha == 0.0f);
            }

            // Hover or highlight takes precedence over visited for text colour and glow; visited
            // and default clear the material from every image and differ only in text colour.
            if (_hovered || _highlighted)
            {
                _textFieldBaseComponent.color = localThemeXml.GetColor("highlight/text_field_base/color");
                if (_loadedMediaComponent != null)
                {
                    _loadedMediaComponent.material = _glowMaterial;
                }
                if (_loadedMediaComponentPreImage != null)
                {
                    _loadedMediaComponentPreImage.material = _glowMaterial;
                }
                if (_loadedMediaComponentHoveredImage != null)
                {
                    _loadedMediaComponentHoveredImage.material = _glowMaterial;
                }
                if (_loadedMediaComponentVisitedImage != null)
                {
                    _loadedMediaComponentVisitedImage.material = _glowMaterial;
                }
            }
            else if (_visited)
            {
                _textFieldBaseComponent.color = localThemeXml.GetColor("visited/text_field_base/color");
                if (_loadedMediaComponent != null)
                {
                    _loadedMediaComponent.material = null;
                }
                if (_loadedMediaComponentPreImage != null)
                {
                    _loadedMediaComponentPreImage.material = null;
                }
                if (_loadedMediaComponentHoveredImage != null)
                {
                    _loadedMediaComponentHoveredImage.material = null;
                }
                if (_loadedMediaComponentVisitedImage != null)
                {
                    _loadedMediaComponentVisitedImage.material = null;
                }
            }
            else
            {
                _textFieldBaseComponent.color = localThemeXml.GetColor("default/text_field_base/color");
                if (_loadedMediaComponent != null)
                {
                    _loadedMediaComponent.material = null;
                }
                if (_loadedMediaComponentPreImage != null)
                {
                    _loadedMediaComponentPreImage.material = null;
                }
                if (_loadedMediaComponentHoveredImage != null)
                {
                    _loadedMediaComponentHoveredImage.material = null;
                }
                if (_loadedMediaComponentVisitedImage != null)
                {
                    _loadedMediaComponentVisitedImage.material = null;
                }
            }

            // The check mark follows the visited flag unless @show_checkmark is false.
            if (xml.GetBool("@show_checkmark", true))
            {
                checkMarkVisible = _visited;
            }
            else
            {
                checkMarkVisible = false;
            }

            // Runs last, so an unavailable link always shows the default text colour and no check
            // mark even though it was marked visited.
            if (notAvailable)
            {
                _textFieldBaseComponent.color = localThemeXml.GetColor("default/text_field_base/color");
                checkMarkVisible = false;
            }
        }

        /// <summary>
        /// Notifies click listeners, then stops the click propagating.
        /// </summary>
        private void OnClickableLeftClick(Clickable target)
        {
            if (_onClick != null)
                _onClick(this);

            target.StopPropagation();
        }

        /// <summary>
        /// Hover enter and exit each update the flag, refresh visuals and accessibility, then
        /// notify listeners.
        /// </summary>
        private void OnHoverableEnter(Hoverable target)
        {
            _hovered = true;
            SetState();
            SetAccessibleValue();

            if (_onEnter != null)
                _onEnter(this);
        }

        private void OnHoverableExit(Hoverable target)
        {
            _hovered = false;
            SetState();
            SetAccessibleValue();

            if (_onExit != null)
                _onExit(this);
        }

        /// <summary>
        /// A link counts as an associated branch exactly when showMedia is set.
        /// </summary>
        private bool isAssociatedBranch
        {
            get { return showMedia; }
        }

        private bool isFloated
        {
            get { return (xml.NodeHasValue("@x") || xml.NodeHasValue("@y")); }
        }

        /// <summary>
        /// True when any of the four media variants has a value or is typed reference, the same
        /// tests Start uses per variant.
        /// </summary>
        private bool hasMedia 
        { 
            get 
            {
                return xml.NodeHasValue("media") || xml.NodeHasValue("preImage/media") ||
                       xml.NodeHasValue("hoveredImage/media") || xml.NodeHasValue("visitedImage/media") ||
                       xml.GetString("media/@type") == "reference" || xml.GetString("preImage/media/@type") == "reference" ||
                       xml.GetString("hoveredImage/media/@type") == "reference" || xml.GetString("visitedImage/media/@type") == "reference";
            } 
        }

        /// <summary>
        /// Both public size values recompute on every read, so they reflect the current text and
        /// media sizes.
        /// </summary>
        public float aspectRatio
        {
            get
            {
                ComputeMaxSizeAndAspectRatio();
                return _aspectRatio;
            }
        }

        public Vector2 maxSize
        {
            get
            {
                ComputeMaxSizeAndAspectRatio();
                return _maxSize;
            }
        }

        /// <summary>
        /// Starts from maxWidth and maxHeight, adds SPACING plus text height for a stacked
        /// non-floated associated branch with a title, and passes the result through AdjustMaxSize
        /// before taking the aspect ratio.
        /// </summary>
        private void ComputeMaxSizeAndAspectRatio()
        {
            _maxSize = new Vector2(maxWidth, maxHeight);

            if (_textFieldBaseComponent != null && _textFieldBaseComponent.text != "" && xml.GetString("@textPosition") != "center" &&
                isAssociatedBranch && !isFloated)
            {
                _maxSize.y += SPACING;
                _maxSize.y += _textFieldBaseComponent.textHeight;
            }

            _maxSize = AdjustMaxSize(_maxSize);
            _aspectRatio = _maxSize.x / _maxSize.y;

            // Too-tall associated branches are scaled down to the content height while keeping the
            // ratio: 700 by 1400 with content height 1200 becomes 600 by 1200.
            if (isAssociatedBranch && !isFloated && _maxSize.y > _contentRectangleSize.y)
            {
                _maxSize.y = Mathf.Min(_maxSize.y, _contentRectangleSize.y);
                _maxSize.x = _maxSize.y * _aspectRatio;

                // If that width is narrower than the one-line title, the width is raised to the
                // title and the height follows the ratio: a title 800 wide turns 600 by 1200 into
                // 800 by 1600.
                if (xml.GetBool("@show_title", true) && _maxSize.x < _textWidthOnOneLine &&
                    _textFieldBaseComponent != null && _textFieldBaseComponent.text != "")
                {
                    _maxSize.x = Mathf.Max(_maxSize.x, _textWidthOnOneLine);
                    _maxSize.y = _maxSize.x / _aspectRatio;
                }
            }
        }

        private float maxWidth
        {
            get
            {
                float mWidth;

                bool didThis = true;
                if (didThis && xml.NodeHasValue("@width"))
                    mWidth = xml.GetFloat("@width") * 2.0f;
                else if (_textFieldBaseComponent != null && _loadedMediaComponent != null)
                {
                    if (didThis && xml.NodeHasValue("@height"))
                        mWidth = xml.GetFloat("@height") * 2.0f * _loadedMediaComponent.aspectRatio;
                    else
                        mWidth = _loadedMediaComponent.maxSize.x;
                }
                else if (_textFieldBaseComponent != null)
                    mWidth = _textFieldBaseComponent.textWidth;
                else if (_loadedMediaComponent != null)
                    mWidth = _loadedMediaComponent.maxSize.x;
                else
                    mWidth = 0.0f;

                return mWidth;
            }
        }

        private float maxHeight
        {
            get
            {
                float mHeight;

                bool didThis = true;
                if (didThis && xml.NodeHasValue("@height"))
                    mHeight = xml.GetFloat("@height") * 2.0f;
                else if (_textFieldBaseComponent != null && _loadedMediaComponent != null)
                {
                    if (didThis && xml.NodeHasValue("@width"))
                        mHeight = xml.GetFloat("@width") * 2.0f / _loadedMediaComponent.aspectRatio;
                    else
                        mHeight = _loadedMediaComponent.maxSize.y;

                    if (xml.GetBool("@show_title", true))
                    {
                        string textPosition = xml.GetString("@textPosition");

                        if (_textFieldBaseComponent.text != "")
                            mHeight += 0.0f;
                        else if (textPosition == "center")
                            mHeight += 0.0f;
                        else if (textPosition == "top")
                            mHeight += SPACING;
                        else
                            mHeight += SPACING;
                    }
                }
                else if (_textFieldBaseComponent != null)
                    mHeight = _textFieldBaseComponent.textHeight;
                else if (_loadedMediaComponent != null)
                    mHeight = _loadedMediaComponent.maxSize.y;
                else
                    mHeight = 0.0f;

                return mHeight;
            }
        }

        /// <summary>
        /// Unavailable links need no interaction icon.
        /// </summary>
        public bool requiresInteractionIcon
        {
            get { return !notAvailable; }
        }

        /// <summary>
        /// Returns one instruction, or an empty list when the trimmed text is empty. Unavailable
        /// links replace the text with their message and get a disabled instruction with fixed
        /// flags.
        /// </summary>
        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();

            string displayText = mainInstructionText.Trim();
            if (notAvailable)
                displayText = notAvailableMessage;

            if (displayText != "")
            {
                int defaultInstructionDirection = 0;

                Rect rect;
                // Associated branches point at the main media's rect, other links at the title
                // bounds.
                if (isAssociatedBranch)
                    rect = _loadedMediaComponent.rect;
                else
                    rect = rectText;

                // Direction 0 is used for associated branches in skill or activity documents;
                // otherwise 4 when the target's centre is right of screen centre and 8 when not,
                // and an @instruction attribute overrides all of these.
                if (isAssociatedBranch && (xml.DocumentRoot().IsDocumentHeaderTypeSkill() || xml.DocumentRoot().IsDocumentHeaderTypeActivity()))
                    defaultInstructionDirection = 0;
                else if (rect.center.x > (Screen.width / 2.0f))
                    defaultInstructionDirection = 4;
                else
                    defaultInstructionDirection = 8;

                int direction = xml.GetInt("@instruction", defaultInstructionDirection);

                Vector2 point = new Vector2();
                point.x = rect.center.x;
                point.y = rect.center.y;
                // Only text links have the pointing position adjusted for direction against the
                // text field.
                if (!isAssociatedBranch)
                {
                    point = InteractionInstruction.AdjustForDirection(point, _textFieldBaseComponent, direction);
                }

                GameObject instructionGameObject = new GameObject();
                instructionGameObject.transform.SetParent(gameObject.transform, false);
                InteractionInstruction interactionInstruction = instructionGameObject.AddComponent<InteractionInstruction>();
                interactionInstruction.fullThemeXml = fullThemeXml;
                interactionInstruction.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                interactionInstruction.caption = displayText;
                interactionInstruction.pointTo = point;
                interactionInstruction.direction = direction;
                interactionInstruction.flags = InteractionInstruction.Flags.BranchLink | (!_visited ? InteractionInstruction.Flags.UnvisitedBranch : 0) | (isTutLink ? InteractionInstruction.Flags.BranchLinkTutorial : 0);

                if (notAvailable)
                {
                    interactionInstruction.flags = InteractionInstruction.Flags.BranchLink | InteractionInstruction.Flags.BranchLinkTutorial;
                    interactionInstruction.enabled = false;
                }
                interactionInstructions.Add(interactionInstruction);
            }
            return interactionInstructions;
        }

        public bool isTutLink
        {
            get { return xml.GetBool("@isTutLink", false); }
        }

        /// <summary>
        /// Falls back to the link's own rect when there is no text field.
        /// </summary>
        public Rect rectText
        {
            get
            {
                if (_textFieldBaseComponent != null)
                    return _textFieldBaseComponent.worldTextBounds;

                return rect;
            }
        }

        public float widthOnOneLine
        {
            get
            {
                if (_textFieldBaseComponent != null)
                    return _textFieldBaseComponent.widthOnOneLine;

                return 0.0f;
            }
        }

        /// <summary>
        /// Builds the announced value from the title, then appends the hovered or highlighted
        /// announcement and the visited announcement, each joined with the theme's separator.
        /// </summary>
        private void SetAccessibleValue()
        {
            string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");
            string value = "";
            value = value.Join(_textFieldBaseComponent.text, separator);
            if (_hovered || _highlighted)
            {
                value = value.Join(fullThemeXml.GetString("accessibility/announcements/marked_hovered/display_text"), separator);
            }
            if (_visited)
            {
                value = value.Join(fullThemeXml.GetString("accessibility/announcements/marked_visited/display_text"), separator);
            }

            gameObject.UpdateAccessible(value: value);
        }
    }
}
