/*
 * Shows several media one at a time inside a container split into a row of tabs along the top and
 * an area below it. Start builds both areas before the base start-up runs, and ProcessLoadedXml
 * adds one tab for each tabs/tab node. AddTab inserts further media and tabs at a chosen 1-based
 * position. Tabs and media are paired only by tabNumber, which must stay in step with the position
 * in _loadedMedia that MoveToImage uses. Clicks, SwitchDisplay and the enable and disable calls
 * all find their tab by that number.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Media of several images (the tabs/tab/media of its XML file) shown one at a time, chosen with a row of tabs above them.
    /// Pages may add tabs of their own (AddTab); the calculation page starts from an empty tabs file.
    /// </summary>
    public class LoadedMediaDriverTabs : LoadedMediaDriverMultiImageSelectable
    {
        /// <summary>
        /// Anchored to the top edge at zero height; LateUpdate gives it its height once its layout
        /// is known.
        /// </summary>
        private GameObject _tabStrip;
        private readonly List<LoadedMediaDriverTabsTab> _tabs = new List<LoadedMediaDriverTabsTab>();

        /// <summary>
        /// Counts the loaded media, not the tab components, so it includes media added through
        /// AddTab.
        /// </summary>
        public int TabCount
        {
            get { return _loadedMedia.Count; }
        }

        protected override void Start()
        {
            _tabStrip = new GameObject("Tab Strip");
            _tabStrip.transform.SetParent(container.transform, false);
            RectTransform tabStripRectTransform = _tabStrip.AddComponent<RectTransform>();
            tabStripRectTransform.anchorMin = new Vector2(0f, 1f);
            tabStripRectTransform.anchorMax = new Vector2(1f, 1f);
            tabStripRectTransform.pivot = new Vector2(0.5f, 1f);
            tabStripRectTransform.sizeDelta = new Vector2(0f, 0f);
            HorizontalLayoutGroup tabStripLayoutGroup = _tabStrip.AddComponent<HorizontalLayoutGroup>(localThemeXml.SelectSingleNode("tab_strip/horizontal_layout_group"));
            tabStripLayoutGroup.childForceExpandWidth = false;
            tabStripLayoutGroup.childForceExpandHeight = false;

            imagesContainer = new GameObject("Images Container");
            imagesContainer.transform.SetParent(container.transform, false);
            RectTransform imagesContainerRectTransform = imagesContainer.AddComponent<RectTransform>();
            imagesContainerRectTransform.anchorMin = new Vector2(0f, 0f);
            imagesContainerRectTransform.anchorMax = new Vector2(1f, 1f);
            imagesContainerRectTransform.sizeDelta = new Vector2(0f, 0f);
            imagesContainer.AddComponent<OverlapLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            imagesContainer.AddComponent<RectMask2D>();

            // Runs last, so the strip and the images container already exist when loading starts.
            base.Start();
        }

        // The images take the room the tab strip leaves below it.
        private void LateUpdate()
        {
            RectTransform tabStripRectTransform = (RectTransform)_tabStrip.transform;
            // Checked every frame, but sizes are written only when the preferred height changes.
            // For example, a preferred height of 40 gives the strip a height of 40 and moves the
            // images' top edge 40 down.
            float height = LayoutUtility.GetPreferredHeight(tabStripRectTransform);
            if (tabStripRectTransform.sizeDelta.y != height)
            {
                tabStripRectTransform.sizeDelta = new Vector2(0f, height);
                ((RectTransform)imagesContainer.transform).offsetMax = new Vector2(0f, -height);
            }
        }

        protected override void ProcessLoadedXml()
        {
            LoadMedia(loadedXml);

            // Tabs are numbered from 1 in document order.
            int tabNumber = 0;
            foreach (XmlNode tabNode in loadedXml.SelectNodes("tabs/tab"))
            {
                tabNumber++;
                MakeTab(tabNode.GetString("title").CleanUp(), tabNumber);
            }
        }

        /// <summary>
        /// Adds a tab that shows the given media.
        /// </summary>
        public void AddTab(string title, int tabNumber, LoadedMedia loadedMedia)
        {
            // The position is 0-based and clamped into the list. For example, with 3 media,
            // tabNumber 10 appends at 3 and tabNumber 0 inserts at 0.
            int index = Mathf.Clamp(tabNumber - 1, 0, _loadedMedia.Count);
            _loadedMedia.Insert(index, loadedMedia);
            loadedMedia.transform.SetParent(imagesContainer.transform, false);
            loadedMedia.transform.SetSiblingIndex(index);
            // It starts visible only if it takes the number of the image being shown.
            loadedMedia.visible = tabNumber == currentImageNumber;
            AddSubMediaControlBranchListeners(loadedMedia);
            loadedMedia.OnControlClickNext += target => MoveToNextImage();
            loadedMedia.OnControlClickPrevious += target => MoveToPreviousImage();
            loadedMedia.OnControlClickJump += target => MoveToImage(target.jumpTargetNumber);
            loadedMedia.OnReadyToDisplay += OnAddedMediaReadyToDisplay;
            // Existing tabs at or after the new position move up one, before the new tab is made
            // so that it is not shifted too. For example, inserting at tabNumber 2 (index 1)
            // leaves tab 1 alone and turns tabs 2 and 3 into 3 and 4.
            foreach (LoadedMediaDriverTabsTab tab in _tabs)
            {
                if (tab.tabNumber > index)
                {
                    tab.tabNumber++;
                }
            }
            MakeTab(title, tabNumber);
        }

        private void OnAddedMediaReadyToDisplay(PageContentObject target)
        {
            // Unsubscribes first, so each added media is displayed only once, on its first ready
            // event.
            target.OnReadyToDisplay -= OnAddedMediaReadyToDisplay;
            target.Display();
        }

        private void MakeTab(string title, int tabNumber)
        {
            GameObject tabGameObject = new GameObject("Tab " + tabNumber);
            tabGameObject.transform.SetParent(_tabStrip.transform, false);
            // The position is clamped against the tabs that exist before this one is added, so the
            // strip's order follows the tab numbers even though _tabs keeps them in the order they
            // were added.
            tabGameObject.transform.SetSiblingIndex(Mathf.Clamp(tabNumber - 1, 0, _tabs.Count));
            LoadedMediaDriverTabsTab tab = tabGameObject.AddComponent<LoadedMediaDriverTabsTab>();
            tab.fullThemeXml = fullThemeXml;
            tab.localThemeXml = localThemeXml.SelectSingleNode("tab");
            tab.tabNumber = tabNumber;
            tab.tabTitle = title;
            tab.selected = tabNumber == currentImageNumber;
            tab.OnClick += OnClickTab;
            _tabs.Add(tab);
        }

        private void OnClickTab(LoadedMediaDriverTabsTab target)
        {
            MoveToImage(target.tabNumber);
        }

        public void EnableTab(int tabNumber)
        {
            SetTabInteractable(tabNumber, true);
        }

        public void DisableTab(int tabNumber)
        {
            SetTabInteractable(tabNumber, false);
        }

        private void SetTabInteractable(int tabNumber, bool interactable)
        {
            foreach (LoadedMediaDriverTabsTab tab in _tabs)
            {
                // Every tab with that number changes; a number that matches no tab changes
                // nothing.
                if (tab.tabNumber == tabNumber)
                {
                    tab.interactable = interactable;
                }
            }
        }

        protected override void SwitchDisplay(int currentImageNumber, int newImageNumber)
        {
            base.SwitchDisplay(currentImageNumber, newImageNumber);

            foreach (LoadedMediaDriverTabsTab tab in _tabs)
            {
                // Exactly the tabs numbered newImageNumber are marked selected; all others are
                // cleared.
                tab.selected = tab.tabNumber == newImageNumber;
            }
        }
    }
}
