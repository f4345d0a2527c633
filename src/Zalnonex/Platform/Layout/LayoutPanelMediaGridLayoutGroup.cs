using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
  /// <summary>
  /// Lays out the media of a media panel in a grid of equal cells. The number of columns is the one that shows
  /// the media largest; each item keeps its aspect ratio, fits its cell (and its maximum size when limitMaxSize
  /// is set) and is aligned in its cell; rows are placed by the child alignment.
  /// </summary>
  public class LayoutPanelMediaGridLayoutGroup : LayoutPanelMediaLayoutGroup
  {
    [SerializeField] private Vector2 m_Spacing = Vector2.zero;

    public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

    // Preferred size: the items side by side in a row.
    protected override int lineAxis => 0;
    protected override float lineSpacing => spacing.x;

    private static Vector2 FitInCell(Vector2 size, Vector2 cell)
    {
      if (size.x <= 0 || size.y <= 0)
        return Vector2.zero;
      return size * Mathf.Clamp01(Mathf.Min(cell.x / size.x, cell.y / size.y));
    }

    private Vector2 GetCellSize(Vector2 inner, int columns, int rows)
    {
      return new Vector2(Mathf.Max(0f, (inner.x - spacing.x * (columns - 1)) / columns),
                         Mathf.Max(0f, (inner.y - spacing.y * (rows - 1)) / rows));
    }

    protected override void SetLayoutAlongAxis(int axis)
    {
      int count = rectChildren.Count;
      widthAtWidestPoint = padding.horizontal;
      if (count == 0)
        return;

      Vector2 inner = innerSize;
      Vector2[] itemSizes = new Vector2[count];
      for (int i = 0; i < count; i++)
      {
        itemSizes[i] = GetItemSize(rectChildren[i]);
      }

      // the column count that shows the media with the largest total area
      int columns = 1;
      float bestArea = -1f;
      for (int c = 1; c <= count; c++)
      {
        Vector2 cell = GetCellSize(inner, c, (count + c - 1) / c);
        float area = 0f;
        foreach (Vector2 itemSize in itemSizes)
        {
          Vector2 fitted = FitInCell(itemSize, cell);
          area += fitted.x * fitted.y;
        }
        if (area > bestArea)
        {
          bestArea = area;
          columns = c;
        }
      }
      int rows = (count + columns - 1) / columns;
      Vector2 cellSize = GetCellSize(inner, columns, rows);

      float gridHeight = cellSize.y * rows + spacing.y * (rows - 1);
      float top = GetStartOffset(1, gridHeight);
      for (int row = 0; row < rows; row++)
      {
        int first = row * columns;
        int inRow = Mathf.Min(columns, count - first);
        float rowWidth = cellSize.x * inRow + spacing.x * (inRow - 1);
        float left = GetStartOffset(0, rowWidth);
        float usedWidth = 0f;
        for (int i = first; i < first + inRow; i++)
        {
          Vector2 size = FitInCell(itemSizes[i], cellSize);
          Vector2 cellPosition = new Vector2(left + (i - first) * (cellSize.x + spacing.x), top + row * (cellSize.y + spacing.y));
          float position = cellPosition[axis] + (cellSize[axis] - size[axis]) * GetAlignmentOnAxis(axis);
          SetChildAlongAxis(rectChildren[i], axis, position, size[axis]);
          usedWidth += size.x + (i > first ? spacing.x : 0f);
        }
        widthAtWidestPoint = Mathf.Max(widthAtWidestPoint, usedWidth + padding.horizontal);
      }
    }
  }
}
