#define ZALNONEX_PLATFORM_ENABLE_NULL_CHECKING

using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Extensions
{
    /// <summary>
    /// Represents a class containing ScrollRect extension methods.
    /// </summary>
    public static class ScrollRectExtensions
    {
        #region Methods

        /// <summary>
        /// Scrolls the <paramref name="instance"/>'s <paramref name="target"/> into view, using
        /// <paramref name="bringToCenter"/> to specify the scroll method.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <param name="target">The target.</param>
        /// <param name="bringToCenter">
        /// Indicates whether to scroll the content so the target is in the center, or scroll the minimal distance
        /// for the target to be fully visible.
        /// </param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        public static bool ScrollTo(this ScrollRect instance, Rect target, bool bringToCenter = false)
        {
            // The checks are compiled from the extension helpers; the null test below still guards
            // the call when they throw nothing.
            instance.ThrowIfNull(nameof(instance));
            instance.ThrowIfNull(nameof(target));

            if (instance != null)
            {
                return bringToCenter ? instance.BringIntoViewCenter(target) : instance.BringIntoView(target);
            }

            return false;
        }

        /// <summary>
        /// Scrolls the <paramref name="instance"/>'s <paramref name="target"/> into view.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <param name="target">The target.</param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        private static bool BringIntoView(this ScrollRect instance, Rect target)
        {
            // All edges below are in world space, so the target must be a world-space Rect, as
            // from GetWorldRect.
            var content = instance.content;

            // get world bounds of the clippable area
            var viewportWorldRect = instance.viewport.GetWorldRect();

            // store the corrective translation to apply to the content
            var delta = Vector2.zero;

            // An axis is corrected only when its scrollbar is present, enabled and active; a
            // ScrollRect that scrolls on that axis without a scrollbar is left unchanged there.
            // Comparisons are strict, so a target edge lying exactly on a viewport edge counts as
            // not contained, yet matches no branch and leaves delta at zero.
            if (instance.HasActiveHorizontalScrollbar())
            {
                // test if the target is NOT contained by the clipped area
                if (!(target.xMin > viewportWorldRect.xMin && target.xMax < viewportWorldRect.xMax))
                {
                    // target is to the right; move left
                    if (target.xMin > viewportWorldRect.xMax && target.xMax > viewportWorldRect.xMax)
                    {
                        // Example: viewport xMax 100, target 120 to 150 gives delta.x -50, moving
                        // content left so the target's right edge meets the viewport's right edge.
                        delta.x = -(target.xMax - viewportWorldRect.xMax);
                    }

                    // target is to the left; move right
                    else if (target.xMin < viewportWorldRect.xMin && target.xMax < viewportWorldRect.xMin)
                    {
                        // Example: viewport xMin 0, target -80 to -40 gives delta.x 80, so the
                        // target's left edge meets the viewport's left edge.
                        delta.x = -(target.xMin - viewportWorldRect.xMin);
                    }

                    // target is partially visible or larger than viewport
                    else
                    {
                        // align 

                        if (target.xMin > viewportWorldRect.xMin && target.xMax > viewportWorldRect.xMax)
                        {
                            // target right edge to viewport right edge
                            delta.x = -(target.xMax - viewportWorldRect.xMax);
                        }
                        else if (target.xMin < viewportWorldRect.xMin && target.xMax < viewportWorldRect.xMax)
                        {
                            // target left edge to viewport left edge
                            delta.x = -(target.xMin - viewportWorldRect.xMin);
                        }
                        else if (target.xMin < viewportWorldRect.xMin && target.xMax > viewportWorldRect.xMax)
                        {
                            // target larger than viewport align right to right
                            delta.x = -(target.xMax - viewportWorldRect.xMax);
                        }
                    }
                }
            }
            // Same rules as the horizontal axis; when the target is taller than the viewport, its
            // top is aligned rather than its bottom.
            if (instance.HasActiveVerticalScrollbar())
            {
                // test if the target is NOT contained by the clipped area
                if (!(target.yMin > viewportWorldRect.yMin && target.yMax < viewportWorldRect.yMax))
                {
                    // target is above; move down
                    if (target.yMin > viewportWorldRect.yMax && target.yMax > viewportWorldRect.yMax)
                    {
                        // Example: viewport yMax 300, target 320 to 360 gives delta.y -60.
                        delta.y = -(target.yMax - viewportWorldRect.yMax);
                    }

                    // target is below; move up
                    else if (target.yMin < viewportWorldRect.yMin && target.yMax < viewportWorldRect.yMin)
                    {
                        delta.y = -(target.yMin - viewportWorldRect.yMin);
                    }

                    // target is partially visible or larger than viewport
                    else
                    {
                        // align 

                        if (target.yMin > viewportWorldRect.yMin && target.yMax > viewportWorldRect.yMax)
                        {
                            //  target top edge to viewport top edge
                            delta.y = -(target.yMax - viewportWorldRect.yMax);
                        }
                        else if (target.yMin < viewportWorldRect.yMin && target.yMax < viewportWorldRect.yMax)
                        {
                            //  target bottom edge to viewport bottom edge
                            delta.y = -(target.yMin - viewportWorldRect.yMin);
                        }
                        else if (target.yMin < viewportWorldRect.yMin && target.yMax > viewportWorldRect.yMax)
                        {
                            //  target larger than viewport align top to top
                            delta.y = -(target.yMax - viewportWorldRect.yMax);
                        }
                    }
                }
            }

            // Only a nonzero correction touches the content, so the return value reports whether
            // anchoredPosition moved.
            if (delta != Vector2.zero)
            {
                // The cast drops z. The conversion uses the ScrollRect's own transform, while
                // anchoredPosition is relative to the content's parent.
                var destination = (Vector2)instance.transform.InverseTransformVector(delta);

                content.anchoredPosition = content.anchoredPosition + destination;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the <paramref name="instance"/>'s <paramref name="target"/> into the center of the view.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <param name="target">The target.</param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        private static bool BringIntoViewCenter(this ScrollRect instance, Rect target)
        {
            var content = instance.content;

            // get world bounds of the clippable area
            var viewportWorldRect = instance.viewport.GetWorldRect();

            // store the corrective translation to apply to the content
            var delta = Vector2.zero;

            if (instance.HasActiveHorizontalScrollbar())
            {
                // Horizontally the content is reset to its left end, not centered. Its result is
                // not returned, so a horizontal-only change still yields false.
                instance.ScrollToLeft();

                delta.x = 0;
            }
            // Example: viewport center y 200, target center 260 gives delta.y -60. If that shift
            // would pull either content edge inside the viewport, the method scrolls fully to that
            // end and returns at once, so delta is never applied.
            if (instance.HasActiveVerticalScrollbar())
            {
                // move target to center vertically
                delta.y = viewportWorldRect.center.y - target.center.y;

                // get world rect of content
                var contentWorld = content.GetWorldRect();

                // if bottom of content will be above viewport bottom
                if (contentWorld.yMin + delta.y - (target.height * 0.5F) > viewportWorldRect.yMin)
                {
                    // scroll to Bottom
                    return instance.ScrollToBottom();
                }
                // else if top of content will be below viewport top
                if (contentWorld.yMax + delta.y + (target.height * 0.5F) < viewportWorldRect.yMax)
                {
                    // scroll to Top
                    return instance.ScrollToTop();
                }
            }

            // delta.x is always zero here, so only a vertical centering shift reaches the content.
            if (delta != Vector2.zero)
            {
                var destination = (Vector2)instance.transform.InverseTransformVector(delta);

                content.anchoredPosition = content.anchoredPosition + destination;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the <paramref name="instance"/> with a horizontal <see cref="ScrollRect.Scrollbar"/> so the
        /// leftmost portion of content is visible.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        public static bool ScrollToLeft(this ScrollRect instance)
        {
            instance.ThrowIfNull(nameof(instance));

            // Scrollbar value 0 is the left end. It is written only when it differs, so true means
            // a real change; the ScrollRect follows through its scrollbar binding.
            if (instance.HasActiveHorizontalScrollbar() && instance.horizontalScrollbar.value != 0F)
            {
                instance.horizontalScrollbar.value = 0F;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the <paramref name="instance"/> with a horizontal <see cref="ScrollRect.Scrollbar"/> so the
        /// rightmost portion of content is visible.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        public static bool ScrollToRight(this ScrollRect instance)
        {
            instance.ThrowIfNull(nameof(instance));

            // Value 1 is the right end; same change-only rule as ScrollToLeft.
            if (instance.HasActiveHorizontalScrollbar() && instance.horizontalScrollbar.value != 1F)
            {
                instance.horizontalScrollbar.value = 1F;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the <paramref name="instance"/> with a vertical <see cref="ScrollRect.Scrollbar"/> so the
        /// bottommost portion of content is visible.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        public static bool ScrollToBottom(this ScrollRect instance)
        {
            instance.ThrowIfNull(nameof(instance));

            // For vertical scrollbars 0 is the bottom end.
            if (instance.HasActiveVerticalScrollbar() && instance.verticalScrollbar.value != 0F)
            {
                instance.verticalScrollbar.value = 0F;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls the <paramref name="instance"/> with a vertical <see cref="ScrollRect.Scrollbar"/> so the
        /// topmost portion of content is visible.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <returns>True if the scroll view has been modified; otherwise, false.</returns>
        public static bool ScrollToTop(this ScrollRect instance)
        {
            instance.ThrowIfNull(nameof(instance));

            // For vertical scrollbars 1 is the top end.
            if (instance.HasActiveVerticalScrollbar() && instance.verticalScrollbar.value != 1F)
            {
                instance.verticalScrollbar.value = 1F;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="instance"/> has an active horizontal
        /// <see cref="ScrollRect.Scrollbar"/>.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <returns>
        /// True if the <paramref name="instance"/> has an active horizontal <see cref="ScrollRect.Scrollbar"/>;
        /// otherwise, false.
        /// </returns>
        private static bool HasActiveHorizontalScrollbar(this ScrollRect instance)
        {
            // Unity's == treats destroyed objects as null, so a destroyed ScrollRect or scrollbar
            // reads as inactive. activeSelf ignores parents, so a scrollbar under an inactive
            // parent still counts as active.
            return !(instance == null ||
                     !instance.horizontal ||
                     instance.horizontalScrollbar == null ||
                     !instance.horizontalScrollbar.enabled ||
                     instance.horizontalScrollbar.gameObject == null ||
                     !instance.horizontalScrollbar.gameObject.activeSelf);
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="instance"/> has an active vertical
        /// <see cref="ScrollRect.Scrollbar"/>.
        /// </summary>
        /// <param name="instance">The <see cref="ScrollRect"/> instance.</param>
        /// <returns>
        /// True if the <paramref name="instance"/> has an active vertical <see cref="ScrollRect.Scrollbar"/>;
        /// otherwise, false.
        /// </returns>
        private static bool HasActiveVerticalScrollbar(this ScrollRect instance)
        {
            // Mirrors the horizontal test using the vertical flag and scrollbar.
            return !(
                instance == null ||
                !instance.vertical ||
                instance.verticalScrollbar == null ||
                !instance.verticalScrollbar.enabled ||
                instance.verticalScrollbar.gameObject == null ||
                !instance.verticalScrollbar.gameObject.activeSelf);
        }

        #endregion
    }
}
