/*
 * Reports a size for a layout group without moving or resizing any child. On each axis, the min
 * and preferred sizes are the padding plus the largest child min and preferred size, and the
 * flexible size is -1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
  public class NullLayoutGroup : LayoutGroup
  {

    protected NullLayoutGroup () {}
    
    public override void CalculateLayoutInputHorizontal ()
    {
      // The base call gathers the child list that both axes iterate, so the vertical pass depends
      // on the horizontal pass having run first.
      base.CalculateLayoutInputHorizontal ();
      CalculateLayoutInputForAxis (0);
    }
    
    public override void CalculateLayoutInputVertical ()
    {
      CalculateLayoutInputForAxis (1);
    }
    
    private void CalculateLayoutInputForAxis (int axis)
    {
      float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
      float min         = combinedPadding;
      float preferred   = combinedPadding;
      float minimum     = 0f;
      float preferrence = 0f;
      for (int i = 0; i < rectChildren.Count; i++)
      {
        RectTransform child = rectChildren [i];
        minimum = Mathf.Max(minimum,LayoutUtility.GetMinSize (child, axis));
        preferrence = Mathf.Max(preferrence,LayoutUtility.GetPreferredSize (child, axis));

      }

      min       += minimum;
      preferred += preferrence;
      SetLayoutInputForAxis (min, preferred, -1, axis);
    }
    
    public override void SetLayoutHorizontal ()
    {
    }
    
    public override void SetLayoutVertical ()
    {
    }    
  }
}
