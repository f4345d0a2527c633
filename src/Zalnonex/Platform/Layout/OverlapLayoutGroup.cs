/*
 * Stacks every child over the same padded area instead of placing them in sequence. The size
 * inputs match NullLayoutGroup: padding plus the largest child min and preferred size per axis. On
 * each axis a child usually gets the whole inner size. It gets its preferred size instead when it
 * controls that axis without forced expansion, or, with limitMaxSize, a size capped by its
 * ISizeLimited component. It is then placed by childAlignment. The vertical pass reads the widths
 * set by the horizontal pass and may set them again, so the horizontal pass must run first.
 */
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Tools;

namespace Zalnonex.Platform.Layout
{
  public class OverlapLayoutGroup : LayoutGroup
  {
        /// <summary>
        /// The expansion and control flags are read only in the preferred-size test of
        /// SetLayoutAlongAxis.
        /// </summary>
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_LimitMaxSize = true;

        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { SetProperty(ref m_ChildForceExpandWidth, value); } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { SetProperty(ref m_ChildForceExpandHeight, value); } }
        public bool limitMaxSize { get { return m_LimitMaxSize; } set { SetProperty(ref m_LimitMaxSize, value); } }
        public bool childControlWidth { get {return m_ChildControlWidth;} set { SetProperty(ref m_ChildControlWidth, value);}}
        public bool childControlHeight { get {return m_ChildControlHeight;} set { SetProperty(ref m_ChildControlHeight, value);}}

    protected OverlapLayoutGroup () {}
    
    public override void CalculateLayoutInputHorizontal ()
    {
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
        SetLayoutAlongAxis (0);
    }
    
    public override void SetLayoutVertical ()
    {
        SetLayoutAlongAxis (1);
    }
    private void SetLayoutAlongAxis (int axis)
    {
      float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
      // The inner size after padding, which is the default extent given to every child on this
      // axis.
      float size = (this.rectTransform.rect.size[axis] - combinedPadding);
            
      for (int i = 0; i < rectChildren.Count; i++)
      {
        RectTransform child = rectChildren[i];
        float itemSize = size;
        float startOffset;

        // A child that controls this axis without forced expansion takes its own preferred size
        // and skips the ISizeLimited cap.
        if ((axis == 0 && childControlWidth && !childForceExpandWidth) ||
            (axis == 1 && childControlHeight && !childForceExpandHeight))
        {
          itemSize = LayoutUtility.GetPreferredSize(child, axis);
        }
        else if (limitMaxSize)
        {
          ISizeLimited maximumSpace = child.gameObject.GetComponent<ISizeLimited>();
          if (null != maximumSpace)
          {
            if (0 == axis)
            {
              // A max width of zero or less leaves the width uncapped.
              if(0 < maximumSpace.maxSize.x)
                itemSize = Mathf.Min(itemSize,maximumSpace.maxSize.x);
            }
            else
            {
              if(0 < maximumSpace.maxSize.y)
              {
                float borderHorizontal;
                float borderVertical;
                LoadedMedia loadedMedia = child.gameObject.GetComponent<LoadedMedia>();
                if (null != loadedMedia)
                {
                  borderHorizontal = loadedMedia.borderPaddingHorizontal;
                  borderVertical   = loadedMedia.borderPaddingVertical;
                }
                else
                {
                  borderHorizontal = 0;
                  borderVertical   = 0;
                }
                // Height that fits the current width at the aspect ratio, with borders kept out of
                // the ratio: width 420, horizontal border 20, vertical border 10 and ratio 2 give
                // 400 / 2 + 10 = 210.
                var itemSizeVertical = ((child.rect.width - borderHorizontal) / maximumSpace.aspectRatio) + borderVertical;
                itemSize = Mathf.Min(Mathf.Min(itemSizeVertical,maximumSpace.maxSize.y),itemSize);
                // Derives the width back from the capped height so the aspect ratio holds: with
                // maxSize.y 150, the height becomes 150 and the width becomes (150 - 10) * 2 + 20
                // = 300, then is capped by the current width 420 and maxSize.x. This overrides the
                // width set by the horizontal pass.
                float itemWidth = Mathf.Min (child.rect.width,
                                             Mathf.Min (maximumSpace.maxSize.x,
                                                        ((itemSize - borderVertical) * maximumSpace.aspectRatio) + borderHorizontal ));
                SetChildAlongAxis (child, 0, GetStartOffset (0, itemWidth), itemWidth);

              }
            }
          }
        }
        // Places the child within the padded area according to childAlignment.
        startOffset    = GetStartOffset(axis, itemSize);
        SetChildAlongAxis (child, axis, startOffset, itemSize);
      }
    }
  }
}
