/*
 * Draws a filled rectangle with optional inner gridlines and an outer border. OnPopulateMesh
 * clears the mesh and, only when a main texture exists, calls DrawGridlines. DrawGridlines adds
 * the rectangle in the image colour, then evenly spaced lines when innerStrokeWeight is positive,
 * then a border when outerStrokeWeight is positive. Each piece is appended after the previous ones
 * in the mesh. divisions sets how many columns and rows the lines split the rect into.
 */
namespace UnityEngine.UI
{
	/// <summary>
	/// Raw image outline.
	/// </summary>
	public class RawImageOutline : RawImageBase
	{
		#region Protected Variables
		
		[SerializeField] private Color _innerStrokeColor;
		[SerializeField] private Color _outerStrokeColor;
		[SerializeField] private float _innerStrokeWeight;
		[SerializeField] private float _outerStrokeWeight;
		[SerializeField] private Vector2 _divisions; //serves as a selector for whether the RawImageOutline will be drawn with gridlines or a simple rectangle
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Both weights default to zero, so a new instance draws only the filled rectangle;
		/// divisions of (1,1) yields no gridlines.
		/// </summary>
		protected RawImageOutline()
		{
			_innerStrokeColor = Color.black;
			_outerStrokeColor = Color.black;
			_innerStrokeWeight = 0f;
			_outerStrokeWeight = 0f;
			_divisions = new Vector2 (1, 1);
		}
		
        #endregion
		
        #region Public Properties

		public float innerStrokeWeight
		{
			get { return _innerStrokeWeight; }
			set { _innerStrokeWeight = value; SetVerticesDirty(); }
		}
		
		public float outerStrokeWeight
		{
			get { return _outerStrokeWeight; }
			set { _outerStrokeWeight = value; SetVerticesDirty(); }
		}

		public Color innerStrokeColor
		{
			get { return _innerStrokeColor; }
			set { _innerStrokeColor = value; SetVerticesDirty(); }
		}

		public Color outerStrokeColor
		{
			get { return _outerStrokeColor; }
			set { _outerStrokeColor = value; SetVerticesDirty(); }
		}

		public Vector2 divisions
		{
			get { return _divisions; }
			set { _divisions = value; }
		}
		
		#endregion
		
        #region Event Handlers

        /// <summary>
        /// Paint the specified RawImageBase mesh.
        /// </summary>
        protected override void OnPopulateMesh( VertexHelper vh )
		{
			#region 'rectangle'
			var tex = mainTexture;

			vh.Clear();
			
			if ( tex )
			{
				DrawGridlines(vh);
			}
			#endregion
		}

		private void DrawGridlines(VertexHelper vh)
		{
			// Drawing a background square
			var r4 = GetPixelAdjustedRect();

			if (r4.width == 0 || r4.height == 0)
			{
				return;
			}

			// x,y hold the lower-left corner and z,w the upper-right corner; the fill and the
			// border's outer edge both use these.
			var insetSquare = new Vector4(r4.x, r4.y, r4.x + r4.width, r4.y + r4.height);

			AddVertex(vh, new Vector3(insetSquare.x, insetSquare.y), color, r4);
			AddVertex(vh, new Vector3(insetSquare.x, insetSquare.w), color, r4);
			AddVertex(vh, new Vector3(insetSquare.z, insetSquare.w), color, r4);
			AddVertex(vh, new Vector3(insetSquare.z, insetSquare.y), color, r4);
			// The fixed indices 0 to 3 are correct only because the helper was cleared in
			// OnPopulateMesh and this quad is the first geometry added.
			vh.AddTriangle (0, 1, 2);
			vh.AddTriangle (2, 3, 0);

			// Drawing the gridlines
			if (innerStrokeWeight > 0)
			{
				if (divisions.x > 1) // Draw vertical column lines
				{
					// A line is drawn at each whole step below divisions.x. A 90-wide rect with
					// divisions.x of 3 gets lines at x+30 and x+60. A fractional count such as 2.5
					// still gets lines at i=1 and 2, spaced 90/2.5 = 36 apart.
					for (var i = 1; i < divisions.x; i++)
					{
						var x = r4.x + i * (r4.width / divisions.x);

						AddLine(vh, new Vector2(x, insetSquare.y), new Vector2(x, insetSquare.w), innerStrokeWeight, innerStrokeColor, r4);

					}
				}

				if (divisions.y > 1) // draw the horizontal row lines
				{
					// Rows follow the same rule along y, and each line spans the full width of the
					// rect.
					for (var i = 1; i < divisions.y; i++)
					{
						var y = r4.y + i * (r4.height / divisions.y);

						AddLine(vh, new Vector2(insetSquare.x, y), new Vector2(insetSquare.z, y), innerStrokeWeight, innerStrokeColor, r4);

					}
				}
			}
			
			// Drawing the border
			if (outerStrokeWeight > 0) // Drawing the border does that by simply drawing 4 squares
			{

				// The border is four bars lying between the outer rect and this rect, which is
				// shrunk by outerStrokeWeight on every side. For a 100×50 rect at the origin with
				// weight 5, the inner corners run from (5,5) to (95,45).
				var insetRect = new Vector4 (r4.x + outerStrokeWeight, r4.y + outerStrokeWeight, r4.x + r4.width - outerStrokeWeight, r4.y + r4.height - outerStrokeWeight); 

				// left bar
				var vertCount = vh.currentVertCount;
				// Each bar is a quad whose first two vertices are outer corners and whose last two
				// are inner corners. Its indices start from currentVertCount because gridlines may
				// already have added vertices.
				AddVertex (vh, new Vector3 (insetSquare.x, insetSquare.y), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetSquare.x, insetSquare.w), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.w), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.y), outerStrokeColor, r4);
				// triangles of left bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				// Together with the triangle above, this splits the quad along its diagonal from
				// vertex 1 to vertex 3.
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				// top bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (insetSquare.x, insetSquare.w), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetSquare.z, insetSquare.w), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.w), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.w), outerStrokeColor, r4);
				// triangles of top bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				// right bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (insetSquare.z, insetSquare.w), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetSquare.z, insetSquare.y), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.y), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.w), outerStrokeColor, r4);
				// triangles of right bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);

				// bottom bar
				vertCount = vh.currentVertCount;
				AddVertex (vh, new Vector3 (insetSquare.z, insetSquare.y), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetSquare.x, insetSquare.y), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.x, insetRect.y), outerStrokeColor, r4);
				AddVertex (vh, new Vector3 (insetRect.z, insetRect.y), outerStrokeColor, r4);
				// triangles of bottom bar
				vh.AddTriangle (vertCount, vertCount + 1, vertCount + 3);
				vh.AddTriangle (vertCount + 1, vertCount + 2, vertCount + 3);
			}
		}
		#endregion
	}
}
