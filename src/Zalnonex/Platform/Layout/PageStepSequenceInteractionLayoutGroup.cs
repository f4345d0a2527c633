using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
	//
	//	The override order of virtual methods is:
	//
	//	1. OnEnable()
	//	2. DoRectCacheUpdate() -> Build sorted list of child RectTransforms. Amongst other uses, this is used to provide an order to process the elements
	//	3. SetDirty() -» LayoutRebuilder.InternalRebuildLayoutCallback()
	//	4. CalculateLayoutInputHorizontal()
	//	5. CalculateLayoutInputVertical() -> These methods are called in the order child elements first, than parent. This allows the parent to get size information from the child. The minimum, preferred and flexible sizes should be calculated.
	//	6. SetLayoutHorizontal() -> Once all elements in the layout has had their required sizes calculated, we can set the widths and heights of the elements. This is invoked parent first then child, so the parent can set its width first, before telling children to fill in that width
	//	7. SetLayoutVertical()
	//	8. OnDisable()
	//
	public class PageStepSequenceInteractionLayoutGroup : PageLayoutGroup
	{
		[SerializeField] private Vector2 m_Spacing = Vector2.zero;

		private StepSequenceItemContainer _stepSequenceItemContainerComponent;
		private RectTransform _itemsRectTransformComponent;
		
		private bool _itemSizingComplete;
		private float _itemsWidth;
		private float _itemsUpperWidthBound;
		private float _itemsLowerWidthBound;

		private float _reviewModePercent;

		#region Properties

		public Vector2 spacing
		{
			get => m_Spacing;
			set => SetProperty(ref m_Spacing, value);
		}

		public override Rect contentRectangle
		{
			protected get => base.contentRectangle;
			set
			{
				base.contentRectangle = value;

				// Padding is the distance from each edge of contentRectangle to the fixed extents
				// below, truncated to whole units: x 100 and xMax 1500 give 100 left and 100
				// right.
				var padding = new RectOffset(
					(int)contentRectangle.x, 
					1600 - (int)contentRectangle.xMax,
					(int)contentRectangle.y,
					1200 - (int)contentRectangle.yMax 
					);
				
				this.padding = padding;
			}
		}

		#endregion

		protected PageStepSequenceInteractionLayoutGroup()
		{
			// This should default to upper left based on how the sizes are distributed
			base.childAlignment = TextAnchor.UpperLeft;
		}

		#region LayoutGroup Implementation
		
		public override void CalculateLayoutInputHorizontal()
		{
			// Always call to base class child calculations as according to Unity documentation:
			// "... any calculations you do here need to invoke base implementation..."
			base.CalculateLayoutInputHorizontal();
			
			CalculateLayoutInputForAxis( 0 );
		}

		public override void CalculateLayoutInputVertical()
		{			
			CalculateLayoutInputForAxis( 1 );
		}

		/// <summary>
		/// Minimum and preferred sizes are both the window size plus padding and one spacing, with
		/// flexible size -1, so the group asks for its full window.
		/// </summary>
		private void CalculateLayoutInputForAxis( int axis )
		{
			// This is the preferred size of this layout group itself, based on its children and
			// size requirements of its children. 
			
			var requiredSpaceWorking = axis == 0 ? baseWidth + padding.horizontal + spacing.x : baseHeight + padding.vertical + spacing.y;
			
			// All sizes are set to the required size here so that the layout required is the layout required MINIMUM,
			// where no scrolling should be needed (as we have internal scrolling).
			SetLayoutInputForAxis( requiredSpaceWorking, requiredSpaceWorking, -1, axis );
		}

		
		// Invoked after all child elements have been sized, then proceeds through remaining methods in reverse
		// parent-down to children order
		public override void SetLayoutHorizontal()
		{
			SetLayoutAlongAxis( 0 );

			if ( firstPass )
			{
				_itemSizingComplete = false;
				if ( stepSequenceItemContainerComponent != null )
				{
					// The items width search runs between one third and two thirds of the inner
					// width, each capped at the container's preferred width, and starts at the
					// lower bound. An inner width of 1200 with a preferred width of 900 gives 400
					// to 800, starting at 400.
					_itemsUpperWidthBound =
						Mathf.Min( stepSequenceItemContainerComponent.preferredWidth, GetSize( 0 ) * 0.6666667f );
					_itemsLowerWidthBound =
						Mathf.Min( stepSequenceItemContainerComponent.preferredWidth, GetSize( 0 ) * 0.33333334f );
					_itemsWidth = _itemsLowerWidthBound;
				}

			}

			// Must follow the items bound seeding above, because InitializeForFirstPass clears
			// firstPass.
			InitializeForFirstPass();
			
			if ( _itemSizingComplete )
			{
				SetChildAlongAxis( layoutPanelTextRectTransformComponent, 0, GetStartOffset( 0, textPanelWidth ), textPanelWidth );
			
				AdjustPanelPositions();
			
				// The media panel is auto distributed based on the text panel width and other spacing constraints, so 
				// there is no need to explicitly reset it here.
			}
			else
			{
				SetChildAlongAxis( itemsRectTransformComponent, 0, GetStartOffset( 0, _itemsWidth ), _itemsWidth );
			}
		}
		
		// Invoked after SetLayoutHorizontal. In our case, we wait until this vertical method to set our alpha for the interaction only items
		public override void SetLayoutVertical()
		{
			SetLayoutAlongAxis( 1 );

			// Returns while a search step is pending so steps never overlap. Each finished step
			// calls SetLayoutHorizontal and SetDirty itself, which brings layout back here.
			if ( coroutineIsRunning )
			{
				return;
			}
			
			if ( firstPass || layoutComplete )
			{
				return;
			}
			
			// Two searches run in order: the items width first, then the text panel width through
			// the base class coroutine.
			if ( !_itemSizingComplete)
			{
				// increment/decrement the width of the interactive items until either the width or height
				// is too large. Then, proceed to the next layout - text panel sizing
				if ( itemsTooTall && _itemsWidth < _itemsUpperWidthBound )
				{
					IncreaseItemsWidth();
				}
				else if ( !itemsTooTall && _itemsWidth > _itemsLowerWidthBound )
				{
					DecreaseItemsWidth();
				}
				else
				{
					_itemSizingComplete = true;
				}

				SetLayoutHorizontal();
				SetDirty();
				
				return;
			}
			
			if ( tooTall && textPanelWidth < upperWidthBound )
			{
				StartVerifyTooTallValueCoroutine( true, false );
			}
			else if ( !tooTall && textPanelWidth > preferredTextPanelWidth
			                   && textPanelWidth > lowerWidthBound )
			{
				StartVerifyTooTallValueCoroutine( false, false );
			}
			else if ( textPanelWidth < preferredTextPanelWidth && lowerWidthBound != textPanelWidth
			                                                   && upperWidthBound != textPanelWidth )
			{
				// Collapses all three values onto preferredTextPanelWidth, so the next pass
				// reaches one of the final branches below.
				lowerWidthBound = textPanelWidth;
				// add the difference of the lower widthBound and the preferredTextPanelWidth
				textPanelWidth = textPanelWidth + ( preferredTextPanelWidth - textPanelWidth );
				lowerWidthBound = textPanelWidth;
				upperWidthBound = textPanelWidth;
				SetLayoutHorizontal();
				SetDirty();
			}
			else if ( tooTall )
			{
				// The bounds have met: a text panel that is still too tall gets a vertical
				// scrollbar and the layout completes.
				StartVerifyTooTallValueCoroutine( true, true );
			}
			else
			{
				StartVerifyTooTallValueCoroutine( false, true );
			}

		}
		
		private void SetLayoutAlongAxis( int axis )
		{
			var padAxis = axis == 0 ? padding.horizontal : padding.vertical;
			var size = rectTransform.rect.size[ axis ] - padAxis;
			float workingOffset;

			for ( var i = 0; i < rectChildren.Count; i++ )
			{
				var panel = rectChildren[ i ];

				// Align the layout panels on the appropriate sides
				if ( panel.gameObject == layoutPanelText )
				{
					workingOffset = GetStartOffset( axis, 0 );
					
					if ( axis == 0 )
					{
						SetChildAlongAxis( panel, axis, workingOffset, sizeX );
					}
					else
					{
						// The text panel occupies the lower half: its top sits at half the inner
						// height plus the vertical spacing.
						workingOffset += size * 0.5f + spacing.y;
						SetChildAlongAxis( panel, axis, workingOffset, sizeY );
					}
					// Text fades over the first half of reviewModePercent: 0.25 gives alpha 0.5,
					// and from 0.5 on the text is fully transparent. The text panel must carry a
					// CanvasGroup, or this line throws.
					layoutPanelText.GetComponent<CanvasGroup>().alpha =
						Mathf.Lerp( 1, 0, reviewModePercent < 0.5f ? reviewModePercent * 2 : 1 );
				} 
				else if ( panel.gameObject == layoutPanelMedia )
				{
					workingOffset = GetStartOffset( axis, 0 );
					
					if ( axis == 0 )
					{
						SetChildAlongAxis( panel, axis, workingOffset, sizeX );
					}
					else if ( textPanelActive )
					{
						// Media height grows from half to full size over the second half of
						// reviewModePercent: 0.75 gives three quarters of the inner height.
						SetChildAlongAxis( panel, axis, workingOffset, Mathf.Lerp( size * 0.5f, size,
								reviewModePercent < 0.5f ? 0 : ( reviewModePercent - 0.5f ) * 2 ) );
					}
					else
					{
						SetChildAlongAxis( panel, axis, workingOffset, size );
					}
				}
				else if ( panel.gameObject.GetComponent<StepSequenceItemContainer>() != null )
				{
					workingOffset = GetStartOffset( axis, 0 );
					
					if ( axis == 0 )
					{
						// The items container starts two thirds of the way across and takes what
						// is left after sizeX and the horizontal spacing.
						workingOffset += size * 0.6666667f;
						SetChildAlongAxis( panel, axis, workingOffset, size - ( sizeX + spacing.x ) );
					}
					else
					{
						SetChildAlongAxis( panel, axis, workingOffset, size );
					}
				}
			}
		}

		/// <summary>
		/// Acts only on the first child with a StepSequenceItemContainer, and only once both panels
		/// and their RectTransforms are known.
		/// </summary>
		protected override void AdjustPanelPositions()
		{
			if ( layoutPanelText == null || layoutPanelMedia == null )
			{
				return;
			}

			if ( layoutPanelTextRectTransformComponent == null || layoutPanelMediaRectTransformComponent == null )
			{
				return;
			}

			// Local reference for prettier conditional/simpler line length
			var textPanelRectTransform = layoutPanelTextRectTransformComponent;
			
			// Local reference for size to match GetSize methods
			int axis = 0;

			var padAxis = axis == 0 ? padding.horizontal : padding.vertical;
			var size = rectTransform.rect.size[ axis ] - padAxis;
			
			var spacingWidthX = textPanelRectTransform.rect.width + spacing.x;
			var startOffset = spacingWidthX;

			for ( var i = 0; i < rectChildren.Count; i++ )
			{
				var panel = rectChildren[ i ];

				// Align the layout panels on the appropriate sides only for the width axis, as items are aligned
				// on top to bottom
				if ( panel.gameObject.GetComponent<StepSequenceItemContainer>() != null )
				{
					var availableWidth = size - ( textPanelRectTransform.rect.width + spacing.x );
					var itemWidth = panel.rect.width;
					
					// Added for robustness. This is the best we can do to prevent items from being clipped.
					var idealSize = Mathf.Min( _itemsWidth, availableWidth );
					float sizeItems;
					// Items keep their current width when it is already at least the ideal size.
					// The media panel then takes the rest of the row.
					if ( itemWidth < idealSize )
					{
						sizeItems = idealSize;
						startOffset = size - sizeItems + spacing.x;
						SetChildAlongAxis( panel, axis, startOffset, sizeItems );
					}
					else
					{
						idealSize = itemWidth;
					}
					
					var sizeMedia = size - ( idealSize + spacing.x );
					startOffset = GetStartOffset( axis, 0 );
					SetChildAlongAxis( layoutPanelMediaRectTransformComponent, axis, startOffset, sizeMedia );

					var remainingPaddingWidth = sizeX - idealSize;
					if ( remainingPaddingWidth > 0 )
					{
						var middlePointForPadding = remainingPaddingWidth * 0.5f;
						// The shift adds to the current position, so it relies on
						// SetLayoutHorizontal placing the text panel just before this call.
						var newAnchoredPosition = textPanelRectTransform.anchoredPosition;
						newAnchoredPosition.x += middlePointForPadding;
						textPanelRectTransform.anchoredPosition = newAnchoredPosition;
					}
					
					axis = 1;

					padAxis = axis == 0 ? padding.horizontal : padding.vertical;
					// Equals the inner height minus one vertical spacing: a base height of 1000
					// with spacing 20 gives a sizeY of 480 and a size of 980.
					size = sizeY * 2f + spacing.y;

					// Shrink the Step Items scroll rect to match the desired height
					panel.gameObject.GetComponent<StepSequenceItemContainer>().FitToHeight( size );

					return;
				}
			}
		}

		#endregion
		
		private float GetSize(int axis)
		{
			float pad = axis == 0 ? padding.horizontal : padding.vertical;
			return rectTransform.rect.size[ axis ] - pad;
		}
		
		/// <summary>
		/// Caches the first child with a StepSequenceItemContainer. It returns null while there is
		/// none, and searches again on each read until one is found.
		/// </summary>
		private StepSequenceItemContainer stepSequenceItemContainerComponent
		{
			get
			{
				if ( _stepSequenceItemContainerComponent != null )
				{
					return _stepSequenceItemContainerComponent;
				}
				
				for ( var i = 0; i < rectChildren.Count; i++ )
				{
					var panel = rectChildren[ i ];
					if ( panel.gameObject.GetComponent<StepSequenceItemContainer>() != null )
					{
						_stepSequenceItemContainerComponent = panel.gameObject.GetComponent<StepSequenceItemContainer>();
						return _stepSequenceItemContainerComponent;
					}
				}
				
				return null;
			}
		}
		
		private RectTransform itemsRectTransformComponent
		{
			get
			{
				if ( _itemsRectTransformComponent != null )
				{
					return _itemsRectTransformComponent;
				}

				if ( stepSequenceItemContainerComponent != null )
				{
					_itemsRectTransformComponent =
						stepSequenceItemContainerComponent.gameObject.GetComponent<RectTransform>();
					return _itemsRectTransformComponent;
				}

				return null;
			}
		}

		/// <summary>
		/// Items count as too tall when their content height exceeds the full inner height, not the
		/// half used for the text panel.
		/// </summary>
		private bool itemsTooTall => stepSequenceItemContainerComponent != null
		                             && stepSequenceItemContainerComponent.contentHeight > GetSize( 1 );

		/// <summary>
		/// Same halving search as the text panel width, run over the items bounds.
		/// </summary>
		private void IncreaseItemsWidth()
		{
			var delta = ( _itemsUpperWidthBound - _itemsWidth ) * 0.5f;
			if ( delta > minimumDeltaWidth )
			{
				_itemsLowerWidthBound = _itemsWidth;
				_itemsWidth += delta;
			}
			else
			{
				_itemsWidth = _itemsUpperWidthBound;
				_itemsLowerWidthBound = _itemsUpperWidthBound;
			}
		}
		
		private void DecreaseItemsWidth()
		{
			var delta = ( _itemsWidth - _itemsLowerWidthBound ) * 0.5f;
			if ( delta > minimumDeltaWidth )
			{
				_itemsUpperWidthBound = _itemsWidth;
				_itemsWidth -= delta;
			}
			else
			{
				_itemsWidth = _itemsUpperWidthBound;
				_itemsLowerWidthBound = _itemsUpperWidthBound;
			}
		}

		private float baseWidth => gameObject.transform.GetWindowSize().x;
		private float baseHeight => gameObject.transform.GetWindowSize().y;
		
		/// <summary>
		/// The text and media area is two thirds of the inner width minus the horizontal spacing,
		/// e.g. 1200 and 30 give 770. sizeY is half the inner height minus the vertical spacing.
		/// </summary>
		protected override float sizeX => base.sizeX * 0.6666667f - spacing.x;
		protected override float sizeY => base.sizeY * 0.5f - spacing.y;


		protected override float preferredTextPanelWidth
		{
			get
			{
				if ( layoutPanelTextComponent != null )
				{
					return Mathf.Clamp( Mathf.Min( layoutPanelTextComponent.preferredWidth, sizeX ),
						minimumTextPanelWidth, maximumTextPanelWidth );
				}

				return Mathf.Clamp( sizeX,
					minimumTextPanelWidth, maximumTextPanelWidth );
			}
		}

		/// <summary>
		/// Fades the page text out while bringing the media panel to full height over the course
		/// of x seconds, then invokes onComplete after a further wait.
		/// </summary>
		public void EnterReviewMode(System.Action onComplete)
		{
			// seconds dictates how long the slide away of the interactions should take.
			if (textPanelActive)
			{
				// With the text panel shown, the slide lasts two seconds; otherwise it lasts one.
				StartCoroutine(SlideOffText(2, onComplete));
			}
			else
			{
				StartCoroutine(SlideOffText(1, onComplete));
			}
		}

		private float reviewModePercent
		{
			get => _reviewModePercent;
			set => SetProperty( ref _reviewModePercent, value );
		}

		
		/// <summary>
		/// Progress is set before each yield so that frame's layout uses it, and forced to 1 after
		/// the loop so the end state is exact whatever the frame times. A further one-second wait
		/// follows before onComplete, which must not be null.
		/// </summary>
		IEnumerator SlideOffText(float seconds, System.Action onComplete)
		{
			var time = 0f;

			reviewModePercent = 0;
			
			while (time < seconds)
			{
				// setting the percentage marks the layout dirty so it is updated.
				reviewModePercent = time / seconds;

				yield return null;
				time += Time.deltaTime;
			}

			reviewModePercent = 1;
			
			// "reset" the counters to accomplish the second wait loop.
			seconds = 1;
			time = 0;

			while ( time < seconds )
			{
				yield return null;
				time += Time.deltaTime;
			}

			onComplete.Invoke();
		}
	}
}
