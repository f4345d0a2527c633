/*
 * Reorders lists of keyboard-controllable items for navigation: reading order by rows, items under
 * interaction instructions moved to the end, or front-to-back draw order. Each sort wraps its
 * comparisons in BeginCaching and EndCaching on the items, and HierarchyStack supplies the
 * root-to-leaf sibling index paths that the draw order comparison walks.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
    public static class IControllableListExtentions
    {
        /// <summary>
        /// Produces reading order, row by row and left to right within a row. For example, with A
        /// (yMin 100, xMin 50), B (yMin 95, xMin 10) and C (yMin 20, xMin 0), where B overlaps A
        /// vertically and C overlaps neither, the rows are {A, B} and {C}, giving B, A, C.
        /// </summary>
        public static void RowSort(this List<IControllable> instance)
        {
            int VerticalComparison(IControllable x, IControllable y)
            {
                // Negated so items with a larger yMin come first.
                return -x.rect.yMin.CompareTo(y.rect.yMin);
            }

            int HorizontalComparison(IControllable x, IControllable y)
            {
                return x.rect.xMin.CompareTo(y.rect.xMin);
            }

            if (instance.Count > 0)
            {
                // Caching starts before any comparison reads rects and ends only after the list is
                // rebuilt; both loops see the same items.
                instance.BeginCaching();

                instance.InsertionSort(VerticalComparison);

                List<RowGroup> rowGroups = new List<RowGroup>();

                foreach (IControllable item in instance)
                {
                    bool added = false;
                    // An item joins the first existing row it vertically overlaps, otherwise it
                    // starts a new row; rows keep the order in which they were created.
                    foreach (RowGroup group in rowGroups)
                    {
                        if (group.VerticallyOverlapsWith(item))
                        {
                            group.Add(item);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        RowGroup group = new RowGroup();
                        group.Add(item);
                        rowGroups.Add(group);
                    }
                }

                // The list is emptied and refilled row by row, so it ends with the same items in a
                // new order.
                instance.Clear();

                foreach (RowGroup group in rowGroups)
                {
                    group.InsertionSort(HorizontalComparison);
                    foreach (IControllable item in group)
                    {
                        instance.Add(item);
                    }
                }

                instance.EndCaching();
            }
        }

        /// <summary>
        /// Items under an InteractionInstruction, on the object itself or any parent, compare
        /// greater and move behind all others; two items of the same kind compare equal.
        /// </summary>
        public static void InteractionInstructionSort(this List<IControllable> instance)
        {
            int Comparison(IControllable x, IControllable y)
            {
                bool xIsTrappingInput = x.gameObject.GetComponentInParent<InteractionInstruction>() != null;
                bool yIsTrappingInput = y.gameObject.GetComponentInParent<InteractionInstruction>() != null;

                if (xIsTrappingInput && yIsTrappingInput)
                    return 0;

                if (xIsTrappingInput)
                    return 1;

                if (yIsTrappingInput)
                    return -1;

                return 0;
            }
            
            if (instance.Count > 0 )
            {
                instance.BeginCaching();

                instance.InsertionSort(Comparison);

                instance.EndCaching();
            }            
        }

        public static void DrawOrderSort(this List<IControllable> instance)
        {
            // Orders items from back to front: null items first, then links, then by canvas
            // sortingOrder, then by position in the transform hierarchy.
            int HierarchySort(IControllable x, IControllable y)
            {

                if (x == null && y == null)
                {
                    return 0;
                }
                if (x == null)
                {
                    return -1;
                }
                if (y == null)
                {
                    return 1;
                }

                // Sort links last - meaning they are in "the back"
                if ( (x.type != IControllable.Type.Link || y.type != IControllable.Type.Link))
                {
                    if (x.type == IControllable.Type.Link)
                        return -1;
                    if (y.type == IControllable.Type.Link)
                        return 1;
                }

                GameObject goX = x.gameObject;
                GameObject goY = y.gameObject;

                if (goX == null && goY == null)
                {
                    return 0;
                }
                if (goX == null)
                {
                    return -1;
                }
                if (goY == null)
                {
                    return 1;
                }

                Canvas canvasX = goX.GetComponentInParent<Canvas>();
                Canvas canvasY = goY.GetComponentInParent<Canvas>();

                // Sorting order decides only when both items have a parent canvas and the values
                // differ; otherwise the hierarchy decides.
                if (canvasX != null && canvasY != null)
                {
                    int sortingOrderX = canvasX.sortingOrder;
                    int sortingOrderY = canvasY.sortingOrder;

                    if (sortingOrderX != sortingOrderY)
                    {
                        return sortingOrderX.CompareTo(sortingOrderY);
                    }
                }

                Stack<(int, Transform)> stackX = HierarchyStack(goX.transform);
                Stack<(int, Transform)> stackY = HierarchyStack(goY.transform);

                // Paths are walked from the root down, and at the first differing sibling index
                // the later sibling, drawn on top, compares greater. If one path ends first, that
                // item is an ancestor and compares lower. For example, paths (0, 2) and (0, 1, 0)
                // tie at the root, then 2 beats 1, so the first item is in front.
                while (true)
                {
                    if (stackX.Count == 0)
                    {
                        return -1;
                    }
                    if (stackY.Count == 0)
                    {
                        return 1;
                    }

                    (int, Transform) xR = stackX.Pop();
                    (int, Transform) yR = stackY.Pop();
                    if (xR.Item1 != yR.Item1)
                    {
                        return xR.Item1.CompareTo(yR.Item1);
                    }
                }
            }

            int HierarchySortReverse(IControllable x, IControllable y)
            {
                // Negated so the final list runs front to back, topmost item first.
                return -(HierarchySort(x, y));
            }

            instance.BeginCaching();

            instance.InsertionSort(HierarchySortReverse);

            instance.EndCaching();
        }


        /// <summary>
        /// Must be paired with EndCaching on the same items once sorting is done.
        /// </summary>
        public static void BeginCaching(this List<IControllable> instance)
        {
            foreach (IControllable item in instance)
            {
                item.BeginCaching();
            }
        }

        public static void EndCaching(this List<IControllable> instance)
        {
            foreach (IControllable item in instance)
            {
                item.EndCaching();
            }
        }

        internal static Stack<(int, Transform)> HierarchyStack(Transform transform)
        {
            Stack<(int, Transform)> stack = new Stack<(int, Transform)>();
            // Pushed from the item up to its root, so popping yields the root's sibling index
            // first.
            while (transform != null)
            {
                stack.Push((transform.GetSiblingIndex(), transform));
                transform = transform.parent;
            }
            return stack;
        }
    }
}
