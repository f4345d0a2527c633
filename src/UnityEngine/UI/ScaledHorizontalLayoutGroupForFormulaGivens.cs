/*
 * Lays out a row with a fixed scheme for width. The first child takes at least a quarter of the
 * row and the second its preferred width. Each later child is shrunk by uniform scaling to fit the
 * rest of the row, unless it holds a multiline text field, in which case its width is cut instead.
 * Height uses per-child sizing and alignment, and the input passes reuse the inherited measuring
 * with isVertical false.
 */
using UnityEngine.UI;
using Zalnonex.Platform.TextField;

namespace UnityEngine.UI
{
    [AddComponentMenu("Layout/Static Horizontal Layout Group For Formula Givens", 150)]
    public class ScaledHorizontalLayoutGroupForFormulaGivens : ScaledHorizontalOrVerticalLayoutGroup
    {
        protected ScaledHorizontalLayoutGroupForFormulaGivens()
        { }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, false);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, false);
        }

        protected override void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];

            // Because == binds tighter than ^, this is true on the cross axis, which is height
            // here since isVertical is false.
            if (isVertical ^ axis == 1)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);

                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform child = rectChildren[i];
                    float scaleFactor = axis == 0 ? child.localScale.x : child.localScale.y;

                    float minSize = LayoutUtility.GetMinSize(child, axis) * scaleFactor;
                    float preferredSize = LayoutUtility.GetPreferredSize(child, axis) * scaleFactor;
                    float flexibleSize = LayoutUtility.GetFlexibleSize(child, axis);

                    if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                        flexibleSize = Mathf.Max(flexibleSize, 1);

                    // Each child gets the inner height clamped between its scaled min and either
                    // the full rect size, when it can flex, or its scaled preferred size;
                    // GetStartOffset then aligns it.
                    float requiredSize = Mathf.Clamp(innerSize, minSize, flexibleSize > 0 ? size : preferredSize);
                    float startOffset = GetStartOffset(axis, requiredSize);
                    SetChildAlongAxis(child, axis, startOffset, requiredSize);
                }
            }
            else
            {
                float pos = (axis == 0 ? padding.left : padding.top);
                if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform child = rectChildren[i];
                    // The first child starts at 0, without padding, in a slot at least a quarter
                    // of the width. Example: width 400 and preferred 60 give a slot 100 wide
                    // placed at 20, and the next child starts at 100 plus spacing.
                    if (i == 0)
                    {
                        pos = 0;
                        var width = Mathf.Max(size * 0.25f, LayoutUtility.GetPreferredSize(child, axis));
                        if (LayoutUtility.GetPreferredSize(child, axis) < size * 0.25f)
                        {
                            SetChildAlongAxis(child, axis, pos + (size * 0.25f - LayoutUtility.GetPreferredSize(child, axis)) * 0.5f, width);
                            pos += width + spacing;
                        }
                        else
                        {
                            SetChildAlongAxis(child, axis, pos, width);
                            pos += width + spacing;
                        }
                    }
                    else if (i == 1)
                    {
                        var width = LayoutUtility.GetPreferredSize(child, axis);
                        SetChildAlongAxis(child, axis, pos, width);
                        pos += width + spacing;
                    }
                    else
                    {
                        bool hasInnerTextFieldMultilineChildren = false;
                        var textFields = child.gameObject.GetComponentsInChildren<TextFieldBase>();
                        foreach (var textField in textFields)
                        {
                            if (textField.multiline)
                            {
                                hasInnerTextFieldMultilineChildren = true;
                                break;
                            }
                        }

                        if (!hasInnerTextFieldMultilineChildren)
                        {
                            // Room for this child is the rest of the row less 25 units.
                            var requestedWidth = size - pos - 25f;

                            var preferredWidth = LayoutUtility.GetPreferredSize(child, axis);
                            // Too wide: the child is scaled uniformly to fit and the start moves
                            // back by half the excess. Example: preferred 300 and 200 available
                            // give scale 2/3, the start moves back 50, and the next child starts
                            // 250 further on. A non-positive ratio leaves the scale unchanged.
                            if (preferredWidth > requestedWidth)
                            {
                                var scale = requestedWidth / preferredWidth;
                                if (scale > 0)
                                {
                                    child.localScale = new Vector3(scale, scale, scale);
                                    pos -= (preferredWidth - requestedWidth) * 0.5f;
                                }
                            }
                            else if (preferredWidth < requestedWidth)
                            {
                                // With room to spare the ratio exceeds 1, so this sets scale 1 and
                                // undoes an earlier shrink; an exactly matching width keeps the
                                // current scale.
                                var scale = Mathf.Min(1f, requestedWidth / preferredWidth);
                                if (scale > 0f)
                                {
                                    child.localScale = new Vector3(scale, scale, scale);
                                }
                            }

                            // The rect keeps its unscaled preferred width, and the offset advances
                            // by that same width.
                            SetChildAlongAxis(child, axis, pos, preferredWidth);
                            pos += preferredWidth + spacing;
                        }
                        else
                        {
                            // Children holding a multiline text field are never scaled; their
                            // width is cut to what remains of the row.
                            var width = Mathf.Min(LayoutUtility.GetPreferredSize(child, axis), size - pos);
                            SetChildAlongAxis(child, axis, pos, width);
                            pos += width + spacing;
                        }
                    }
                }
            }
        }
    }
}
