/*
 * Builds a drag-and-drop question page from its XML (background media, drop targets and draggable
 * items) and scores how many draggers end up correct. Start creates a 1600x1200 item container
 * with a media container inside. LoadFirstGraphic then loads the first media node only to measure
 * it, and _graphicScale is derived before ContinueLoading hands the XML to ProcessXml.
 * PreProcessNode builds LoadedMedia, drop target and dragger components, each copying that scale.
 * Once everything is ready, the containers receive layout components and the check button is
 * enabled. Drag events route through the page to hover, snap and place draggers, and CheckAnswers
 * spends tries and shows remediation, whose dismissal dispatches completion once _passed is set.
 */
namespace Zalnonex.Platform.PagePresenters
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using System.Xml;
    using PageContentObjects;
    using Extensions;
    using Platform.Layout;
    using InteractionTrapping;
    using UserInterface.Buttons;
    using UserInterface.Windows;

    /// <summary>
    /// Keeps the lists of every dragger and drop target it creates, in XML node order; all
    /// checking, hovering, sizing and instruction loops walk these two lists.
    /// </summary>
    public class DragAndDropPage : PagePresenterBase
    {
        private GameObject _mediacontainer;
        private GameObject _dragAndDropItemContainer;
        private GameObject _draggerContainer;
        private GameObject _dropTargetContainer;
        /// <summary>
        /// Holds the temporary measuring object from LoadFirstGraphic, which
        /// OnFirstGraphicLoadComplete destroys as soon as its size is read.
        /// </summary>
        private GameObject _firstGraphic; 
        /// <summary>
        /// Stays 1 when the first media node is not displayable media; otherwise it is replaced
        /// before any dragger or drop target copies it.
        /// </summary>
        private float _graphicScale = 1f;
        /// <summary>
        /// Becomes true once checking ends, either with all draggers correct or with no tries left,
        /// so it marks a finished question rather than a right answer.
        /// </summary>
        private bool _passed;
        /// <summary>
        /// Set from the dnd node's numberOfTries attribute (int.MaxValue when missing) and
        /// decremented on each CheckAnswers call.
        /// </summary>
        private int _numberOfTriesRemaining;

        private List<DragAndDropItemDragger> _draggers;
        private List<DragAndDropItemDropTarget> _dropTargets;

        protected override void Start()
        {
            base.Start();

            _passed = false;
            _numberOfTriesRemaining = 0;

            _draggers = new List<DragAndDropItemDragger>();
            _dropTargets = new List<DragAndDropItemDropTarget>();

            // The item container is a fixed 1600x1200 rect that ignores the parent layout; it
            // holds the media, both layout containers and any dragger or drop target with its own
            // position. It is parented to the page only in PreProcessRootNode.
            _dragAndDropItemContainer = new GameObject("Drag and Drop Item Container");
            var rt2 = _dragAndDropItemContainer.AddComponent<RectTransform>();
            rt2.sizeDelta = new Vector2(1600f, 1200f);
            _dragAndDropItemContainer.AddComponent<LayoutElement>().ignoreLayout = true;

            _mediacontainer = new GameObject("Media Container");
            _mediacontainer.transform.SetParent(_dragAndDropItemContainer.transform, false);

            // Full anchors with zero sizeDelta make the media container exactly cover the
            // 1600x1200 item container.
            var rt1 = _mediacontainer.AddComponent<RectTransform>();
            rt1.anchorMin = new Vector2(0f, 0f);
            rt1.anchorMax = new Vector2(1f, 1f);
            rt1.pivot = new Vector2(0.5f, 0.5f);
            rt1.sizeDelta = new Vector2(0f, 0f);

            var mediaLayout = _mediacontainer.AddComponent<LayoutPanelMediaFullscreenLayoutGroup>();
            // Alignment follows which coordinates the first media node gives: x and y pin it upper
            // left, x alone middle left, y alone upper center, neither centers it.
            if(xml.NodeHasValue("media[1]/@x") && xml.NodeHasValue("media[1]/@y"))
            {
                mediaLayout.childAlignment = TextAnchor.UpperLeft;
            }
            else if(xml.NodeHasValue("media[1]/@x"))
            {
                mediaLayout.childAlignment = TextAnchor.MiddleLeft;
            }
            else if(xml.NodeHasValue("media[1]/@y"))
            {
                mediaLayout.childAlignment = TextAnchor.UpperCenter;
            }
            else
            {
                mediaLayout.childAlignment = TextAnchor.MiddleCenter;
            }

            // Must come last in Start, because the measuring load decides _graphicScale before
            // ProcessXml builds the items that copy it.
            LoadFirstGraphic();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Destroys the objects created by Start, LoadFirstGraphic and PreProcessNode; the two
            // dnd containers are still null if no dnd node was processed.
            Destroy(_mediacontainer);
            Destroy(_dragAndDropItemContainer);
            Destroy(_draggerContainer);
            Destroy(_dropTargetContainer);

            Destroy(_firstGraphic);
        }

        private void LoadFirstGraphic()
        {
            // Only the first media node is measured. It loads hidden and without transition, and
            // ContinueLoading waits for its OnReadyToDisplay event; otherwise loading continues at
            // once with scale 1.
            var mediaNode = xml.SelectSingleNode("media[1]");
            if(mediaNode.IsDisplayableMedia())
            {
                var go = new GameObject();
                var loadedMedia = go.AddComponent<LoadedMedia>();
                pageContentObjectDisplayer.Add(loadedMedia);
                loadedMedia.fullThemeXml = fullThemeXml;
                loadedMedia.localThemeXml = localThemeXml.SelectSingleNode("graphic");
                loadedMedia.xml = mediaNode;
                loadedMedia.graphicsPath = Location.graphicsPath;
                loadedMedia.xmlsPath = Location.xmlsPath;
                loadedMedia.startVisible = false;
                loadedMedia.useTransition = false;
                loadedMedia.OnReadyToDisplay += OnFirstGraphicLoadComplete;

                go.transform.SetParent(this.gameObject.transform, false);

                _firstGraphic = go;
            }
            else
            {
                ContinueLoading();
            }
        }

        private void OnFirstGraphicLoadComplete(PageContentObject target)
        {
            var loadedMedia = (LoadedMedia)target;

            // Declared width and height attributes are doubled, like the text-safe attributes in
            // PreProcessNode; without them the loaded texture size is used.
            float w;
            if(loadedMedia.xml.NodeHasValue("@width"))
            {
                w = loadedMedia.xml.GetFloat("@width") * 2f;
            }
            else
            {
                w = loadedMedia.textureSize.x;
            }

            float h;
            if(loadedMedia.xml.NodeHasValue("@height"))
            {
                h = loadedMedia.xml.GetFloat("@height") * 2f;
            }
            else
            {
                h = loadedMedia.textureSize.y;
            }

            // The scale is the tighter of the two ratios against the 1600x1200 size, halved.
            // Example: width 800 and height 400 give w 1600 and h 800, so min(1, 0.667) / 2 =
            // 0.333.
            _graphicScale = Mathf.Min(w / 1600f, h / 1200f) / 2f;

            // Only the measured size survives this point; then the normal XML pass starts.
            DestroyImmediate(loadedMedia.gameObject);
            ContinueLoading();
        }

        private void ContinueLoading()
        {
            ProcessXml(xml, true);
        }

        protected override bool PreProcessRootNode(XmlNode node)
        {
            // create the media group
            _dragAndDropItemContainer.transform.SetParent(gameObject.transform, false);
            // Being first among the page's children makes the item container render behind
            // siblings added later, since Unity UI draws earlier siblings first.
            _dragAndDropItemContainer.transform.SetAsFirstSibling();

            // Both buttons start visible but disabled: Check Answers is enabled in
            // AllItemsDisplayed, and Show Answers only after a final result in
            // OnDismissedRemediationWindowNotAllCorrect.
            if(useShowAnswers)
            {
                ShowButton(InteractionButtonMessage.Types.ShowAnswers);
                DisableButton(InteractionButtonMessage.Types.ShowAnswers);
            }

            if(useCheckAnswersButton)
            {
                ShowButton(InteractionButtonMessage.Types.CheckAnswers);
                DisableButton(InteractionButtonMessage.Types.CheckAnswers);
            }

            return false;
        }

        protected override bool PreProcessNode(XmlNode child)
        {
            if(child.LocalName == "dnd")
            {
                // Without numberOfTries the count starts at int.MaxValue, so tries never run out
                // in practice; useShowAnswers reads the same attribute.
                _numberOfTriesRemaining = child.GetInt("@numberOfTries", int.MaxValue);

                // Theme values are halved here and every value read back is doubled, so defaults
                // reproduce theme sizes. Example: content width 1000 becomes 500, the default 500
                // * 0.5 = 250 doubles to 500, half the content width; height defaults to the full
                // content height.
                var textSafeRect = new Rect(
                    localThemeXml.GetFloat("content_rectangle/x") / 2f,
                    localThemeXml.GetFloat("content_rectangle/y") / 2f,
                    localThemeXml.GetFloat("content_rectangle/width") / 2f,
                    localThemeXml.GetFloat("content_rectangle/height") / 2f);

                // create the drop targets
                _dropTargetContainer = new GameObject("DropTargetContainer");
                _dropTargetContainer.transform.SetParent(_dragAndDropItemContainer.transform, false);
                var rtDT = _dropTargetContainer.AddComponent<RectTransform>();
                // Anchored and pivoted top left, so x moves right and the negated y moves down
                // from the item container's top edge.
                rtDT.anchorMin = new Vector2(0f, 1f);
                rtDT.anchorMax = new Vector2(0f, 1f);
                rtDT.pivot = new Vector2(0f, 1f);
                rtDT.anchoredPosition = new Vector2(
                    child.GetFloat("dropTargets/@textSafeAreaX", textSafeRect.x) * 2f, 
                    -child.GetFloat("dropTargets/@textSafeAreaY", textSafeRect.y) * 2f);
                rtDT.sizeDelta = new Vector2(
                    child.GetFloat("dropTargets/@textSafeAreaWidth", textSafeRect.width * 0.5f) * 2f, 
                    child.GetFloat("dropTargets/@textSafeAreaHeight", textSafeRect.height) * 2f);

                var dropTargetNodes = child.SelectNodes("dropTargets/dropTarget");
                foreach(XmlNode dropTargetNode in dropTargetNodes)
                {
                    var go = new GameObject();

                    var dropTargetComponent = go.AddComponent<DragAndDropItemDropTarget>();        
                    pageContentObjectDisplayer.Add(dropTargetComponent);

                    dropTargetComponent.fullThemeXml = fullThemeXml;
                    dropTargetComponent.localThemeXml = localThemeXml.SelectSingleNode("drag_and_drop_page");
                    dropTargetComponent.xml = dropTargetNode;
                    dropTargetComponent.startVisible = true;
                    dropTargetComponent.useTransition = false;
                    // Each drop target copies the scale measured earlier, so a later change to
                    // _graphicScale would not reach it.
                    dropTargetComponent.graphicScale = _graphicScale;

                    // Targets with their own position go straight into the item container, outside
                    // the drop target container that later receives the DragAndDropItemContainer
                    // component.
                    if(dropTargetComponent.hasPosition)
                    {
                        go.transform.SetParent(_dragAndDropItemContainer.transform, false);
                    }
                    else
                    {
                        go.transform.SetParent(_dropTargetContainer.transform, false);
                    }

                    _dropTargets.Add(dropTargetComponent);
                }

                // create the draggers
                _draggerContainer = new GameObject("DraggerContainer");
                _draggerContainer.transform.SetParent(_dragAndDropItemContainer.transform, false);
                var rtD = _draggerContainer.AddComponent<RectTransform>();
                rtD.anchorMin = new Vector2(0f, 1f);
                rtD.anchorMax = new Vector2(0f, 1f);
                rtD.pivot = new Vector2(0f, 1f);
                rtD.anchoredPosition = new Vector2(
                    child.GetFloat("draggers/@textSafeAreaX", textSafeRect.x) * 2f, 
                    -child.GetFloat("draggers/@textSafeAreaY", textSafeRect.y) * 2f);
                rtD.sizeDelta = new Vector2(
                    child.GetFloat("draggers/@textSafeAreaWidth", textSafeRect.width * 0.5f) * 2f, 
                    child.GetFloat("draggers/@textSafeAreaHeight", textSafeRect.height) * 2f);

                var draggerNodes = child.SelectNodes("draggers/dragger");
                foreach(XmlNode draggerNode in draggerNodes)
                {
                    var go = new GameObject();

                    var draggerComponent = go.AddComponent<DragAndDropItemDragger>();        
                    pageContentObjectDisplayer.Add(draggerComponent);

                    draggerComponent.fullThemeXml = fullThemeXml;
                    draggerComponent.localThemeXml = localThemeXml.SelectSingleNode("drag_and_drop_page");
                    draggerComponent.xml = draggerNode;
                    // Unlike drop targets, draggers start hidden.
                    draggerComponent.startVisible = false;
                    draggerComponent.useTransition = false;
                    draggerComponent.graphicScale = _graphicScale;

                    // The page handles every drag event itself, because placing a dragger needs
                    // all drop targets at once.
                    draggerComponent.OnBeginDrag += OnDraggerBeginDrag;
                    draggerComponent.OnDrag += OnDraggerDrag;
                    draggerComponent.OnEndDrag += OnDraggerEndDrag;

                    // The same split as for drop targets; RandomizeDraggersWithPositions later
                    // shuffles only the positioned ones.
                    if(draggerComponent.hasPosition) 
                    {
                        go.transform.SetParent(_dragAndDropItemContainer.transform, false);
                    }
                    else
                    {
                        go.transform.SetParent(_draggerContainer.transform, false);
                    }

                    _draggers.Add(draggerComponent);
                }

                // Returns true for the dnd and media nodes this page builds itself and false for
                // every other node.
                return true;
            }
            else if (child.LocalName == "media")
            {
                // Extra media uses the page's own visibility and transition settings, unlike the
                // hidden measuring copy, and is centered in the media container.
                var go = new GameObject();
                var mediaComponent = go.AddComponent<LoadedMedia>();  
                pageContentObjectDisplayer.Add(mediaComponent);
                mediaComponent.fullThemeXml = fullThemeXml;
                mediaComponent.localThemeXml = localThemeXml.SelectSingleNode("graphic");
                mediaComponent.xml = child;
                mediaComponent.graphicsPath = Location.graphicsPath;
                mediaComponent.xmlsPath = Location.xmlsPath;
                mediaComponent.startVisible = startVisible;
                mediaComponent.useTransition = useTransition;

                go.transform.SetParent(_mediacontainer.transform, false);
                var rt1 = mediaComponent.GetComponent<RectTransform>();
                rt1.anchorMin = new Vector2(0.5f, 0.5f);
                rt1.anchorMax = new Vector2(0.5f, 0.5f);
                rt1.pivot = new Vector2(0.5f, 0.5f);
                rt1.sizeDelta = new Vector2(0f, 0f);

                return true;
            }

            return false;
        }

        protected override void AllItemsReadyToDisplay()
        {
            // The containers exist only if a dnd node was processed.
            if (_draggerContainer != null)
            {
                var layoutGroup = _draggerContainer.AddComponent<DragAndDropItemContainer>() as DragAndDropItemContainer;
                layoutGroup.layoutType = xml.GetString("dnd/@draggersLayout");
                // Only draggers take randomizeChildOrder from the randomized attribute; drop
                // targets always keep XML order.
                layoutGroup.randomizeChildOrder = xml.GetBool("dnd/@randomized");
                layoutGroup.hasTextSafeArea = xml.SelectSingleNode("dnd/draggers").NodeHasTextSafeArea();
            }

            if (_dropTargetContainer != null)
            {
                var layoutGroup = _dropTargetContainer.AddComponent<DragAndDropItemContainer>() as DragAndDropItemContainer;
                layoutGroup.layoutType = xml.GetString("dnd/@dropTargetsLayout");
                layoutGroup.randomizeChildOrder = false;
                layoutGroup.hasTextSafeArea = xml.SelectSingleNode("dnd/dropTargets").NodeHasTextSafeArea();
            }

            // In knowledge check debug mode, positioned draggers keep their XML positions, while
            // the dragger container's randomizeChildOrder above is set regardless of that mode.
            if(xml.GetBool("dnd/@randomized") && !PlatformSettings.knowledgeCheckDebugMode)
            {
                RandomizeDraggersWithPositions();
            }

            base.AllItemsReadyToDisplay();
        }

        private void RandomizeDraggersWithPositions()
        {
            // Collects the positioned draggers, then swaps each one's local position with a random
            // member of that set, possibly itself. Example: with A, B, C at pA, pB, pC, if A picks
            // index 2, A moves to pC and C to pA.
            var positionedDraggers = new List<DragAndDropItemDragger>();
            foreach(var dragger in _draggers)
            {
                if(dragger.hasPosition)
                {
                    positionedDraggers.Add(dragger);
                }
            }

            foreach(var dragger in positionedDraggers)
            {
                var rand = Random.Range(0, positionedDraggers.Count);

                // Both positions are read before either is set, so neither is lost in the swap.
                var p1 = dragger.transform.localPosition;
                var p2 = positionedDraggers[rand].transform.localPosition;
                dragger.SetLocalPosition(p2);
                positionedDraggers[rand].SetLocalPosition(p1);
            }
        }

        protected override void AllItemsDisplayed()
        {
            if(useCheckAnswersButton)
            {
                // Check Answers becomes clickable only once every item is displayed.
                EnableButton(InteractionButtonMessage.Types.CheckAnswers);
            }

            base.AllItemsDisplayed();
        }

        protected override void OnClickCheckAnswers(ButtonBase target)
        {
            CheckAnswers();
        }

        protected override void OnClickShowAnswers(ButtonBase target)
        {
            ShowAnswer();
        }

        protected override void OnClickShowMyAnswers(ButtonBase target)
        {
            ShowMyAnswer();
        }

        private void OnDraggerBeginDrag(DragAndDropItemDragger target)
        {
            // A picked-up dragger leaves whatever target held it, and every drop target fits
            // itself to it while the dragging flag is set.
            target.ReturnToAnswerPool();
            FitDropTargetsToDragger(target);
            SetDropTargetsDraggingState(true);
        }

        private void OnDraggerDrag(DragAndDropItemDragger target)
        {
            // Runs on each drag update: all hover flags are cleared, then the closest intersecting
            // target snaps the dragger if close enough and is hovered only if it would accept it.
            var closestIntersectingDropTarget = GetClosestIntersectingDropTarget(target);
            SetDropTargetsUnhovered();

            if(closestIntersectingDropTarget != null)
            {
                closestIntersectingDropTarget.SnapIfInSnappingDistance(target);

                if(closestIntersectingDropTarget.WillAcceptDragger(target))
                {
                    closestIntersectingDropTarget.hovered = true;
                }
            }

            // Stored even when the target would refuse the dragger, or null when none intersects;
            // OnDraggerEndDrag checks acceptance again.
            target.currentDropTarget = closestIntersectingDropTarget;
        }

        private void OnDraggerEndDrag(DragAndDropItemDragger target)
        {
            // If target has a drop target, move it to that drop target
            // otherwise, return it to the answer pool

            var dropTarget = target.currentDropTarget;
            if(dropTarget != null)
            {
                // Acceptance is rechecked at drop time, and a refused dragger goes back to the
                // answer pool.
                if(dropTarget.WillAcceptDragger(target))
                {
                    dropTarget.AddDragger(target);
                }
                else
                {
                    target.ReturnToAnswerPool();
                }
                dropTarget.hovered = false;
                // cascadeDraggers is set on the target under the dragger whether it was accepted
                // or not.
                dropTarget.cascadeDraggers = true;
            }
            else
            {
                target.ReturnToAnswerPool();
            }
           
            // cleanup
            SetDropTargetsUnhovered();
            // Undoes OnDraggerBeginDrag in turn: sizes from FitToDragger are restored, then the
            // dragging flag is cleared.
            RestoreDropTargetsSize();
            SetDropTargetsDraggingState(false);

            // With checkAnswersWhenDropped each drop spends a try, and useCheckAnswersButton is
            // false, so no button is used.
            if(xml.GetBool("dnd/@checkAnswersWhenDropped"))
            {
                CheckAnswers();
            }
        }

        private void CheckAnswers()
        {
            // The try is spent before counting. Example: numberOfTries 2 leaves 1 after the first
            // check and 0 after the second, which ends the question whatever the score.
            _numberOfTriesRemaining--;

            // This first pass counts with finalRemediation false; the pass with true runs only
            // when the question ends.
            int numberCorrect = CheckAndMarkDraggers(false);

            // Ends on all correct or no tries left; with no draggers, 0 >= 0 ends it on the first
            // check.
            if(numberCorrect >= totalNumberOfDraggersToConsider || _numberOfTriesRemaining <= 0)
            {
                CheckAndMarkDraggers(true);
                DiableInteractivity();
                _passed = true;

                if(useCheckAnswersButton)
                {
                    DisableButton(InteractionButtonMessage.Types.CheckAnswers);
                }
            }

            // Remediation follows every check, ended or not; its dismissal handlers decide whether
            // to complete.
            ShowRemediation(totalNumberOfDraggersToConsider, numberCorrect);
        }

        /// <summary>
        /// Asks each dragger once, passing all drop targets, so the result runs from 0 to the
        /// dragger count.
        /// </summary>
        private int CheckAndMarkDraggers(bool finalRemediation)
        {
            int rValue = 0;
            foreach(var item in _draggers)
            {
                if(item.CheckAnswers(_dropTargets, finalRemediation))
                {
                    rValue++;
                }
            }

            return rValue;
        }

        private int totalNumberOfDraggersToConsider
        {
            get
            {
                return _draggers.Count;
            }
        }

        private void ShowRemediation(int totalNumber, int numberCorrect)
        {
            // useRemediationDialog defaults to true; when false, the matching dismissal handler
            // runs at once with a null window.
            if(xml.GetBool("dnd/@useRemediationDialog", true))
            {
                var remediationXml = localThemeXml.SelectSingleNode("drag_and_drop_page/remediation");           
                // Joins the theme's number_correct text, the count, the of_word text and the
                // total, with single spaces between them.
                string remediationMessage = 
                    remediationXml.GetString("number_correct/display_text") + " " +
                    numberCorrect.ToString() + " " +
                    remediationXml.GetString("of_word/display_text") + " " + 
                    totalNumber.ToString();

                string titleMessage;
                bool success;
                // Title and success follow the all-correct test, not _passed, so a finished but
                // wrong attempt still gets the unsuccessful header.
                if(numberCorrect >= totalNumber)
                {
                    titleMessage = remediationXml.GetString("successful/header/display_text");
                    success = true;
                }
                else
                {
                    titleMessage = remediationXml.GetString("unsuccessful/header/display_text");
                    success = false;
                }

                // Added only when some are wrong, so totalNumber is above zero whenever it
                // divides. Example: 3 of 4 gives 0.75, which P1 formats with one decimal as 75.0
                // percent in the current culture's style.
                if(numberCorrect < totalNumber)
                {
                    remediationMessage += "\n";
                    remediationMessage += remediationXml.GetString("percentage/display_text") + " ";
                    remediationMessage += (1.0f * numberCorrect / totalNumber).ToString("P1");

                    ShowRemediationWindow(titleMessage, remediationMessage, success, OnDismissedRemediationWindowNotAllCorrect);
                }
                else
                {
                    ShowRemediationWindow(titleMessage, remediationMessage, success, OnDismissedRemediationWindow);
                }
            }
            else
            {
                if(numberCorrect < totalNumber)
                {
                    OnDismissedRemediationWindowNotAllCorrect(null);
                }
                else
                {
                    OnDismissedRemediationWindow(null);
                }
            }
        }

        private void OnDismissedRemediationWindow(RemediationWindow target)
        {
            // target is null when called without a dialog; otherwise the handler detaches itself
            // from the window's OnDismissed event.
            if(target != null)
            {
                target.OnDismissed -= OnDismissedRemediationWindow;
            }

            // Reached only after an all-correct check, which has already set _passed, so
            // completion is dispatched after every target cascades.
            CascadeAllDropTargets();

            if(_passed)
            {
                DispatchInteractionComplete();
                DispatchShowInteractionInstructions(false);
            }
        }

        private void OnDismissedRemediationWindowNotAllCorrect(RemediationWindow target)
        {
            if(target != null)
            {
                target.OnDismissed -= OnDismissedRemediationWindowNotAllCorrect;
            }

            // While tries remain, nothing happens and the draggers stay movable for another try;
            // once tries run out, Show Answers is enabled if a try limit exists and the
            // interaction completes.
            if(_passed)
            {
                if(useShowAnswers)
                { 
                    EnableButton(InteractionButtonMessage.Types.ShowAnswers);
                }
                DispatchInteractionComplete();
                DispatchShowInteractionInstructions(false);
            }
        }

        private void ShowAnswer()
        {
            // Swaps Show Answers for Show My Answers, clears wrong draggers from every target, has
            // each dragger show its correct placement, then flags all targets to cascade.
            if(useShowAnswers)
            {
                HideButton(InteractionButtonMessage.Types.ShowAnswers);
                ShowButton(InteractionButtonMessage.Types.ShowMyAnswers);
            }

            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.RemoveAllIncorrectDraggers();
            }

            foreach(var dragger in _draggers)
            {
                dragger.ShowAnswer(_dropTargets);
            }
            
            CascadeAllDropTargets();
        }

        private void ShowMyAnswer()
        {
            // The reverse of ShowAnswer: each dragger returns to the learner's own placement, with
            // no removal pass first.
            if(useShowAnswers)
            {
                HideButton(InteractionButtonMessage.Types.ShowMyAnswers);
                ShowButton(InteractionButtonMessage.Types.ShowAnswers);
            }

            foreach(var dragger in _draggers)
            {
                dragger.ShowMyAnswer(_dropTargets);
            }

            CascadeAllDropTargets();
        }

        private void SetDropTargetsUnhovered()
        {
            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.hovered = false;
            }
        }

        private void SetDropTargetsDraggingState(bool dragging)
        {
            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.dragging = dragging;
            }
        }

        private DragAndDropItemDropTarget GetClosestIntersectingDropTarget(DragAndDropItemDragger dragger)
        {            
            DragAndDropItemDropTarget closestDropTarget = null;
            foreach(var dropTarget in _dropTargets)
            {
                // Intersection picks the candidates, and the nearest by world distance between
                // transform positions wins. On equal distance the earlier target in _dropTargets
                // stays; null when none intersects.
                if(RectTransformExtensions.Intersects((dragger.gameObject.transform) as RectTransform, (dropTarget.gameObject.transform) as RectTransform))
                {
                    if(closestDropTarget == null)
                    {
                        closestDropTarget = dropTarget;
                    }
                    else
                    {
                        var draggerDistance = Vector3.Distance(dragger.gameObject.transform.position, dropTarget.gameObject.transform.position);
                        var closestDistance = Vector3.Distance(dragger.gameObject.transform.position, closestDropTarget.gameObject.transform.position);

                        if(draggerDistance < closestDistance)
                        {
                            closestDropTarget = dropTarget;
                        }
                    }
                }
            }

            return closestDropTarget;
        }

        private void CascadeAllDropTargets()
        {
            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.cascadeDraggers = true;
            }
        }

        /// <summary>
        /// Called at drag start; RestoreDropTargetsSize undoes it at drag end.
        /// </summary>
        private void FitDropTargetsToDragger(DragAndDropItemDragger dragger)
        {
            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.FitToDragger(dragger);
            }
        }

        private void RestoreDropTargetsSize()
        {
            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.RestoreSize();
            }
        }

        /// <summary>
        /// Called once the question ends, locking every target and dragger.
        /// </summary>
        private void DiableInteractivity()
        {
            foreach(var dropTarget in _dropTargets)
            {
                dropTarget.DisableInteractivity();
            }

            foreach(var dragger in _draggers)
            {
                dragger.DisableInteractivity();
            }
        }

        private bool useCheckAnswersButton
        {
            get
            {
                // The Check Answers button is used only when answers are not checked on drop.
                return !xml.GetBool("dnd/@checkAnswersWhenDropped");
            }
        }

        private bool useShowAnswers
        {
            get
            {
                // Show Answers applies only with a real try limit; a missing numberOfTries and an
                // explicit int.MaxValue both count as unlimited.
                return !(xml.GetInt("dnd/@numberOfTries", int.MaxValue) == int.MaxValue);
            }
        }

        public override bool requiresInteractionIcon
        {
            get
            {
                // This is set to true due to the accessibility features of matching
                // pairs can be applied to this page (since it is also a matching-type cognitive skill).
                return true;
            }
        }

        public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            var rValue = new List<InteractionInstruction>();

            // Empty once completed; otherwise dragger instructions come first, then drop target
            // instructions, then the defaults.
            if(!completed)
            {
                foreach(var item in _draggers)
                {
                    rValue.AddRange(item.GetInteractionInstructions(mainInstructionText));
                }   

                foreach(var item in _dropTargets)
                {
                    rValue.AddRange(item.GetInteractionInstructions(mainInstructionText));
                }   

                rValue.AddRange(GetDefaultInstructions(mainInstructionText));
            }
            
            return rValue;
        }
    }
}
