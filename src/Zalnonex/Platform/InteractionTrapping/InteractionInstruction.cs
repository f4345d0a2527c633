/*
 * Builds a themed caption bubble that points at a screen location, optionally draws an arrow to
 * it, fades it in, and later fades it out and destroys it. The creator adds the component and sets
 * fullThemeXml, localThemeXml, caption, pointTo, direction and flags. Start then reads the theme,
 * fixes the anchor point, builds the canvas, layout, caption and arrow objects, and hands
 * OnCountedUpdateComplete to CountedUpdate. That callback clamps the caption to the screen and
 * starts AppearDismissCoroutine, which Dismiss reuses to fade out and destroy. For ordinary
 * instructions, direction 1 to 8 is the way the arrow points from the caption toward the target;
 * for default instructions it picks the window edge or corner the caption is pinned to.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System.Collections;
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.TextField;
using System;
using System.Xml;
using Zalnonex.Platform.UserInterface.Accessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.InteractionTrapping
{
	public sealed partial class InteractionInstruction : MonoBehaviour, IThemed, IDismissable
	{
		#region Nested Types
		/// <summary>
		/// Bit flags combined with bitwise OR, so one instruction can carry several; Normal is the
		/// empty set, and Default switches Start to window-anchored placement with no arrow.
		/// </summary>
		[Flags]
		public enum Flags
		{
			Normal = 0,
			BranchControl = 1 << 0,
			BranchLink = 1 << 1,
			UnvisitedBranch = 1 << 2,
			Default = 1 << 3,
			Tutorial = 1 << 4,
			BranchLinkTutorial = 1 << 5
		}
		#endregion //Nested Types

		#region Fields
		/// <summary>
		/// Components created in Start and used afterwards: ClampToScreen resizes the two caption
		/// RectTransforms, AppearDismissCoroutine drives the CanvasGroup alpha, and _appear holds
		/// the running fade-in so Dismiss can stop it.
		/// </summary>
		private CanvasGroup _canvasGroupComponent = null;
		private TextFieldBase _captionTextFieldBaseComponent = null;
		private Coroutine _appear = null;
		/// <summary>
		/// Makes Dismiss run its body at most once per instance.
		/// </summary>
		private bool _dismissed = false;
		private RectTransform _captionContainerContainerRectTransformComponent = null;
		private RectTransform _captionContainerRectTransformComponent = null;

		/// <summary>
		/// Fallback layout values that Start overwrites from the theme before any geometry uses
		/// them; RADIUS feeds the arrow's corner offset, and the size limits bound the caption
		/// container width.
		/// </summary>
		private float RADIUS = 20f;
		private int PADDING_LEFT = 20;
		private int PADDING_RIGHT = 20;
		private float MINIMUM_SIZE_X = 60f;
		private float MAXIMUM_SIZE_X = 540f;
		#endregion //Fields

		#region Events
		/// <summary>
		/// Private backing delegate so OnDestroy can drop every subscriber at once; Dismiss invokes
		/// it with this instance.
		/// </summary>
		private event Action<InteractionInstruction> _onDismissed;
		public event Action<InteractionInstruction> OnDismissed
		{
			add { _onDismissed += value; }
			remove { _onDismissed -= value; }
		}
		#endregion //Events

		#region Properties
		/// <summary>
		/// Must be assigned before Start, which asserts it is non-null; the private getter leaves
		/// it write-only to other classes.
		/// </summary>
		public XmlNode fullThemeXml
		{
			private get 
			{
				return _fullThemeXml; 
			}
			set 
			{
				_fullThemeXml = value; 
			}
		}
		private XmlNode _fullThemeXml = null;

		/// <summary>
		/// Supplies the radius, padding and the raw_image_rounded, horizontal_layout_group and
		/// text_field_base subtrees read in Start.
		/// </summary>
		public XmlNode localThemeXml
		{
			private get 
			{
				return _localThemeXml; 
			}
			set 
			{
				_localThemeXml = value; 
			}
		}
		private XmlNode _localThemeXml = null;

		/// <summary>
		/// Write-only target position in world space; Start copies it to the root RectTransform,
		/// but for default instructions it first replaces the caller's value with a point on the
		/// window.
		/// </summary>
		public Vector2 pointTo
		{
			set 
			{
				_pointTo = value; 
			}
		}
		private Vector2 _pointTo = default(Vector2);

		/// <summary>
		/// Expected range 0 to 8; any other value gets no offset, no pivot change and no arrow in
		/// Start, the same as 0.
		/// </summary>
		public int direction
		{
			get
			{
				return _direction;
			}
			set
			{
				_direction = value; 
			}
		}
		private int _direction = 0;

		/// <summary>
		/// Read once in Start when the text field is created.
		/// </summary>
		public string caption
		{
			get
			{
				return _caption;
			}
			set
			{
				_caption = value; 
			}
		}
		private string _caption = null;

		public Flags flags
		{
			get
			{
				return _flags;
			}
			set
			{
				_flags = value; 
			}
		}
		private Flags _flags = 0;

		/// <summary>
		/// Each isFor property tests a single bit of flags, so they are independent of one another.
		/// </summary>
		public bool isForBranchControl
		{
			get
			{
				return (flags & Flags.BranchControl) != 0;
			}
		}

		public bool isForBranchLink
		{
			get
			{
				return (flags & Flags.BranchLink) != 0;
			}
		}

		public bool isForUnvisitedBranch
		{
			get
			{
				return (flags & Flags.UnvisitedBranch) != 0;
			}
		}

		public bool isForDefaultInstructions
		{
			get
			{
				return (flags & Flags.Default) != 0;
			}
		}

		public bool isForTutorial
		{
			get
			{
				return (flags & Flags.Tutorial) != 0;
			}
		}

		public bool isForTutLink
		{
			get
			{
				return (flags & Flags.BranchLinkTutorial) != 0;
			}
		}
		#endregion //Properties

		#region Awake, Start
		/// <summary>
		/// Precondition for Start: the creator must assign both theme nodes before the first frame,
		/// because Start reads them straight after this check.
		/// </summary>
		private void VerifyDependencies()
		{
			Contract.Requires(this._fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(this._localThemeXml != null, "_localThemeXml is not null");
		}

		private void Awake()
		{
		}

		/// <summary>
		/// Runs once, after the creator has set the properties. Order matters: theme values come
		/// first because the width limits and corner offset depend on them, then the anchor point
		/// is fixed, then the child hierarchy is built, and only at the end is the counted update
		/// registered so the later clamp sees the finished objects.
		/// </summary>
		private void Start()
		{
			VerifyDependencies();

			RADIUS = _localThemeXml.GetFloat("raw_image_rounded/corners/radius");
			PADDING_LEFT = _localThemeXml.GetInt("horizontal_layout_group/padding/rect_offset/left");
			PADDING_RIGHT = _localThemeXml.GetInt("horizontal_layout_group/padding/rect_offset/right");
			// With 20/20 padding the minimum is 60, and the maximum is 440 for default
			// instructions and 540 otherwise.
			MINIMUM_SIZE_X = PADDING_LEFT + PADDING_RIGHT + 20;
			MAXIMUM_SIZE_X = (isForDefaultInstructions ? 400 : 500) + PADDING_LEFT + PADDING_RIGHT;

			// If this is for the default instructions...
			if (isForDefaultInstructions)
			{
				// Default instructions start from the window's world center, move to the edge or
				// corner named by direction, and are then inset by the content offset so the
				// caption stays inside the content area.
				_pointTo = gameObject.transform.GetWindowWorldCenter();

				// Get the window size, take its parent scale into account, and use that to adjust the pointTo position.
				Vector2 size = Vector2.Scale(gameObject.transform.GetWindowSize(false), transform.lossyScale);
				// Half extents in world units; an 800x600 window at lossy scale 0.5 gives 200 and
				// 150.
				float halfWidth = size.x * 0.5f;
				float halfHeight = size.y * 0.5f;

				if (_direction != 0 /* None */)
				{
					if (_direction == 1 /* Up-left */)
					{
						_pointTo.x -= halfWidth;
						_pointTo.y += halfHeight;

						_pointTo.x += gameObject.transform.GetWindowContentRectangleOffset().left * transform.lossyScale.x;
						_pointTo.y -= gameObject.transform.GetWindowContentRectangleOffset().top * transform.lossyScale.y;
					}
					else if (_direction == 2 /* Up */)
					{
						_pointTo.y += halfHeight;

						_pointTo.y -= gameObject.transform.GetWindowContentRectangleOffset().top * transform.lossyScale.y;
					}
					else if (_direction == 3 /* Up-right */)
					{
						_pointTo.x += halfWidth;
						_pointTo.y += halfHeight;

						_pointTo.x -= gameObject.transform.GetWindowContentRectangleOffset().right * transform.lossyScale.x;
						_pointTo.y -= gameObject.transform.GetWindowContentRectangleOffset().top * transform.lossyScale.y;
					}
					else if (_direction == 4 /* Right */)
					{
						_pointTo.x += halfWidth;

						_pointTo.x -= gameObject.transform.GetWindowContentRectangleOffset().right * transform.lossyScale.x;
					}
					else if (_direction == 5 /* Down-right */)
					{
						_pointTo.x += halfWidth;
						_pointTo.y -= halfHeight;

						_pointTo.x -= gameObject.transform.GetWindowContentRectangleOffset().right * transform.lossyScale.x;
						_pointTo.y += gameObject.transform.GetWindowContentRectangleOffset().bottom * transform.lossyScale.y;
						// Only Down-right gets this extra lift of 100 scaled units, applied when
						// the theme flag is true or missing (it defaults to true).
						if (fullThemeXml.GetBool("template_component/content/presentation/show_interaction_icon", true) == true)
						{
							_pointTo.y += 100 * transform.lossyScale.y; 
						}
					}
					else if (_direction == 6 /* Down */)
					{
						_pointTo.y -= halfHeight;

						_pointTo.y += gameObject.transform.GetWindowContentRectangleOffset().bottom * transform.lossyScale.y;
					}
					else if (_direction == 7 /* Down-left */)
					{
						_pointTo.x -= halfWidth;
						_pointTo.y -= halfHeight;

						_pointTo.x += gameObject.transform.GetWindowContentRectangleOffset().left * transform.lossyScale.x;
						_pointTo.y += gameObject.transform.GetWindowContentRectangleOffset().bottom * transform.lossyScale.y;
					}
					else if (_direction == 8 /* Left */)
					{
						_pointTo.x -= halfWidth;

						_pointTo.x += gameObject.transform.GetWindowContentRectangleOffset().left * transform.lossyScale.x;
					}
				}
			}

			// The root is a zero-size, centered RectTransform placed on _pointTo; world position
			// is set first and local z is reset to 0 afterwards, so only x and y follow the
			// target.
			RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
			rectTransform.sizeDelta = new Vector2(0, 0);
			rectTransform.position = _pointTo;
			rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, 0);

			gameObject.AddComponent<StaticLayoutIgnorer>();

			// Tells any parent layout group to skip this object, so the position set above is not
			// overridden.
			var layoutElementComponent = gameObject.AddComponent<LayoutElement>();
			layoutElementComponent.ignoreLayout = true;

			// Starts invisible and non-interactive until the fade-in raises alpha;
			// ignoreParentGroups keeps a parent CanvasGroup's alpha and interactable state from
			// applying.
			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
			_canvasGroupComponent.blocksRaycasts = false;
			_canvasGroupComponent.interactable = false;
			_canvasGroupComponent.ignoreParentGroups = true;
			_canvasGroupComponent.alpha = 0;

			// Nested canvas with overridden sorting, one above the highest order found from this
			// transform, so the bubble draws over the content around it.
			Canvas canvasComponent = gameObject.AddComponent<Canvas>();
			canvasComponent.overrideSorting = true;
			canvasComponent.sortingOrder = gameObject.transform.GetMaxSortingOrder() + 1;
			canvasComponent.vertexColorAlwaysGammaSpace = true;

			// Outer container: it is MAXIMUM_SIZE_X wide until ClampToScreen narrows it, and its
			// height comes from the preferred size; its pivot and position decide which side of
			// the point the caption sits on.
			var captionContainerContainer = new GameObject("CaptionContainerContainer");
			captionContainerContainer.transform.SetParent(gameObject.transform, false);

			var captionContainerContainerRectTransformComponent = captionContainerContainer.AddComponent<RectTransform>();
			captionContainerContainerRectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			captionContainerContainerRectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			captionContainerContainerRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			captionContainerContainerRectTransformComponent.sizeDelta = new Vector2(MAXIMUM_SIZE_X, 0);
			this._captionContainerContainerRectTransformComponent = captionContainerContainerRectTransformComponent;

			HorizontalLayoutGroup captionContainerContainerHorizontalLayoutGroupComponent = captionContainerContainer.AddComponent<HorizontalLayoutGroup>();
			captionContainerContainerHorizontalLayoutGroupComponent.childForceExpandWidth = false;
			captionContainerContainerHorizontalLayoutGroupComponent.childForceExpandHeight = false;
			captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;

			var captionContainerContainerContentSizeFitterComponent = captionContainerContainer.
				AddComponent<ContentSizeFitter>();
			captionContainerContainerContentSizeFitterComponent.horizontalFit =
				ContentSizeFitter.FitMode.Unconstrained;
			captionContainerContainerContentSizeFitterComponent.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			Vector2 captionContainerContainerAnchoredPosition = new Vector2(0, 0);
			Vector2 captionContainerContainerPivot = new Vector2(0.5f, 0.5f);
			float fallbackDistance = 0;
			// Extra arrow length for diagonals: along a diagonal, the rounded corner's arc lies
			// RADIUS·(√2−1) inside the bounding corner, plus 3; with RADIUS 20 that is about
			// 11.28.
			float cornerOffset = Mathf.Sqrt(2f) * RADIUS - RADIUS + 3f;

			// Default instructions only choose a pivot, so the caption grows inward from the edge
			// or corner computed earlier; position stays at zero and fallbackDistance at 0, so no
			// arrow is built.
			if (isForDefaultInstructions)
			{
				if (_direction != 0 /* None */)
				{
					if (_direction == 1 /* Up-left */)
					{
						captionContainerContainerPivot = new Vector2(0, 1);
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
					}
					else if (_direction == 2 /* Up */)
					{
						captionContainerContainerPivot = new Vector2(0.5f, 1);
					}
					else if (_direction == 3 /* Up-right */)
					{
						captionContainerContainerPivot = new Vector2(1, 1);
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment =
							TextAnchor.MiddleRight;
					}
					else if (_direction == 4 /* Right */)
					{
						captionContainerContainerPivot = new Vector2(1, 0.5f);
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment =
							TextAnchor.MiddleRight;
					}
					else if (_direction == 5 /* Down-right */)
					{
						captionContainerContainerPivot = new Vector2(1, 0);
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment =
							TextAnchor.MiddleRight;
					}
					else if (_direction == 6 /* Down */)
					{
						captionContainerContainerPivot = new Vector2(0.5f, 0);
					}
					else if (_direction == 7 /* Down-left */)
					{
						captionContainerContainerPivot = new Vector2(0, 0);
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
					}
					else if (_direction == 8 /* Left */)
					{
						captionContainerContainerPivot = new Vector2(0, 0.5f);
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
					}
				}
			}
			else
			{
				// Ordinary instructions move the caption 100 units away on the side opposite the
				// arrow, with the pivot on the caption's near corner or edge, and fallbackDistance
				// becomes the arrow length. Up-left gives offset (70.71, −70.71), magnitude 100,
				// so the length is 100 + cornerOffset.
				if (_direction != 0 /* None */)
				{
					if (_direction == 1 /* Up-left */)
					{
						captionContainerContainerAnchoredPosition.x += 100 * (float)Math.Cos((float)Math.PI * 0.25f);
						captionContainerContainerAnchoredPosition.y -= 100 * (float)Math.Sin((float)Math.PI * 0.25f);
						captionContainerContainerPivot = new Vector2(0, 1);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude + cornerOffset;
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
					}
					else if (_direction == 2 /* Up */)
					{
						captionContainerContainerAnchoredPosition.x += 0.0f;
						captionContainerContainerAnchoredPosition.y -= 100.0f;
						captionContainerContainerPivot = new Vector2(0.5f, 1);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude;
					}
					else if (_direction == 3 /* Up-right */)
					{
						captionContainerContainerAnchoredPosition.x -= 100 * (float)Math.Cos((float)Math.PI * 0.25f);
						captionContainerContainerAnchoredPosition.y -= 100 * (float)Math.Sin((float)Math.PI * 0.25f);
						captionContainerContainerPivot = new Vector2(1, 1);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude + cornerOffset;
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment =
							TextAnchor.MiddleRight;
					}
					else if (_direction == 4 /* Right */)
					{
						captionContainerContainerAnchoredPosition.x -= 100;
						captionContainerContainerAnchoredPosition.y -= 0;
						captionContainerContainerPivot = new Vector2(1, 0.5f);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude;
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment =
							TextAnchor.MiddleRight;
					}
					else if (_direction == 5 /* Down-right */)
					{
						captionContainerContainerAnchoredPosition.x -= 100 * (float)Math.Cos((float)Math.PI * 0.25f);
						captionContainerContainerAnchoredPosition.y += 100 * (float)Math.Sin((float)Math.PI * 0.25f);
						captionContainerContainerPivot = new Vector2(1, 0);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude + cornerOffset;
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment =
							TextAnchor.MiddleRight;
					}
					else if (_direction == 6 /* Down */)
					{
						captionContainerContainerAnchoredPosition.x -= 0.0f;
						captionContainerContainerAnchoredPosition.y += 100.0f;
						captionContainerContainerPivot = new Vector2(0.5f, 0);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude;
					}
					else if (_direction == 7 /* Down-left */)
					{
						captionContainerContainerAnchoredPosition.x += 100 * (float)Math.Cos((float)Math.PI * 0.25f);
						captionContainerContainerAnchoredPosition.y += 100 * (float)Math.Sin((float)Math.PI * 0.25f);
						captionContainerContainerPivot = new Vector2(0, 0);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude + cornerOffset;
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
					}
					else if (_direction == 8 /* Left */)
					{
						captionContainerContainerAnchoredPosition.x += 100;
						captionContainerContainerAnchoredPosition.y += 0;
						captionContainerContainerPivot = new Vector2(0, 0.5f);
						fallbackDistance = captionContainerContainerAnchoredPosition.magnitude;
						captionContainerContainerHorizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
					}
				}
			}

			captionContainerContainerRectTransformComponent.pivot = captionContainerContainerPivot;
			captionContainerContainerRectTransformComponent.anchoredPosition = captionContainerContainerAnchoredPosition;

			var captionContainer = new GameObject("CaptionContainer");
			captionContainer.transform.SetParent(captionContainerContainer.transform, false);

			var captionContainerRectTransformComponent = captionContainer.AddComponent<RectTransform>();
			captionContainerRectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			captionContainerRectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			captionContainerRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			// Starting size only; the themed layout group and the text decide the width that
			// ClampToScreen later reads back through rect.width.
			captionContainerRectTransformComponent.sizeDelta = new Vector2(520.0f, 100);
			this._captionContainerRectTransformComponent = captionContainerRectTransformComponent;

			var captionContainerRawImageRoundedComponent = captionContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("raw_image_rounded"));
			captionContainerRawImageRoundedComponent.raycastTarget = false;

			var captionContainerHorizontalLayoutGroupComponent =
				captionContainer.AddComponent<HorizontalLayoutGroup>(localThemeXml.SelectSingleNode("horizontal_layout_group"));
			captionContainerHorizontalLayoutGroupComponent.childForceExpandWidth = false;
			captionContainerHorizontalLayoutGroupComponent.childForceExpandHeight = false;

			/* 	We add a game object here, which is not strictly necessary for the theme, but is necessary for the padding.	
			*/
			var captionGameObject = new GameObject();
			captionGameObject.transform.SetParent(captionContainer.transform, false);
			// The caption text is applied here, once, from _caption.
			_captionTextFieldBaseComponent =
				captionGameObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
			_captionTextFieldBaseComponent.text = _caption;

			// Registers the outer container with accessibility using the caption text, and
			// excludes it from interactable-status handling.
			captionContainerContainer.AddAccessible(IAccessible.ObjectType.InteractionInstruction, localThemeXml.SelectSingleNode("text_field_base"), null, _captionTextFieldBaseComponent.text, null);
			captionContainerContainer.AddInteractableStatusIgnorer();

			// Positive only for non-default instructions with direction 1 to 8.
			if (fallbackDistance > 0)
			{
				var arrowGameObject = new GameObject("Arrow");
				arrowGameObject.transform.SetParent(gameObject.transform, false);
				arrowGameObject.transform.SetSiblingIndex(captionGameObject.transform.GetSiblingIndex());

				var arrowRectTransformComponent = arrowGameObject.AddComponent<RectTransform>();
				arrowRectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
				arrowRectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
				// The pivot at the right end sits at the root's center, which is _pointTo, and the
				// body extends leftward by fallbackDistance; the rotation below swings the body
				// toward the caption. Right uses 0°, so a caption on the left points rightward at
				// the target; Up-left turns the body 135° so it runs down-right.
				arrowRectTransformComponent.pivot = new Vector2(1, 0.5f);
				arrowRectTransformComponent.sizeDelta = new Vector2(fallbackDistance, 30);

				if ( isForDefaultInstructions == false && _direction != 0)
				{
					if (_direction == 1 /* Up-left */)
					{
						arrowRectTransformComponent.Rotate(0, 0, 135f);
					}
					if (_direction == 2 /* Up */)
					{
						arrowRectTransformComponent.Rotate(0, 0, 90f);
					}
					if (_direction == 3 /* Up-right */)
					{
						arrowRectTransformComponent.Rotate(0, 0, 45f);
					}
					if (_direction == 4 /* Right */)
					{
						arrowRectTransformComponent.Rotate(0, 0, 0f);
					}
					if (_direction == 5 /* Down-right */)
					{
						arrowRectTransformComponent.Rotate(0, 0, 45f -90f);
					}
					if (_direction == 6 /* Down */)
					{
						arrowRectTransformComponent.Rotate(0, 0, -90f);
					}
					if (_direction == 7 /* Down-left */)
					{
						arrowRectTransformComponent.Rotate(0, 0, -45f - 90f);
					}
					if (_direction == 8 /* Left */)
					{
						arrowRectTransformComponent.Rotate(0, 0, 0 + 180f);
					}
				}

				// Drawn as a right-pointing arrow in local space so the rotation above aims it;
				// raycastTarget is off, so the arrow catches no input.
				var arrowRawImageArrowComponent = arrowGameObject.AddComponent<RawImageArrow>();
				arrowRawImageArrowComponent.direction = RawImageArrow.ArrowDirection.Right;
				arrowRawImageArrowComponent.color = "0xFFDE61".ToColor();
				arrowRawImageArrowComponent.type = RawImageArrow.ArrowType.Full;
				arrowRawImageArrowComponent.raycastTarget = false;
			}

			(gameObject.transform as RectTransform).CountedUpdate(this, 3, OnCountedUpdateComplete);
		}
		#endregion //Awake, Start

		#region Methods
		/// <summary>
		/// Drops all subscribers and stops any fade still running.
		/// </summary>
		private void OnDestroy()
		{
			_onDismissed = null;
			StopAllCoroutines();
		}

		/// <summary>
		/// Invoked when CountedUpdate completes. The clamp comes first so the fade starts from the
		/// final size and position. A coroutine cannot be started on an inactive object, so an
		/// inactive one is made fully opaque instead.
		/// </summary>
		private void OnCountedUpdateComplete()
		{
			ClampToScreen();

			if (gameObject.activeSelf == true)
			{
				_appear = StartCoroutine(AppearDismissCoroutine(0.25f, false));
			}
			else
			{
				_canvasGroupComponent.alpha = 1.0f;
			}
		}

		/// <summary>
		/// Sets the scale to the parent's unscale factor, then narrows the outer container to the
		/// caption's measured width if that is smaller. It clamps once to measure how far x moved,
		/// shrinks the width by that shift, floors it at MINIMUM_SIZE_X, restores the original
		/// position and clamps again with the new width. With width 540 and a 30-unit shift,
		/// direction 6 gives 480 and direction 4 gives 510.
		/// </summary>
		private void ClampToScreen()
		{
			transform.localScale = new Vector3(1.0f * unscaleX, 1.0f * unscaleY, 1.0f);

			Vector2 sizeDelta = _captionContainerContainerRectTransformComponent.sizeDelta;
			sizeDelta.x = Mathf.Min(sizeDelta.x, _captionContainerRectTransformComponent.rect.width);
			_captionContainerContainerRectTransformComponent.sizeDelta = sizeDelta;

			Vector3 captionContainerContainerLocalPosition =
				_captionContainerContainerRectTransformComponent.localPosition;
			_captionContainerContainerRectTransformComponent.ClampToScreen(0f);
			float localPositionChangedDelta =
				_captionContainerContainerRectTransformComponent.localPosition.x - captionContainerContainerLocalPosition.x;

			if (isForDefaultInstructions)
			{
				sizeDelta.x -= Mathf.Abs(localPositionChangedDelta);
			}
			else
			/* 	Instructions placed at the bottom or the top are anchored to the center of the 
				instruction window, and this makes sizing wrong. We shrink them as needed to fit
				appropriately.
			*/
			if (_direction == 2 || _direction == 6)
			{
				sizeDelta.x -= Mathf.Abs(localPositionChangedDelta) * 2;
			}
			else
			{
				sizeDelta.x -= Mathf.Abs(localPositionChangedDelta);
			}

			if (sizeDelta.x < MINIMUM_SIZE_X)
			{
				sizeDelta.x = MINIMUM_SIZE_X;
			}

			_captionContainerContainerRectTransformComponent.sizeDelta = sizeDelta;
			_captionContainerContainerRectTransformComponent.localPosition =
				captionContainerContainerLocalPosition;
			_captionContainerContainerRectTransformComponent.ClampToScreen(0f);
		}

		/// <summary>
		/// Stops a pending fade-in, then fades out and destroys the object when it is active and
		/// has its CanvasGroup, or destroys it at once otherwise; `this != null` uses Unity's check
		/// for destroyed objects. Subscribers are told right away, before any fade-out finishes.
		/// </summary>
		public void Dismiss()
		{
			if (_dismissed == false)
			{
				_dismissed = true;

				if (_appear != null)
				{
					if (this != null)
					{
						StopCoroutine(_appear);
					}
					_appear = null;
				}

				if (this != null)
				{
					if (isActiveAndEnabled == true && gameObject != null && _canvasGroupComponent != null)
					{
						StartCoroutine(AppearDismissCoroutine(0.25f, true));
					}
					else
					{
						Destroy(gameObject);
					}
				}

				if (_onDismissed != null)
				{
					_onDismissed.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Lerps the CanvasGroup alpha from its current value to 1 (appear) or 0 (dismiss) over the
		/// given seconds, scaling the object by the same factor so it grows or shrinks with the
		/// fade. Screenshot mode makes the fade instant and treats it as a dismissal; an enabled
		/// screen reader only removes the duration. With 0 seconds the loop is skipped and the
		/// final values apply at once. For a 0.25 s fade-in at i = 0.125, alpha and the scale
		/// factor are both 0.5.
		/// </summary>
		private IEnumerator AppearDismissCoroutine(float seconds, bool dismiss)
		{
			if (PlatformSettings.screenshotMode == true)
			{
				seconds = 0.0f;
				dismiss = true;
			}

			if (ScreenReader.Instance != null && ScreenReader.Instance.enabled == true)
			{
				seconds = 0.0f;
			}

			// Starting from the current alpha lets a dismissal begin wherever an interrupted
			// fade-in stopped.
			float alphaBegin = _canvasGroupComponent.alpha;
			float alphaFinish = dismiss == false ? 1.0f : 0.0f;

			for (float i = 0; i < seconds; i += Time.deltaTime)
			{
				float factor = i / seconds;
				float alpha = Mathf.Lerp(alphaBegin, alphaFinish, factor);
				_canvasGroupComponent.alpha = alpha;
				transform.localScale = new Vector3(alpha * unscaleX, alpha * unscaleY, 1.0f);

				yield return null;
			}

			_canvasGroupComponent.alpha = alphaFinish;
			this.transform.localScale = new Vector3(alphaFinish * unscaleX, alphaFinish * unscaleY, 1.0f);

			if (dismiss == true)
			{
				Destroy(this.gameObject);
			}

			yield break;
		}

		/// <summary>
		/// Scale compensation from the parent's UnscaleFactor, halved; both axes use the same
		/// expression.
		/// </summary>
		private float unscaleX => (transform.parent as RectTransform).UnscaleFactor() / 2.0f;
		private float unscaleY => (transform.parent as RectTransform).UnscaleFactor() / 2.0f;

		/// <summary>
		/// Value equality over point, direction, caption and flags; theme nodes and created
		/// components are not compared, and GetHashCode combines the same four fields.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			if (other.GetType() != GetType())
			{
				return false;
			}

			return IsEqual((InteractionInstruction)other);
		}

		private bool IsEqual(InteractionInstruction other)
		{
			return other != null &&
				Equals(_pointTo, other._pointTo) &&
				Equals(_direction, other._direction) &&
				string.Equals(_caption, other._caption) &&
				Equals(_flags, other._flags);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(_pointTo.GetHashCode(), _direction.GetHashCode(), _caption != null ? _caption.GetHashCode() : 0, _flags.GetHashCode());
		}
		#endregion //Methods

	}
}
