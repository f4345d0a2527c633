/*
 * Arranges the group's children in a grid where each column and row takes the size of its largest
 * member, instead of one fixed cell size. The horizontal input pass decides the column and row
 * counts and fills the _cells table, indexed [column][row], from the chosen start corner along the
 * start axis. It then measures widths. The vertical input pass and both set passes reuse that
 * table, so they rely on the layout system calling CalculateLayoutInputHorizontal first. Measuring
 * adds up the per-track maximum sizes plus padding and spacing. Placing resolves each track's
 * size, then walks the cells and aligns each child inside its track.
 */
namespace UnityEngine.UI
{
    public class DynamicGridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField]
        private Vector2 _spacing = new Vector2(0, 0);
        public Vector2 spacing { get { return _spacing; } set { SetProperty(ref _spacing, value); } }

        [SerializeField]
        private bool _childControlWidth = true;
        public bool childControlWidth { get { return _childControlWidth; } set { SetProperty(ref _childControlWidth, value); } }

        [SerializeField]
        private bool _childControlHeight = true;
        public bool childControlHeight { get { return _childControlHeight; } set { SetProperty(ref _childControlHeight, value); } }

        [SerializeField]
        private bool _childForceExpandWidth = true;
        public bool childForceExpandWidth { get { return _childForceExpandWidth; } set { SetProperty(ref _childForceExpandWidth, value); } }

        [SerializeField]
        private bool _childForceExpandHeight = true;
        public bool childForceExpandHeight { get { return _childForceExpandHeight; } set { SetProperty(ref _childForceExpandHeight, value); } }

        [SerializeField]
        private bool _reverseArrangement;
        public bool reverseArrangement { get { return _reverseArrangement; } set { SetProperty(ref _reverseArrangement, value); } }

        [SerializeField]
        private bool _childScaleWidth;
        public bool childScaleWidth { get { return _childScaleWidth; } set { SetProperty(ref _childScaleWidth, value); } }

        [SerializeField]
        private bool _childScaleHeight;
        public bool childScaleHeight { get { return _childScaleHeight; } set { SetProperty(ref _childScaleHeight, value); } }

        [SerializeField]
        private Corner _startCorner = Corner.UpperLeft;
        public Corner startCorner { get { return _startCorner; } set { SetProperty(ref _startCorner, value); } }

        [SerializeField]
        private Axis _startAxis = Axis.Horizontal;
        public Axis startAxis { get { return _startAxis; } set { SetProperty(ref _startAxis, value); } }

        [SerializeField]
        private Constraint _constraint = Constraint.FixedColumnCount;
        public Constraint constraint { get { return _constraint; } set { SetProperty(ref _constraint, value); } }

        /// <summary>
        /// Read as the column count under FixedColumnCount and as the row count under
        /// FixedRowCount; Flexible ignores it.
        /// </summary>
        [SerializeField]
        private int _constraintCount = 1;
        public int constraintCount { get { return _constraintCount; } set { SetProperty(ref _constraintCount, value); } }

        private int _rowCount;
        private int _columnCount = 1;
        /// <summary>
        /// Rebuilt on each horizontal input pass; a slot stays null where no child lands, and later
        /// passes skip or step over such slots.
        /// </summary>
        private RectTransform[][] _cells;

        private DynamicGridLayoutGroup()
        { }

        public override void CalculateLayoutInputHorizontal()
        {
            // The base LayoutGroup call refreshes rectChildren, the list of active children that
            // do not ignore layout, which every count below reads.
            base.CalculateLayoutInputHorizontal();

            if (_constraint == Constraint.FixedColumnCount)
            {
                _columnCount = _constraintCount;
                // Ceiling division leaves room for a partial last row: 7 children in 3 columns
                // give 3 rows.
                _rowCount = Mathf.CeilToInt(rectChildren.Count / (float)_columnCount);
            }
            else if (_constraint == Constraint.FixedRowCount)
            {
                _rowCount = _constraintCount;
                // Same rounding across columns: 7 children in 2 fixed rows give 4 columns.
                _columnCount = Mathf.CeilToInt(rectChildren.Count / (float)_rowCount);
            }
            else
            {
                // Takes the floor of the square root, never below 1: 10 children give 3 columns
                // and ceil(10/3) = 4 rows, and no children give 1 column and 0 rows.
                _columnCount = Mathf.Max(1, (int)Mathf.Sqrt(rectChildren.Count));
                _rowCount = Mathf.CeilToInt(rectChildren.Count / (float)_columnCount);
            }

            // Allocated fresh each pass so cells from an earlier child set never linger; every
            // column gets one slot per row.
            _cells = new RectTransform[_columnCount][];
            for (int i = 0; i < _columnCount; i++)
            {
                _cells[i] = new RectTransform[_rowCount];
            }

            // Walking bounds for the fill: last_row and last_column are exclusive stop values one
            // step past the final index in the direction of travel, which is -1 when walking
            // backwards from a lower or right corner.
            int first_row;
            int last_row;
            int row_increment;
            int first_column;
            int last_column;
            int column_increment;

            if (startCorner == Corner.UpperLeft)
            {
                first_row = 0;
                last_row = _rowCount;
                row_increment = 1;
                first_column = 0;
                last_column = _columnCount;
                column_increment = 1;
            }
            else if (startCorner == Corner.UpperRight)
            {
                first_row = 0;
                last_row = _rowCount;
                row_increment = 1;
                first_column = _columnCount - 1;
                last_column = -1;
                column_increment = -1;
            }
            else if (startCorner == Corner.LowerLeft)
            {
                first_row = _rowCount - 1;
                last_row = -1;
                row_increment = -1;
                first_column = 0;
                last_column = _columnCount;
                column_increment = 1;
            }
            else
            {
                first_row = _rowCount - 1;
                last_row = -1;
                row_increment = -1;
                first_column = _columnCount - 1;
                last_column = -1;
                column_increment = -1;
            }

            var row = first_row;
            var column = first_column;

            // With reverseArrangement the children are taken from last to first, so the last child
            // lands in the start corner.
            var i2 = _reverseArrangement ? rectChildren.Count - 1 : 0;
            var i2End = _reverseArrangement ? 0 : rectChildren.Count;
            var i2Increment = _reverseArrangement ? -1 : 1;

            // The test flips with direction because i2End is an inclusive 0 when reversing but an
            // exclusive Count otherwise.
            for (; _reverseArrangement ? i2 >= i2End : i2 < i2End; i2 += i2Increment)
            {
                // Example, UpperLeft and Horizontal with 2 columns: children 0 to 4 go to [0][0],
                // [1][0], [0][1], [1][1], [0][2].
                _cells[column][row] = rectChildren[i2];

                if (startAxis == Axis.Horizontal)
                {
                    column += column_increment;

                    // Passing the final column wraps to the first column of the next row, in
                    // row_increment's direction.
                    if (column == last_column)
                    {
                        column = first_column;
                        row += row_increment;

                        if (row == last_row)
                        {
                            // Stopping once the wrap runs past the final row keeps row inside the
                            // array; with a positive constraint count the grid has at least as
                            // many cells as children, so this is only reached after the last child
                            // is placed.
                            break;
                        }
                    }
                }
                else
                {
                    // Vertical fill runs down (or up) a column, then wraps to the next column.
                    row += row_increment;

                    if (row == last_row)
                    {
                        row = first_row;
                        column += column_increment;

                        if (column == last_column)
                        {
                            break;
                        }
                    }
                }
            }

            // Widths are measured only after the table is rebuilt, because CalcAlongAxis reads
            // _cells.
            CalcAlongAxis(0);
        }

        public override void CalculateLayoutInputVertical()
        {
            // Reuses the _cells table from the preceding horizontal input pass; nothing is rebuilt
            // for height.
            CalcAlongAxis(1);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1);
        }

        /// <summary>
        /// Computes the group's min, preferred and flexible size on one axis (0 width, 1 height).
        /// Each column (for width) or row (for height) contributes its largest child's values, and
        /// the total is padding plus those maxima plus spacing between filled tracks. Example with
        /// padding 5+5, spacing 10 and two columns whose largest preferred widths are 100 and 80:
        /// preferred = 10 + 100 + 80 + 10 = 200.
        /// </summary>
        private void CalcAlongAxis(int axis)
        {
            float combined_padding = (axis == 0 ? padding.horizontal : padding.vertical);
            bool control_size = (axis == 0 ? _childControlWidth : _childControlHeight);
            bool use_scale = (axis == 0 ? _childScaleWidth : _childScaleHeight);
            bool child_force_expanding = (axis == 0 ? _childForceExpandWidth : _childForceExpandHeight);

            float total_min_size = combined_padding;
            float total_preferred_size = combined_padding;
            float total_flexible_size = 0;

            // parallelCount is the number of tracks across the axis and perpendicularCount the
            // cells in each track; for width a column holds _rowCount cells.
            var parallelCount = (axis == 0 ? _columnCount : _rowCount);
            var perpendicularCount = (axis == 0 ? _rowCount : _columnCount);
            var filled_count = 0;

            for (int i = 0; i < parallelCount; i++)
            {
                var items = (axis == 0 ? GetItemsInColumn(i) : GetItemsInRow(i));
                var max_min = 0f;
                var max_preferred = 0f;
                var max_flexible = 0f;
                var any_child_exists = false;
                for (int j = 0; j < perpendicularCount; j++)
                {
                    var child = items[j];
                    if (child == null)
                    {
                        continue;
                    }

                    GetChildSizes(child, axis, control_size, child_force_expanding, out var min, out var preferred, out var flexible);

                    // Scaled children count at their scaled size, so a child 100 wide at scale 0.5
                    // counts as 50; flexible is scaled as well.
                    if (use_scale)
                    {
                        var scaleFactor = child.localScale[axis];
                        min *= scaleFactor;
                        preferred *= scaleFactor;
                        flexible *= scaleFactor;
                    }


                    max_min = Mathf.Max(max_min, min);
                    max_preferred = Mathf.Max(max_preferred, preferred);
                    max_flexible = Mathf.Max(max_flexible, flexible);
                    any_child_exists = true;
                }
                // An empty track still adds its zero maxima but is not counted for spacing.
                if (any_child_exists)
                {
                    ++filled_count;
                }
                total_min_size += max_min;
                total_preferred_size += max_preferred;
                total_flexible_size += max_flexible;
            }

            // Spacing goes only between filled tracks, so three filled tracks add two gaps.
            // Flexible size takes neither padding nor spacing.
            if (filled_count > 1)
            {
                total_min_size += spacing[axis] * (filled_count - 1);
                total_preferred_size += spacing[axis] * (filled_count - 1);
            }

            // Keeps the reported preferred size from falling below min.
            total_preferred_size = Mathf.Max(total_min_size, total_preferred_size);
            SetLayoutInputForAxis(total_min_size, total_preferred_size, total_flexible_size, axis);
        }

        /// <summary>
        /// Gives one child's sizes on an axis. Without size control the child's current sizeDelta
        /// serves as both min and preferred and it cannot flex; otherwise the values come from its
        /// layout elements. Force expand raises flexible to at least 1 so every child shares spare
        /// space.
        /// </summary>
        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }

            if (childForceExpand)
            {
                flexible = Mathf.Max(flexible, 1);
            }
        }

        /// <summary>
        /// GetSizes resolves one size per column or row from the rect's current size, then
        /// SetChildrenSizeAndPosition walks the cells using those sizes.
        /// </summary>
        private void SetChildrenAlongAxis(int axis)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = (axis == 0 ? _childControlWidth : _childControlHeight);
            bool useScale = (axis == 0 ? _childScaleWidth : _childScaleHeight);
            bool forceExpandSize = (axis == 0 ? _childForceExpandWidth : _childForceExpandHeight);
            float alignmentOnAxis = GetAlignmentOnAxis(axis);

            GetSizes(axis, size, controlSize, useScale, forceExpandSize, out var sizes, out var mins);
            SetChildrenSizeAndPosition(axis, sizes, controlSize, useScale, forceExpandSize, alignmentOnAxis);
        }

        /// <summary>
        /// Gives one size per track. Each child is interpolated from min toward preferred by how
        /// far the rect exceeds the total min, plus its flexible share of space beyond the total
        /// preferred, and the track keeps the largest result. The totals are those stored by
        /// CalcAlongAxis, with padding and spacing included.
        /// </summary>
        private void GetSizes(int axis, float size, bool controlSize, bool useScale, bool childForceExpandSize, out float[] sizes, out float[] mins)
        {
            var parallelCount = (axis == 0 ? _columnCount : _rowCount);
            sizes = new float[parallelCount];
            mins = new float[parallelCount];

            for (int i = 0; i < parallelCount; i++)
            {
                var items = (axis == 0 ? GetItemsInColumn(i) : GetItemsInRow(i));
                var flexibleMultiplier = 0f;
                // Example: rect 300, total preferred 200 and total flexible 2 give space_avail 100
                // and 50 per flexible unit; with no spare space or no flexibility the multiplier
                // stays 0.
                var space_avail = size - GetTotalPreferredSize(axis);
                if (space_avail > 0)
                {
                    if (GetTotalFlexibleSize(axis) == 0)
                    {
                        flexibleMultiplier = 0;
                    }
                    else if (GetTotalFlexibleSize(axis) > 0)
                    {
                        flexibleMultiplier = space_avail / GetTotalFlexibleSize(axis);
                    }
                }

                var t = 0f;
                // t runs from 0 at the total min to 1 at the total preferred: min 100, preferred
                // 200 and rect 150 give t = 0.5; equal totals leave t at 0 and avoid dividing by
                // zero.
                if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                {
                    t = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
                }

                for (int j = 0; j < items.Length; j++)
                {
                    var child = items[j];
                    if (child == null)
                    {
                        continue;
                    }

                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out var min, out var preferred, out var flexible);

                    if (useScale)
                    {
                        var scaleFactor = child.localScale[axis];
                        min *= scaleFactor;
                        preferred *= scaleFactor;
                        flexible *= scaleFactor;
                    }

                    // Continuing the examples, a child with min 40, preferred 80 and flexible 1 at
                    // t = 1 and multiplier 50 gets 80 + 50 = 130.
                    var u = Mathf.Lerp(min, preferred, t);
                    u += flexible * flexibleMultiplier;

                    sizes[i] = Mathf.Max(sizes[i], u);
                    mins[i] = Mathf.Max(mins[i], min);
                }
            }
        }

        /// <summary>
        /// Walks each row (for width) or column (for height) from the padding edge, one track at a
        /// time. sizeIndex is the track along the axis, so for width a child in column j gets
        /// sizes[j] whatever its row. Empty cells still advance the offset, keeping later children
        /// lined up with their columns or rows; a track of size 0 adds neither size nor spacing.
        /// </summary>
        private void SetChildrenSizeAndPosition(int axis, float[] sizes, bool controlSize, bool useScale, bool childForceExpandSize, float alignmentOnAxis)
        {
            var parallelCount = (axis == 0 ? _rowCount : _columnCount);
            var perpendicularCount = (axis == 0 ? _columnCount : _rowCount);
            for (int i = 0; i < parallelCount; i++)
            {
                float startOffset = (axis == 0 ? padding.left : padding.top);

                for (int j = 0; j < perpendicularCount; j++)
                {
                    var rowIndex = axis == 0 ? i : j;
                    var cellIndex = axis == 0 ? j : i;
                    var sizeIndex = j;
                    var child = _cells[cellIndex][rowIndex];
                    if (child == null)
                    {
                        if (sizes[sizeIndex] > 0)
                        {
                            startOffset += sizes[sizeIndex] + spacing[axis];
                        }
                        continue;
                    }

                    var scaleFactor = (useScale ? child.localScale[axis] : 1f);

                    var childSize = 0f;
                    // With force expand the child fills its whole track; otherwise it takes its
                    // scaled preferred size, capped at the track size.
                    if (childForceExpandSize)
                    {
                        childSize = sizes[sizeIndex];
                    }
                    else
                    {
                        GetChildSizes(child, axis, controlSize, childForceExpandSize, out var min, out var preferred, out var flexible);
                        childSize = Mathf.Min(sizes[sizeIndex], preferred * scaleFactor);
                    }
                    float alignmentOffset; 
                    // Leftover track space is split by child alignment: a track 120 wide, a child
                    // 80 wide and a centred alignment of 0.5 give an offset of 20. The size is
                    // divided by scale so that, once scaled, the child covers childSize.
                    if (controlSize)
                    {
                        alignmentOffset = (sizes[sizeIndex] - childSize) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, startOffset + alignmentOffset, childSize / scaleFactor, scaleFactor);
                    }
                    else
                    {
                        // Without size control only the position is set, and the leftover is
                        // measured against the child's own scaled sizeDelta.
                        alignmentOffset = (sizes[sizeIndex] - child.sizeDelta[axis] * scaleFactor) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, startOffset + alignmentOffset, scaleFactor);
                    }

                    if (sizes[sizeIndex] > 0)
                    {
                        startOffset += sizes[sizeIndex] + spacing[axis];
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored column array itself, so writes to the result change _cells; it has
        /// _rowCount entries.
        /// </summary>
        private RectTransform[] GetItemsInColumn(int columnIndex)
        {
            return (_cells[columnIndex]);
        }

        /// <summary>
        /// Rows are not stored, so each call gathers a new array of _columnCount entries.
        /// </summary>
        private RectTransform[] GetItemsInRow(int rowIndex)
        {
            var items = new RectTransform[_columnCount];
            for (var i = 0; i < _columnCount; ++i)
            {
                items[i] = _cells[i][rowIndex];
            }
            return items;
        }
    }
}
