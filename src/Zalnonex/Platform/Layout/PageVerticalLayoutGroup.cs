using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
    /// <summary>
    /// Stacks the page's panels from top to bottom: the text panel (as wide as its text needs), the media panel
    /// (the whole width, the height the text leaves) and, below them, the second text panel when it is in use.
    /// </summary>
    public class PageVerticalLayoutGroup : PageHorizontalOrVerticalLayoutGroup
    {
        [SerializeField] private Layout _layout;
        public Layout layout { get { return _layout; } set { SetProperty(ref _layout, value); } }

        private GameObject _layoutPanelText2;
        public GameObject layoutPanelText2 { protected get { return _layoutPanelText2; } set { _layoutPanelText2 = value; } }

        private RectTransform layoutPanelText2RectTransformComponent => _layoutPanelText2 != null ? _layoutPanelText2.GetComponent<RectTransform>() : null;
        private bool text2PanelActive => layoutPanelText2RectTransformComponent != null && rectChildren.Contains(layoutPanelText2RectTransformComponent);

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }
        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
            InitializeForFirstPass();

            // the text panels are as wide as the text needs, centred; the media panel takes the width it may
            SetChildAlongAxis(layoutPanelTextRectTransformComponent, 0, GetStartOffset(0, textPanelWidth), textPanelWidth);
            if (text2PanelActive)
            {
                SetChildAlongAxis(layoutPanelText2RectTransformComponent, 0, GetStartOffset(0, textPanelWidth), textPanelWidth);
            }
            SetChildAlongAxis(layoutPanelMediaRectTransformComponent, 0, GetStartOffset(0, maximumMediaPanelWidth), maximumMediaPanelWidth);

            AdjustPanelPositions();
        }
        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);

            if (coroutineIsRunning) { AdjustPanelPositions(); return; } // calculations are delayed until after coroutine is finished

            if (!firstPass && !layoutComplete)
            {
                if (tooTall && textPanelWidth < upperWidthBound)
                {
                    StartVerifyTooTallValueCoroutine(increasing: true, finish: false);
                }
                else if (!tooTall && textPanelWidth > preferredTextPanelWidth && textPanelWidth > lowerWidthBound)
                {
                    StartVerifyTooTallValueCoroutine(increasing: false, finish: false);
                }
                else if (textPanelWidth < preferredTextPanelWidth && lowerWidthBound != textPanelWidth && upperWidthBound != textPanelWidth) // is it possible to get text panel wider?
                {
                    textPanelWidth = preferredTextPanelWidth;
                    lowerWidthBound = textPanelWidth;
                    upperWidthBound = textPanelWidth;

                    SetLayoutHorizontal(); // reposition panels
                    SetDirty();
                }
                else
                {
                    StartVerifyTooTallValueCoroutine(increasing: tooTall, finish: true);
                }
            }

            AdjustPanelPositions();
        }

        protected override void AdjustPanelPositions()
        {
            if (layoutPanelText == null || layoutPanelMedia == null) { return; } // need to generate panel GameObjects
            if (layoutPanelTextRectTransformComponent == null || layoutPanelMediaRectTransformComponent == null) { return; }

            // the text goes on top by the layout, or for Auto when it comes before the media
            var isTextTop = layout == Layout.TextAtTop
                || (layout == Layout.Auto && layoutPanelText.transform.GetSiblingIndex() < layoutPanelMedia.transform.GetSiblingIndex());

            var panels = new List<RectTransform>();
            panels.Add(isTextTop ? layoutPanelTextRectTransformComponent : layoutPanelMediaRectTransformComponent);
            panels.Add(isTextTop ? layoutPanelMediaRectTransformComponent : layoutPanelTextRectTransformComponent);
            panels.Add(layoutPanelText2RectTransformComponent);
            panels.RemoveAll(panel => panel == null || !rectChildren.Contains(panel));
            if (panels.Count == 0) { return; }

            // each text panel gets the height of its text, the media panel the height that is left
            var heights = new float[panels.Count];
            float textHeight = 0f;
            for (int i = 0; i < panels.Count; i++)
            {
                if (panels[i] != layoutPanelMediaRectTransformComponent)
                {
                    heights[i] = Mathf.Min(sizeY, panels[i].GetComponent<LayoutPanelText>().contentSize.y);
                    textHeight += heights[i];
                }
            }
            float mediaHeight = Mathf.Max(0f, sizeY - textHeight - spacing * (panels.Count - 1));
            if (useAdvancedLayout)
            {
                mediaHeight = Mathf.Min(mediaHeight, layoutPanelMediaComponent.contentSize.y); // don't go further than desired size of panel
            }

            float total = spacing * (panels.Count - 1);
            for (int i = 0; i < panels.Count; i++)
            {
                if (panels[i] == layoutPanelMediaRectTransformComponent)
                {
                    heights[i] = mediaHeight;
                }
                total += heights[i];
            }

            float position = GetStartOffset(1, total);
            for (int i = 0; i < panels.Count; i++)
            {
                SetChildAlongAxis(panels[i], 1, position, heights[i]);
                position += heights[i] + spacing;
            }

            // distribute any extra vertical space among active panels
            if (useAdvancedLayout)
            {
                DistributeSpace(1, panels.ToArray(), sizeY, spacing);
            }
        }

        protected override float preferredTextPanelWidth
            => Mathf.Clamp(Mathf.Min(layoutPanelTextComponent != null ? layoutPanelTextComponent.preferredWidth : sizeX, sizeX), minimumTextPanelWidth, maximumTextPanelWidth);

        public enum Layout
        {
            Auto,
            TextAtBottom,
            TextAtTop
        }
    }
}
