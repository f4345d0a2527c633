/*
 * Lays out a fullscreen page: a media panel fills the padded area, and a text panel is placed
 * inside a safe area given in page coordinates. The page is scaled uniformly to fit this
 * transform's rect and centred. The text panel's position and size come from the scaled
 * content-rectangle and safe-area offsets plus the window frame thickness. Layout input is the
 * window size plus padding. The vertical pass runs the same width search as the classification
 * layout, with the column taken from the safe area.
 */
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Constant;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Tools;

namespace Zalnonex.Platform.Layout
{
  public class PageFullscreenLayoutGroup : PageLayoutGroup
  {
    private Rect? _textSafeArea = null;
    public Rect textSafeArea
    {
      // Reading the value throws if no safe area was set, which VerifyDependencies checks. When
      // the transform sits in a window, each read also refreshes contentRectangle from that window
      // before clamping.
      private get{ Rect resultingTextSafeArea = _textSafeArea.Value;
        if (gameObject.transform.IsContainedInWindow())
        {
          contentRectangle = gameObject.transform.GetWindowContentRectangle();
        }
        ///////////////////////////
        // sanitizing the safe area to ensure it has a sane value that works for text fitting
        //    In the event of the offset (textSafeArea.x|textSafeArea.y) being outside the page limits(contentRectangle.width|contentRectangle.height) it will constrain textSafeArea to the closest usable boundary.
        //    In the event of the area extending outside the contents area it will constrain textSafeArea to only occupy the usable width and height
        if (resultingTextSafeArea.x < 0)
        {
          resultingTextSafeArea.x = 0;
        }
        else
        {
          if (resultingTextSafeArea.x > contentRectangle.width)
          {
            resultingTextSafeArea.x = contentRectangle.width;
          }
        }
        if (resultingTextSafeArea.y < 0)
        {
          resultingTextSafeArea.y = 0;
        }
        else
        {
          if (resultingTextSafeArea.y > contentRectangle.height)
          {
            resultingTextSafeArea.y = contentRectangle.height;
          }
        }
        // Sizes are capped only at the space left after the clamped offset: a content width of
        // 1000, x 900 and width 300 give a width of 100.
        if (resultingTextSafeArea.width > (contentRectangle.width - resultingTextSafeArea.x))
        {
          resultingTextSafeArea.width = (contentRectangle.width - resultingTextSafeArea.x);
        }
        if (resultingTextSafeArea.height > (contentRectangle.height - resultingTextSafeArea.y))
        {
          resultingTextSafeArea.height = (contentRectangle.height - resultingTextSafeArea.y);
        }
        ///////////////////////////
        return resultingTextSafeArea;
      }
      set{ _textSafeArea = value; }
    }

    protected override void VerifyDependencies()
    {
      base.VerifyDependencies();
      Contract.Requires (_textSafeArea.HasValue, "_textSafeArea is not null");
    }
    protected PageFullscreenLayoutGroup ()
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
      // Min and preferred size are the window size plus padding; unlike the classification layout,
      // no spacing is added.
      float value = (axis == 0 ? baseWidth + (padding.horizontal) : baseHeight + padding.vertical);
      SetLayoutInputForAxis (value, value,-1,axis);
    }
    
    public override void SetLayoutHorizontal ()
    {
      SetLayoutAlongAxis (0);
      InitializeForFirstPass ();
      SetChildAlongAxis (layoutPanelTextRectTransformComponent,0,GetStartOffset (0,textPanelWidth),textPanelWidth);
      AdjustPanelPositions ();
    }
    
