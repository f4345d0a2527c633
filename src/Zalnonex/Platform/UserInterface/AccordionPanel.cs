/*
 * Builds a collapsible UI section. A vertical stack holds a title container above a content
 * container, and the content container's LayoutElement height is driven between zero and the
 * content's preferred height. The caller adds the component, then sets title, content and
 * allowCollapse before Start. Start checks them, moves both objects into the containers and wires
 * title clicks when collapsing is allowed. A title click does not toggle the panel; it raises
 * OnPanelTitleClicked so an owner can decide and assign expanded. Assigning expanded tweens the
 * height over 0.25 s and raises OnPanelHeightChanged on each step, while Update keeps an expanded
 * panel tracking its content's current preferred height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Tweening;
using Zalnonex.Platform.Tweening.Easing;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
	public class AccordionPanel : MonoBehaviour, IControllableGroup
	{
		#region Private member variables
		/// <summary>
		/// Supplied through the write-only content and title setters; Start moves these objects
		/// under the containers built in Awake.
		/// </summary>
		private GameObject 	_content								= null;
		private GameObject 	_title									= null;
		/// <summary>
		/// Nullable so VerifyDependencies can tell an unset flag from false; the allowCollapse
		/// getter casts it, so it must be assigned before it is read.
		/// </summary>
		private bool?		_allowCollapse							= null;

		private GameObject						_contentContainer;
		private GameObject						_titleContainer;
		/// <summary>
		/// The content container's LayoutElement, whose minHeight and preferredHeight are always
		/// set together; the root VerticalLayoutGroup sizes the container from them, which is what
		/// opens and closes the panel.
		/// </summary>
		private LayoutElement 					_contentContainerLayoutElementComponent;
		/// <summary>
		/// Raycasts and interaction are switched off whenever expanded ends up false, so clicks
		/// cannot reach collapsed content.
		/// </summary>
		private CanvasGroup 					_contentContainerCanvasGroupComponent;
		private bool 							_expanded								= false;
		/// <summary>
		/// Single tween runner; StartTween clears it before adding a new tween, so one height
		/// animation at a time writes the heights.
		/// </summary>
		private UnityTween						_unityTween;
		#endregion


		#region Events
		private event Action<AccordionPanel>	_onPanelHeightChanged;
		private event Action<AccordionPanel> 	_onPanelTitleClicked;
		private event Action<AccordionPanel>	_onPanelStateChange;

		public event Action<AccordionPanel> OnPanelHeightChanged
		{
			add
			{
				_onPanelHeightChanged += value;
			}
			remove
			{
				_onPanelHeightChanged -= value;
			}
		}

		public event Action<AccordionPanel> OnPanelTitleClicked
		{
			add
			{
				_onPanelTitleClicked += value;
			}
			remove
			{
				_onPanelTitleClicked -= value;
			}
		}

		public event Action<AccordionPanel>	OnPanelStateChange
		{
			add
			{
				_onPanelStateChange += value;
			}
			remove
			{
				_onPanelStateChange -= value;
			}
		}
		#endregion


		#region Public Member variables
		public GameObject content
		{
			set
			{
				_content = value;
			}
		}

		public GameObject title
		{
			set
			{
				_title 			= value;
			}
		}

		public bool allowCollapse
		{
			get
			{
				return (bool) _allowCollapse;
			}

			set
			{
				_allowCollapse = value;
			}
		}
		#endregion


		#region Unity MonoBehaviour
		/// <summary>
		/// Called from Start, so title, content and allowCollapse must be assigned after
		/// AddComponent (when Awake runs) and before the first frame.
		/// </summary>
		void VerifyDependencies ()
		{
			Contract.Requires(_content										!= null, "_content is not null");
			Contract.Requires(_title    									!= null, "_title is not null");
			Contract.Requires(_allowCollapse								!= null, "_allowCollapse is not null");
		}

		void Awake()
		{
			//Create the root object and add the necessary components.
			RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2 (0, 0);
			rectTransform.anchorMax = new Vector2 (1, 1);
			rectTransform.pivot		= new Vector2 (0.5f, 0.5f);
			rectTransform.sizeDelta	= new Vector2 (0.0f, 0.0f);

		   	// The root stacks its children vertically in creation order, so the title container
		   	// created below sits above the content container.
		   	gameObject.AddComponent<VerticalLayoutGroup>();
		   	gameObject.AddComponent<LayoutElement>();

		   	//Create the title container and add the necessary components.
		   	_titleContainer = new GameObject("Title Container");
			_titleContainer.transform.SetParent(gameObject.transform, false);
			RectTransform titleContainerRectTransform = _titleContainer.AddComponent<RectTransform>();
			titleContainerRectTransform.anchorMin	= new Vector2 (0, 0);
			titleContainerRectTransform.anchorMax	= new Vector2 (1, 1);
			titleContainerRectTransform.pivot		= new Vector2 (0.5f, 0.5f);
			titleContainerRectTransform.sizeDelta	= new Vector2 (0.0f, 0.0f);

			OverlapLayoutGroup titleOverlapGroupComponent 	= _titleContainer.AddComponent<OverlapLayoutGroup>();
		   	titleOverlapGroupComponent.childAlignment 		= TextAnchor.UpperLeft;

		   	//Create the content container and add the necessary components.
		   	_contentContainer = new GameObject("Content Container");
			_contentContainer.transform.SetParent(gameObject.transform, false);

			RectTransform contentContainerRectTransform = _contentContainer.AddComponent<RectTransform>();
			contentContainerRectTransform.anchorMin	= new Vector2 (0, 0);
			contentContainerRectTransform.anchorMax	= new Vector2 (1, 1);
			contentContainerRectTransform.pivot		= new Vector2 (0.5f, 0.5f);
			contentContainerRectTransform.sizeDelta	= new Vector2 (0.0f, 0.0f);

		   	OverlapLayoutGroup overlapGroupComponent	= _contentContainer.AddComponent<OverlapLayoutGroup>();
		   	overlapGroupComponent.childAlignment 		= TextAnchor.UpperLeft;

		   	_contentContainerLayoutElementComponent 	= _contentContainer.AddComponent<LayoutElement>();
		   	// Clips the content while the container is shorter than the content's preferred
		   	// height, for example midway through a tween from 0 to 200.
		   	_contentContainer.AddComponent<RectMask2D>();

		   	_contentContainerCanvasGroupComponent 		= _contentContainer.AddComponent<CanvasGroup>();

		   	//Set tweening variables.
  			_unityTween									= gameObject.AddComponent<UnityTween>();
		}


		void Start()
		{
			VerifyDependencies ();

			//Reparent relevant parameters.
			_title.transform.SetParent(_titleContainer.transform, false);
			_content.transform.SetParent(_contentContainer.transform, false);

			// Click handling is added only for collapsible panels, so a non-collapsible title
			// never raises OnPanelTitleClicked.
			if (allowCollapse)
			{
				_title.AddOrGetComponent<FingerCursor>();

				Clickable titleClickable 		= _title.AddOrGetComponent<Clickable>();
				// A null id is replaced before the click handler is attached; an existing id is
				// kept.
				titleClickable.id 				= (titleClickable.id == null) ? "" : titleClickable.id;
				titleClickable.OnLeftClick 		+= OnClickableLeftClickExpandContract;
				_title.AddOrGetComponent<ClickableSound>();
			}

			//this handles whether to start expanded or not
		  	if (!allowCollapse)
		  	{
		  		_contentContainerLayoutElementComponent.minHeight 			= expandedHeight;
				_contentContainerLayoutElementComponent.preferredHeight	 	= _contentContainerLayoutElementComponent.minHeight;
				_expanded = true;
		  	}
		  	else if (expanded)
		  	{
				_contentContainerLayoutElementComponent.minHeight 			= expandedHeight;
				_contentContainerLayoutElementComponent.preferredHeight	 	= _contentContainerLayoutElementComponent.minHeight;

				//Perform a delayed update to ensure that recalculation is performed on the next update.
				RectTransform rectTransform = transform as RectTransform;
				// Content layout may not be settled yet, so OnCountedUpdateComplete is passed as
				// the callback to set the expanded height again later.
				rectTransform.CountedUpdate(this, 3, new Action(OnCountedUpdateComplete));
			}
		  	else
		  	{
				_contentContainerLayoutElementComponent.minHeight 			= collapsedHeight;
				_contentContainerLayoutElementComponent.preferredHeight	 	= _contentContainerLayoutElementComponent.minHeight;
			}
		}


		void OnCountedUpdateComplete()
		{
			//Reassert expanded height ONLY. Collapsed height will never change.
			if (expanded)
			{
				_contentContainerLayoutElementComponent.minHeight 			= expandedHeight;
				_contentContainerLayoutElementComponent.preferredHeight	 	= _contentContainerLayoutElementComponent.minHeight;
			}
		}


		void Update()
		{
			// Rewriting the height each frame lets the panel follow content whose preferred height
			// changes; if the content grows from 120 to 180, the container follows on the next
			// frame.
			if (!allowCollapse || expanded)
			{
				//Resert expanded height - recalculate.
				_contentContainerLayoutElementComponent.minHeight 			= expandedHeight;
				_contentContainerLayoutElementComponent.preferredHeight	 	= _contentContainerLayoutElementComponent.minHeight;
			}
		}


		/// <summary>
		/// Title and content were moved under the containers, but all four objects are destroyed
		/// explicitly together with the panel.
		/// </summary>
		void OnDestroy()
		{
			Destroy(_content);
			Destroy(_title);
			Destroy(_contentContainer);
			Destroy(_titleContainer);
		}
		#endregion


		#region Event Handelrs
		/// <summary>
		/// Only reports the click; the owner, such as AccordionPanelSet.OnPanelTitleClicked,
		/// decides whether to assign expanded.
		/// </summary>
		void OnClickableLeftClickExpandContract(Clickable target)
		{
			if (_onPanelTitleClicked != null)
			{
				_onPanelTitleClicked(this);
			}

			target.StopPropagation();
		}
		#endregion


		#region AccordionPanel Interface

		public bool expanded
		{
			get
			{
				return _expanded;
			}

			// For non-collapsible panels any assignment, false included, can only move the state
			// to expanded. For collapsible panels the state, the event and the tween change only
			// when the value differs.
			set
			{
				if (!allowCollapse)
				{
					//always expand
					if (!_expanded)
					{
						_expanded = true;

						float targetHeight;
						if (_expanded)
						{
							targetHeight = expandedHeight;
						}
						else
						{
							targetHeight = collapsedHeight;
						}

						if (_onPanelStateChange != null)
						{
							_onPanelStateChange(this);
						}

						StartTween(_contentContainerLayoutElementComponent.preferredHeight, targetHeight);
					}
				}
				else
				{
					if (_expanded != value)
					{
						_expanded = value;

						float targetHeight;
						if (_expanded)
						{
							targetHeight = expandedHeight;
						}
						else
						{
							targetHeight = collapsedHeight;
						}

						// Listeners run before the tween starts, so they see the new expanded
						// value while the height is still the old one.
						if (_onPanelStateChange != null)
						{
							_onPanelStateChange(this);
						}

						// The tween starts from the current preferredHeight, so reversing
						// mid-animation continues from there: collapsing at 120 of 200 animates
						// from 120 to 0.
						StartTween(_contentContainerLayoutElementComponent.preferredHeight, targetHeight);
					}
				}

				// Applied on every assignment, even when the state did not change.
				_contentContainerCanvasGroupComponent.blocksRaycasts = _expanded;
				_contentContainerCanvasGroupComponent.interactable = _expanded;
			}
		}

		float collapsedHeight
		{
			get
			{
		  		// Fixed at zero, which is why OnCountedUpdateComplete reasserts only the expanded
		  		// height.
		  		return 0.0f;
			}
		}

		float expandedHeight
		{
		  	get
		  	{
				// Measured from the content's layout on each call, so it needs _content assigned
				// and follows changes in the content.
				return UnityEngine.UI.LayoutUtility.GetPreferredHeight(_content.transform as RectTransform);
			}
		}
		#endregion


		#region Private methods
		void StartTween(float currentHeight, float targetHeight)
		{
			// Dropping any running tween first keeps two animations from writing the height at
			// once.
			_unityTween.Remove();

			TweenFloatValue tweenFloatValue	= new TweenFloatValue(Time.time);
			tweenFloatValue.begin 			= currentHeight;
			tweenFloatValue.finish			= targetHeight;
			// Ease-in-out quad is symmetric in time, so a 0 to 200 expand passes 100 at 0.125 s.
			tweenFloatValue.duration		= 0.25f;
			tweenFloatValue.ease			= Ease.EaseInOutQuad;
			tweenFloatValue.OnMotionChange	+= OnMotionChangeUpdateContent;
			_unityTween.Add(tweenFloatValue, false);
		}


		void OnMotionChangeUpdateContent(ITween target)
		{
			// Each tween step writes both heights and notifies listeners, so OnPanelHeightChanged
			// fires many times per animation.
			_contentContainerLayoutElementComponent.minHeight = ((TweenFloatValue) target).currentValue;
			_contentContainerLayoutElementComponent.preferredHeight = _contentContainerLayoutElementComponent.minHeight;
			if (_onPanelHeightChanged != null)
			{
				_onPanelHeightChanged(this);
			}
		}
		#endregion
	}
}
