/*
 * Lays out a text panel and a media panel inside a content rectangle, and searches for a text
 * panel width at which the text content fits the usable height. Start checks that the rectangle
 * and both panel objects were assigned, caches their components and calls ResetLayout, which sets
 * the starting width and bounds. A subclass calls InitializeForFirstPass during its layout pass;
 * that waits a few frames and then runs SetLayoutHorizontal again. The subclass then starts
 * VerifyTooTallValueCoroutine, which waits, checks tooTall and halves the gap toward one bound. On
 * a final pass it may raise OnLayoutComplete. Both coroutines and ResetLayout share the single
 * coroutine handle.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Zalnonex.Platform.Layout
{
	/// <summary>
	/// Base class for handling layouts for page content. Examples:
	/// 
	///		Interaction Pages:
	///		- Image/video or splash art to one side, interaction item (Steps) to the other
	///		
	///		Content Pages:
	///		- Image/video or splash art to one side, text to the other
	///		- Image to one side, interaction item to the other
	/// </summary>
	public abstract class PageLayoutGroup : LayoutGroup, IPageLayoutGroup
	{
		/// <summary>
		/// Number of frames WaitForFirstPass yields before it runs SetLayoutHorizontal again.
		/// </summary>
		private const int FIRST_PASS_YIELD_COUNT = 3;
		/// <summary>
		/// Number of frames VerifyTooTallValueCoroutine yields before it reads tooTall.
		/// </summary>
		private const int VERIFICATION_YIELD_COUNT = 3;

		/// <summary>
		/// Fraction of sizeX that maximumMediaPanelWidth allows, applied only when
		/// useAdvancedLayout is true; for example, 0.5 with a sizeX of 800 gives 400.
		/// </summary>
		[SerializeField] private float _mediaPanelWidthPercentageMaximum = 1f;
		/// <summary>
		/// Fraction of sizeX that maximumTextPanelWidth allows, applied only when useAdvancedLayout
		/// is true; it becomes the starting upper bound of the width search.
		/// </summary>
		[SerializeField] private float _textPanelWidthPercentageMaximum = 1f;
		/// <summary>
		/// When true, DistributeSpace steps panels by the computed workingSpace instead of the
		/// fixed spacing, and centred or end alignments pick their own leading gap.
		/// </summary>
		[SerializeField] private bool _distributeSpaceEvenly = true;
		/// <summary>
		/// When set for an axis, SizePanelsSizeToContent sizes panels to their content and
		/// DistributeSpace puts all leftover space between panels, starting at zero.
		/// </summary>
		[SerializeField] private bool _spreadToEdgesHorizontal;
		[SerializeField] private bool _spreadToEdgesVertical;
		
		/// <summary>
		/// Nullable so that VerifyDependencies can tell whether a rectangle was ever assigned; the
		/// getter reads Value and throws if none was.
		/// </summary>
		private Rect? _contentRectangle;
		private GameObject _layoutPanelMedia;
		private GameObject _layoutPanelText;
		private RectTransform _layoutPanelTextRectTransformComponent;
		private RectTransform _layoutPanelMediaRectTransformComponent;
		private LayoutPanelText _layoutPanelTextComponent;
		private LayoutPanelMedia _layoutPanelMediaComponent;
		
		/// <summary>
		/// Set by ResetLayout and consumed by InitializeForFirstPass, so the first-pass setup runs
		/// once per reset.
		/// </summary>
		private bool _firstPass;
		/// <summary>
		/// Latch read by CompleteLayout, so OnLayoutComplete fires at most once per reset.
		/// </summary>
		private bool _layoutComplete;
		private event Action<IPageLayoutGroup> _onLayoutComplete;
		
		/// <summary>
		/// Current candidate width of the text panel; the search moves it between the two bounds
		/// below and narrows them as it goes.
		/// </summary>
		private float _textPanelWidth;
		private float _lowerWidthBound;
		private float _upperWidthBound;
		
		/// <summary>
		/// Handle for whichever layout coroutine is running; coroutineIsRunning tests it, and each
		/// coroutine clears it before it lays out again.
		/// </summary>
		private Coroutine _verifyTooTallValueCoroutine;

		private bool _useAdvancedLayout;
		
		#region Properties

		public bool useAdvancedLayout
		{
			get => _useAdvancedLayout;
			// LayoutGroup.SetProperty assigns the value and marks the layout dirty only when the
			// value changed; the setters below use it the same way.
			set => SetProperty(ref _useAdvancedLayout, value);
		}
		
		public float mediaPanelWidthPercentageMaximum
		{
			get => _mediaPanelWidthPercentageMaximum;
			set => SetProperty(ref _mediaPanelWidthPercentageMaximum, value);
		}

		public float textPanelWidthPercentageMaximum
		{
			get => _textPanelWidthPercentageMaximum;
			set => SetProperty(ref _textPanelWidthPercentageMaximum, value);
		}

		public bool distributeSpaceEvenly
		{
			get => _distributeSpaceEvenly;
			set => SetProperty( ref _distributeSpaceEvenly, value );
		}

		public bool spreadToEdgesHorizontal
		{
			get => _spreadToEdgesHorizontal;
			set => SetProperty(ref _spreadToEdgesHorizontal, value);
		}
		
		public bool spreadToEdgesVertical
		{
			get => _spreadToEdgesVertical;
			set => SetProperty(ref _spreadToEdgesVertical, value);
		}

		/// <summary>
		/// Subclasses override the setter to derive padding from the rectangle; the getter throws
		/// until a value has been set.
		/// </summary>
		public virtual Rect contentRectangle { protected get => _contentRectangle.Value; set => _contentRectangle = value; }
		
		public GameObject layoutPanelMedia { protected get => _layoutPanelMedia; set => _layoutPanelMedia = value; }
		public GameObject layoutPanelText { protected get => _layoutPanelText; set => _layoutPanelText = value; }

		/// <summary>
		/// Start calls this before it reads the panel objects, so an unassigned rectangle or panel
		/// is reported here instead of at the GetComponent calls.
		/// </summary>
		protected virtual void VerifyDependencies()
		{
			Contract.Requires( _contentRectangle.HasValue, "_contentRectangle is not null" );
			Contract.Requires( _layoutPanelMedia != null, "_layoutPanelMedia is not null" );
			Contract.Requires( _layoutPanelText != null, "_layoutPanelText is not null" );
		}
		
		protected RectTransform layoutPanelTextRectTransformComponent => _layoutPanelTextRectTransformComponent;
		protected RectTransform layoutPanelMediaRectTransformComponent => _layoutPanelMediaRectTransformComponent;

		protected LayoutPanelText layoutPanelTextComponent => _layoutPanelTextComponent;
		protected LayoutPanelMedia layoutPanelMediaComponent => _layoutPanelMediaComponent;

		protected bool firstPass => _firstPass;

		protected float textPanelWidth { get => _textPanelWidth; set => _textPanelWidth = value;  }
		protected float lowerWidthBound { get => _lowerWidthBound; set => _lowerWidthBound = value;  }
		protected float upperWidthBound { get => _upperWidthBound; set => _upperWidthBound = value;  }
		
		#endregion

		#region Lifecycle

		/// <summary>
		/// The components are cached before ResetLayout because minimumTextPanelWidth reads the
		/// text component's minWidth only when that component is present.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			VerifyDependencies();

			_layoutPanelTextRectTransformComponent = _layoutPanelText.GetComponent<RectTransform>();
			_layoutPanelMediaRectTransformComponent = _layoutPanelMedia.GetComponent<RectTransform>();

			_layoutPanelTextComponent = _layoutPanelText.GetComponent<LayoutPanelText>();
			_layoutPanelMediaComponent = _layoutPanelMedia.GetComponent<LayoutPanelMedia>();

			ResetLayout();
		}
		
		protected bool coroutineIsRunning => _verifyTooTallValueCoroutine != null;
		
		private void StartFirstPassCoroutine()
		{
			_verifyTooTallValueCoroutine = StartCoroutine( WaitForFirstPass() );
		}
		
		protected void StartVerifyTooTallValueCoroutine( bool increasing, bool finish )
		{
			_verifyTooTallValueCoroutine = StartCoroutine( VerifyTooTallValueCoroutine( increasing, finish ) );
		}

		/// <summary>
		/// Clearing the handle before the new layout pass lets coroutineIsRunning report false, so
		/// the subclass's vertical pass can go on with the search.
		/// </summary>
		private IEnumerator WaitForFirstPass()
		{
			for ( var i = 0; i < FIRST_PASS_YIELD_COUNT; i++ )
			{
				yield return null;
			}
			
			if ( _verifyTooTallValueCoroutine != null )
			{
				StopCoroutine( _verifyTooTallValueCoroutine );
				_verifyTooTallValueCoroutine = null;
			}

			SetLayoutHorizontal();
			SetDirty();
		}
		
		/// <summary>
		/// Decision table. When verifyTooTallTrue is set: too tall on the final pass enables the
		/// scrollbar and completes; too tall otherwise widens; fitting narrows only on a non-final
		/// pass. When it is not set: too tall always widens; fitting completes on the final pass
		/// and narrows otherwise.
		/// </summary>
		private IEnumerator VerifyTooTallValueCoroutine(bool verifyTooTallTrue, bool finalPass)
		{
			for ( var i = 0; i < VERIFICATION_YIELD_COUNT; i++ )
			{
				yield return null;
			}
			
			if ( verifyTooTallTrue )
			{
				if (tooTall)
				{
					if ( finalPass )
					{
						layoutPanelTextComponent.enableVerticalScrollbar = true;
						CompleteLayout();
					} else {
						IncreaseTextPanelWidth();
					}
				}
				else
				{
					if ( !finalPass )
					{
						DecreaseTextPanelWidth();
					}
				}
			}
			else
			{
				if (tooTall)
				{
					IncreaseTextPanelWidth();
				}
				else
				{
					if ( finalPass )
					{
						CompleteLayout();
					} else {
						DecreaseTextPanelWidth();
					}
				}
			}
			
			if ( _verifyTooTallValueCoroutine != null )
			{
				StopCoroutine( _verifyTooTallValueCoroutine );
				_verifyTooTallValueCoroutine = null;
			}

			SetLayoutHorizontal();
			SetDirty();
		}
		
		/// <summary>
		/// After the first call, later calls do nothing until ResetLayout sets _firstPass again;
		/// the width and bounds are seeded again here because the panel sizes may have changed
		/// since the reset.
		/// </summary>
		protected void InitializeForFirstPass()
		{
			if ( _firstPass )
			{
				_firstPass = false;
				_layoutComplete = false;
			
				_textPanelWidth = preferredTextPanelWidth;
				_lowerWidthBound = minimumTextPanelWidth;
				_upperWidthBound = maximumTextPanelWidth;

				StartFirstPassCoroutine();
			}
		}

		/// <summary>
		/// Moves halfway toward the upper bound and raises the lower bound to the old width. For
		/// example, with width 400, upper 800 and sizeX 1000: delta 200 &gt; 5, so lower becomes
		/// 400 and width becomes 600. Once the step is no more than minimumDeltaWidth, the width
		/// snaps to the upper bound and both bounds collapse onto it.
		/// </summary>
		private void IncreaseTextPanelWidth()
		{
			var delta = ( _upperWidthBound - _textPanelWidth ) * 0.5f;
			if ( delta > minimumDeltaWidth )
			{
				_lowerWidthBound = _textPanelWidth;
				_textPanelWidth += delta;
			}
			else
			{
				_textPanelWidth = _upperWidthBound;
				_lowerWidthBound = _upperWidthBound;
			}
		}
		
		/// <summary>
		/// Moves halfway toward the lower bound and lowers the upper bound to the old width. For
		/// example, with width 600 and lower 400: delta 100, upper becomes 600 and width becomes
		/// 500. The small-step branch sets width and lower bound to the upper bound, the same as
		/// IncreaseTextPanelWidth does.
		/// </summary>
		private void DecreaseTextPanelWidth()
		{
			var delta = ( _textPanelWidth - _lowerWidthBound ) * 0.5f;
			if ( delta > minimumDeltaWidth )
			{
				_upperWidthBound = _textPanelWidth;
				_textPanelWidth -= delta;
			}
			else
			{
				_textPanelWidth = _upperWidthBound;
				_lowerWidthBound = _upperWidthBound;
			}
		}

		protected void CompleteLayout()
		{
			if ( _layoutComplete )
			{
				return;
			}
			
			_layoutComplete = true;
			_onLayoutComplete?.Invoke( this );
		}

		/// <summary>
		/// Does nothing unless spreading is enabled for this axis. Each panel that has a
		/// LayoutPanelBase gets the smaller of its content size and the available space; for
		/// example, content 900 with 700 available gives 700. Panels without that component keep
		/// their size.
		/// </summary>
		protected void SizePanelsSizeToContent( int axis, RectTransform[] panels, float totalAvailableSpace )
		{
			if (    axis == 0 && spreadToEdgesHorizontal
			     || axis == 1 && spreadToEdgesVertical )
			{
				foreach ( var panel in panels )
				{
					if ( panel.gameObject.TryGetComponent( out LayoutPanelBase layoutPanel ) == true )
					{
						// First time through, this is most likely null because the media panels
						// are not set to active. Therefore, this immediate rebuild will not work properly.
						// If this only triggers from the second call of SetLayoutHorizontal, then
						// this is fine.
						if ( layoutPanelMediaRectTransformComponent != null )
						{
							LayoutRebuilder.ForceRebuildLayoutImmediate( layoutPanelMediaRectTransformComponent );
						}
						
						var workingSize = Mathf.Min( layoutPanel.contentSize[ axis ], totalAvailableSpace );
						var workingOffset = GetStartOffset( axis, workingSize );
						SetChildAlongAxis( panel, axis, workingOffset, workingSize );

						if ( layoutPanelMediaRectTransformComponent != null )
						{
							LayoutRebuilder.ForceRebuildLayoutImmediate( layoutPanelMediaRectTransformComponent );
						}
					}
				}
			}
		}

		/// <summary>
		/// This method spaces the panels specifically based on the spacing including a 50% margin of space
		/// surrounding all panels, including the outer bounds of all panels. 
		/// </summary>
		protected void DistributeSpace( int axis, RectTransform[] panels, float totalAvailableSpace, float spacing )
		{
			// With no panels there is nothing to place.
			var numPanels = panels.Length;
			if ( numPanels == 0 )
			{
				return;
			}

			// Leftover space after every panel's current size; for example, 1000 available with
			// panels of 300 and 400 leaves 300.
			var requiredSpace = totalAvailableSpace;

			foreach ( var panel in panels )
			{
				requiredSpace -= panel.rect.size[ axis ];
			}

			// Gaps are needed only between panels, so two panels with spacing 20 need 20.
			var requiredSpacing = spacing * ( numPanels - 1 );

			var distributeEvenly = distributeSpaceEvenly;

			// A single panel, or panels that already overflow, are left where they are.
			if ( numPanels > 1 && requiredSpace >= 0 )
			{
				float workingSpace;
				float workingSpaceStart;

				// The cast truncates the leftover. When it cannot exceed the fixed gaps, the fixed
				// spacing is used, starting from the aligned edge.
				if ( (int)requiredSpace <= requiredSpacing )
				{
					workingSpace = spacing;
					workingSpaceStart = 0;
				}
				else if (    axis == 0 && spreadToEdgesHorizontal
				          || axis == 1 && spreadToEdgesVertical )
				{
					// All leftover goes between panels; for example, 300 shared by 2 panels gives
					// a 300 gap and a start of 0.
					workingSpace = requiredSpace / ( numPanels - 1 );
					workingSpaceStart = 0;
				}
				else
				{
					if ( axis == 0 )
					{
						switch ( childAlignment )
						{
							case TextAnchor.UpperCenter:
							case TextAnchor.MiddleCenter:
							case TextAnchor.LowerCenter:
							{
								if ( distributeEvenly )
								{
									// Equal gaps before, between and after the panels; for
									// example, 300 / 3 = 100 each.
									workingSpace = requiredSpace / ( numPanels + 1 );
									workingSpaceStart = workingSpace;
								}
								else
								{
									// For example, 300 / 2 = 150 per gap, with a start of 150 - 20
									// * 0.5 = 140.
									workingSpace = requiredSpace / numPanels;
									workingSpaceStart = workingSpace - spacing * 0.5f;
								}

								break;
							}
							
							case TextAnchor.UpperLeft:
							case TextAnchor.MiddleLeft:
							case TextAnchor.LowerLeft:
							{
								workingSpace = requiredSpace / numPanels;
								workingSpaceStart = 0;
								break;
							}
							
							case TextAnchor.UpperRight:
							case TextAnchor.MiddleRight:
							case TextAnchor.LowerRight:
							{
								if ( distributeEvenly )
								{
									workingSpace = requiredSpace / numPanels;
									workingSpaceStart = workingSpace;
								}
								else
								{
									workingSpace = requiredSpace / numPanels;
									// The start is the leftover less one spacing; for example, 300
									// - 20 = 280. The panels then step by the fixed spacing,
									// because distributeEvenly is false.
									workingSpaceStart = requiredSpace - spacing;
								}

								break;
							}
							
							default:
							{
								workingSpace = 0;
								workingSpaceStart = 0;
								break;
							}
						}
					}
					else
					{
						// The vertical cases mirror the horizontal ones: Lower uses the Right
						// arithmetic, Middle the Center arithmetic and Upper the Left arithmetic.
						switch ( childAlignment )
						{
							case TextAnchor.LowerLeft:
							case TextAnchor.LowerCenter:
							case TextAnchor.LowerRight:
							{
								if ( distributeEvenly )
								{
									workingSpace = requiredSpace / numPanels;
									workingSpaceStart = workingSpace;
								}
								else
								{
									workingSpace = requiredSpace / numPanels;
									workingSpaceStart = requiredSpace - spacing;
								}

								break;
							}
							
							case TextAnchor.MiddleLeft:
							case TextAnchor.MiddleCenter:
							case TextAnchor.MiddleRight:
							{
								if ( distributeEvenly )
								{
									workingSpace = requiredSpace / ( numPanels + 1 );
									workingSpaceStart = workingSpace;
								}
								else
								{
									workingSpace = requiredSpace / numPanels;
									workingSpaceStart = workingSpace - spacing * 0.5f;
								}
								break;
							}
							
							case TextAnchor.UpperLeft:
							case TextAnchor.UpperCenter:
							case TextAnchor.UpperRight:
							{
								workingSpace = requiredSpace / numPanels;
								workingSpaceStart = 0;
								break;
							}
							
							default:
							{
								workingSpace = 0;
								workingSpaceStart = 0;
								break;
							}
						}
					}
				}
				
				// If the distribute space evenly is set or axis and spread to edges is set, use the
				// working space. Otherwise, use the spacing. This is so that for most cases, the spacing
				// is used, but for other cases we can set the working space to something else.
				var delta = distributeEvenly || (    ( axis == 0 && spreadToEdgesHorizontal )
				                                  || ( axis == 1 && spreadToEdgesVertical ) )
					? workingSpace : spacing;
				
				// When totalAvailableSpace equals the padded inner size, the alignment adds no
				// surplus, so the offset begins at the leading padding plus workingSpaceStart.
				var workingSize = totalAvailableSpace;
				var offset = GetStartOffset( axis, workingSize ) + workingSpaceStart;
				foreach ( var panel in panels )
				{
					SetChildAlongAxis( panel, axis, offset );
					// With a start of 100, a delta of 100 and panels of 300 and 400, the panels
					// land at 100 and 500, measured past the padding.
					offset += panel.rect.size[ axis ] + delta;
				}
			}
		}

		/// <summary>
		/// Usable size inside the padding; subclasses override these, and every width bound is
		/// derived from them.
		/// </summary>
		protected virtual float sizeX    => rectTransform.rect.width  - padding.horizontal;
		protected virtual float sizeY    => rectTransform.rect.height - padding.vertical;
		
		protected virtual float maximumTextPanelWidth
		{
			get
			{
				if ( useAdvancedLayout )
				{
					return sizeX * _textPanelWidthPercentageMaximum;
				}

				return sizeX;
			}
		}
		
		protected float minimumTextPanelWidth
		{
			get
			{
				if ( _layoutPanelTextComponent != null )
				{
					// Capped at a quarter of the maximum; for example, a maximum of 800 limits it
					// to 200 even when the panel's minWidth is larger.
					return Mathf.Min( _layoutPanelTextComponent.minWidth, maximumTextPanelWidth * 0.25f );
				}

				return maximumTextPanelWidth * 0.25f;
			}
		}

		/// <summary>
		/// Half a percent of sizeX, for example 5 when sizeX is 1000; the width search snaps to a
		/// bound once a half-step falls to this size or below.
		/// </summary>
		protected float minimumDeltaWidth => sizeX * 0.005f;

		protected virtual float maximumTextPanelHeight => sizeY;
		
		/// <summary>
		/// False until Start caches the text component; otherwise it compares the content height
		/// with sizeY.
		/// </summary>
		protected bool tooTall => _layoutPanelTextComponent != null && _layoutPanelTextComponent.contentSize.y > sizeY;

		protected virtual float maximumMediaPanelWidth
		{
			get
			{
				if ( useAdvancedLayout )
				{
					return sizeX * _mediaPanelWidthPercentageMaximum;
				}

				return sizeX;
			}
		}

		/// <summary>
		/// LayoutGroup's rectChildren leaves out inactive children and those that ignore layout, so
		/// a hidden panel counts as inactive here.
		/// </summary>
		protected bool textPanelActive => rectChildren.Contains( _layoutPanelTextRectTransformComponent );
		protected bool mediaPanelActive => rectChildren.Contains( _layoutPanelMediaRectTransformComponent );

		#endregion

		protected abstract void AdjustPanelPositions();
		
		protected abstract float preferredTextPanelWidth { get; }

		public event Action<IPageLayoutGroup> OnLayoutComplete
		{
			add => _onLayoutComplete += value;
			remove => _onLayoutComplete -= value;
		}
		
		/// <summary>
		/// Stops any pending search coroutine and hides the text scrollbar, then re-arms the first
		/// pass and seeds the width and bounds again. Before Start has cached the text component,
		/// the scrollbar step is skipped.
		/// </summary>
		public void ResetLayout()
		{
			if ( _verifyTooTallValueCoroutine != null )
			{
				StopCoroutine( _verifyTooTallValueCoroutine );
				_verifyTooTallValueCoroutine = null;
			}

			if ( _layoutPanelTextComponent != null )
			{
				_layoutPanelTextComponent.enableVerticalScrollbar = false;
			}
			
			_firstPass = true;
			_layoutComplete = false;
			
			_textPanelWidth = preferredTextPanelWidth;
			_lowerWidthBound = minimumTextPanelWidth;
			_upperWidthBound = maximumTextPanelWidth;
			
			SetDirty();
		}
		
		public bool layoutComplete => _layoutComplete;
	}
}
