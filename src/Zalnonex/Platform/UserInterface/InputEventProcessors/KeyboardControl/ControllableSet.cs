/*
 * Chooses which keyboard-controllable UI element gets focus next, working over the element list
 * held by a ControllableSetDataProvider. GetClosest is the entry point for each key event. It
 * first handles paired toggle buttons whose current member has been deactivated, and for keys
 * other than letters and digits it clears a current element lying outside the focused window. It
 * then dispatches on the key to tab-index lookup, a directional geometric search, tab order, or
 * first/last selection. All four arrow searches share one routine that filters candidates by a
 * side test and scores them by rectilinear gap distance, with a positional fallback scan when
 * there is no valid start. The search is bracketed by BeginCaching and EndCaching on the list, and
 * a right-arrow result is finally redirected to a scroll view's vertical scrollbar when the
 * previous element sits inside such a view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
    /// <summary>
    /// Holds no element state of its own. Every query reads the provider's current list, so the
    /// same instance follows changes the provider makes between key events.
    /// </summary>
    public class ControllableSet
    {
        /// <summary>
        /// Set only by the public constructor. Every member reaches the elements through the
        /// controllables property below.
        /// </summary>
        ControllableSetDataProvider _controllableSetDataProvider;
        /// <summary>
        /// Private, so outside code cannot create a set without a provider.
        /// </summary>
        ControllableSet() { }

        public ControllableSet(ControllableSetDataProvider controllableSetDataProvider)
        {
            _controllableSetDataProvider = controllableSetDataProvider;
        }

        /// <summary>
        /// Returns the list the provider exposes at the moment of the call. Nothing is copied here,
        /// so indexing and counting see the provider's live contents.
        /// </summary>
        List<IControllable> controllables
        {
            get
            {
                return _controllableSetDataProvider.controllables;
            }
        }

        /// <summary>
        /// With onlyCheckContent true, the result is the first list entry that qualifies as
        /// top-level content. With false, it is the geometrically top-left element. When neither
        /// applies, the first entry is returned, and null is returned for an empty list.
        /// </summary>
        public IControllable GetFirst(bool onlyCheckContent)
        {
            return GetItem(true, onlyCheckContent);
        }

        /// <summary>
        /// Mirror of GetFirst. The content scan runs from the end of the list, and the geometric
        /// pick is the bottom-right element.
        /// </summary>
        public IControllable GetLast(bool onlyCheckContent)
        {
            return GetItem(false, onlyCheckContent);
        }

        /// <summary>
        /// The local functions below measure rects on the convention that smaller xMin is left and
        /// larger yMax is top. Elements under an InteractionIcon are excluded from the geometric
        /// pick but not from the content scan or the final list-end fallback.
        /// </summary>
        IControllable GetItem(bool first, bool onlyCheckContent)
        {
            // Picks the element whose own (xMin, yMax) corner is nearest, by Euclidean distance,
            // to the bounding corner of all unskipped elements. For example, with A at xMin 0,
            // yMax 100 and B at xMin 10, yMax 120, the corner is (0,120): A is 20 away and B is
            // 10, so B wins. Ties keep the earlier entry because the comparison is strict.
            IControllable GetTopLeft()
            {
                IControllable result = null;
                // Starting at float.MaxValue lets the first unskipped element always win the first
                // comparison. If every element is skipped, the result stays null.
                var closestDistance = float.MaxValue;
                var controllableTopLeft = GetTopLeftCorner();
                foreach (var iControllable in controllables)
                {
                    var skip = ShouldSkip(iControllable);
                    if (!skip)
                    {
                        var controllableTopLeftOfRect = new Vector2(iControllable.rect.xMin, iControllable.rect.yMax);
                        var distance = Vector2.Distance(controllableTopLeft, controllableTopLeftOfRect);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            result = iControllable;
                        }
                    }
                }
                return result;
            }
            // Same as GetTopLeft, but compares each element's (xMax, yMin) corner against the
            // bounding bottom-right corner.
            IControllable GetBottomRight()
            {
                IControllable result = null;
                var closestDistance = float.MaxValue;
                var controllableBottomRight = GetBottomRightCorner();
                foreach (var iControllable in controllables)
                {
                    var skip = ShouldSkip(iControllable);
                    if (!skip)
                    {
                        var controllableTopLeftOfRect = new Vector2(iControllable.rect.xMax, iControllable.rect.yMin);
                        var distance = Vector2.Distance(controllableBottomRight, controllableTopLeftOfRect);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            result = iControllable;
                        }
                    }
                }
                return result;
            }
            // Builds the bounding top-left corner from the smallest xMin and the largest yMax,
            // taken independently. No single element needs to own that point.
            Vector2 GetTopLeftCorner()
            {
                // The x seed is MaxValue and the y seed is MinValue, so the first real rect
                // replaces both. If every element is skipped, this extreme vector is returned
                // unchanged.
                var controllableTopLeft = new Vector2(float.MaxValue, float.MinValue);
                foreach (var iControllable in controllables)
                {
                    var skip = ShouldSkip(iControllable);
                    if (!skip)
                    {
                        if (iControllable.rect.xMin < controllableTopLeft.x)
                        {
                            controllableTopLeft.x = iControllable.rect.xMin;
                        }
                        if (iControllable.rect.yMax > controllableTopLeft.y)
                        {
                            controllableTopLeft.y = iControllable.rect.yMax;
                        }
                    }
                }
                return controllableTopLeft;
            }
            // Builds the bounding bottom-right corner from the largest xMax and the smallest yMin
            // of the unskipped elements.
            Vector2 GetBottomRightCorner()
            {
                var controllableBottomRight = new Vector2(float.MinValue, float.MaxValue);
                foreach (var iControllable in controllables)
                {
                    var skip = ShouldSkip(iControllable);
                    if (!skip)
                    {
                        if (iControllable.rect.xMax > controllableBottomRight.x)
                        {
                            controllableBottomRight.x = iControllable.rect.xMax;
                        }
                        if (iControllable.rect.yMin < controllableBottomRight.y)
                        {
                            controllableBottomRight.y = iControllable.rect.yMin;
                        }
                    }
                }
                return controllableBottomRight;
            }
            // Same test as IsInsideInteractionIcon. GetComponentInParent also checks the element's
            // own object, not only its ancestors.
            bool ShouldSkip(IControllable controllable)
            {
                // Don't put the interaction icon on the Aural-Only UI in the content
                var iconComponent = controllable.gameObject.GetComponentInParent<InteractionIcon>();
                if (iconComponent != null)
                {
                    return true;
                }
                return false;
            }

            // GetFirst() needs to get top-left element
            // GetLast() needs to get bottom-right element
            if (controllables.Count > 0)
            {
                // Content mode walks the list in order for GetFirst and in reverse for GetLast,
                // returning the first element that passes the parent-component tests below. List
                // order, not position on screen, decides the result here.
                if (onlyCheckContent == true)
                {
                    for (int i = 0; i < controllables.Count; i++)
                    {
                        IControllable controllable = null;
                        if (first == true)
                        {
                            controllable = controllables[i];
                        }
                        else
                        {
                            // With Count 5, i = 0 reads index 4 and i = 4 reads index 0, so the
                            // whole list is scanned backwards.
                            controllable = controllables[controllables.Count - 1 - i];
                        }

                        // Inside a TableOfContents, an element qualifies only if it also has an
                        // Accordion ancestor. Outside one, an element qualifies with a
                        // LayoutPanelBase ancestor. A TOC element without an Accordion is passed
                        // over even when it has a LayoutPanelBase.
                        if (controllable.gameObject.GetComponentInParent<TableOfContents>() != null)
                        {
                            // Allowable focusable element for TOC
                            if (controllable.gameObject.GetComponentInParent<Accordion>() != null)
                            {
                                return controllable;
                            }
                        }
                        else
                        {
                            // If it is not TOC, only first-level elements are focusable
                            if (controllable.gameObject.GetComponentInParent<LayoutPanelBase>() != null)
                            {
                                return controllable;
                            }
                        }
                    }
                }
                else
                {
                    // The geometric helpers already scan the whole list on their own. The result
                    // is null only when every element sits under an InteractionIcon, and in that
                    // case control falls through to the list-end fallback.
                    IControllable result = null;
                    foreach (var controllable in controllables)
                    {
                        if (first == true)
                        {
                            // Top-left element in content area
                            result = GetTopLeft();
                        }
                        else
                        {
                            // Bottom-right element in content area
                            result = GetBottomRight();
                        }
                    }
                    if (result != null)
                    {
                        return result;
                    }
                }

                // Reached when content mode finds no qualifying element or the geometric pick
                // comes back null. It returns the raw first or last entry, which may be a skipped
                // element.
                if (first == true)
                {
                    return controllables[0];
                }
                else
                {
                    return controllables[controllables.Count - 1];
                }
            }
            // Only an empty list gets here.
            return null;
        }

        /// <summary>
        /// Returns the element that should receive focus after the key in target.currentEvent. When
        /// the key matches no branch, or a branch finds nothing better, the returned element is the
        /// incoming one, or null if it was cleared by the window check.
        /// </summary>
        public IControllable GetClosest(IControllable controllable, Keyable target)
        {
            // Keeps the element as it was before the window check, because the scrollbar redirect
            // at the end needs the real previous element even when the local variable has been set
            // to null.
            IControllable oldController = controllable;

            var keyCode = target.currentEvent.keyCode;
            // Handles paired toggles. When the current element's object is itself inactive
            // (activeSelf false), focus jumps to its partner: sound_on goes to sound_off and back,
            // regardless of which key was pressed. The first partner found in list order is
            // returned, and if none exists, processing continues below.
            if (controllable != null && controllable.gameObject != null && !controllable.gameObject.activeSelf)
            {
                if (controllable.gameObject.GetComponent<ButtonBase>() != null)
                {
                    if (controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "sound_on" || controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "sound_off")
                    {
                        if (controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "sound_on")
                        {
                            // If control has been changed from current controller to sound_on
                            foreach (IControllable iControllable in controllables)
                            {
                                if (iControllable != null)
                                {
                                    if (iControllable.gameObject != null)
                                    {
                                        if (iControllable.gameObject.GetComponent<ButtonBase>() != null)
                                        {
                                            if (iControllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "sound_off")
                                            {
                                                return iControllable;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "sound_off")
                        {
                            // If control has been changed from current controller to sound_off
                            foreach (IControllable iControllable in controllables)
                            {
                                if (iControllable != null)
                                {
                                    if (iControllable.gameObject != null)
                                    {
                                        if (iControllable.gameObject.GetComponent<ButtonBase>() != null)
                                        {
                                            if (iControllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "sound_on")
                                            {
                                                return iControllable;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Same partner jump for the back and forward buttons. These early returns happen
            // before BeginCaching, so no caching pair is opened on those paths.
            if (controllable != null && controllable.gameObject != null && !controllable.gameObject.activeSelf)
            {
                if (controllable.gameObject.GetComponent<ButtonBase>() != null)
                {
                    if (controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "back" || controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "forward")
                    {
                        if (controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "back")
                        {
                            // If control has been changed from current controller to back
                            foreach (IControllable iControllable in controllables)
                            {
                                if (iControllable != null)
                                {
                                    if (iControllable.gameObject != null)
                                    {
                                        if (iControllable.gameObject.GetComponent<ButtonBase>() != null)
                                        {
                                            if (iControllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "forward")
                                            {
                                                return iControllable;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (controllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "forward")
                        {
                            // If control has been changed from current controller to forward
                            foreach (IControllable iControllable in controllables)
                            {
                                if (iControllable != null)
                                {
                                    if (iControllable.gameObject != null)
                                    {
                                        if (iControllable.gameObject.GetComponent<ButtonBase>() != null)
                                        {
                                            if (iControllable.gameObject.GetComponent<ButtonBase>().xml.LocalName == "back")
                                            {
                                                return iControllable;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Paired with EndCaching just before the normal return. Every path after this line
            // reaches that call, because there are no returns in between.
            controllables.BeginCaching();
            // Digits and letters select by tab index and ignore the current element, so the window
            // check is skipped for them.
            if ((controllable.IsValidItem() == true) && (keyCode.IsNumberKey() == false) && (keyCode.IsLetterKey() == false))
            {
                // Check if selected item belongs to invisible window or not.
                // If the item belongs to the invisible window or not belongs to window, replace selected item with null.
                Window window = Window.GetFocusedWindow();
                // A current element that is outside the focused window, or inside a window when no
                // window has focus, is replaced by null. The directional and tab searches then
                // start from their no-start fallbacks.
                if (window != null && window.Contains(controllable.gameObject) == false)
                {
                    controllable = null;
                }
                else if (window == null && controllable.gameObject.transform.GetContainingWindow() != null)
                {
                    // If this control is in the window, but there is no window active (acting like focused window)
                    controllable = null;
                }
            }

            if (keyCode.IsNumberKey() == true || keyCode.IsLetterKey() == true)
            {
                // Turns a character key into a tab index. Digits 0 to 9 map to 0 to 9 from either
                // the top row or the keypad. Letters continue after the ten digits, so A maps to
                // 10 and C maps to 2 + 10 = 12.
                int index = (int)keyCode;
                if (keyCode.IsNumberKey() == true)
                {
                    if (index >= (int)KeyCode.Alpha0 && index <= (int)KeyCode.Alpha9)
                    {
                        index -= (int)KeyCode.Alpha0;
                    }
                    else if (index >= (int)KeyCode.Keypad0 && index <= (int)KeyCode.Keypad9)
                    {
                        index -= (int)KeyCode.Keypad0;
                    }
                }
                else if (keyCode.IsLetterKey() == true)
                {
                    // Subtract 'a' ascii before adding back, a key will be located at index 0, etc.
                    index -= (int)KeyCode.A;
                    // Account for number keys in index
                    index += (int)KeyCode.Alpha9 - (int)KeyCode.Alpha0 + 1;
                }

                // Get matches the first element whose tabIndex equals the computed value. If none
                // matches, or the match fails IsValidItem, the current element is kept.
                var result = Get(index);
                if (result.IsValidItem() == true)
                {
                    controllable = result;
                }
            }
            else if (keyCode == KeyCode.RightArrow)
            {
                controllable = GetClosestRight(controllable);
            }
            else if (keyCode == KeyCode.LeftArrow)
            {
                controllable = GetClosestLeft(controllable);
            }
            else if (keyCode == KeyCode.UpArrow)
            {
                controllable = GetClosestAbove(controllable);
            }
            else if (keyCode == KeyCode.DownArrow)
            {
                controllable = GetClosestBelow(controllable);
            }
            else if (keyCode == KeyCode.Tab)
            {
                // Shift reverses the direction. Wraparound is always on for Tab, so moving past
                // the highest index lands on the lowest.
                controllable = GetNextInTabOrder(controllable, target.shiftPressed, true);
            }
            else if (keyCode == KeyCode.Home)
            {
                // Without Ctrl, Home picks the first top-level content element. With Ctrl, it
                // picks the geometric top-left element. End mirrors this.
                controllable = GetFirst(!target.controlPressed);
            }
            else if (keyCode == KeyCode.End)
            {
                controllable = GetLast(!target.controlPressed);
            }

            // fix for arrow navigation moving through vertical scrollbar
            controllable = FixScrollRectNavigation(oldController, controllable, keyCode);
            // Closes the caching pair opened before the key dispatch.
            controllables.EndCaching();
            return controllable;
        }

        /// <summary>
        /// Candidates must extend further right than the current element: the primary test compares
        /// right edges, and the alternate test compares centers.
        /// </summary>
        IControllable GetClosestRight(IControllable controllable)
        {
            // Used only by the fallback scan. It accepts an item whose left edge is at or left of
            // the current position's x.
            bool IsMostTopLeft(Rect itemRect, Vector3 point)
            {
                return
                    itemRect.xMin <= point.x ||
                    (itemRect.xMin == point.x && itemRect.yMax >= point.y);
            }
            bool IsRight(Rect itemRect, Rect otherRect)
            {
                return itemRect.xMax > otherRect.xMax;
            }
            bool IsRightAlternate(Rect itemRect, Rect otherRect)
            {
                return itemRect.center.x > otherRect.center.x;
            }
            return GetClosest(controllable, controllables,
                IsMostTopLeft,
                IsRight,
                IsRightAlternate,
                (itemRect, otherRect) =>
                {
                    // The vertical term is the gap between the rects' y ranges, which is 0 when
                    // they overlap. The horizontal term is the smaller of the candidate's left and
                    // right edges minus the current right edge. For example, with the current xMax
                    // at 100 and a candidate spanning 120 to 180, x = min(20, 80) = 20, so the
                    // distance is 20 when the rects share rows.
                    var distance = new Vector2(0, MinimumDeltaY(itemRect, otherRect));
                    // When a candidate overlaps horizontally, with xMin 90 against an xMax of 100,
                    // the term is -10. RectilinearDistance takes its absolute value, so the
                    // distance counts 10.
                    distance.x = Mathf.Min(itemRect.xMin - otherRect.xMax, itemRect.xMax - otherRect.xMax);
                    return RectilinearDistance(distance.x, distance.y);
                }
            );
        }

        /// <summary>
        /// Mirror of GetClosestRight: candidates must have a smaller left edge or a smaller center
        /// x.
        /// </summary>
        IControllable GetClosestLeft(IControllable controllable)
        {
            bool IsMostBottomRight(Rect itemRect, Vector3 point)
            {
                return
                    itemRect.xMax >= point.x ||
                    (itemRect.xMax == point.x && itemRect.yMin <= point.y);
            }
            bool IsLeft(Rect itemRect, Rect otherRect)
            {
                return itemRect.xMin < otherRect.xMin;
            }
            bool IsLeftAlternate(Rect itemRect, Rect otherRect)
            {
                return itemRect.center.x < otherRect.center.x;
            }
            return GetClosest(controllable, controllables,
                IsMostBottomRight,
                IsLeft,
                IsLeftAlternate,
                (itemRect, otherRect) =>
                {
                    var distance = new Vector2(0, MinimumDeltaY(itemRect, otherRect));
                    // Measures from the current element's left edge back to the candidate's right
                    // and left edges, keeping the smaller value. The vertical gap is added as in
                    // the rightward search.
                    distance.x = Mathf.Min(otherRect.xMin - itemRect.xMax, otherRect.xMin - itemRect.xMin);
                    return RectilinearDistance(distance.x, distance.y);
                }
            );
        }

        /// <summary>
        /// Below means a smaller yMin, or a smaller center y in the alternate test, matching the
        /// yMax-is-top convention used in GetItem.
        /// </summary>
        IControllable GetClosestBelow(IControllable controllable)
        {
            bool IsMostTopLeft(Rect itemRect, Vector3 point)
            {
                return
                    itemRect.yMax >= point.y ||
                    (itemRect.yMax == point.y && itemRect.xMin <= point.x);
            }
            bool IsBelow(Rect itemRect, Rect otherRect)
            {
                return itemRect.yMin < otherRect.yMin;
            }
            bool IsBelowAlternate(Rect itemRect, Rect otherRect)
            {
                return itemRect.center.y < otherRect.center.y;
            }
            return GetClosest(controllable, controllables,
                IsMostTopLeft,
                IsBelow,
                IsBelowAlternate,
                (itemRect, otherRect) =>
                {
                    var distance = new Vector2(MinimumDeltaX(itemRect, otherRect), 0);
                    // The horizontal gap term is 0 when the x ranges overlap, so an element
                    // directly underneath scores only on its vertical separation.
                    distance.y = Mathf.Min(otherRect.yMin - itemRect.yMax, otherRect.yMin - itemRect.yMin);
                    return RectilinearDistance(distance.x, distance.y);
                }
            );
        }

        /// <summary>
        /// Above means a larger yMax, or a larger center y in the alternate test.
        /// </summary>
        IControllable GetClosestAbove(IControllable controllable)
        {
            bool IsMostBottomRight(Rect itemRect, Vector3 point)
            {
                return
                    itemRect.yMin <= point.y ||
                    (itemRect.yMin == point.y && itemRect.xMax >= point.x);
            }
            bool IsAbove(Rect itemRect, Rect otherRect)
            {
                return itemRect.yMax > otherRect.yMax;
            }
            bool IsAboveAlternate(Rect itemRect, Rect otherRect)
            {
                return itemRect.center.y > otherRect.center.y;
            }
            return GetClosest(controllable, controllables,
                IsMostBottomRight,
                IsAbove,
                IsAboveAlternate,
                (itemRect, otherRect) =>
                {
                    var distance = new Vector2(MinimumDeltaX(itemRect, otherRect), 0);
                    // Takes the smaller of the candidate's bottom and top edges minus the current
                    // top edge, plus the horizontal gap.
                    distance.y = Mathf.Min(itemRect.yMin - otherRect.yMax, itemRect.yMax - otherRect.yMax);
                    return RectilinearDistance(distance.x, distance.y);
                }
            );
        }

        // If controllable is null, start with first controllable
        // In cases where controllable is null, or has zero area, the fallbackDirectionalPositionCompare fallback function will get called.
        // Example: finding the right control when controllable is null or has zero area.
        // The fallback will move another 1 px to the right and check for controllables,
        // repeating this until a controllable is found, otherwise it will default to the first one on the list.
        IControllable GetClosest(IControllable controllable, List<IControllable> controllables,
            Func<Rect, Vector3, bool> originPositionCompare, // >, <, but for Rect to Point
            Func<Rect, Rect, bool> directionalPositionCompare, // >, < but for Rect to Rect
            Func<Rect, Rect, bool> directionalPositionCompareAlternate, // >, < but for Rect to Rect
            Func<Rect, Rect, float> distance) // Determines distance from one control to another)
        {
            // Scans every element and keeps the accessible-focusable one that passes the side test
            // with the smallest distance to the start rect. Ties keep the earlier entry because
            // the comparison is strict. The start element never passes its own strict side test,
            // so it cannot select itself.
            IControllable FindClosest(Rect controllableRect, Func<Rect, Rect, bool> directionalPositionCompare, Func<Rect, Rect, float> distance)
            {
                IControllable result = null;
                Rect closestRect = default(Rect);
                foreach (var item in controllables)
                {
                    // nulls (controlActive = false) and hidden items (when controllingObject is out of window) will be included in local controllables, which this function should ignore.
                    // Unfortunately this function needs to check for GameObject.activeInHierarchy instead of IControllable.visible,
                    // Since many elements are visible but the layout says they shouldn't be
                    // Specifically, TextureButtons that are visible are still set as invisible
                    // because the button itself has a linked StickyState button and VisibilityLogic decides not to show it.

                    if (item.gameObject.IsAccessibleFocusble() == true && directionalPositionCompare(item.rect, controllableRect))
                    {
                        // The first qualifying item is taken unconditionally, and its rect becomes
                        // the baseline for later comparisons.
                        if (result == null)
                        {
                            result = item;
                            closestRect = result.rect;
                        }
                        else
                        {
                            var otherRect = item.rect;
                            // Recomputed for each comparison from closestRect, so the score always
                            // reflects the current best.
                            var resultDistance = distance(closestRect, controllableRect);
                            var otherDistance = distance(otherRect, controllableRect);
                            if (otherDistance < resultDistance)
                            {
                                result = item;
                                closestRect = result.rect;
                            }
                        }
                    }
                }
                return result;
            }

            // With no start element, closestControllable stays null and the search below depends
            // entirely on the fallback scan.
            IControllable closestControllable = null;
            if (controllable != null)
            {
                var controllableRect = controllable.rect;
                closestControllable = FindClosest(controllableRect, directionalPositionCompare, distance);
                // The edge-based test can reject items that only partly extend past the current
                // element. The center-based test is tried only when the edge-based one finds
                // nothing.
                if (closestControllable == null)
                {
                    closestControllable = FindClosest(controllableRect, directionalPositionCompareAlternate, distance);
                }
                // When nothing lies in that direction, focus stays on the current element.
                if (closestControllable == null)
                {
                    closestControllable = controllable;
                }
            }

            // The fallback is driven by IsValidItem on the result, not only by a null start. It
            // considers every list entry, without the accessibility filter used by FindClosest.
            if (closestControllable.IsValidItem() == false)
            {
                Vector3 position = default(Vector3);
                // Will always hit, but compiler complains it isn't initialized.
                for (int i = 0; i < controllables.Count; i++)
                {
                    var item = controllables[i];
                    // The first entry seeds both the position and the choice. Each later entry
                    // that passes originPositionCompare against the current position's center
                    // replaces them, so the last accepted entry in list order wins. For an empty
                    // list, the loop body never runs and the value is left unchanged.
                    if (i == 0)
                    {
                        position = item.rect.center;
                        closestControllable = item;
                    }
                    else if (originPositionCompare(item.rect, position))
                    {
                        position = item.rect.center;
                        closestControllable = item;
                    }
                }
            }

            return closestControllable;
        }

        /// <summary>
        /// Gap between the two x ranges, clamped to 0 when they touch or overlap. For example,
        /// [0,10] and [15,30] span 30 with total width 25, giving 5.
        /// </summary>
        float MinimumDeltaX(Rect item, Rect other)
        {
            float maxBoundary = Mathf.Max(item.xMax, other.xMax);
            float minBoundary = Mathf.Min(item.xMin, other.xMin);
            float deltaX = maxBoundary - minBoundary;

            float totalWidths = item.width + other.width;
            // An overlap makes the span smaller than the summed widths, and clamping turns that
            // negative value into 0.
            return Mathf.Max(0, deltaX - totalWidths);
        }

        /// <summary>
        /// Same calculation as MinimumDeltaX, applied to the y ranges.
        /// </summary>
        float MinimumDeltaY (Rect item, Rect other)
        {
            float maxBoundary = Mathf.Max(item.yMax, other.yMax);
            float minBoundary = Mathf.Min(item.yMin, other.yMin);
            float deltaY = maxBoundary - minBoundary;

            float totalHeights = item.height + other.height;
            return Mathf.Max(0, deltaY - totalHeights);
        }

        /// <summary>
        /// Manhattan distance. Absolute values let negative directional offsets count as distance
        /// too.
        /// </summary>
        float RectilinearDistance (float deltaX, float deltaY)
        {
            return Mathf.Abs(deltaX) + Mathf.Abs(deltaY);
        }

        /// <summary>
        /// Applies only to the right arrow. It needs both the previous element and the proposed
        /// result to be valid.
        /// </summary>
        IControllable FixScrollRectNavigation(IControllable controllable, IControllable closest, KeyCode keyCode)
        {
            if (keyCode == KeyCode.RightArrow)
            {
                if (closest.IsValidItem() == true && controllable.IsValidItem() == true)
                {
                    // The ScrollRect may be on the previous element itself or on any of its
                    // ancestors. The Scrollbar check looks only at the element's own object, so
                    // focus already on a scrollbar is not redirected.
                    var scrollRect = controllable.gameObject.GetComponentInParent<ScrollRect>();
                    var scrollbar = controllable.gameObject.GetComponent<Scrollbar>();

                    // if the scroll rect contains a vertical scrollbar
                    // and the current item doesn't have a scrollbar component
                    // then check if it's the vertical scrollbar
                    if (scrollRect != null && scrollRect.verticalScrollbar != null && scrollbar == null)
                    {
                        // see if closest item to switch to is the scrollRect's verticalScrollbar
                        foreach (IControllable item in controllables)
                        {
                            var itemScrollbar = item.gameObject.GetComponent<Scrollbar>();
                            // Casting one side to object makes this a reference comparison instead
                            // of UnityEngine.Object's overloaded equality. The redirect happens
                            // only if the scrollbar's element is in this set, and the first match
                            // ends the search.
                            if (itemScrollbar != null && (object)itemScrollbar == scrollRect.verticalScrollbar)
                            {
                                // closest item is verticalScrollbar, so switch controllable to it
                                closest = item;
                                break;
                            }
                        }
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Linear search by tabIndex in list order. With duplicate indexes, the earliest entry
        /// wins, and accessibility is not checked.
        /// </summary>
        IControllable Get(int index)
        {
            foreach (var item in controllables)
            {
                if (item.tabIndex == index)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Steps one tab index forward or back from the current element. Gaps in the numbering are
        /// not skipped: if the next index is unused, Get finds nothing and the current element is
        /// returned.
        /// </summary>
        IControllable GetNextInTabOrder(IControllable controllable, bool reverseOrder = false, bool wraparound = false)
        {
            int tabIndex = 0;
            if (reverseOrder == true)
            {
                if (controllable.IsValidItem() == false)
                {
                    // With no valid start, reverse order begins at the highest index among
                    // accessible-focusable elements. If none qualify, it stays at int.MinValue and
                    // wraparound maps it to the highest index overall.
                    tabIndex = int.MinValue;
                    foreach (var item in controllables)
                    {
                        if (item.gameObject.IsAccessibleFocusble() == true)
                        {
                            tabIndex = Mathf.Max(tabIndex, item.tabIndex);
                        }
                    }
                }
                else
                {
                    // With a start at index 0, this gives -1, which only wraparound can turn into
                    // a real index.
                    tabIndex = controllable.tabIndex - 1;
                }
            }
            else
            {
                if (controllable.IsValidItem() == false)
                {
                    tabIndex = int.MaxValue;
                    foreach (var item in controllables)
                    {
                        if (item.gameObject.IsAccessibleFocusble() == true)
                        {
                            tabIndex = Mathf.Min(tabIndex, item.tabIndex);
                        }
                    }
                }
                else
                {
                    tabIndex = controllable.tabIndex + 1;
                }
            }

            // The bounds come from every element, focusable or not. For example, with indexes 0 to
            // 4, moving forward from 4 gives 5, which exceeds 4 and becomes 0.
            if (wraparound == true)
            {
                int minTab = int.MaxValue;
                int maxTab = int.MinValue;
                foreach (var item in controllables)
                {
                    minTab = Mathf.Min(minTab, item.tabIndex);
                    maxTab = Mathf.Max(maxTab, item.tabIndex);
                }
                if (tabIndex < minTab)
                {
                    tabIndex = maxTab;
                }
                else if (tabIndex > maxTab)
                {
                    tabIndex = minTab;
                }
            }

            // Get returns null when the index is unused. With an empty list the bounds stay at
            // their seeds and no lookup can match.
            var candidate = Get(tabIndex);
            if (candidate != null)
            {
                return candidate;
            }
            // Keeps focus where it was when no element holds the target index.
            return controllable;
        }

        /// <summary>
        /// True when the element's object or any of its ancestors carries an InteractionIcon. It
        /// applies the same rule GetItem uses to keep such elements out of its geometric first/last
        /// pick.
        /// </summary>
        internal static bool IsInsideInteractionIcon(IControllable controllable)
        {
            var iconComponent = controllable.gameObject.GetComponentInParent<InteractionIcon>();
            if (iconComponent != null)
            {
                return true;
            }
            return false;
        }
    }
}
