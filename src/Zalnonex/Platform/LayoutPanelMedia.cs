/*
 * Fills a panel with loaded media items and fans out control, highlight, zone-pop, pause and
 * callout requests to the immediate children that carry the matching component. Start makes the
 * panel's own GameObject the container, stretches it over its parent, adds a RawImage background
 * and installs a vertical layout group. The layoutGroupType setter swaps between group components,
 * and deltaX reads the width the current group needs. AddItem reparents an item and pushes the
 * stored enableControls and paused values into it. SetRawImage chooses the background colour and
 * texture from a fill-mode string, taking fullscreen defaults from the texture of a media item
 * that GetMediaForBackgroundFill finds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PageContentObjects;

namespace Zalnonex.Platform
{
    public class LayoutPanelMedia : LayoutPanelBase,
        IBranchingControls,
        IBranchingHighlight,
        IBranchingZonepop,
        IPausable
    {
        #region Unity callbacks
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            // base.Start must run first because it creates the _rectTransformComponent used below.
            base.Start();
            // The panel is its own container, so items become direct children of this GameObject.
            // The layoutGroupType setter below needs this to be assigned first.
            container = gameObject;
            // Anchors at 0 and 1 with a zero sizeDelta make the panel cover its parent's rect
            // exactly.
            _rectTransformComponent.anchorMin = new Vector2(0,0);
            _rectTransformComponent.anchorMax = new Vector2(1,1);
            _rectTransformComponent.sizeDelta = new Vector2(0,0);

            _rawImageComponent = container.AddComponent<RawImage>();
            // Applies any showBackground value that was stored before the RawImage existed.
            SetShowBackgroundFromField();

            // Replaces the field's Grid default. No group component exists until this setter runs.
            layoutGroupType = LayoutGroupType.Vertical;
        }
        #endregion

        public override void AddItem(GameObject item)
        {
            base.AddItem(item);
            // Passing false keeps the item's local position, rotation and scale instead of
            // preserving its world placement.
            item.transform.SetParent(container.transform,false);

            // Pushes the stored settings to every child, including the new one. This call is what
            // brings a late item into line with the panel, because the paused setter only
            // propagates when the value changes.
            SetFromEnableControlsField();
            SetFromPausedField();
        }

        public int childCount
        {
            get
            {
                // Counts only immediate children whose own activeSelf is true, so hidden items are
                // excluded, unlike Transform.childCount.
                int numChildren = 0;
                foreach(Transform aChild in container.transform)
                {
                    if (aChild != null && aChild.gameObject != null && aChild.gameObject.activeSelf == true)
                    {
                        ++numChildren;
                    }
                }
                return numChildren;
            }
        }

        private bool _enableControls = true;
        /// <summary>
        /// This is write-only. The value is reapplied to each LoadedMedia child on every AddItem as
        /// well.
        /// </summary>
        public bool enableControls { set { _enableControls = value; SetFromEnableControlsField(); } }
        private void SetFromEnableControlsField()
        {
            foreach(Transform aChild in container.transform)
            {
                LoadedMedia loadedMedia = aChild.gameObject.GetComponent<LoadedMedia>();
                if (loadedMedia != null)
                {
                    loadedMedia.enableControls = _enableControls;
                }
            }
        }

        public void ReleaseControlTraps()
        {
            // Calls ReleaseTrap on each immediate LoadedMedia child; deeper descendants are not
            // visited.
            foreach(Transform aChild in container.transform)
            {
                LoadedMedia loadedMedia = aChild.gameObject.GetComponent<LoadedMedia>();
                if (loadedMedia != null)
                {
                    loadedMedia.ReleaseTrap();
                }
            }
        }

        public float deltaX 
        { 
            get 
            {
                // Gives the extra width the current layout group needs beyond the panel's rect. A
                // widest point of 1200 against a rect width of 1000 gives 200, and a narrower
                // group gives a negative value. VerticalSr2 matches none of the branches, so width
                // stays at the rect width and the result is 0.
                float width = _rectTransformComponent.rect.width;
                if(_layoutGroupType == LayoutGroupType.Grid)
                {
                    width = _gridLayoutGroupComponent.widthAtWidestPoint;                    
                }
                else if (_layoutGroupType == LayoutGroupType.Horizontal )
                {
                    width = _horizontalLayoutGroupComponent.widthAtWidestPoint;
                }
                else if (_layoutGroupType == LayoutGroupType.Vertical )
                {
                    width = _verticalLayoutGroupComponent.widthAtWidestPoint;
                }
                else if (_layoutGroupType == LayoutGroupType.Fullscreen )
                {
                    width = _fullscreenLayoutGroupComponent.widthAtWidestPoint;
                }

                return width - _rectTransformComponent.rect.width; 
            } 
        }

        private bool _paused = false;
        /// <summary>
        /// Assigning the current value does nothing. AddItem still pushes the field to its children
        /// unconditionally.
        /// </summary>
        public bool paused { get { return _paused; } set { if(_paused != value) {_paused = value; SetFromPausedField();}  } }
        private void SetFromPausedField()
        {
            foreach(Transform aChild in container.transform)
            {
                LoadedMedia child = aChild.gameObject.GetComponent<LoadedMedia>();
                if (child != null)
                {
                    child.paused = _paused;
                }
            }
        }

        #region IBranchingHighlight
        public void HighlightBranch(int branchNumber,
                                    bool respondingToControl)
        {
            // Forwards only to immediate children, found through the
            // GetComponentsInImmediateChildrenOnly extension. Children without IBranchingHighlight
            // are skipped.
            foreach(Transform child in container.transform.GetComponentsInImmediateChildrenOnly<Transform>())
            {
                var highlightChild = child.gameObject.GetComponent<IBranchingHighlight>();
                if (highlightChild != null)
                {
                    highlightChild.HighlightBranch(branchNumber, respondingToControl);
                }
            }
        }

        public void UnhighlightAllBranches()
        {
            foreach(Transform child in container.transform.GetComponentsInImmediateChildrenOnly<Transform>())
            {
                var highlightChild = child.gameObject.GetComponent<IBranchingHighlight>();
                if (highlightChild != null)
                {
                    highlightChild.UnhighlightAllBranches();
                }
            }
        }
        #endregion

        #region IBranchingVisitable
        public void MarkBranchAsVisited(int branchNumber)
        {
            // Unlike the other branch methods, this one searches all descendants and the container
            // itself. GetComponentsInChildren skips inactive objects by default. Every match with
            // the branch number is marked, not just the first.
            var branchingVisitables = container.GetComponentsInChildren<IBranchingVisitable>();
            foreach(var branchingVisitable in branchingVisitables)
            {
                if (branchingVisitable.branchNumber == branchNumber)
                {
                    branchingVisitable.MarkAsVisited();
                }
            }
        }
        #endregion

        #region backing fields
        private RawImage _rawImageComponent = null;
        private bool _showBackground = false;
        #endregion
        /// <summary>
        /// Before Start this only stores the value; Start applies it once the RawImage has been
        /// added.
        /// </summary>
        public bool showBackground { set { _showBackground = value; SetShowBackgroundFromField(); } private get {return _showBackground;} }
        private void SetShowBackgroundFromField()
        {
            if (_rawImageComponent != null)
            {
                _rawImageComponent.enabled = _showBackground;
            }
        }

        public bool HasControlForBranch(int branchNumber)
        {
            // Returns true at the first immediate LoadedMedia child that reports a control for the
            // branch.
            foreach(Transform child in container.transform)
            {
                var media = child.gameObject.GetComponent<LoadedMedia>();
                if (media != null)
                {
                    if(media.HasControlForBranch(branchNumber) == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public Rect ControlRectBranch(int branchNumber)
        {
            // Takes the rect from the first child in sibling order that has a control for the
            // branch, ignoring later ones. Returns an empty rect when no child matches.
            foreach(Transform child in container.transform)
            {
                var media = child.gameObject.GetComponent<LoadedMedia>();
                if (media != null)
                {
                    if(media.HasControlForBranch(branchNumber) == true)
                    {
                        return media.ControlRectBranch(branchNumber);
                    }
                }
            }

            return new Rect(Rect.zero);
        }

        public List<Control> ControlsForBranch(int branchNumber)
        {
            // Unlike ControlRectBranch, this collects controls from every matching child, in
            // sibling order.
            List<Control> controls = new List<Control>();

            foreach(Transform child in container.transform)
            {
                var media = child.gameObject.GetComponent<LoadedMedia>();
                if (media != null)
                {
                    if(media.HasControlForBranch(branchNumber) == true)
                    {
                        controls.AddRange(media.ControlsForBranch(branchNumber));
                    }
                }
            }

            return controls;
        }

        public void ShowZonePopThrobber(int branchNumber)
        {
            // The zone-pop methods below forward to each immediate child that implements
            // IBranchingZonepop.
            foreach(Transform child in container.transform)
            {
                var branchZonePopResponder = child.gameObject.GetComponent<IBranchingZonepop>();
                if (branchZonePopResponder != null)
                {
                    branchZonePopResponder.ShowZonePopThrobber(branchNumber);
                }
            }
        }

        public void HideAllZonepopThrobbers()
        {
            foreach(Transform child in container.transform)
            {
                var branchZonePopResponder = child.gameObject.GetComponent<IBranchingZonepop>();
                if (branchZonePopResponder != null)
                {
                    branchZonePopResponder.HideAllZonepopThrobbers();
                }
            }
        }

        public void ShowAllZonepopThrobbers(bool allowRandomNavigation)
        {
            foreach(Transform child in container.transform)
            {
                var branchZonePopResponder = child.gameObject.GetComponent<IBranchingZonepop>();
                if (branchZonePopResponder != null)
                {
                    branchZonePopResponder.ShowAllZonepopThrobbers(allowRandomNavigation);
                }
            }
        }

        /// <summary>
        /// VerticalSr2 reuses the vertical group component with different settings, so it has no
        /// field of its own.
        /// </summary>
        public enum LayoutGroupType { Grid, Horizontal, Vertical, VerticalSr2, Fullscreen }
        private LayoutGroupType _layoutGroupType = LayoutGroupType.Grid;
        private LayoutPanelMediaGridLayoutGroup _gridLayoutGroupComponent = null;
        private LayoutPanelMediaHorizontalLayoutGroup _horizontalLayoutGroupComponent = null;
        private LayoutPanelMediaVerticalLayoutGroup _verticalLayoutGroupComponent = null;
        private LayoutPanelMediaFullscreenLayoutGroup _fullscreenLayoutGroupComponent = null;
        public LayoutGroupType layoutGroupType { set {
                                                        _layoutGroupType = value;

                                                        // DestroyImmediate removes every group component at
                                                        // once instead of at the end of the frame. That
                                                        // leaves only the newly chosen group on the
                                                        // container when layout is rebuilt.
                                                        DestroyImmediate(_gridLayoutGroupComponent);
                                                        DestroyImmediate(_horizontalLayoutGroupComponent);
                                                        DestroyImmediate(_verticalLayoutGroupComponent);
                                                        DestroyImmediate(_fullscreenLayoutGroupComponent);
                                                        if (value == LayoutGroupType.Grid)
                                                        {
                                                            _gridLayoutGroupComponent = container.AddComponent<LayoutPanelMediaGridLayoutGroup>();
                                                            // Grid, Horizontal and Vertical all use 20-unit
                                                            // spacing, centred alignment and limitMaxSize.
                                                            _gridLayoutGroupComponent.spacing = new Vector2(20,20);
                                                            _gridLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
                                                            _gridLayoutGroupComponent.limitMaxSize = true;
                                                        }
                                                        else if (value == LayoutGroupType.Horizontal)
                                                        {
                                                            _horizontalLayoutGroupComponent = container.AddComponent<LayoutPanelMediaHorizontalLayoutGroup>();
                                                            _horizontalLayoutGroupComponent.spacing = 20;
                                                            _horizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
                                                            _horizontalLayoutGroupComponent.limitMaxSize = true;
                                                        }
                                                        else if (value == LayoutGroupType.Vertical)
                                                        {
                                                            _verticalLayoutGroupComponent = container.AddComponent<LayoutPanelMediaVerticalLayoutGroup>();
                                                            _verticalLayoutGroupComponent.spacing = 20;
                                                            _verticalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
                                                            _verticalLayoutGroupComponent.limitMaxSize = true;
                                                        }
                                                        else if (value == LayoutGroupType.VerticalSr2)
                                                        {
                                                            _verticalLayoutGroupComponent = container.AddComponent<LayoutPanelMediaVerticalLayoutGroup>();
                                                            _verticalLayoutGroupComponent.spacing = 20;
                                                            // Same component as Vertical, but aligned to the
                                                            // upper centre and without forcing children to
                                                            // expand in height, so items keep their preferred
                                                            // heights and stack from the top.
                                                            _verticalLayoutGroupComponent.childAlignment = TextAnchor.UpperCenter;
                                                            _verticalLayoutGroupComponent.limitMaxSize = true;
                                                            _verticalLayoutGroupComponent.childForceExpandHeight = false;
                                                        }
                                                        else if (value == LayoutGroupType.Fullscreen)
                                                        {
                                                            // Fullscreen sets only the alignment; no spacing or
                                                            // size limit is applied.
                                                            _fullscreenLayoutGroupComponent = container.AddComponent<LayoutPanelMediaFullscreenLayoutGroup>();
                                                            _fullscreenLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
                                                        }
                                                        LayoutRebuilder.MarkLayoutForRebuild(_rectTransformComponent);
                                                    }
                                }
        public bool isFullscreenLayout { get {return _layoutGroupType == LayoutGroupType.Fullscreen;} }

        public void SetRawImage(RawImage rawImageComponent, string backgroundFill, Color backgroundColor)
        {
            // Destroys the texture currently on the image before assigning another.
            // ambientBacklightTexture creates a new Texture2D on every read, so textures from
            // earlier calls would otherwise stay allocated.
            Destroy(rawImageComponent.texture);
            switch(backgroundFill)
            {
                // Uses the fill texture's blended average colour, or plain white when no texture
                // is found.
                case "ambient_color":
                rawImageComponent.color = this.ambientBacklightColor;
                rawImageComponent.texture = null;
                break;
                case "ambient_texture":
                rawImageComponent.color = backgroundColor;
                rawImageComponent.texture = this.ambientBacklightTexture;
                break;
                case "color":
                rawImageComponent.color = backgroundColor;
                rawImageComponent.texture = null;
                break;
                case "most_used_color":
                rawImageComponent.color = this.mostUsedColor;
                rawImageComponent.texture = null;
                break;
                // Transparent white, which shows nothing.
                case "none":
                rawImageComponent.color = new Color(1,1,1,0);
                rawImageComponent.texture = null;
                break;
                default:
                // Any other string, including null, lands here. Only fullscreen layouts derive a
                // background; the others stay transparent.
                if (isFullscreenLayout == true)
                {
                    var mediaForBackgroundFill = GetMediaForBackgroundFill();
                    // Table media gets a transparent background, and the break leaves the switch
                    // directly.
                    if (mediaForBackgroundFill != null && mediaForBackgroundFill.xml.GetString("@type") == "table")
                    {
                        rawImageComponent.color = new Color(1,1,1,0);
                        rawImageComponent.texture = null;
                        break;
                    }
                    // A share above 0.5, such as 0.6, picks the solid most-used colour. A share of
                    // 0.5 or less uses the ambient texture tinted by backgroundColor. Each of
                    // these getters repeats the GetTextureForBackgroundFill search.
                    if (percentOfMostUsedColor > 0.5f)
                    {
                        rawImageComponent.color = this.mostUsedColor;
                        rawImageComponent.texture = null;
                    }
                    else
                    {
                        rawImageComponent.color = backgroundColor;
                        rawImageComponent.texture = this.ambientBacklightTexture;
                    }
                }
                else
                {
                    rawImageComponent.color = new Color(1,1,1,0);
                    rawImageComponent.texture = null;
                }
                break;
            }

            // Marks layout, vertices and material dirty so the new colour and texture are redrawn.
            rawImageComponent.SetAllDirty();
        }

        /// <summary>
        /// Returns 0 when there is no texture, which sends the fullscreen default branch to the
        /// ambient texture.
        /// </summary>
        float percentOfMostUsedColor { get { var texture = GetTextureForBackgroundFill()
                                              ; if (texture != null) {return texture.GetPercentOfMostUsedColor();} return 0;} }
        /// <summary>
        /// Returns opaque white when no texture is found.
        /// </summary>
        Color mostUsedColor { get {var texture = GetTextureForBackgroundFill();
                                    if (texture != null) {return texture.GetMostUsedColor();} return new Color(1,1,1,1);} }

        /// <summary>
        /// Shrinks the fill texture into a new 8-pixel-wide Texture2D whose height keeps the aspect
        /// ratio. For 1920x1080, 8/1.78 is 4.5, truncated to 4, giving 8x4; 1080x1920 gives 8x14;
        /// 4000x500 gives 1, which is raised to 2. Clamp stops sampling at the edges from wrapping
        /// to the far side. The pixels are copied in with Blit and blended with white at 0.25.
        /// Without a texture, an 8x8 solid white one is returned.
        /// </summary>
        Texture2D ambientBacklightTexture { get { var texture = GetTextureForBackgroundFill()
                                                  ; if (texture != null) {int smallWidth = 8
                                                                         ; float aspectRatio = (float)texture.width / (float)texture.height
                                                                         ; int smallHeight = Mathf.Max(2 /*texture requires either width=1 or height=1 in order to be useful for blur*/
                                                                                                     , (int)((float)smallWidth / aspectRatio))
                                                                         ; var textureToReturn = new Texture2D(smallWidth
                                                                                                              ,smallHeight)
                                                                         ; textureToReturn.wrapMode = TextureWrapMode.Clamp
                                                                         ; textureToReturn.Blit(texture)
                                                                         ; textureToReturn.Blend(new Color(1f,1f,1f),0.25f)

                                                                         ; return textureToReturn;
                                                  }
                                                  else
                                                  { var texture2D = new Texture2D(8,8); texture2D.wrapMode = TextureWrapMode.Clamp; texture2D.MakeSolid(new Color(1,1,1,1)); return texture2D; } } }
        /// <summary>
        /// The fill texture's average colour blended with white at a 0.25 weight, or opaque white
        /// when there is no texture.
        /// </summary>
        Color ambientBacklightColor { get { var texture = GetTextureForBackgroundFill()
                                           ; if (texture != null) {return texture.GetAverageColor().Blend(new Color(1f,1f,1f),0.25f);}
                                             else { return new Color(1,1,1,1);} } }

        /// <summary>
        /// Returns null when GetMediaForBackgroundFill finds no suitable item.
        /// </summary>
        Texture GetTextureForBackgroundFill()
        {
            var media = GetMediaForBackgroundFill();
            if (media != null)
            {
                return media.GetTextureForBackgroundFill();
            }
            return null;
        }
        LoadedMedia GetMediaForBackgroundFill()
        {
            // A transform qualifies if it has LoadedMedia and is either not floated or the only
            // child of its parent.
            bool IsValidForUse(Transform t)
            {
                LoadedMedia loadedMedia;
                if (t.gameObject.TryGetComponent<LoadedMedia>(out loadedMedia) == true)
                {
                    if (loadedMedia.isFloated == false || t.parent.transform.childCount == 1)
                    {
                        return true;
                    }
                }
                return false;
            }

            // With a parent, every active fullscreen layout group among the parent's descendants
            // is searched first, and that can include this panel's own group. Each group is tried
            // through its immediate children, then through all its descendants starting with its
            // own transform. Only after that does the search fall back to this panel's immediate
            // children. Without a parent, only the immediate children are checked.
            if (this.gameObject.transform.parent != null)
            {
                // The following loop represents "is inside of and following an schema_block" behavior
                foreach(LayoutPanelMediaFullscreenLayoutGroup siblingLayoutPanelMedia in this.gameObject.transform.parent.gameObject.GetComponentsInChildren<LayoutPanelMediaFullscreenLayoutGroup>())
                {
                    foreach (Transform child in siblingLayoutPanelMedia.gameObject.transform)
                    {
                        if (IsValidForUse(child))
                        {
                            return child.gameObject.GetComponent<LoadedMedia>();
                        }
                    }
                    foreach (Transform child in siblingLayoutPanelMedia.gameObject.GetComponentsInChildren<Transform>())
                    {
                        if (IsValidForUse(child))
                        {
                            return child.gameObject.GetComponent<LoadedMedia>();
                        }
                    }
                }
                foreach(Transform child in container.transform)
                {
                    if (IsValidForUse(child))
                    {
                        return child.gameObject.GetComponent<LoadedMedia>();
                    }
                }
            }
            else
            {
                foreach(Transform child in container.transform)
                {
                    if (IsValidForUse(child))
                    {
                        return child.gameObject.GetComponent<LoadedMedia>();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reaches only the immediate LoadedMedia children present at the moment of assignment. The
        /// value is not stored, so items added later do not receive it.
        /// </summary>
        public bool showCallouts { set { foreach(Transform child in container.transform) {LoadedMedia loadedMedia = child.gameObject.GetComponent<LoadedMedia>(); if (loadedMedia != null) {loadedMedia.showCallouts = value;}}} }

        public void MediaControlCommand(MediaControl mediaControl)
        {
            var command = mediaControl.command;
            // Forwards the whole MediaControl to each immediate child that has a
            // LoadedMediaDriver.
            foreach(Transform child in container.transform)
            {
                LoadedMediaDriver loadedMediaDriver = child.gameObject.GetComponent<LoadedMediaDriver>();
                if (loadedMediaDriver != null)
                {
                    loadedMediaDriver.MediaControlCommand(mediaControl);
                }
            }
        }
    }
}
