/*
 * Shows one picture per branch of a picflip element, stacked in a shared container, and swaps
 * between them when a branch is highlighted. LoadMedia builds a child LoadedMedia for image 1 plus
 * one for each branch node, counts their ready events and, once all have arrived, makes a blank
 * white texture, shows the starting image and reports itself ready. HighlightBranch and
 * UnhighlightAllBranches go through MoveToImage into the currentImageNumber setter, which runs
 * SwitchDisplay with the transition named by @picflip_type. Every switch also feeds
 * RequestInteractionInstructions, whose memo of visited images decides when instructions appear
 * and when the trap is released.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Image numbers here are 1-based: image 1 sits at index 0 of _loadedMedia and branch b is
    /// image b+1. Branch control queries and zonepop throbber calls are answered from the child
    /// media.
    /// </summary>
    public class LoadedMediaDriverPicflip : LoadedMediaDriver, IBranchingControls, IBranchingHighlight, IBranchingZonepop, IKeyboardNavigationIgnorer
    {
        /// <summary>
        /// Holds the 1-based image numbers already seen or whose branch was completed before load;
        /// no number is added twice. Once its count equals the number of images the trap is
        /// released, and images already listed get no fresh instructions.
        /// </summary>
        private List<int> _visitedImageNumbersMemo = new List<int>();

        /// <summary>
        /// _width and _height hold the largest half of any child's maxSize; they size the blank
        /// texture and are passed to Flip.
        /// </summary>
        private float _width;

        private float _height;

        /// <summary>
        /// Index i holds image i+1, filled by LoadMedia in order: image 1 first, then each branch
        /// node in document order.
        /// </summary>
        private List<LoadedMedia> _loadedMedia;

        /// <summary>
        /// Written directly only at load; afterwards it changes through currentImageNumber so that
        /// the display switch runs.
        /// </summary>
        private int _currentImageNumber;

        /// <summary>
        /// True only when the element has its own top-level media node; otherwise image 1 borrows
        /// the first branch's media or an empty reference media, and MoveToImage never selects it.
        /// </summary>
        private bool _hasBaseImage;

        protected override void Start()
        {
            base.Start();
            LoadMedia();
        }

        private void LoadMedia()
        {
            // counter has two jobs: while children are built it is the number created so far,
            // which gives each branch its image number; afterwards each ready event lowers it, and
            // reaching zero means every child has reported ready.
            int counter = 0;
            Action<PageContentObject> onReadyToDisplay = null;
            onReadyToDisplay = delegate (PageContentObject target)
                {
                    // Unsubscribes so that each child lowers the counter only once.
                    target.OnReadyToDisplay -= onReadyToDisplay;
                    counter--;
                    // Example: children with maxSize 800x600 and 1000x400 leave _width at 500 and
                    // _height at 300.
                    this._width = Mathf.Max(this._width, ((ISizeLimited)target).maxSize.x / 2f);
                    this._height = Mathf.Max(this._height, ((ISizeLimited)target).maxSize.y / 2f);
                    target.Display();
                    if (counter == 0)
                    {
                        // A plain white texture of that size, truncated to whole pixels, becomes
                        // this driver's own texture.
                        Texture2D texture2D = new Texture2D((int)this._width, (int)this._height);
                        texture2D.MakeSolid(new Color(1f, 1f, 1f));
                        this.texture = texture2D;
                        // Starts on image 1 when there is a base image, otherwise on image 2, the
                        // first branch's picture. Passing the same number twice shows that image
                        // without animation, and RequestInteractionInstructions then records a
                        // first visit but schedules nothing.
                        this._currentImageNumber = (this._hasBaseImage ? 1 : 2);
                        this.SwitchDisplayNoTransition(this._currentImageNumber, this._currentImageNumber);
                        // Matches SwitchDisplayFlip, which also sets every child visible before
                        // flipping the new one.
                        if (this.xml.GetString("@picflip_type") == "flip")
                        {
                            for (int i = 0; i < this._loadedMedia.Count; i++)
                            {
                                this._loadedMedia[i].visible = true;
                            }
                        }
                        // Reported only after the last child is ready and the starting image is in
                        // place.
                        this.DispatchReadyToDisplay();
                    }
                };
            this._loadedMedia = new List<LoadedMedia>();
            counter = 0;
            // Image 1 is counted as visited from the start, so when there is no base image, and
            // MoveToImage never reaches it, the memo can still grow to the full image count.
            this._visitedImageNumbersMemo.Add(counter + 1);
            // Image 1 comes from the element's own media node if it has one, else from the first
            // branch's media, else from an empty reference media node; only the first case makes
            // it a base image the user can return to.
            if (this.xml.SelectNodes("media").Count > 0)
            {
                counter++;
                GameObject gameObject = new GameObject();
                LoadedMedia loadedMedia = gameObject.AddComponent<LoadedMedia>();
                loadedMedia.fullThemeXml = fullThemeXml;
                loadedMedia.localThemeXml = graphicsLocalThemeXml;
                loadedMedia.xml = this.xml.SelectSingleNode("media");
                loadedMedia.graphicsPath = this.graphicsPath;
                loadedMedia.xmlsPath = this.xmlsPath;
                loadedMedia.startVisible = true;
                loadedMedia.useTransition = false;
                // Borders are turned off in fullscreen layouts and for formula media.
                loadedMedia.showBorder = !this.isFullscreenLayout && LoadedMediaDriverPicflip.AllowBorder(loadedMedia.xml);
                gameObject.transform.SetParent(this.container.transform, false);
                loadedMedia.OnReadyToDisplay += onReadyToDisplay;
                // Hidden until the first SwitchDisplayNoTransition picks which image shows.
                loadedMedia.visible = false;
                this._loadedMedia.Add(loadedMedia);
                this._hasBaseImage = true;
                this.AddSubMediaControlBranchListeners(loadedMedia);
            }
            else if (this.xml.SelectNodes("branch").Count > 0 && this.xml.SelectSingleNode("branch[1]/media") != null)
            {
                counter++;
                GameObject gameObject2 = new GameObject();
                LoadedMedia loadedMedia2 = gameObject2.AddComponent<LoadedMedia>();
                loadedMedia2.fullThemeXml = fullThemeXml;
                loadedMedia2.localThemeXml = graphicsLocalThemeXml;
                loadedMedia2.xml = this.xml.SelectSingleNode("branch[1]/media");
                loadedMedia2.graphicsPath = this.graphicsPath;
                loadedMedia2.xmlsPath = this.xmlsPath;
                loadedMedia2.startVisible = true;
                loadedMedia2.useTransition = false;
                loadedMedia2.showBorder = !this.isFullscreenLayout && LoadedMediaDriverPicflip.AllowBorder(loadedMedia2.xml);
                gameObject2.transform.SetParent(this.container.transform, false);
                loadedMedia2.OnReadyToDisplay += onReadyToDisplay;
                loadedMedia2.visible = false;
                this._loadedMedia.Add(loadedMedia2);
                this._hasBaseImage = false;
                this.AddSubMediaControlBranchListeners(loadedMedia2);
            }
            else
            {
                counter++;
                GameObject gameObject3 = new GameObject();
                LoadedMedia loadedMedia3 = gameObject3.AddComponent<LoadedMedia>();
                loadedMedia3.fullThemeXml = fullThemeXml;
                loadedMedia3.localThemeXml = graphicsLocalThemeXml;
                loadedMedia3.xml = XmlNodeExtensions.Create("<media type=\"reference\"></media>", false);
                loadedMedia3.graphicsPath = this.graphicsPath;
                loadedMedia3.xmlsPath = this.xmlsPath;
                loadedMedia3.startVisible = true;
                loadedMedia3.useTransition = false;
                loadedMedia3.showBorder = !this.isFullscreenLayout && LoadedMediaDriverPicflip.AllowBorder(loadedMedia3.xml);
                gameObject3.transform.SetParent(this.container.transform, false);
                loadedMedia3.OnReadyToDisplay += onReadyToDisplay;
                loadedMedia3.visible = false;
                this._loadedMedia.Add(loadedMedia3);
                this._hasBaseImage = false;
                this.AddSubMediaControlBranchListeners(loadedMedia3);
            }
            // Each branch node adds one image, numbered 2, 3 and so on in document order.
            foreach (XmlNode node2 in this.xml.SelectNodes("branch"))
            {
                // A branch completed earlier counts as visited, so it gets no fresh instructions
                // and does not hold back the trap release. Example: with a base image, counter is
                // 1 when the first branch is reached, so image 2 is recorded.
                if (Location.HasBeenCompleted(node2))
                {
                    this._visitedImageNumbersMemo.Add(counter + 1);
                }
                counter++;
                GameObject gameObject4 = new GameObject();
                LoadedMedia item = gameObject4.AddComponent<LoadedMedia>();
                item.fullThemeXml = this.fullThemeXml;
                item.localThemeXml = this.graphicsLocalThemeXml;
                // A branch without its own media reuses the element's top-level media, or an empty
                // reference media if there is none, so every branch still gets an image.
                item.xml = ((node2.SelectSingleNode("media") != null) ? node2.SelectSingleNode("media") : (this.xml.SelectNodes("media").Count > 0 ? this.xml.SelectSingleNode("media") : XmlNodeExtensions.Create("<media type=\"reference\"></media>", false)));
                item.graphicsPath = this.graphicsPath;
                item.xmlsPath = this.xmlsPath;
                item.startVisible = true;
                item.useTransition = false;
                item.showBorder = !this.isFullscreenLayout && LoadedMediaDriverPicflip.AllowBorder(item.xml);
                gameObject4.transform.SetParent(this.container.transform, false);
                item.OnReadyToDisplay += onReadyToDisplay;
                item.visible = false;
                this._loadedMedia.Add(item);
                this.AddSubMediaControlBranchListeners(item);
            }
            // Sibling order then decides which image draws on top, which is why the crossfade and
            // no-transition switches call SetAsLastSibling on the new image.
            this.container.AddComponent<OverlapLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// Only formula media loses its border; a null node or any other type keeps it.
        /// </summary>
        private static bool AllowBorder(XmlNode media)
        {
            if (media != null)
            {
                if (media.GetString("@type") == "formula")
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Checks the current image first, then every child, so a control on any image counts.
        /// </summary>
        public bool HasControlForBranch(int branchNumber)
        {
            if (this.GetLoadedMedia(this.currentImageNumber).HasControlForBranch(branchNumber))
            {
                return true;
            }
            foreach (LoadedMedia item in this._loadedMedia)
            {
                if (item.HasControlForBranch(branchNumber))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers the current image's control rect, then the first child that has a control for
        /// the branch; with no match it still asks image 1.
        /// </summary>
        public Rect ControlRectBranch(int branchNumber)
        {
            if (this.GetLoadedMedia(this.currentImageNumber).HasControlForBranch(branchNumber))
            {
                return this.GetLoadedMedia(this.currentImageNumber).ControlRectBranch(branchNumber);
            }
            foreach (LoadedMedia item in this._loadedMedia)
            {
                if (item.HasControlForBranch(branchNumber))
                {
                    return item.ControlRectBranch(branchNumber);
                }
            }
            return this.GetLoadedMedia(1).ControlRectBranch(branchNumber);
        }

        /// <summary>
        /// Takes the controls from the current image, or else from the first child that has any,
        /// and returns an empty list when none does.
        /// </summary>
        public List<Control> ControlsForBranch(int branchNumber)
        {
            List<Control> list = new List<Control>();
            if (this.GetLoadedMedia(this.currentImageNumber).HasControlForBranch(branchNumber))
            {
                list.AddRange(this.GetLoadedMedia(this.currentImageNumber).ControlsForBranch(branchNumber));
            }
            else
            {
                foreach (LoadedMedia item in this._loadedMedia)
                {
                    if (item.HasControlForBranch(branchNumber))
                    {
                        list.AddRange(item.ControlsForBranch(branchNumber));
                        break;
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Branch b shows image b+1, e.g. branch 1 shows image 2; respondingToControl is not used.
        /// </summary>
        public void HighlightBranch(int branchNumber, bool respondingToControl)
        {
            this.MoveToImage(branchNumber + 1);
        }

        /// <summary>
        /// Returning to image 1 is ignored when there is no base image, so the last branch image
        /// stays shown.
        /// </summary>
        public void UnhighlightAllBranches()
        {
            this.MoveToImage(1);
        }

        /// <summary>
        /// Throbber calls go to every child, not only the image on show.
        /// </summary>
        public void ShowZonePopThrobber(int branchNumber)
        {
            foreach (LoadedMedia item in this._loadedMedia)
            {
                item.ShowZonePopThrobber(branchNumber);
            }
        }

        public void HideAllZonepopThrobbers()
        {
            foreach (LoadedMedia item in this._loadedMedia)
            {
                item.HideAllZonepopThrobbers();
            }
        }

        public void ShowAllZonepopThrobbers(bool allowRandomNavigation)
        {
            foreach (LoadedMedia item in this._loadedMedia)
            {
                item.ShowAllZonepopThrobbers(allowRandomNavigation);
            }
        }

        /// <summary>
        /// Accepts any number above 1, and 1 only when there is a base image; zero and negative
        /// numbers are ignored.
        /// </summary>
        private void MoveToImage(int imageNumber)
        {

            if (imageNumber > 1 || (imageNumber == 1 && this._hasBaseImage))
            {
                this.currentImageNumber = imageNumber;
            }
        }

        /// <summary>
        /// Setting a different value runs SwitchDisplay with the old and new numbers before storing
        /// the new one; setting the same value does nothing.
        /// </summary>
        private int currentImageNumber
        {
            get
            {
                return this._currentImageNumber;
            }
            set
            {
                if (this._currentImageNumber != value)
                {
                    this.SwitchDisplay(this._currentImageNumber, value);
                    this._currentImageNumber = value;
                }
            }
        }

        private void SwitchDisplay(int currentImageNumber, int newImageNumber)
        {
            if (this.xml.GetString("@picflip_type") == "flip")
            {
                this.SwitchDisplayFlip(currentImageNumber, newImageNumber);
            }
            else if (this.xml.GetString("@picflip_type") == "crossfade")
            {
                this.SwitchDisplayCrossfade(currentImageNumber, newImageNumber);
            }
            else if (this.xml.GetString("@picflip_type") == "none")
            {
                this.SwitchDisplayNoTransition(currentImageNumber, newImageNumber);
            }
            else
            {
                this.SwitchDisplayCrossfade(currentImageNumber, newImageNumber);
            }
            // A video on the outgoing image is stopped even in screenshot mode; auto-play and
            // announcements below are skipped there.
            LoadedMediaDriverVideo component = this.GetLoadedMedia(currentImageNumber).GetComponent<LoadedMediaDriverVideo>();
            if (component != null)
            {
                component.Stop();
            }
            if (!PlatformSettings.screenshotMode)
            {
                // @auto_start defaults to true, so a video child plays unless its media sets it
                // false.
                if (this.GetLoadedMedia(newImageNumber).xml.GetBool("@auto_start", true))
                {
                    component = this.GetLoadedMedia(newImageNumber).GetComponent<LoadedMediaDriverVideo>();
                    if (component != null)
                    {
                        component.Play();
                    }
                }
                // The change is announced only when a screen reader exists and the new image
                // carries an IAccessible component.
                if (ScreenReader.Instance != null && this.GetLoadedMedia(newImageNumber).TryGetComponent<IAccessible>(out IAccessible accessible))
                {
                    ScreenReader.Instance.AnnouncePicflipImageChanged(xml, currentImageNumber, newImageNumber, accessible);
                }
            }
        }

        /// <summary>
        /// Moves the new image on top and fades it in over 0.25 s while every other child fades
        /// out, then asks for instructions once the fade ends.
        /// </summary>
        private void SwitchDisplayCrossfade(int currentImageNumber, int newImageNumber)
        {
            float num = 0.25f;
            for (int i = 0; i < this._loadedMedia.Count; i++)
            {
                if (i == newImageNumber - 1)
                {
                    this._loadedMedia[i].transform.SetAsLastSibling();
                    this._loadedMedia[i].FadeIn(num);
                }
                else
                {
                    this._loadedMedia[i].FadeOut(num);
                }
            }
            this.RequestInteractionInstructions(currentImageNumber, newImageNumber, num);
        }

        /// <summary>
        /// Makes every child visible and flips only the new one over 0.5 s using the half sizes in
        /// _width and _height; the others are not hidden.
        /// </summary>
        private void SwitchDisplayFlip(int currentImageNumber, int newImageNumber)
        {

            float num = 0.5f;
            for (int i = 0; i < this._loadedMedia.Count; i++)
            {
                this._loadedMedia[i].visible = true;
                if (i == newImageNumber - 1)
                {
                    this._loadedMedia[i].Flip(num, this._width, this._height);
                }
            }
            this.RequestInteractionInstructions(currentImageNumber, newImageNumber, num);
        }

        /// <summary>
        /// Shows only the new image, on top, and hides the rest; the zero delay becomes the 0.01 s
        /// minimum in RequestInteractionInstructions.
        /// </summary>
        private void SwitchDisplayNoTransition(int currentImageNumber, int newImageNumber)
        {

            float delay = 0f;
            for (int i = 0; i < this._loadedMedia.Count; i++)
            {
                if (i == newImageNumber - 1)
                {
                    this._loadedMedia[i].transform.SetAsLastSibling();
                    this._loadedMedia[i].visible = true;
                }
                else
                {
                    this._loadedMedia[i].visible = false;
                }
            }
            this.RequestInteractionInstructions(currentImageNumber, newImageNumber, delay);
        }

        /// <summary>
        /// Maps a 1-based image number to its child and returns null outside 1 to Count, e.g. for 0
        /// or Count+1.
        /// </summary>
        private LoadedMedia GetLoadedMedia(int imageNumber)
        {
            if (imageNumber > 0 && imageNumber <= this._loadedMedia.Count)
            {
                return this._loadedMedia[imageNumber - 1];
            }
            return null;
        }

        /// <summary>
        /// Pausing pauses every child's driver, while resuming wakes only the current image's, so
        /// hidden images stay paused.
        /// </summary>
        public override bool paused
        {
            get
            {
                return base.paused;
            }
            set
            {

                base.paused = value;
                if (base.paused)
                {
                    for (int i = 0; i < this._loadedMedia.Count; i++)
                    {

                        this._loadedMedia[i].GetComponent<LoadedMediaDriver>().paused = true;
                    }
                }
                else
                {
                    this.GetLoadedMedia(this.currentImageNumber).GetComponent<LoadedMediaDriver>().paused = false;
                }
            }
        }

        /// <summary>
        /// The delay is at least 0.01 s. A revisited image only cancels any pending request and
        /// dismisses what is shown. A first visit is recorded; if the image changed, old
        /// instructions are dismissed and a call to RequestInteractionInstructions is scheduled by
        /// name after the transition's delay. Example: with 4 images and memo [1,3], visiting 2 and
        /// then 4 brings the count to 4 and releases the trap.
        /// </summary>
        private void RequestInteractionInstructions(int currentImageNumber, int newImageNumber, float delay = 0.01f)
        {
            delay = Mathf.Max(0.01f, delay);
            if (this._visitedImageNumbersMemo.Contains(newImageNumber))
            {
                if (currentImageNumber != newImageNumber)
                {
                    base.CancelInvoke("RequestInteractionInstructions");
                    this.DismissInteractionInstructions();
                    return;
                }
            }
            else
            {
                this._visitedImageNumbersMemo.Add(newImageNumber);
                if (currentImageNumber != newImageNumber)
                {
                    base.CancelInvoke("RequestInteractionInstructions");
                    this.DismissInteractionInstructions();
                    base.Invoke("RequestInteractionInstructions", delay);
                }
                // The trap is released only on this first-visit path, when every image number is
                // in the memo.
                if (this._visitedImageNumbersMemo.Count == this._loadedMedia.Count)
                {
                    this.DispatchTrapReleased();
                }
            }
        }

        /// <summary>
        /// Runs from the delayed Invoke and passes the current image's instructions on only when
        /// there are any.
        /// </summary>
        private void RequestInteractionInstructions()
        {
            List<InteractionInstruction> currentImageInteractionInstructions = this.GetCurrentImageInteractionInstructions();
            if (currentImageInteractionInstructions.Count > 0)
            {
                this.RequestInteractionInstructions(currentImageInteractionInstructions);
            }
        }

        /// <summary>
        /// Returns an empty list when the container is missing or the current number is out of
        /// range; the child is asked with an empty main text.
        /// </summary>
        protected List<InteractionInstruction> GetCurrentImageInteractionInstructions()
        {
            List<InteractionInstruction> list = new List<InteractionInstruction>();
            if (this.imagesContainer != null)
            {
                LoadedMedia loadedMedia = this.GetLoadedMedia(this.currentImageNumber);
                if (loadedMedia != null)
                {
                    list.AddRange(loadedMedia.GetComponent<LoadedMedia>().GetInteractionInstructions(""));
                }
            }
            return list;
        }

        public override bool requiresInteractionIcon
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Ignores mainInstructionText and returns a new list holding the current image's
        /// instructions.
        /// </summary>
        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            List<InteractionInstruction> list = new List<InteractionInstruction>();
            list.AddRange(this.GetCurrentImageInteractionInstructions());
            return list;
        }

        private GameObject imagesContainer
        {
            get
            {
                return this.container;
            }
        }

        /// <summary>
        /// Explicit interface member that hands back this component's own GameObject.
        /// </summary>
        GameObject IKeyboardNavigationIgnorer.gameObject => gameObject;
    }
}