    public override void SetLayoutVertical ()
    {
      // A running coroutine blocks new steps; otherwise the branches choose the coroutine's
      // arguments or jump to the preferred width, as in the classification layout.
      SetLayoutAlongAxis (1);
      if (coroutineIsRunning)
        return;
      if (!firstPass && !layoutComplete)
      {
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
          lowerWidthBound = textPanelWidth;
          textPanelWidth += preferredTextPanelWidth - textPanelWidth;
          lowerWidthBound = textPanelWidth;
          upperWidthBound = textPanelWidth;
          SetLayoutHorizontal ();
          SetDirty ();
        }
        else
        {
          if (tooTall)
            StartVerifyTooTallValueCoroutine (true,true);
          else
            StartVerifyTooTallValueCoroutine (false,true);
        }
      }
    }
    
    private void SetLayoutAlongAxis (int axis)
    {
      float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
      float size            = (rectTransform.rect.size[axis] - combinedPadding);

      for (int i = 0; i < rectChildren.Count; i++)
      {
        RectTransform child   = rectChildren[i];
        float         offset;

        if (child.gameObject == layoutPanelText)
        {
          float scaleX = rectTransform.rect.width / baseWidth;
          float scaleY = rectTransform.rect.height / baseHeight;
          // The chained assignment sets scaleX, scaleY and scale all to the smaller ratio, so the
          // page scales uniformly and is letterboxed on the other axis.
          float scale = scaleX = scaleY = Mathf.Min (scaleX,scaleY);
          if (0 == axis)
          {
            // The centre of the inner area minus half the scaled page gives the page's left edge,
            // then the scaled offsets and the unscaled frame are added. Take a rect of 800 by 900,
            // a page of 1600 by 1200, no padding, a content x of 0, a safe-area x of 100 and a
            // frame of 10. The scale is 0.5, so x = 400 - 400 + 0 + 50 + 10 = 60, and a safe-area
            // width of 600 becomes 300.
            offset  = 0;
            offset += size * 0.5f;
            offset -= (baseWidth) * 0.5f * scale;
            offset += contentRectangle.x * scale;
            offset += textSafeArea.x * scale;
            offset += leftFrameThickness;
            SetChildAlongAxis (child, axis, offset, textSafeArea.width * scale);
          }
          else
          {
            offset  = 0;
            offset += size * 0.5f;
            // The same on y: with that rect, 450 - 300 = 150 places the page 150 below the top
            // before its offsets are added.
            offset -= (baseHeight) * 0.5f * scaleY;
            offset += contentRectangle.y * scaleY;
            offset += textSafeArea.y * scaleY;
            offset += topFrameThickness;
            SetChildAlongAxis (child, axis, offset, textSafeArea.height * scaleY);
          }
        }
        else if (child.gameObject == layoutPanelMedia)
        {
          // The media panel fills the whole inner area; other children keep their current rect.
          offset    = GetStartOffset(axis, 0f);
          SetChildAlongAxis (child, axis, offset, size);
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
      float scaleX = rectTransform.rect.width / baseWidth;
      float scaleY = rectTransform.rect.height / baseHeight;
      float scale = scaleX = scaleY = Mathf.Min (scaleX,scaleY);
      // The offset is added to the panel's current x, so it is correct only right after
      // SetLayoutHorizontal has set the panel from GetStartOffset; each further call shifts it
      // again.
      Vector2 pivot                 = panelText.anchoredPosition;
      pivot.x     += (rectTransform.rect.width - padding.horizontal) * 0.5f;
      pivot.x     -= (baseWidth) * 0.5f * scale;
      pivot.x     += contentRectangle.x * scale;
      pivot.x     += textSafeArea.x * scale;
      pivot.x     += leftFrameThickness;
      panelText.anchoredPosition    = pivot;
      // A panel narrower than sizeX is then moved right by half the difference, centring it in the
      // safe-area column.
      float panelTextDifference     = (sizeX - panelText.rect.width);
      if (panelTextDifference > 0.0f)
      {
        float offsetVariance   = panelTextDifference * 0.5f;
        Vector2 newPivot                 = panelText.anchoredPosition;
        newPivot.x =  newPivot.x  + offsetVariance;
        panelText.anchoredPosition    = newPivot;
      }
    }
    private float baseWidth
    {
      // The page size used for scaling, from GetWindowSize called with true.
      get{return gameObject.transform.GetWindowSize(true).x;}
    }
    private float baseHeight
    {
      get{return gameObject.transform.GetWindowSize(true).y;}
    }
    private float leftFrameThickness
    {
      get{return gameObject.transform.GetWindowLeftFrameThickness();}
    }
    private float topFrameThickness
    {
      get{return gameObject.transform.GetWindowTopFrameThickness();}
    }
    protected override float sizeX
    {
      // The text column is the clamped safe area less padding.
      get { return (textSafeArea.width - padding.horizontal);}
    }
    protected override float sizeY
    {
      get { return (textSafeArea.height - padding.vertical);}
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
  }
}
