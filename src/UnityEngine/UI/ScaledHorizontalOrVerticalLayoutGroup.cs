namespace UnityEngine.UI
{
    /// <summary>
    /// Horizontal or vertical layout that sizes its children and counts each child's local scale: a child takes
    /// its scaled size in the layout. Subclasses may replace how the children are placed.
    /// </summary>
    public abstract class ScaledHorizontalOrVerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected ScaledHorizontalOrVerticalLayoutGroup()
        {
            m_ChildScaleWidth = true;
            m_ChildScaleHeight = true;
        }

        protected new virtual void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            base.SetChildrenAlongAxis(axis, isVertical);
        }
    }
}
