// Stand-in for Unity: GridLayoutGroup. Children get the cell size and sit in a grid filled from the start corner
// along the start axis; the number of columns or rows comes from the constraint or from the space available, and
// the block of cells is aligned by childAlignment.
namespace UnityEngine.UI
{
	public partial class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] protected int m_ConstraintCount = 2;

		protected GridLayoutGroup() { }

		public Corner startCorner { get => m_StartCorner; set => SetProperty(ref m_StartCorner, value); }
		public Axis startAxis { get => m_StartAxis; set => SetProperty(ref m_StartAxis, value); }
		public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
		public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
		public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }
		public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }

		/// <summary>
		/// Counts the columns (axis 0) or rows (axis 1) that fit in the space. For example, 330
		/// wide with no padding, cells of 100 and spacing of 10 gives (330 + 10 + 0.001) / 110,
		/// which floors to 3. When cell plus spacing is zero or less, this returns int.MaxValue, so
		/// CalculateLayoutInputVertical gets one minimum row for any children. Unity's
		/// CalculateLayoutInputVertical divides by cellSize.x + spacing.x there without that check.
		/// </summary>
		int CountAlong(float available, int axis)
			=> m_CellSize[axis] + m_Spacing[axis] <= 0f ? int.MaxValue
				: Mathf.Max(1, Mathf.FloorToInt((available - (axis == 0 ? padding.horizontal : padding.vertical) + m_Spacing[axis] + 0.001f) / (m_CellSize[axis] + m_Spacing[axis])));

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			int minColumns, preferredColumns;
			if (m_Constraint == Constraint.FixedColumnCount) minColumns = preferredColumns = m_ConstraintCount;
			else if (m_Constraint == Constraint.FixedRowCount) minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
			else { minColumns = 1; preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count)); }
			SetLayoutInputForAxis(padding.horizontal + (m_CellSize.x + m_Spacing.x) * minColumns - m_Spacing.x,
				padding.horizontal + (m_CellSize.x + m_Spacing.x) * preferredColumns - m_Spacing.x, -1f, 0);
		}

		public override void CalculateLayoutInputVertical()
		{
			int minRows;
			if (m_Constraint == Constraint.FixedColumnCount) minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
			else if (m_Constraint == Constraint.FixedRowCount) minRows = m_ConstraintCount;
			else minRows = Mathf.CeilToInt(rectChildren.Count / (float)CountAlong(rectTransform.rect.width, 0));
			float minSpace = padding.vertical + (m_CellSize.y + m_Spacing.y) * minRows - m_Spacing.y;
			SetLayoutInputForAxis(minSpace, minSpace, -1f, 1);
		}

		public override void SetLayoutHorizontal() => SetCellsAlongAxis(0);
		public override void SetLayoutVertical() => SetCellsAlongAxis(1);

		// The horizontal pass sizes the cells; the vertical pass places them on both axes.
		void SetCellsAlongAxis(int axis)
		{
			int count = rectChildren.Count;
			if (axis == 0)
			{
				foreach (RectTransform child in rectChildren)
				{
					m_Tracker.Add(this, child, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY);
					child.SetAnchors(new Vector2(0f, 1f), new Vector2(0f, 1f));
					child.sizeDelta = m_CellSize;
				}
				return;
			}
			Vector2 size = rectTransform.rect.size;
			int cellsX = 1, cellsY = 1;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				cellsX = m_ConstraintCount;
				if (count > cellsX) cellsY = count / cellsX + (count % cellsX > 0 ? 1 : 0);
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				cellsY = m_ConstraintCount;
				if (count > cellsY) cellsX = count / cellsY + (count % cellsY > 0 ? 1 : 0);
			}
			else
			{
				cellsX = CountAlong(size.x, 0);
				cellsY = CountAlong(size.y, 1);
			}
			int cornerX = (int)m_StartCorner % 2, cornerY = (int)m_StartCorner / 2;
			int perMainAxis, actualX, actualY;
			if (m_StartAxis == Axis.Horizontal)
			{
				perMainAxis = cellsX;
				actualX = Mathf.Clamp(cellsX, 1, count);
				actualY = Mathf.Clamp(cellsY, 1, Mathf.CeilToInt(count / (float)perMainAxis));
			}
			else
			{
				perMainAxis = cellsY;
				actualY = Mathf.Clamp(cellsY, 1, count);
				actualX = Mathf.Clamp(cellsX, 1, Mathf.CeilToInt(count / (float)perMainAxis));
			}
			float startX = GetStartOffset(0, actualX * m_CellSize.x + (actualX - 1) * m_Spacing.x);
			float startY = GetStartOffset(1, actualY * m_CellSize.y + (actualY - 1) * m_Spacing.y);
			for (int i = 0; i < count; i++)
			{
				int x = m_StartAxis == Axis.Horizontal ? i % perMainAxis : i / perMainAxis;
				int y = m_StartAxis == Axis.Horizontal ? i / perMainAxis : i % perMainAxis;
				if (cornerX == 1) x = actualX - 1 - x;
				if (cornerY == 1) y = actualY - 1 - y;
				SetChildAlongAxis(rectChildren[i], 0, startX + (m_CellSize.x + m_Spacing.x) * x, m_CellSize.x);
				SetChildAlongAxis(rectChildren[i], 1, startY + (m_CellSize.y + m_Spacing.y) * y, m_CellSize.y);
			}
		}
	}
}
