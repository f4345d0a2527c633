/*
 * Lays out a text panel and a media panel side by side, choosing the text panel's width and then
 * ordering, offsetting and sizing both panels inside a horizontal group. The base class sums the
 * panels' sizes; SetLayoutHorizontal then assigns explicit widths from textPanelWidth and trims
 * the media panel by its reported deltaX. SetLayoutVertical narrows the width search over several
 * layout passes using shared state: textPanelWidth, lowerWidthBound, upperWidthBound, tooTall,
 * firstPass and layoutComplete. It either starts a coroutine or recomputes the width and marks the
 * layout dirty. AdjustPanelPositions runs last in both passes and decides which panel sits on the
 * left and where any spare width goes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.Layout;

namespace Zalnonex.Platform.Layout
{
    public class PageHorizontalLayoutGroup : PageHorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Selects which side the text panel takes in AdjustPanelPositions; the setter goes through
        /// SetProperty, the same path the base class properties use.
        /// </summary>
        [SerializeField] private Layout _layout;
        public Layout layout { get { return _layout; } set { SetProperty(ref _layout, value); } }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // Axis 0 is the main axis of a horizontal group, so CalcAlongAxis sums the text and
            // media widths plus spacing rather than taking a maximum.
            CalcAlongAxis(0, false);
        }
        public override void CalculateLayoutInputVertical()
        {
            // Axis 1 is the cross axis here, so CalcAlongAxis takes the tallest panel plus
            // vertical padding; unlike the horizontal pass, no base call comes first.
            CalcAlongAxis(1, false);
        }

        public override void SetLayoutHorizontal()
        {
            // Gives every panel a first width from its min, preferred and flexible sizes; the
            // explicit SetChildAlongAxis calls that follow override the text and media widths.
            SetChildrenAlongAxis(0, false);
            InitializeForFirstPass();

            // position
            SetChildAlongAxis(layoutPanelTextRectTransformComponent, 0, GetStartOffset(0, sizeX), textPanelWidth);
            // When the text panel is laid out, the media panel starts after the text width plus
            // spacing and takes the rest. Example: sizeX 1000, textPanelWidth 400, spacing 20
            // gives media at offset + 420 with width 580.
            if (rectChildren.Contains(layoutPanelTextRectTransformComponent))
            {
                SetChildAlongAxis(layoutPanelMediaRectTransformComponent, 0, GetStartOffset(0, sizeX) + textPanelWidth + spacing, sizeX - textPanelWidth - spacing);
            }
            else
            {
                SetChildAlongAxis(layoutPanelMediaRectTransformComponent, 0, GetStartOffset(0, sizeX) + spacing, sizeX - spacing);
            }

            // try to catch problem with selfreview
            if (layoutPanelMediaRectTransformComponent != null)
            {
                // The media panel is rebuilt at once so that its deltaX reflects the width just
                // assigned before it is read.
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutPanelMediaRectTransformComponent);

                // A negative deltaX shrinks the media width by its magnitude at the same start:
                // deltaX -50 turns 580 into 530. The second rebuild makes the rect width read
                // below match.
                if (layoutPanelMediaComponent.deltaX < 0)
                {
                    if (textPanelActive)
                    {
                        SetChildAlongAxis(layoutPanelMediaRectTransformComponent, 0, GetStartOffset(0, sizeX) + textPanelWidth + spacing, sizeX - textPanelWidth - spacing - (-layoutPanelMediaComponent.deltaX));
                    }
                    else
                    {
                        SetChildAlongAxis(layoutPanelMediaRectTransformComponent, 0, GetStartOffset(0, sizeX), sizeX - (-layoutPanelMediaComponent.deltaX) - spacing * 2);
                    }
                    LayoutRebuilder.ForceRebuildLayoutImmediate(layoutPanelMediaRectTransformComponent);
                }
            }

            if (layoutPanelMediaRectTransformComponent != null)
            {
                // Spare width left after both rects and the spacing: 1000 - (530 + 400 + 20) = 50.
                var extra = sizeX - (layoutPanelMediaRectTransformComponent.rect.width + layoutPanelTextRectTransformComponent.rect.width + spacing);
                if (extra > 0)
                {
                    // we might be able to actually get a little bit more room for the text without going beyond our desired space maximum
                    var r = layoutPanelTextRectTransformComponent.gameObject.GetComponent<LayoutPanelText>();
                    if (r != null)
                    {
                        // The text rect grows by the spare width but never beyond the text
                        // component's own preferred width. With 430 as that preferred width, 400 +
                        // 50 becomes 430. Only the rect changes; textPanelWidth keeps its value.
                        var width = Mathf.Min(textPanelWidth + extra, r.preferredWidthWithBranchLinksAndBulletLists);
                        SetChildAlongAxis(layoutPanelTextRectTransformComponent, 0, GetStartOffset(0, sizeX), width);
                    }
                }
            }

            // Runs after all widths are final, because positions depend on each panel's rect
            // width.
            AdjustPanelPositions();
        }
        public override void SetLayoutVertical()
        {
            // Heights are set on the cross axis, with each panel clamped between its min and
            // either the full height (when flexible) or its preferred height.
            SetChildrenAlongAxis(1, false);

            // While the coroutine runs, the width search state is left alone and only the vertical
            // sizing above applies.
            if (coroutineIsRunning) { return; } // calculations are delayed until after coroutine is finished

            // The width search runs only after the first pass and until CompleteLayout; the
            // branches are tried in order, so the first matching case decides this pass.
            if (!firstPass && !layoutComplete)
            {
                // Text overflows and the width can still grow. With a SelfReview child, the
                // coroutine is started with finish set and the layout is completed at once.
                if (tooTall && textPanelWidth < upperWidthBound) // press next to move to next page
                {
                    if (gameObject.GetComponentInChildren<SelfReview>() != null)
                    {
                        StartVerifyTooTallValueCoroutine(increasing: true, finish: true);
                        CompleteLayout();
                    }
                    else
                    {
                        StartVerifyTooTallValueCoroutine(increasing: true, finish: false);
                    }
                }
                else if (!tooTall && textPanelWidth > preferredTextPanelWidth && textPanelWidth > lowerWidthBound)
                {
                    // Text fits but is wider than preferred and above the lower bound, so the
                    // search tries a narrower width.
                    StartVerifyTooTallValueCoroutine(increasing: false, finish: false);
                }
                else if (textPanelWidth < preferredTextPanelWidth && lowerWidthBound != textPanelWidth && upperWidthBound != textPanelWidth) // is it possible to get text panel wider?
                {
                    // Example: sizeX 1000, text 300, media 500, spacing 20 leaves 180.
                    var availableSpace = sizeX - ((textPanelActive ? layoutPanelTextRectTransformComponent.rect.width : 0f) + (mediaPanelActive ? layoutPanelMediaRectTransformComponent.rect.width : 0f) + ((textPanelActive && mediaPanelActive) ? spacing : 0f));
                    if (availableSpace > 0f)
                    {
                        lowerWidthBound = textPanelWidth;
                        // Grows the width by what is missing or by what is free, whichever is
                        // smaller: 300 + min(100, 180) = 400 for a preferred width of 400.
                        textPanelWidth += Mathf.Min(preferredTextPanelWidth - textPanelWidth, availableSpace);
                    }
                    // The width ends at least at the preferred width, and both bounds collapse
                    // onto it, so this branch's condition fails on later passes.
                    textPanelWidth = Mathf.Max(textPanelWidth, preferredTextPanelWidth);
                    lowerWidthBound = textPanelWidth;
                    upperWidthBound = textPanelWidth;

                    // Repositions the panels with the new width now, then SetDirty asks for
                    // another layout pass.
                    SetLayoutHorizontal(); // reposition panels
                    SetDirty();
                }
                else if (tooTall)
                {
                    // Remaining overflow with no room to widen ends the search in the increasing
                    // direction.
                    StartVerifyTooTallValueCoroutine(increasing: true, finish: true);
                }
                else
                {
                    // Everything else, such as the width already at preferred, ends the search in
                    // the decreasing direction.
                    StartVerifyTooTallValueCoroutine(increasing: false, finish: true);
                }
            }

            // Advanced layout also repositions and resizes the panels vertically once the height
            // pass is done.
            if (useAdvancedLayout) { AdjustPanelPositions(); }
        }

        protected override void AdjustPanelPositions()
        {
            // Both panel objects and both rect transforms must exist, since every step below reads
            // them.
            if (layoutPanelText == null || layoutPanelMedia == null) { return; } // need to generate panel GameObjects

            // checking for null is important for slowly clicking through all the pages
            if (layoutPanelTextRectTransformComponent == null || layoutPanelMediaRectTransformComponent == null) { return; }

			// By default, order follows the hierarchy: the lower sibling index goes left.
			// TextOnLeft and TextOnRight override this, and Auto keeps it.
			var isTextLeft = layoutPanelText.transform.GetSiblingIndex() < layoutPanelMedia.transform.GetSiblingIndex();
			switch (layout)
            {
                case (Layout.TextOnLeft):
					isTextLeft = true;
                    break;
                case (Layout.TextOnRight):
					isTextLeft = false;
                    break;
                case (Layout.Auto): 
					break;
            }
			RectTransform leftRectTransform;
			RectTransform rightRectTransform;
			if (isTextLeft)
			{
				leftRectTransform = layoutPanelTextRectTransformComponent;
				rightRectTransform = layoutPanelMediaRectTransformComponent;
			}	
			else
			{
				leftRectTransform = layoutPanelMediaRectTransformComponent;
				rightRectTransform = layoutPanelTextRectTransformComponent;
			}

            // A panel counts as active when it is among the laid-out children.
            bool leftPanelActive = rectChildren.Contains(leftRectTransform);
            bool rightPanelActive = rectChildren.Contains(rightRectTransform);
            
            if (useAdvancedLayout)
            {
                // Packs the active panels from the aligned start offset, with the right panel
                // placed after the left width plus spacing.
                float position = GetStartOffset(0, sizeX);
                if (leftPanelActive & rightPanelActive)
                {
                    SetChildAlongAxis(leftRectTransform, 0, position);
                    position += leftRectTransform.rect.width + spacing;
                    SetChildAlongAxis(rightRectTransform, 0, position);

                }
                else if (leftPanelActive)
                {
                    SetChildAlongAxis(leftRectTransform, 0, position);
                }
                else if (rightPanelActive)
                {
                    SetChildAlongAxis(rightRectTransform, 0, position);
                }
            }
            else
            {
                // The left panel is placed at the start even when inactive; the right panel moves
                // past it only when the left panel is active.
                SetChildAlongAxis(leftRectTransform, 0, GetStartOffset(0, sizeX)); // first panel always at leftmost position
                if (leftPanelActive)
                {
                    SetChildAlongAxis(rightRectTransform, 0, GetStartOffset(0, sizeX) + leftRectTransform.rect.width + spacing); // second panel is positioned next to first panel, with spacing
                }
                else
                {
                    SetChildAlongAxis(rightRectTransform, 0, GetStartOffset(0, sizeX));
                }
            }

            // reposition panels vertically
            if (useAdvancedLayout)
            {
                if (mediaPanelActive)
                {
                    // Height is capped at the group's height: sizeY 800 with content 500 gives
                    // 500, placed by GetStartOffset for the vertical alignment.
                    var y3 = Mathf.Min(sizeY, layoutPanelMediaComponent.contentSize.y); // don't go further than desired size of panel
                    var fy3 = GetStartOffset(1, y3);
                    SetChildAlongAxis(layoutPanelMediaRectTransformComponent, 1, fy3, y3);
                }
                // Middle alignments leave the text panel at the height set earlier.
                if (textPanelActive && !(childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.MiddleRight)) // text panel, unless vertically centered
                {
                    var y2 = Mathf.Min(sizeY, layoutPanelTextComponent.contentSize.y); // don't go further than desired size of panel
                    var fy2 = GetStartOffset(1, y2);
                    SetChildAlongAxis(layoutPanelTextRectTransformComponent, 1, fy2, y2);
                }
            }

            // distribute any extra horizontal space among active panels
            if (useAdvancedLayout)
            {
                if (leftPanelActive & rightPanelActive)
                {
                    // Each advanced case returns, so the offset logic below applies only to
                    // non-advanced layouts.
                    DistributeSpace(0, new RectTransform[] { leftRectTransform, rightRectTransform }, sizeX, spacing);
                    return;
                }
                else if (leftPanelActive)
                {
                    DistributeSpace(0, new RectTransform[] { leftRectTransform }, sizeX, spacing);
                    return;
                }
                else if (rightPanelActive)
                {
                    DistributeSpace(0, new RectTransform[] { rightRectTransform }, sizeX, spacing);
                    return;
                }
            }
            else
            {
                // originally planned on using DistributeSpace for all non-advanced layouts, but needed more control to preserve all original layouts (for older schemas or GUI method)
                var availableSpace = sizeX - ((leftPanelActive ? leftRectTransform.rect.width : 0f) + (rightPanelActive ? rightRectTransform.rect.width : 0f) + ((textPanelActive && mediaPanelActive) ? spacing : 0f));
                // Example: sizeX 1000, widths 400 and 500, spacing 20 leaves 80 spare.
                if (availableSpace > 0)
                {
                    float extraSpace;
                    if (!distributeSpaceEvenly)
                    {
                        // Both panels shift by half the spare width (40), which centres the pair;
                        // extraSpace 40 is what a left or right alignment later takes back or
                        // adds.
                        var existingSpace = availableSpace * .5f;

                        var p1 = leftRectTransform.anchoredPosition;
                        p1.x += existingSpace;
                        leftRectTransform.anchoredPosition = p1;

                        var p2 = rightRectTransform.anchoredPosition;
                        p2.x += existingSpace;
                        rightRectTransform.anchoredPosition = p2;

                        extraSpace = availableSpace / 2f;
                    }
                    else
                    {
                        // With both panels active, the left shift becomes 40 - 13.33 + 6.67 =
                        // 33.33 and the right 40 + 13.33 - 6.67 = 46.67. This spreads the gaps
                        // more evenly, and extraSpace is 26.67.
                        var existingSpace = availableSpace * .5f;

                        var p1 = leftRectTransform.anchoredPosition; // move left panel close to center
                        p1.x += existingSpace; 
                        if (rightPanelActive)
                        {
                            p1.x -= existingSpace / 3f; 
                            p1.x += ((textPanelActive && mediaPanelActive) ? spacing : 0f) / 3f;
                        }
                        leftRectTransform.anchoredPosition = p1;

                        var p2 = rightRectTransform.anchoredPosition; // move right panel close to center
                        p2.x += existingSpace; 
                        if (leftPanelActive)
                        {
                            p2.x += existingSpace / 3f; 
                            p2.x -= ((textPanelActive && mediaPanelActive) ? spacing : 0f) / 3f;
                        }
                        rightRectTransform.anchoredPosition = p2;

                        extraSpace = availableSpace / 3f; 
                    }

                    // Left alignment undoes the shift, returning the pair to the packed start;
                    // right alignment adds the same amount again, pushing the pair toward the end.
                    if (childAlignment == TextAnchor.LowerLeft || childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.UpperLeft)
                    {
                        var p1 = leftRectTransform.anchoredPosition;
                        p1.x -= extraSpace;
                        leftRectTransform.anchoredPosition = p1;

                        var p2 = rightRectTransform.anchoredPosition;
                        p2.x -= extraSpace;
                        rightRectTransform.anchoredPosition = p2;

                        return;
                    }
                    else if (childAlignment == TextAnchor.LowerCenter || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.UpperCenter)
                    {
                        // already handled above
                    }
                    else if (childAlignment == TextAnchor.LowerRight || childAlignment == TextAnchor.MiddleRight || childAlignment == TextAnchor.UpperRight)
                    {
                        var p1 = leftRectTransform.anchoredPosition;
                        p1.x += extraSpace;
                        leftRectTransform.anchoredPosition = p1;

                        var p2 = rightRectTransform.anchoredPosition;
                        p2.x += extraSpace;
                        rightRectTransform.anchoredPosition = p2;
                    }
                }
            }
        }

        protected override float preferredTextPanelWidth
        {
            get
            {
                if (layoutPanelTextComponent != null)
                {
                    // Preferred width is the smaller of the text's own preferred width and three
                    // quarters of the group width, clamped to the min and max. Example: sizeX 1000
                    // with text preferring 900 gives 750 before clamping.
                    return Mathf.Clamp(Mathf.Min(layoutPanelTextComponent.preferredWidth, sizeX * .75f), minimumTextPanelWidth, maximumTextPanelWidth);
                }
                else
                {
                    return Mathf.Clamp(sizeX * .75f, minimumTextPanelWidth, maximumTextPanelWidth);
                }
            }
        }

        protected override float maximumTextPanelWidth
        {
            get
            {
                // With media shown, the maximum drops to 60% of the base maximum, so an 800
                // maximum becomes 480.
                return base.maximumTextPanelWidth * (mediaPanelActive ? .6f : 1f);
            }
        }

        public enum Layout
        {
            /// <summary>
            /// Auto keeps the hierarchy order in AdjustPanelPositions.
            /// </summary>
            Auto,
            TextOnLeft,
            TextOnRight
        }
    }
}
