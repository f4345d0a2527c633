using System.Collections;
using System.Collections.Generic;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PagePresenters
{
    public class ClassificationTypeOnePage : ClassificationPage
    {
        /// <summary>
        /// Used both for the gap between columns here and for the gap between items inside each
        /// column in MakeContainerColumn.
        /// </summary>
        private const float GRID_SPACING = 20.0f; // space between container columns (and spacing in columns)
        private const int ITEM_COLUMN_COUNT = 5; // default number of container columns

        protected override void ArrangeItems(GameObject answersContainer)
        {
            // arrange the answers in a grid
            StaticHorizontalLayoutGroup hlg =
                answersContainer.AddComponent<StaticHorizontalLayoutGroup>();
            hlg.spacing = GRID_SPACING;
            hlg.childAlignment = TextAnchor.UpperCenter;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            // determine how many columns of answers to create
            int childCount = answersContainer.transform.childCount;
            // Start at 5 columns, drop to 2 for text content, then cap at the answer count. For
            // example, 3 image answers give 3 columns and 7 text answers give 2 columns.
            int columnCount = ITEM_COLUMN_COUNT;

            // cap the number of columns if this is a text-only layout
            if (xml.NodeHasTextTypeContent())
            {
                columnCount = 2;
            }

            // don't create more columns than there are answers
            columnCount = Mathf.Min(columnCount, childCount);

            // create the column containers and add them to the horizontal layout group
            GameObject[] columnObjects = new GameObject[columnCount];
            // childCount was read before the columns were added. The columns are appended after
            // the existing answers, so GetChild(0) in the next loop reaches answers before it
            // reaches any column. With no answers, neither loop runs.
            for (int i = 0; i < columnCount; i++)
            {
                GameObject column = MakeContainerColumn();
                column.transform.SetParent(answersContainer.transform, false);
                columnObjects[i] = column;
            }

            // arrange the answer objects vertically in the columns in the order in which they appear in the
            // xml file. note that the answers container will have its child count decrease as children are
            // removed from it.
            for (int i = 0; i < childCount; i++)
            {
                // Items are dealt round-robin: item i goes to column i % columnCount. For example,
                // 7 items in 2 columns split 4 and 3. This only sets up the column membership that
                // OptimizeItemLayout reads back.
                answersContainer.transform.GetChild(0).transform.SetParent(columnObjects[i % columnCount].transform, false);
            }

            // rearrange the items in such an order as to make the bottom of all of the columns as level as
            // possible.
            StartCoroutine(OptimizeItemLayout(columnObjects, columnCount, childCount));
        }

        /// <summary>
        /// Greedy balancing: the tallest remaining item goes into the currently shortest column.
        /// Heights come from RectTransform.rect, so they are only meaningful after layout has run,
        /// which is what the frame waits are for.
        /// </summary>
        private IEnumerator OptimizeItemLayout(GameObject[] columnObjects, int columns, int childCount)
        {
            // wait for layout of the entire question and this coroutine to settle. (not including zoom and pan)
            yield return null; // one frame for the layout groups in the answers container to execute
            yield return null; // another frame for the stretch layout group in the base page to execute
            yield return null; // another frame at the beginning of this coroutine
            
            // initialize data structures to hold column heights and children
            float[] columnHeights = new float[columns];
            // Every answer was moved into a column, so walking the columns fills exactly
            // childCount slots.
            GameObject[] children = new GameObject[childCount];

            // store the child objects and the initial height of each column
            int index = 0;
            for (int column = 0; column < columns; column++)
            {
                columnHeights[column] = 0.0f;
                for (int childIndex = 0; childIndex < columnObjects[column].transform.childCount; childIndex++)
                {
                    children[index] = columnObjects[column].transform.GetChild(childIndex).gameObject;
                    index++;
                }
            }

            // arrange the child items, placing the tallest items into the shortest columns
            for (int itemIndex = 0; itemIndex < childCount; itemIndex++)
            {
                // find the tallest item
                int indexOfTallestItem = 0;
                // The strict comparison keeps the earliest item among equal heights. Entries
                // already placed are nulled and skipped.
                float hightOfTallestItem = 0.0f;
                for (int childIndex = 0; childIndex < childCount; childIndex++)
                {
                    if (children[childIndex] != null && (children[childIndex].transform as RectTransform).rect.height > hightOfTallestItem)
                    {
                        indexOfTallestItem = childIndex;
                        hightOfTallestItem = (children[childIndex].transform as RectTransform).rect.height;
                    }
                }

                // find the shortest column
                int indexOfShortestColumn = 0;
                // On a tie, the lowest column index wins. The sums ignore GRID_SPACING, so only
                // item heights are balanced.
                float hightOfShortestColumn = float.MaxValue;
                for (int column = 0; column < columns; column++)
                {
                    if (columnHeights[column] < hightOfShortestColumn)
                    {
                        indexOfShortestColumn = column;
                        hightOfShortestColumn = columnHeights[column];
                    }
                }

                // add the tallest item to the shortest column
                children[indexOfTallestItem].transform.SetParent(columnObjects[indexOfShortestColumn].transform, false);
                // Example with 2 columns and heights 300, 200, 100: 300 goes to column 0, then 200
                // and 100 go to column 1, leaving both at 300. SetParent appends, so each column
                // fills in tallest-first order.
                columnHeights[indexOfShortestColumn] += hightOfTallestItem;
                // Marks the item as placed so the tallest-item search skips it.
                children[indexOfTallestItem] = null;
            }

            // randomize children order
            if (!PlatformSettings.knowledgeCheckDebugMode)
            {
                // shuffle the order of the columns
                columnObjects[0].transform.parent.gameObject.RandomizeChildOrder();

                // sort the columns by their number of children
                if (columnObjects.Length > 0)
                    columnObjects[0].transform.parent.gameObject.SortByChildCount(false);

                // randomize children order in columns
                for (int column = 0; column < columns; column++)
                {
                    // Shuffling inside a column changes only the item order, not which column an
                    // item is in, so the balanced column totals are kept.
                    columnObjects[column].RandomizeChildOrder();
                }
            }
        }

        /// <summary>
        /// Create a container from which item bins will hang
        /// </summary>
        private GameObject MakeContainerColumn()
        {
            // make an empty object to act as the container
            GameObject columnObject = new GameObject("AnswersContainerColumn");

            // make the container use a vertical layout
            StaticVerticalLayoutGroup vlg = columnObject.AddComponent<StaticVerticalLayoutGroup>();
            vlg.spacing = GRID_SPACING;
            vlg.childAlignment = TextAnchor.UpperCenter;
            // Items are stretched to the column width while keeping their own heights.
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            // make sure the container column doesn't grow or shrink horizontally
            LayoutElement le = columnObject.AddComponent<LayoutElement>();
            le.preferredWidth = 533.3333f;
            // A zero flexible width stops the horizontal layout from stretching columns past their
            // preferred width.
            le.flexibleWidth = 0.0f;

            return columnObject;
        }

        /// <summary>
        /// A correct drop files the item into every bin that accepts it. A wrong drop records it in
        /// the bin it was dropped on and sends it back to the pool.
        /// </summary>
        protected override void OnEndDragAnswer(Draggable target)
        {
            ClassificationItem itemComponent = target.gameObject.GetComponent<ClassificationItem>();

            // determine which bin has *any* overlap with the item
            ClassificationBin closestBin = GetClosestIntersection(target);

            //if dropped over a valid bin, then check if it is correct for ANY (it fit overlapped some) of the bins
            if (closestBin != null)
            {
                if (closestBin.IsCorrect(itemComponent))
                {
                    Sound.PlaySoundEffect(Sound.SoundEffectType.CorrectAnswer, fullThemeXml);

                    // iterate over ALL bins and remove this item from any bins where it fits
                    for (int i = 0; i < bins.Count; i++)
                    {
                        ClassificationBin bin = bins[i].GetComponent<ClassificationBin>();

                        //if the fit is still valid, then we need to remove it from this bin, otherwise not
                        if (bin.IsCorrect(itemComponent))
                        {
                            //add it to the valid bin
                            bool pulseEffect = bin != closestBin;
                            bin.AddItemIfCorrect(itemComponent, pulseEffect);

                            //it's out of the pool now, so we hide and deactivate it
                            itemComponent.HideAndDeactivate();
                        }
                    }

                    //remove it from the pool
                    answers.Remove(target.gameObject);

                    //let the mixin know
                    CheckAllDone();
                }
                else
                {
                    Sound.PlaySoundEffect(Sound.SoundEffectType.IncorrectAnswer, fullThemeXml);

                    //add it to the bin
                    closestBin.AddItemIfCorrect(itemComponent, false);

                    //and reset everything about the item
                    itemComponent.ReturnToAnswerPool();
                }
            }
            else //returning the thing
            {
                itemComponent.ReturnToAnswerPool();
            }
        }

        protected override void OnDraggingAnswer(Draggable target)
        {
            RectTransform rt = target.gameObject.GetComponent<RectTransform>();
            // Adding dragOffset keeps the point where the item was grabbed under the pointer, so
            // the item does not jump on the first drag event.
            rt.position = ((Vector3)target.eventData.position + target.dragOffset);
            base.OnDraggingAnswer(target);
        }
    }
}
