/*
 * Lays out a page with a text panel, a media strip along the bottom and classification item
 * containers. The text panel takes a left column above the strip, the containers take the space to
 * its right, and the strip spans the full width with a height from binHeight. SetLayoutHorizontal
 * places the children and sets the text panel to textPanelWidth. SetLayoutVertical then drives a
 * search for the text panel width, using inherited bounds, flags and a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Layout
{
  public class PageClassificationInteractionLayoutGroup : PageLayoutGroup
  {
    [SerializeField] private Vector2 m_Spacing = Vector2.zero;
    
    public Vector2 spacing { get { return m_Spacing; } set { SetProperty (ref m_Spacing, value); } }

    public override Rect contentRectangle
    {
      protected get { return base.contentRectangle; }
      set {
        base.contentRectangle = value;
        // Turns the content rectangle into padding measured against a 1600 by 1200 frame: a
        // rectangle from x 100 to 1500 gives left and right padding of 100. Values are truncated
        // to int.
        RectOffset contentPadding = new RectOffset ((int)contentRectangle.x, 1600 - (int)contentRectangle.xMax, (int)contentRectangle.y, 1200 - (int)contentRectangle.yMax);
        padding = contentPadding;
      }
    }
    
    protected PageClassificationInteractionLayoutGroup ()
    {
      childAlignment = TextAnchor.UpperLeft;
    }
    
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
      // Min and preferred size are both the window size plus padding and spacing on that axis;
      // flexible size is -1.
      float value = (axis == 0 ? baseWidth + (padding.horizontal + spacing.x) : baseHeight + (padding.vertical + spacing.y));
      SetLayoutInputForAxis (value, value,-1,axis);
    }
    
    public override void SetLayoutHorizontal ()
    {
      SetLayoutAlongAxis (0);
      // After the x layout, the text panel's width is overwritten with textPanelWidth, and the
      // panel is then recentred.
      InitializeForFirstPass ();
      SetChildAlongAxis (layoutPanelTextRectTransformComponent,0,GetStartOffset (0,textPanelWidth),textPanelWidth);
      AdjustPanelPositions ();
    }
    
    public override void SetLayoutVertical ()
    {
      SetLayoutAlongAxis (1);
      // While a coroutine is running, no further step of the width search is taken.
      if (coroutineIsRunning)
        return;
      if (!firstPass && !layoutComplete)
      {
        // The first two branches start the coroutine with tooTall first and false second: too tall
        // with room below upperWidthBound, or fitting while wider than both the preferred width
        // and lowerWidthBound.
        if (tooTall && textPanelWidth < upperWidthBound)
        {
          StartVerifyTooTallValueCoroutine (true,false);
        }
        else if (!tooTall && textPanelWidth > preferredTextPanelWidth && textPanelWidth > lowerWidthBound)
        {
          StartVerifyTooTallValueCoroutine (false,false);
        }
        else if (textPanelWidth < preferredTextPanelWidth && lowerWidthBound != textPanelWidth && upperWidthBound != textPanelWidth)
        {
          // Narrower than preferred and not at either bound: the width jumps to the preferred
          // width, both bounds collapse onto it, and the horizontal layout is redone and marked
          // dirty.
          lowerWidthBound = textPanelWidth;
          textPanelWidth += preferredTextPanelWidth - textPanelWidth;
          lowerWidthBound = textPanelWidth;
          upperWidthBound = textPanelWidth;
          SetLayoutHorizontal ();
          SetDirty ();
        }
        else
        {
          // No other branch applied, so the coroutine starts with true as its second argument.
          if (tooTall)
            StartVerifyTooTallValueCoroutine (true,true);
          else
            StartVerifyTooTallValueCoroutine (false,true);
        }
      }
    }
    
    /// <summary>
    /// Places only the text panel, the media panel and the classification containers; any other
    /// child keeps its current rect.
    /// </summary>
    private void SetLayoutAlongAxis (int axis)
    {
      float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
      float size            = (rectTransform.rect.size[axis] - combinedPadding);

      for (int i = 0; i < rectChildren.Count; i++)
      {
        RectTransform child = rectChildren[i];
        float startOffset;
        if (child.gameObject == layoutPanelText)
        {
          startOffset    = GetStartOffset(axis,0f);
          if (0 == axis)
          {
            SetChildAlongAxis (child, axis, startOffset, sizeX);
          }
          else
          {
            SetChildAlongAxis (child, axis, startOffset, sizeY);
          }
        }
        else if (child.gameObject == layoutPanelMedia)
        {
          startOffset    = GetStartOffset(axis, 0f);
          if (0 == axis)
          {
            SetChildAlongAxis (child, axis, startOffset, size);
          }
          else
          {
            // Pushes the media strip to the bottom of the inner area: an inner height of 900 and a
            // bin height of 200 put it 700 past the start offset.
            startOffset    = startOffset + (size-binHeight);
            SetChildAlongAxis (child, axis, startOffset, binHeight);
          }

        }
        else if (null != child.gameObject.GetComponent<PageContentObjects.ClassificationItemContainer>())
        {
          startOffset = GetStartOffset(axis, 0f);
          if (0 == axis)
          {
            if (textPanelActive)
            {
              // The container starts after the text column and the gap, and takes the remaining
              // width.
              startOffset = startOffset + sizeX + spacing.x;
              SetChildAlongAxis (child, axis, startOffset, size - (sizeX + spacing.x));
            }
            else
            {
              SetChildAlongAxis (child, axis, startOffset, size);
            }
          }
          else
          {
            SetChildAlongAxis (child, axis, startOffset, sizeY);
          }

        }
      }
    }
    protected override void AdjustPanelPositions ()
    {
      if (null == layoutPanelText     || null == layoutPanelMedia)
        return;
      if (null == layoutPanelTextRectTransformComponent || null == layoutPanelMediaRectTransformComponent)
        return;
      RectTransform panelText    = layoutPanelTextRectTransformComponent;
      // A text panel narrower than its column is moved right by half the difference to centre it:
      // a column of 700 and a panel of 500 shift it by 100.
      float panelTextDifference     = (sizeX - panelText.rect.width);
      if (panelTextDifference > 0.0f)
      {
        float offsetVariance   = panelTextDifference * 0.5f;
        Vector2 pivot                 = panelText.anchoredPosition;
        pivot.x =  pivot.x  + offsetVariance;
        panelText.anchoredPosition    = pivot;
      }
    }
    private float baseWidth
    {
      get{return gameObject.transform.GetWindowSize().x;}
    }
    private float baseHeight
    {
      get{return gameObject.transform.GetWindowSize().y;}
    }
    protected override float sizeX
    {
      get {
        if (textPanelActive)
          return (base.sizeX * 0.5f) - spacing.x;
        else
          return (base.sizeX);
      }
    }
    protected override float sizeY
    {
      get {
        // The height left for the text panel and the containers after the gap and the media strip.
        return base.sizeY -  spacing.y  - binHeight;
      }
    }
    protected override float preferredTextPanelWidth
    {
      get {
        if (null != layoutPanelTextComponent)
          return Mathf.Clamp (Mathf.Min (layoutPanelTextComponent.preferredWidth, sizeX),minimumTextPanelWidth,maximumTextPanelWidth);
        else
          return Mathf.Clamp (sizeX,minimumTextPanelWidth,maximumTextPanelWidth);
      }
    }

    private float binHeight
    {
      get
      {
        int axis = 1;
        float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
        float size            = (rectTransform.rect.size[axis] - combinedPadding);

        for (int i = 0; i < rectChildren.Count; i++)
        {
          RectTransform child = rectChildren[i];
          if (child.gameObject == layoutPanelMedia)
          {
            // A quarter of the inner height, capped at 200 but never below the media panel's min
            // height: an inner height of 1000 gives 200 and 600 gives 150. Without a media panel
            // child the result is 0.
            return Mathf.Max(LayoutUtility.GetMinHeight(child),Mathf.Min(size * 0.25f,200f));
          }
        }

        return 0f;
      }
    }
  }
}
