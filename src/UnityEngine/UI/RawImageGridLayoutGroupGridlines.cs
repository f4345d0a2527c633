namespace UnityEngine.UI {

    /// <summary>
    /// Raw image that draws a table background, the cell gridlines and a border
    /// based on the GridLayoutGroup on the same game object.
    /// </summary>
    public class RawImageGridLayoutGroupGridlines : RawImageBase {

		#region Protected Variables

		[SerializeField] private Color _tableColor;
		[SerializeField] private Color _innerStrokeColor;
		[SerializeField] private Color _outerStrokeColor;
		[SerializeField] private float _innerStrokeWeight;
		[SerializeField] private float _outerStrokeWeight;
		
		#endregion

		#region Constructors

		/// <summary>
		/// With both weights at 0 only the white table fill is drawn. Strokes appear only once a
		/// weight is above 0.
		/// </summary>
		protected RawImageGridLayoutGroupGridlines() {
			_tableColor = Color.white;
			_innerStrokeColor = Color.black;
			_outerStrokeColor = Color.black;
			_innerStrokeWeight = 0f;
			_outerStrokeWeight = 0f;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Each setter marks the vertices dirty so the mesh is rebuilt with the new value.
		/// </summary>
		public Color tableColor {
			get { return _tableColor; }
			set { _tableColor = value; SetVerticesDirty (); }
		}

		public float innerStrokeWeight {
			get { return _innerStrokeWeight; }
			set { _innerStrokeWeight = value; SetVerticesDirty (); }
		}

		public float outerStrokeWeight {
			get { return _outerStrokeWeight; }
			set { _outerStrokeWeight = value; SetVerticesDirty (); }
		}

		public Color innerStrokeColor {
			get { return _innerStrokeColor; }
			set { _innerStrokeColor = value; SetVerticesDirty (); }
		}

		public Color outerStrokeColor {
			get { return _outerStrokeColor; }
			set { _outerStrokeColor = value; SetVerticesDirty (); }
		}

		#endregion

		protected override void OnPopulateMesh( VertexHelper vh ) {

			#region 'rectangle'
			Texture tex = mainTexture;
            // The mesh is cleared before the texture check, so without a main texture nothing at
            // all is drawn.
            vh.Clear();

            if (tex != null) {
                DrawGridlines(vh);
            }
			#endregion
		}

		private void DrawGridlines(VertexHelper vh) {

			// Drawing a background square
			Rect r = GetPixelAdjustedRect ();
            // A zero-width or zero-height rect produces an empty mesh.
            if (r.width == 0 || r.height == 0) {
                return;
            }
			Vector4 bgSquare = new Vector4 (r.x, r.y, r.x + r.width, r.y + r.height);

			// If this is null, the table fills the whole rect, no gridlines are drawn, and the
			// border is still drawn.
			GridLayoutGroup gridLayoutGroup = gameObject.GetComponent<GridLayoutGroup> ();

			Vector4 tableSquare;
			int vertCount;

			// Using the grid layout group as a reference for display
			if (gridLayoutGroup != null) {
				// The padding frame is built only when some padding is nonzero, using the
				// graphic's own color. For example, a 200x100 rect at (0,0) with 10 left and right
				// and 5 top and bottom gives a table square of (10, 5, 190, 95).
				if (gridLayoutGroup.padding.left != 0 || gridLayoutGroup.padding.right != 0 || gridLayoutGroup.padding.bottom != 0 || gridLayoutGroup.padding.top != 0) {

					tableSquare = new Vector4 (
						r.x + gridLayoutGroup.padding.left, 
						r.y + gridLayoutGroup.padding.bottom, 
						r.x + r.width - gridLayoutGroup.padding.right, 
						r.y + r.height - gridLayoutGroup.padding.top
						);

					// left bar
					vertCount = vh.currentVertCount;
					// Each bar lists two outer corners and then two inner corners. The triangles
					// (0,1,3) and (1,2,3) split that trapezoid.
					AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.y), color, r); // positions[0]
					AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.w), color, r); // positions[1]
					AddVertex (vh, new Vector3 (tableSquare.x, tableSquare.w), color, r); // positions[2]
					AddVertex (vh, new Vector3 (tableSquare.x, tableSquare.y), color, r); // positions[3]
					// triangles of left bar
					vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
					vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

					// top bar
					vertCount = vh.currentVertCount;
					AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.w), color, r);// positions[4]
					AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.w), color, r);// positions[5]
					AddVertex (vh, new Vector3 (tableSquare.z, tableSquare.w), color, r);// positions[6]
					AddVertex (vh, new Vector3 (tableSquare.x, tableSquare.w), color, r);// positions[7]
					// triangles of top bar
					vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
					vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

					// right bar
					vertCount = vh.currentVertCount;
					AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.w), color, r);// positions[8]
					AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.y), color, r);// positions[9]
					AddVertex (vh, new Vector3 (tableSquare.z, tableSquare.y), color, r);// positions[10]
					AddVertex (vh, new Vector3 (tableSquare.z, tableSquare.w), color, r);// positions[11]
					// triangles of right bar
					vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
					vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

					// bottom bar
					vertCount = vh.currentVertCount;
					AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.y), color, r); // positions[12]
					AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.y), color, r); // positions[13]
					AddVertex (vh, new Vector3 (tableSquare.x, tableSquare.y), color, r); // positions[14]
					AddVertex (vh, new Vector3 (tableSquare.z, tableSquare.y), color, r); // positions[15]
					// triangles of bottom bar
					vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
					vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				}
			}

			if (gridLayoutGroup != null) {
				// This shrinks r to the padded area (horizontal is left plus right, vertical is
				// top plus bottom). It must come after the frame, which uses the unpadded
				// bgSquare. The table, gridlines and border below all sit inside the padding.
				r.x += gridLayoutGroup.padding.left;
				r.width -= gridLayoutGroup.padding.horizontal;
				r.y += gridLayoutGroup.padding.bottom;
				r.height -= gridLayoutGroup.padding.vertical;

				bgSquare = new Vector4 (r.x, r.y, r.x + r.width, r.y + r.height); // create an equal table square from the child viewport rect if there is padding on the grid layout group
			}


			// Indices are taken from the current count because the padding frame may already have
			// added 16 vertices.
			vertCount = vh.currentVertCount;

			// Drawing the table as a background
			AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.y), tableColor, r);
			AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.w), tableColor, r);
			AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.w), tableColor, r);
			AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.y), tableColor, r);
			vh.AddTriangle (vertCount, vertCount + 1, vertCount + 2);
			vh.AddTriangle (vertCount + 2, vertCount + 3, vertCount);

			// Drawing the gridlines
			if (gridLayoutGroup != null && innerStrokeWeight > 0) {
				
				// The cell counts come from the number of direct children. With 7 children and
				// FixedColumnCount 3 there are 3 rows. With a flexible constraint, 7 children give
				// ceil(sqrt 7) = 3 columns and ceil(7/3) = 3 rows.
				int xCells, yCells;

				// Calculate the amount of vertical and horizontal cells of the grid layout group
				if (gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount) {
					// The amount of horizontal cells are determined by the number of columns
					xCells = gridLayoutGroup.constraintCount;

					// Calculate the amount of rows
					yCells = Mathf.CeilToInt ((float)gridLayoutGroup.gameObject.transform.childCount / (float)xCells);

				} else if (gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount) {
					// otherwise the amount of rows is determined by constraint count
					yCells = gridLayoutGroup.constraintCount;

					// calculate the amount of horizontal rows
					xCells = Mathf.CeilToInt ((float)gridLayoutGroup.transform.childCount / (float)yCells);
				} else {
					// flexible constraint: calculate the amount of rows and columns based on a square area
					xCells = Mathf.CeilToInt (Mathf.Sqrt (gridLayoutGroup.transform.childCount));
					yCells = Mathf.CeilToInt ((float)gridLayoutGroup.gameObject.transform.childCount / (float)xCells);
				}

				// Draw the vertical column lines
				for (int i = 1; i < xCells; i++) {
					// Lines are spaced evenly over the padded rect, not by the group's cellSize or
					// spacing. Starting at 1 skips the outer edges, which the border covers. For
					// example, a width of 180 with 3 columns gives lines at r.x+60 and r.x+120.
					float x = r.x + i * (r.width / xCells);

					AddLine (vh, new Vector2 (x, bgSquare.y), new Vector2 (x, bgSquare.w), innerStrokeWeight, innerStrokeColor, r);

				}

				// draw the horizontal row lines
				for (int i = 1; i < yCells; i++) {
					float y = r.y + i * (r.height / yCells);

					AddLine (vh, new Vector2 (bgSquare.x, y), new Vector2 (bgSquare.z, y), innerStrokeWeight, innerStrokeColor, r);

				}
			}

			// Drawing the border
			if (outerStrokeWeight > 0) {

				// The border grows inward from bgSquare by outerStrokeWeight on every side. For
				// example, weight 2 on a 180x90 table leaves a 176x86 inner rect.
				Vector4 insetRect = new Vector4 (r.x + outerStrokeWeight, r.y + outerStrokeWeight, r.x + r.width - outerStrokeWeight, r.y + r.height - outerStrokeWeight); // Drawing the border does that by simply drawing 4 squares

				// left bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.y), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.w), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.w), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.y), outerStrokeColor, r);
				// triangles of left bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				// top bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.w), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.w), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.w), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.w), outerStrokeColor, r);
				// triangles of top bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				// right bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.w), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.y), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.y), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.w), outerStrokeColor, r);
				// triangles of right bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				// bottom bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (bgSquare.z, bgSquare.y), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (bgSquare.x, bgSquare.y), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.y), outerStrokeColor, r);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.y), outerStrokeColor, r);
				// triangles of bottom bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);
			}
		}
	}
}
