using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Container class for organizing DragAndDropItem objects in a specific layout
    /// </summary>
    public class DragAndDropItemContainer : MonoBehaviour
    {
        // Private fields to store configuration from editor
        private string _layoutType;      // Horizontal or vertical layout
        private bool _randomizeChildOrder; // Whether to randomize child positions
        private bool _hasTextSafeArea;        // Whether this container has a text safe area
        
        /// <summary>
        /// Sets the layout type for this container ("horizontal" or "vertical")
        /// </summary>
        public string layoutType
        {
            // The value is compared exactly against "horizontal". Any other value, including null
            // or different casing, gives the vertical layout.
            set { _layoutType = value; }
        }
        
        /// <summary>
        /// Sets whether to randomize the order of child objects
        /// </summary>
        public bool randomizeChildOrder
        {
            set { _randomizeChildOrder = value; }
        }
        
        /// <summary>
        /// Sets whether this container has a text safe area that should be maintained
        /// when arranging items
        /// </summary>
        public bool hasTextSafeArea
        {
            set { _hasTextSafeArea = value; }
        }
        
        /// <summary>
        /// Called when the component is initialized
        /// Arranges all DragAndDropItem objects in this container according to the specified parameters
        /// </summary>
        private void Start()
        {
            // Start runs once, before the first frame, so the three properties must be assigned
            // before then. Unset, the layout type stays null, which lays out vertically, and both
            // flags stay false.
            ArrangeObjectsInContainer(gameObject, _layoutType, _randomizeChildOrder, _hasTextSafeArea);
        }

        /// <summary>
        /// Arranges DragAndDropItem children in a container according to the specified layout
        /// </summary>
        /// <param name="container">The container game object holding the items to arrange</param>
        /// <param name="layoutType">Either "horizontal" or "vertical" layout direction</param>
        /// <param name="randomizeChildOrder">Whether to randomize the order of children</param>
        /// <param name="hasTextSafeArea">Whether this container has a safe area for text</param>
        private void ArrangeObjectsInContainer(GameObject container, string layoutType, bool randomizeChildOrder, bool hasTextSafeArea)
        {
            // Exit early if container is empty
            if (container.transform.childCount == 0)
            {
                return;
            }
            
            // Randomize child order if specified and not in debug mode
            if (!PlatformSettings.knowledgeCheckDebugMode)
            {
                // Debug mode keeps the authored child order even when randomization is requested.
                // Shuffling has to happen before the loop, because items are placed in child index
                // order.
                if (randomizeChildOrder)
                {
                    container.RandomizeChildOrder();
                }
            }
            
            // Get the dimensions of the container
            float availableWidth = (container.transform as RectTransform).sizeDelta.x;
            // sizeDelta equals the rect size only when the anchors coincide. With stretched
            // anchors these values are offsets, not dimensions.
            float availableHeight = (container.transform as RectTransform).sizeDelta.y;

            // Track maximum dimensions for items in current row/column
            float maxItemWidth = 0f;
            float maxItemHeight = 0f;
            
            // Track current position for placing items
            Vector2 currentPos = new Vector2(0f, 0f);

            // Track indices for rows/columns when centering
            int centeringStartIndex = 0;
            // This flag is set only when a wrap happens on the last child. Otherwise, the final
            // row or column is centred after the loop.
            bool hasCenteredLastRowColumn = false;

            // Loop through all children in the container
            for (int i = 0; i < container.transform.childCount; i++)
            {
                // Get the DragAndDropItem component
                DragAndDropItem dndI = container.transform.GetChild(i).gameObject.GetComponent<DragAndDropItem>();

                // Children without DragAndDropItem are skipped, but they still count toward the
                // index ranges passed to the centering methods, which skip them as well.
                if (dndI != null)
                {
                    // Check if we need to start a new row (horizontal) or column (vertical)
                    if (layoutType == "horizontal")
                    {
                        // If current item won't fit in the current row, move to a new row
                        if ((currentPos.x + dndI.preferredWidth) > availableWidth)
                        {
                            // Reached when the item's right edge would pass availableWidth. The
                            // 20-unit gap after the previous item is already included in
                            // currentPos.x.
                            currentPos.x = 0f;                    // Reset X to start of row
                            currentPos.y -= maxItemHeight + 20f;  // Move Y down by height + padding
                            maxItemHeight = 0f;                   // Reset max height for new row
                            
                            // Center the previous row before starting new one
                            CenterRow(container, centeringStartIndex, i - 1, availableWidth, availableHeight, hasTextSafeArea);
                            // The next row's range begins at this item. The previous range ended
                            // at i - 1, and all of its items already had positions.
                            centeringStartIndex = i;

                            if (i == container.transform.childCount - 1)
                            {
                                hasCenteredLastRowColumn = true;
                            };
                        };
                    }
                    else
                    {
                        // Calculate item height including any captions
                        float fullHeight = dndI.preferredHeight;
                        if (dndI.captionAtTop || dndI.captionAtBottom)
                        {
                            fullHeight += dndI.captionHeight;
                        }
                        
                        // If current item won't fit in the current column (going down), move to a new column
                        if ((currentPos.y - fullHeight) < (-availableHeight))
                        {
                            // Columns advance right by the widest item so far plus 20. Captions
                            // are counted in fullHeight, so captioned items wrap sooner.
                            currentPos.x += maxItemWidth + 20f;  // Move X over by width + padding
                            currentPos.y = 0f;                   // Reset Y to top of column
                            maxItemWidth = 0f;                   // Reset max width for new column
                            
                            // Center the previous column before starting new one
                            CenterColumn(container, centeringStartIndex, i - 1, availableWidth, availableHeight, hasTextSafeArea);
                            centeringStartIndex = i;

                            if (i == container.transform.childCount - 1)
                            {
                                hasCenteredLastRowColumn = true;
                            };
                        };
                    }
                    
                    // Update maximum dimensions tracking for current row/column
                    maxItemWidth = Mathf.Max(maxItemWidth, dndI.preferredWidth);
                    
                    // Height calculation includes captions
                    float fullHeightForMax = dndI.preferredHeight;
                    if (dndI.captionAtTop || dndI.captionAtBottom)
                    {
                        fullHeightForMax += dndI.captionHeight;
                    }
                    // Row height counts both caption kinds, but the position set below offsets
                    // only by a top caption. For example, currentPos (0,0) with width 100, height
                    // 60 and a top caption of 20 places the centre at (50, -50).
                    maxItemHeight = Mathf.Max(maxItemHeight, fullHeightForMax);

                    // Calculate final position for the item within its container
                    // Note: vertical positions are inverted (start at top with 0, go down into negative)
                    Vector2 finalPos = currentPos + new Vector2(dndI.preferredWidth * 0.5f, -(dndI.preferredHeight * 0.5f + (dndI.captionAtTop ? dndI.captionHeight : 0f)));

                    // Set the item's local position
                    dndI.SetLocalPosition(finalPos);

                    // Update position tracker for the next item
                    if (layoutType == "horizontal")
                    {
                        // The horizontal advance ignores captions; they only affect row height.
                        currentPos.x += dndI.preferredWidth + 20f;   // Move X right for next item
                    }
                    else
                    {
                        // For vertical layout, we need to account for the caption
                        float verticalSpace = dndI.preferredHeight;
                        if (dndI.captionAtTop || dndI.captionAtBottom)
                        {
                            verticalSpace += dndI.captionHeight;
                        }
                        // The vertical advance includes the caption whether it sits above or
                        // below, matching the fullHeight used for the wrap test.
                        currentPos.y -= verticalSpace + 20f;         // Move Y down for next item
                    }
                };
            };

            // Center the last row or column if not already done
            if (!hasCenteredLastRowColumn)
            {
                if (layoutType == "horizontal")
                {
                    CenterRow(container, centeringStartIndex, container.transform.childCount - 1, availableWidth, availableHeight, hasTextSafeArea);
                }
                else
                {
                    CenterColumn(container, centeringStartIndex, container.transform.childCount - 1, availableWidth, availableHeight, hasTextSafeArea);
                }
            }
            
            // Final adjustment: if safe area is configured, keep the entire container centered within the safe area
            if (hasTextSafeArea)
            {
                // This must run after every row or column has been centred, since it measures
                // their final positions. For a vertical layout this is the only centring across
                // the whole width.
                DoFinalLayoutAdjustment(container, availableWidth, availableHeight);
            }
        }

        /// <summary>
        /// Centers a column of items horizontally
        /// </summary>
        /// <param name="container">The parent container</param>
        /// <param name="startIndex">The first item in the column to center</param>
        /// <param name="endIndex">The last item in the column to center</param>
        /// <param name="availableWidth">The full available width of the container</param>
        /// <param name="availableHeight">The full available height of the container</param>
        /// <param name="hasTextSafeArea">Whether this container has a text safe area</param>
        private void CenterColumn(GameObject container, int startIndex, int endIndex, float availableWidth, float availableHeight, bool hasTextSafeArea)
        {
            // Validate and adjust indices
            if (startIndex > endIndex)
            {
                int temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }
            
            // A reversed range has been swapped above, and clamping then keeps both loops within
            // the existing children.
            startIndex = Mathf.Max(startIndex, 0);
            endIndex = Mathf.Min(endIndex, container.transform.childCount - 1);
            
            // Find the bounds of items in this column
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            
            for (int i = startIndex; i <= endIndex; i++)
            {
                DragAndDropItem dndI = container.transform.GetChild(i).gameObject.GetComponent<DragAndDropItem>();
                
                if (dndI != null)
                {
                    // Track horizontal bounds for column width calculation
                    minX = Mathf.Min(minX, dndI.transform.localPosition.x - dndI.preferredWidth * 0.5f);
                    maxX = Mathf.Max(maxX, dndI.transform.localPosition.x + dndI.preferredWidth * 0.5f);
                    
                    // Track vertical bounds for column height calculation (including captions)
                    float fullHeight = dndI.preferredHeight * 0.5f;
                    if (dndI.captionAtBottom)
                    {
                        fullHeight += dndI.captionHeight;
                    }
                    minY = Mathf.Min(minY, dndI.transform.localPosition.y - fullHeight);
                    
                    float fullHeightTop = dndI.preferredHeight * 0.5f;
                    if (dndI.captionAtTop)
                    {
                        fullHeightTop += dndI.captionHeight;
                    }
                    maxY = Mathf.Max(maxY, dndI.transform.localPosition.y + fullHeightTop);
                };
            };
            
            // Shift all items in the column to center them horizontally
            for (int i = startIndex; i <= endIndex; i++)
            {
                // Items in a column share a left edge, so maxX - minX is the widest item's width.
                // Shifting each item by half the difference centres it on that width. For example,
                // a column 120 wide and an item 80 wide give a shift of 20.
                DragAndDropItem dndI = container.transform.GetChild(i).gameObject.GetComponent<DragAndDropItem>();
                
                if (dndI != null)
                {
                    // Get current position
                    Vector3 currentPos = dndI.transform.localPosition;
                    
                    // Calculate X shift to center the column
                    float xShift = ((maxX - minX) - dndI.preferredWidth) * 0.5f;
                    
                    // Apply horizontal shift to center in column
                    currentPos.x += xShift;
                    
                    // Update position
                    dndI.transform.localPosition = currentPos;
                    // Later passes measure from transform.localPosition, so it is written directly
                    // here as well as through SetLocalPosition.
                    dndI.SetLocalPosition(currentPos);
                };
            };
        }

        /// <summary>
        /// Centers a row of items vertically within the container
        /// </summary>
        /// <param name="container">The parent container</param>
        /// <param name="startIndex">The first item in the row to center</param>
        /// <param name="endIndex">The last item in the row to center</param>
        /// <param name="availableWidth">The full available width of the container</param>
        /// <param name="availableHeight">The full available height of the container</param>
        /// <param name="hasTextSafeArea">Whether this container has a text safe area</param>
        private void CenterRow(GameObject container, int startIndex, int endIndex, float availableWidth, float availableHeight, bool hasTextSafeArea)
        {
            // Validate and adjust indices
            if (startIndex > endIndex)
            {
                int temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }
            
            startIndex = Mathf.Max(startIndex, 0);
            endIndex = Mathf.Min(endIndex, container.transform.childCount - 1);
            
            // Find the bounds of items in this row
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            
            for (int i = startIndex; i <= endIndex; i++)
            {
                DragAndDropItem dndI = container.transform.GetChild(i).gameObject.GetComponent<DragAndDropItem>();
                
                if (dndI != null)
                {
                    // Track horizontal bounds for width calculation
                    minX = Mathf.Min(minX, dndI.transform.localPosition.x - dndI.preferredWidth * 0.5f);
                    maxX = Mathf.Max(maxX, dndI.transform.localPosition.x + dndI.preferredWidth * 0.5f);
                    
                    // Track vertical bounds for height calculation (including captions)
                    float fullHeight = dndI.preferredHeight * 0.5f;
                    if (dndI.captionAtBottom)
                    {
                        fullHeight += dndI.captionHeight;
                    }
                    minY = Mathf.Min(minY, dndI.transform.localPosition.y - fullHeight);
                    
                    float fullHeightTop = dndI.preferredHeight * 0.5f;
                    if (dndI.captionAtTop)
                    {
                        fullHeightTop += dndI.captionHeight;
                    }
                    maxY = Mathf.Max(maxY, dndI.transform.localPosition.y + fullHeightTop);
                };
            };
            
            // Calculate horizontal center adjustment for the row
            float xShiftForCentering = (availableWidth - (maxX - minX)) * 0.5f - minX;
            
            // Shift all items in the row to center them both horizontally and vertically
            for (int i = startIndex; i <= endIndex; i++)
            {
                // Every item in a row has its top at the row's top, so maxY is the row top. Moving
                // each item down by yShift centres it in the row height. For example, a row 100
                // tall and an item 60 tall without caption give 20, putting the item's centre 50
                // below the top. A caption of 20 reduces the shift by 10.
                DragAndDropItem dndI = container.transform.GetChild(i).gameObject.GetComponent<DragAndDropItem>();
                
                if (dndI != null)
                {
                    // Get current position
                    Vector3 currentPos = dndI.transform.localPosition;
                    
                    // Apply horizontal centering shift only when a safe area is configured
                    if (hasTextSafeArea)
                    {
                        // This moves the row so it is centred in 0 to availableWidth. For example,
                        // availableWidth 500 and a row spanning 0 to 300 give +100, so the row
                        // then spans 100 to 400.
                        currentPos.x += xShiftForCentering;
                    };
                    
                    // Calculate vertical center shift for the row
                    float yShift = ((maxY - minY) - dndI.preferredHeight) * 0.5f - (dndI.captionAtTop || dndI.captionAtBottom ? dndI.captionHeight * 0.5f : 0f);
                    
                    // Apply vertical shift to center in row
                    currentPos.y -= yShift;

                    // Update position
                    dndI.transform.localPosition = currentPos;
                    dndI.SetLocalPosition(currentPos);
                };
            };
        }

        /// <summary>
        /// Final layout adjustment to center the entire container content
        /// </summary>
        /// <param name="container">The parent container</param>
        /// <param name="availableWidth">The full available width of the container</param>
        /// <param name="availableHeight">The full available height of the container</param>
        private void DoFinalLayoutAdjustment(GameObject container, float availableWidth, float availableHeight)
        {
            // Find the overall bounds of all items in the container
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            
            foreach (Transform child in container.transform)
            {
                DragAndDropItem dndI = child.gameObject.GetComponent<DragAndDropItem>();
                
                if (dndI != null)
                {
                    // Track overall bounds of all content
                    minX = Mathf.Min(minX, dndI.transform.localPosition.x - dndI.preferredWidth * 0.5f);
                    maxX = Mathf.Max(maxX, dndI.transform.localPosition.x + dndI.preferredWidth * 0.5f);
                    
                    // Account for captions in vertical bounds
                    float fullHeight = dndI.preferredHeight * 0.5f;
                    if (dndI.captionAtBottom)
                    {
                        fullHeight += dndI.captionHeight;
                    }
                    minY = Mathf.Min(minY, dndI.transform.localPosition.y - fullHeight);
                    
                    float fullHeightTop = dndI.preferredHeight * 0.5f;
                    if (dndI.captionAtTop)
                    {
                        fullHeightTop += dndI.captionHeight;
                    }
                    maxY = Mathf.Max(maxY, dndI.transform.localPosition.y + fullHeightTop);
                };
            };
            
            // Calculate center adjustments to center the entire content in the safe area
            float xShift = (availableWidth - (maxX - minX)) * 0.5f - minX;
            // This centres the content vertically within 0 to -availableHeight. For example, a
            // height of 400 and content spanning 0 to -200 give -100, so the content then spans
            // -100 to -300. The x shift above works like the row shift and overrides it for the
            // overall position.
            float yShift = -(availableHeight - (maxY - minY)) * 0.5f - maxY;
            
            // Apply the shift to all items
            foreach (Transform child in container.transform)
            {
                DragAndDropItem dndI = child.gameObject.GetComponent<DragAndDropItem>();
                
                if (dndI != null)
                {
                    // Get current position
                    Vector3 currentPos = dndI.transform.localPosition;
                    
                    // Apply the final centering adjustment
                    currentPos.y += yShift;
                    currentPos.x += xShift;

                    // Update position
                    dndI.transform.localPosition = currentPos;
                    dndI.SetLocalPosition(currentPos);
                };
            };
        }
    }
}
