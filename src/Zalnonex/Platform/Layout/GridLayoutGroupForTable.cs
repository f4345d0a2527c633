namespace Zalnonex.Platform.Layout
{
	using UnityEngine;
	using PageContentObjects;
	using Extensions;

    /// <summary>
    /// Layout Group controller that arranges a child's elements in regular cells.
    /// </summary>
	public class GridLayoutGroupForTable : UnityEngine.UI.LayoutGroup
	{
		#region Enumerations
		/// <summary>
		/// Which corner is the starting corner for the grid.
		/// </summary>
		public enum Corner
		{
			UpperLeft = 0,
			UpperRight = 1,
			LowerLeft = 2,
			LowerRight = 3,
		}
		/// <summary>
		/// Which axis a layout operation is being executed for.
		/// </summary>
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}
		/// <summary>
		/// Constraint which can be used to control how many cells are generated.
		/// </summary>
		public enum Constraint
		{
			/// <summary>
			/// Don't constrain the number of rows or columns. The default.
			/// </summary>
			Flexible = 0,
			/// <summary>
			/// Constrain the number of columns to a specified number.
			/// </summary>
			FixedColumnCount = 1,
			/// <summary>
			/// Constrain the number of rows to a specified number.
			/// </summary>
			FixedRowCount = 2,
		}
		#endregion Enumerations


		#region Fields

		[SerializeField]
		private Vector2 m_Spacing = Vector2.zero;
		[SerializeField]
		private int m_ColumnCount = 2;


		private float 	_imagePadding = 4f;					// padding you can add to images to prevent cutoff
		private float[] _specifiedColumnWidths;				// column widths specified in the XML
		private float[] _columnWidths;						// column widths that incorporate padding etc.
		private float[] _rowHeights;						// row heights that incorporate padding etc.
		private float 	_totalActualWidth;					// Sum of the column widths + padding etc.
		private float 	_totalActualHeight;					// Sum of the row heights + padding etc.

		#endregion Fields

		protected GridLayoutGroupForTable()
		{
		}

		#region Public Properties

		/// <summary>
		/// The spacing to use between layout elements in the grid on both axes.
		/// </summary>
		public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

		/// <summary>
		/// The number of columns in the grid.
		/// </summary>
		public int columnCount { get { return m_ColumnCount; } set { SetProperty(ref m_ColumnCount, Mathf.Max(1, value)); } }

		/// <summary>
		/// The padding between an image and its surrounding cell.
		/// </summary>
		/// <remarks>
		/// In other words, this padding is subtracted from the cell size when resizing an image to fit within its cell.
		/// </remarks>
		public float imagePadding { get { return _imagePadding; } set { _imagePadding = value; } }

		// the specified widths of the columns, so we don't keep those values changing
		public float[] specifiedColumnWidths {
			// Assigning widths recomputes the adjusted column widths right away.
			set {
				_specifiedColumnWidths = value;
				SetColumnWidths ();
			}
		}

		#endregion Properties


		#region Public Methods

		/// <summary>
		/// specifiedColumnWidths must be assigned before the first layout pass, because
		/// SetColumnWidths reads that array unguarded.
		/// </summary>
		public override void CalculateLayoutInputHorizontal ()
		{
			base.CalculateLayoutInputHorizontal ();
			SetColumnWidths();

			var minWidth = 0.0f;
			// Min and preferred are both the sum of the specified widths, so the table asks for
			// exactly that width.
			var preferredWidth = 0.0f;
			var flexibleWidth = -1f;

			// Sum the specified column widths of the table
			for( var i=0; i<_specifiedColumnWidths.Length; i++ )
			{
				minWidth += _specifiedColumnWidths[i];
				preferredWidth += _specifiedColumnWidths[i];
			}

			// Set the input for the axis so that the table is fit inside of the view.  Note that the layout has not finished
			// yet, so it is being forced to fit.  The layout will scale the table as needed.
			SetLayoutInputForAxis( minWidth, preferredWidth, flexibleWidth, 0);
		}
		
		/// <summary>
		/// No vertical input is reported. Row heights are computed in SetLayoutHorizontal, so
		/// SetLayoutVertical only gives correct results after the horizontal pass has run, which is
		/// the order Unity's layout rebuild uses.
		/// </summary>
		public override void CalculateLayoutInputVertical()
		{
		}
		
		public override void SetLayoutHorizontal()
		{
			SetCellsAlongAxis(0);
		}

		public override void SetLayoutVertical()
		{
			SetCellsAlongAxis(1);
		}

		/// <summary>
		/// Scans for the cells and lays them out.
		/// </summary>
		/// <param name="axis">The axis to layout. 0 is horizontal, 1 is vertical.</param>
		private void SetCellsAlongAxis( int axis)
		{	
			// Assume the grid is a fixed number of columns and compute the width of the grid
			int columnCount = m_ColumnCount;
			// Row count is ceil(children / columns) plus one extra row that never holds a child.
			// For example, 7 children in 3 columns gives 3 + 1 = 4 rows.
			var rowCount = Mathf.CeilToInt( rectTransform.childCount / (float) columnCount ) + 1;	// add one extra "row" for padding


			if (axis == 0) {
				// Horizontal axis calculations. This should only involve adding up the width of each column, and padding

				// initialize the row heights array if it hasn't been already
				if (_rowHeights == null || _rowHeights.Length != rowCount) {
					_rowHeights = new float[rowCount];
				}

				totalActualWidth = padding.horizontal;
				
				// Initial the heights, the widths are initalized in the column widths method which is called earlier
				for(int i=0; i<rowCount; i++) {
					// Every horizontal pass resets each row to 10, so row heights only grow within
					// a single pass and never carry over from earlier content.
					_rowHeights[i] = 10;
				}

				// Update widths for all of the columns in all of the rows
				for (int rowCounter = 0; rowCounter < rowCount; ++rowCounter) 
				{
					var width = 0f;
					
					for (int columnCounter = 0; columnCounter < columnCount; ++columnCounter) 
					{
                        int currentValue = rowCounter * columnCount + columnCounter;
                        // This is the x offset of the column, not a width.
                        width = GetCellPositionX(columnCounter);

                        if ( currentValue < rectTransform.childCount )
						{
							var child = rectTransform.GetChild(currentValue).gameObject;
							var childObject = child.GetComponent<RectTransform>();
                        	var loadedMediaDriverTableCellComponent = child.GetComponent<PageContentObjects.LoadedMediaDriverTableCell>();
							
							if (loadedMediaDriverTableCellComponent != null) {
								var cellWidth 	= GetCellWidth(columnCounter, loadedMediaDriverTableCellComponent.colspan);
								SetChildAlongAxis(childObject, 0, width, cellWidth);

								// The placeholder's size is zeroed after SetChildAlongAxis has
								// placed it, which overrides the width just set.
								if (loadedMediaDriverTableCellComponent.isSpanPlaceholder) {
									// for placeholder cells, force them to take up no space
									childObject.sizeDelta = new Vector2(0f, 0f);
								} else
								{
									// Set the height of this column to fit the target's contents for text and objecttemplates
									if (loadedMediaDriverTableCellComponent.textFieldBase != null) {
										var rowspan = loadedMediaDriverTableCellComponent.rowspan;
										
										// determine how much height we need considering:
										// - rotated text
										// - rowspan
										
										var requiredHeight = 0f;
										if (loadedMediaDriverTableCellComponent.textFieldBase.isRotated90Or270Degrees)
											requiredHeight = loadedMediaDriverTableCellComponent.textFieldBase.rotatedTextSize.y + loadedMediaDriverTableCellComponent.cellPadding.y;
										else
											requiredHeight = loadedMediaDriverTableCellComponent.textFieldBase.textHeight + loadedMediaDriverTableCellComponent.cellPadding.y;
										
										// determine how much height is already available given the availability of rows
										var heightAvailable = 0f;
										// Only rows inside the array count toward a rowspan, so a
										// span that runs past the last row gets less height.
										for(var i = 0; i < rowspan; i++)
											if (rowCounter + i < _rowHeights.Length)
												heightAvailable += _rowHeights[rowCounter + i];
										
										// The shortfall is split evenly over the spanned rows. For
										// example, required 50 over rows of 10 and 10 adds 15 to
										// each, giving 25 and 25.
										if (requiredHeight > heightAvailable) {
											DistributeHeightAcrossRows(requiredHeight - heightAvailable, rowCounter, rowspan);
										} else {
											_rowHeights[rowCounter] = Mathf.Max(_rowHeights [rowCounter], requiredHeight);
										}
									}
									
									// Set the height of this column to fit the target's contents for media
									else if (loadedMediaDriverTableCellComponent.loadedMedia != null) {
										var mediaSize 	= GetMediaSize(columnCounter, loadedMediaDriverTableCellComponent);
										var mediaHeight = mediaSize.y;
										// Media raises only its starting row here. Taller spanning
										// media is handled by the vertical pass.
										_rowHeights[rowCounter] = Mathf.Max (_rowHeights [rowCounter], mediaHeight);
									}
								}
								
								// add on the width if we're the first row
								if (rowCounter == 0) {
									totalActualWidth += cellWidth;
								}
							} else Debug.LogError("Null LoadedMediaDriverTableCell");
						}
                    }
				}
			} else {
				// VERTICAL AXIS
				// Vertical axis calculations -- We just need to set the position and size of each row
				
				totalActualHeight = padding.vertical;
                float yPos = padding.top;
				
                for (int j = 0; j < rowCount; j++) {
                    for (int i = 0; i < columnCount; i++) {
                        int currentValue = j * columnCount + i;

                        if (currentValue < rectTransform.childCount)
                        {
							var child = rectTransform.GetChild( currentValue ).gameObject;
							var loadedMediaDriverTableCellComponent = child.GetComponent<PageContentObjects.LoadedMediaDriverTableCell>();
							
							if (loadedMediaDriverTableCellComponent != null) {

								// calculate the total child height, summing all the rows affected by rowspan
								var heightOfChild = 0f;
								for(var k = 0; k < loadedMediaDriverTableCellComponent.rowspan; k++)
									if (j+k < _rowHeights.Length)
										heightOfChild += _rowHeights[j+k];
								// A spanning cell also covers the spacing between its rows. For
								// example, rows of 20 and 30 with spacing.y 4 give 54.
								heightOfChild += spacing.y * (loadedMediaDriverTableCellComponent.rowspan-1);
								
								// set the height and yPos of the whole child
                                SetChildAlongAxis( child.GetComponent<RectTransform>(), 1, yPos, heightOfChild );
								
								// we can't count default size of media in here because otherwise its height may not be known in time
								if (loadedMediaDriverTableCellComponent.loadedMedia != null)
								{
									var mediaSize = GetMediaSize(i, loadedMediaDriverTableCellComponent);
									var actualMediaWidthValue 	= mediaSize.x;
									var actualMediaHeightValue 	= mediaSize.y;
									
									// The grown rows shift everything placed after this row,
									// because yPos advances only after the column loop. This child
									// is resized directly to the media height.
									if (actualMediaHeightValue > heightOfChild) {
										DistributeHeightAcrossRows(actualMediaHeightValue - heightOfChild, j, loadedMediaDriverTableCellComponent.rowspan);
										SetChildAlongAxis( child.GetComponent<RectTransform>(), 1, yPos, actualMediaHeightValue );		// fix the height because we added height to the row
									}
									
									// The media is inset by imagePadding on each side. For
									// example, 100x60 with padding 4 becomes 92x52.
									actualMediaWidthValue -= imagePadding * 2;
									actualMediaHeightValue -= imagePadding * 2;
									loadedMediaDriverTableCellComponent.loadedMedia.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(actualMediaWidthValue, actualMediaHeightValue);
								}
							} else Debug.LogError("Null LoadedMediaDriverTableCell");
                        }
                    }

                    // The extra last row is never added to the height or the offset.
                    if (j < rowCount-1) {
                        totalActualHeight += _rowHeights[j] + spacing.y;
                        yPos += _rowHeights[j] + spacing.y;
                    }
                }
			}

		} // SetCellsAlongAxis
		#endregion Methods
		
		
		#region Private Properties
		
		private float totalActualWidth {
			get { return _totalActualWidth; }
			set { 
				_totalActualWidth = value;
			}
		}
		
		public float totalActualHeight {
			get { return _totalActualHeight; }
			private set { _totalActualHeight = value; }
		}

		#endregion Private Properties


		#region Support Methods
			
		/// <summary>
		/// Get the X position of the specified cell.
		/// </summary>
		/// <returns>The cell X position.</returns>
		/// <param name="column">The index of the column.</param>
		private float GetCellPositionX(int column)
		{
			float position  = padding.left;
			
			// The x offset is padding.left plus each earlier column's width and spacing. Column 2
			// is padding.left + w0 + w1 + 2*spacing.x.
			for (int i = 0; (i < m_ColumnCount && i < column); ++i) {
				position += _columnWidths [i] + spacing.x;
			}
			
			return position;
		}

		/// <summary>
		/// Get the width of the specified cell.
		/// </summary>
		/// <returns>The cell width.</returns>
		/// <param name="column">The index of the first column.</param>
		/// <param name="colspan">The number of columns the cell spans.</param>
		private float GetCellWidth(int column, int colspan)
		{
			var width = 0f;
			
			for (int i = column; (i < m_ColumnCount && i < (column + colspan)); ++i) {
				width += _columnWidths [i];
			}
			
			// Spanned cells absorb the spacing between them. Two columns of 92 with spacing 6 give
			// 190.
			width += spacing.x * (colspan - 1);
			
			// images can be bigger than specified cell width, but the cell width is always what it is set at
			
			return width;
		}

		/// <summary>
		/// Distribute a desired height across multiple rows.
		/// </summary>
		/// <param name="totalHeightToDistribute">The total height to distribute.</param>
		/// <param name="startRowIndex">A zero-based index of the first row to receive height.</param>
		/// <param name="rowCount">The number of rows to receive the total height.</param>
		private void DistributeHeightAcrossRows(float totalHeightToDistribute, int startRowIndex, int rowCount)
		{
			// If rowCount is 0 the quotient is infinite, but the loop never runs, so nothing
			// changes. Rows past the end drop their share.
			var heightPerRow = totalHeightToDistribute / rowCount;
			
			for (var i = 0; i < rowCount; i++) {
                if ( (startRowIndex+i) < _rowHeights.Length) {
				    _rowHeights [startRowIndex + i] += heightPerRow;
                }
			}
		}
		
		/// <summary>
		/// Update our internal column widths to incorporate inter-column padding.
		/// </summary>
		/// <remarks>Note that column heights don't incorporate inter-column padding because the height is only used as a reference to the desired width.</remarks>
		private void SetColumnWidths()
		{
			// The widths are rebuilt from the specified values on every call, so repeated layout
			// passes never subtract the padding twice.
			_columnWidths = new float [_specifiedColumnWidths.Length];
			_specifiedColumnWidths.CopyTo( _columnWidths, 0 );

            // Each column gives up an equal share of the inter-column spacing and the horizontal
            // padding, so the columns, spacing and padding together add up to the specified total.
            // For example, 3 columns of 100 with spacing.x 6 and padding 12 become 92 each, and
            // 3*92 + 2*6 + 12 = 300.
            float spacePadding = (spacing.x * (m_ColumnCount-1.0f)) / (float) m_ColumnCount;
            float borderPadding = (float)this.padding.horizontal / (float)m_ColumnCount;

            for( int i = 0; i < _columnWidths.Length; i++ )
			{
				_columnWidths[i] -= spacePadding;
                _columnWidths[i] -= borderPadding;
            }
		}
		
		/// <summary>
		/// Get the media of the specified cell in simple form for calculation purposes.
		/// </summary>
		/// <returns>The size of the media.</returns>
		/// <param name="loadedMediaDriverTableCellComponent">Loaded media driver table cell component.</param>
		private Vector2 GetMediaSize(int col, LoadedMediaDriverTableCell loadedMediaDriverTableCellComponent)
		{
			// might be smaller than the column width because the column width assumes @width and @height will always both be specified
			// we use the actual cell width, so we can use the actual available space so that we never need to clip
			var width = GetCellWidth(col, loadedMediaDriverTableCellComponent.colspan);
			
			// height will always be derived from the width (or it will be clipped, otherwise padding ends up squishing images)
			// otherwise you will overflow (if width & height were both specified, but one was too small) or underflow (if
			// one wasn't specified at all and native media was really big)
			var height = loadedMediaDriverTableCellComponent.loadedMedia.maxSize.y * (width / (float) loadedMediaDriverTableCellComponent.loadedMedia.maxSize.x);


			//NOTE: @width and @height are measured in focalPoint-points.
			//      @maxSize and @width/@height are all being compared and must all have the same 'points' values.
			
			// however if width was specified, prevent overflow by scaling down if too large
			// if @width was set, use that
			var hasXmlWidth 	= loadedMediaDriverTableCellComponent.xml.NodeHasValue("media/@width");		// prevent overflow with image max size
			// Height follows the aspect ratio of maxSize. For example, maxSize 400x200 at width
			// 190 gives height 95.
			var hasXmlHeight 	= loadedMediaDriverTableCellComponent.xml.NodeHasValue("media/@height");	// prevent overflow with image max size
			// then calculate width or height from aspect ratio
			
			if (hasXmlWidth && hasXmlHeight) {
				// take whichever is smaller
				width 	= Mathf.Min (width,  loadedMediaDriverTableCellComponent.xml.GetFloat("media/@width") 	* 2);	// have to scale down maxSize since we scale up everything, and could overflow
				// The XML values are doubled before they are compared, so @width 80 caps the width
				// at 160.
				height 	= Mathf.Min (height, loadedMediaDriverTableCellComponent.xml.GetFloat("media/@height") * 2);	// have to scale down maxSize since we scale up everything, and could overflow
			} else if (hasXmlWidth) {
				width 	= Mathf.Min (width,  loadedMediaDriverTableCellComponent.xml.GetFloat("media/@width") * 2);		// have to scale down maxSize since we scale up everything, and could overflow
				height 	= Mathf.Min (height, width / loadedMediaDriverTableCellComponent.loadedMedia.aspectRatio);
			} else if (hasXmlHeight) {
				height = Mathf.Min (height,  loadedMediaDriverTableCellComponent.xml.GetFloat("media/@height") * 2);	// have to scale down maxSize since we scale up everything, and could overflow
				width = Mathf.Min (width, height * loadedMediaDriverTableCellComponent.loadedMedia.aspectRatio );
			}
			
			// then clamp to maximum in points
			width = Mathf.Min(width, loadedMediaDriverTableCellComponent.loadedMedia.maxSize.x);
			
			// The final clamp keeps the result within maxSize on both axes, whichever branch ran.
			height = Mathf.Min(height, loadedMediaDriverTableCellComponent.loadedMedia.maxSize.y);
			
			return new Vector2(width, height);
		}
		
		#endregion Support Methods
	} // GridLayoutGroupForTable
}
