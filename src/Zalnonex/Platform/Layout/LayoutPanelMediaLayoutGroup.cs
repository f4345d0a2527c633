using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.PageContentObjects;

namespace Zalnonex.Platform.Layout
{
  /// <summary>
  /// Base of the media panel's layout groups: the media keep their aspect ratio, are never larger than their
  /// maximum size when limitMaxSize is set, and shrink together to fit the panel. Preferred size: the media side
  /// by side along the line axis.
  /// </summary>
  public abstract class LayoutPanelMediaLayoutGroup : LayoutGroup
  {
    [SerializeField] private bool m_LimitMaxSize = true;

    public bool limitMaxSize { get { return m_LimitMaxSize; } set { SetProperty(ref m_LimitMaxSize, value); } }

    /// <summary>
    /// The width (with padding) the media take up where they are widest.
    /// </summary>
    public float widthAtWidestPoint { get; protected set; }

    /// <summary>0 for a row, 1 for a column, -1 when the media overlap.</summary>
    protected abstract int lineAxis { get; }
    protected abstract float lineSpacing { get; }

    public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalculateLayoutInputForAxis(0); }
    public override void CalculateLayoutInputVertical() { CalculateLayoutInputForAxis(1); }
    public override void SetLayoutHorizontal() { SetLayoutAlongAxis(0); }
    public override void SetLayoutVertical() { SetLayoutAlongAxis(1); }

    // Along the line axis the media follow each other; across it (and on both axes when there is no line) they overlap.
    private void CalculateLayoutInputForAxis(int axis)
    {
      float total = 0f;
      for (int i = 0; i < rectChildren.Count; i++)
      {
        float size = GetItemSize(rectChildren[i])[axis];
        total = (axis == lineAxis) ? total + size + (i > 0 ? lineSpacing : 0f) : Mathf.Max(total, size);
      }
      float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
      SetLayoutInputForAxis(combinedPadding, total + combinedPadding, -1, axis);
    }

    protected virtual void SetLayoutAlongAxis(int axis)
    {
      SetLineAlongAxis(axis);
    }

    protected virtual bool expandLine => false;

    protected Vector2 innerSize => new Vector2(rectTransform.rect.width - padding.horizontal, rectTransform.rect.height - padding.vertical);

    /// <summary>
    /// The preferred size of a child, shrunk (keeping its aspect ratio) into its maximum size when limitMaxSize is set.
    /// </summary>
    protected Vector2 GetItemSize(RectTransform child)
    {
      Vector2 size = new Vector2(LayoutUtility.GetPreferredSize(child, 0), LayoutUtility.GetPreferredSize(child, 1));
      ISizeLimited sizeLimited = limitMaxSize ? child.GetComponent<ISizeLimited>() : null;
      if (sizeLimited != null && sizeLimited.maxSize.x > 0 && sizeLimited.maxSize.y > 0)
      {
        size *= Mathf.Min(1f, sizeLimited.maxSize.x / size.x, sizeLimited.maxSize.y / size.y);
      }
      return size;
    }

    /// <summary>
    /// Places the children in one line along the line axis: each no larger than the panel across the line, the
    /// line shrunk as a whole to fit the panel along it, aligned by the child alignment. With expand the spare
    /// length is shared out between the children (expandLine).
    /// </summary>
    private void SetLineAlongAxis(int axis)
    {
      int along = lineAxis;
      int across = 1 - lineAxis;
      int count = rectChildren.Count;
      Vector2 inner = innerSize;
      float totalSpacing = lineSpacing * Mathf.Max(0, count - 1);

      Vector2[] sizes = new Vector2[count];
      float total = 0f;
      for (int i = 0; i < count; i++)
      {
        sizes[i] = GetItemSize(rectChildren[i]);
        if (LayoutUtility.GetFlexibleSize(rectChildren[i], along) > 0f) // e.g. the classification bins' row: it takes the line
        {
          sizes[i][along] = Mathf.Max(sizes[i][along], inner[along] - totalSpacing);
        }
        if (sizes[i][across] > inner[across] && sizes[i][across] > 0)
        {
          sizes[i] *= Mathf.Max(0f, inner[across]) / sizes[i][across];
        }
        total += sizes[i][along];
      }
      float available = Mathf.Max(0f, inner[along] - totalSpacing);
      if (total > available && total > 0)
      {
        for (int i = 0; i < count; i++)
        {
          sizes[i] *= available / total;
        }
        total = available;
      }

      float extra = (expandLine && count > 0) ? (available - total) / count : 0f;
      float position = GetStartOffset(along, total + totalSpacing + extra * count);
      float widest = (along == 0) ? total + totalSpacing : 0f;
      for (int i = 0; i < count; i++)
      {
        if (axis == along)
        {
          SetChildAlongAxis(rectChildren[i], along, position + extra * 0.5f, sizes[i][along]);
        }
        else
        {
          SetChildAlongAxis(rectChildren[i], across, GetStartOffset(across, sizes[i][across]), sizes[i][across]);
        }
        position += sizes[i][along] + extra + lineSpacing;
        widest = Mathf.Max(widest, sizes[i].x);
      }
      widthAtWidestPoint = widest + padding.horizontal;
    }
  }
}
