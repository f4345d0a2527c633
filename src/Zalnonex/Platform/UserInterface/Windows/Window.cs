/*
 * Builds and runs an on-screen UI window around its own GameObject. Awake creates every child
 * object and registers the window in a static list that is shared by all windows. That list sets
 * each window's sort order and lets GetFocusedWindow find the top window. Settings come from the
 * properties or from the theme node, and they take effect on the next UpdateLayout. UpdateLayout
 * runs in Start, after each area change, after each drag step and in every LateUpdate. Key
 * presses, clicks outside the window and drags of the title area are turned into the window's
 * events or into moves. Dismiss and OnDestroy remove the window from the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Windows
{
	/// <summary>
	/// The window every window class puts on its own GameObject: a canvas sorted above what is open, an optional modal
	/// blocker, a frame (WindowFrame) with a title area on top and left/right button areas at the bottom around the
	/// content area, Enter/Escape through its own Keyable, fit to content or to a target, clamping and dismissal.
	/// </summary>
	public class Window : MonoBehaviour, IThemed
	{
		/// <summary>
		/// Chooses how the window appears once Start has run.
		/// </summary>
		public enum ShowMode
		{
			Immediate,
			/// <summary>
			/// Fades the alpha from 0 to 1 and scales from 0.8 to 1 over SHOW_DURATION, both
			/// computed in UpdateLayout.
			/// </summary>
			FadeAndZoomIn
		}

		/// <summary>
		/// Screen clamps the window with clampPadding; ScreenContentRectangle clamps it to the main
		/// content rectangle; None leaves it where it is. Clamping is skipped while fitToTarget is
		/// set.
		/// </summary>
		public enum ClampMode
		{
			None,
			Screen,
			ScreenContentRectangle
		}

		/// <summary>
		/// With None, a modal window gets no blocker; clicks outside it are then caught by a
		/// GlobalClickable, provided clickOutsideWindowEqualsEscapeKeyPressed is set.
		/// </summary>
		public enum BlockerMode
		{
			None,
			Shaded
		}

		/// <summary>
		/// The first window gets this order, and each later window goes 10 above the highest open
		/// one.
		/// </summary>
		private const int BASE_SORTING_ORDER = 1000;
		/// <summary>
		/// The length of the fade-and-zoom, in seconds of Time.time.
		/// </summary>
		private const float SHOW_DURATION = 0.25f;

		/// <summary>
		/// Shared by every Window. Entries can be destroyed Unity objects, which is why each loop
		/// over the list checks for null.
		/// </summary>
		private static List<Window> _openWindows = new List<Window>();

		/// <summary>
		/// A private backing event, so the Keyable handler can test for subscribers before raising
		/// it.
		/// </summary>
		private event Action<Window> _onEnterKeyPressed;
		public event Action<Window> OnEnterKeyPressed
		{
			add { _onEnterKeyPressed += value; }
			remove { _onEnterKeyPressed -= value; }
		}

		private event Action<Window> _onEscapeKeyPressed;
		public event Action<Window> OnEscapeKeyPressed
		{
			add { _onEscapeKeyPressed += value; }
			remove { _onEscapeKeyPressed -= value; }
		}

		// settings
		private float _width = 800f;
		/// <summary>
		/// Replaced on every layout pass while fitToContent or fitToTarget is in effect; width is
		/// replaced only by fitToTarget.
		/// </summary>
		private float _height = 600f;
		private float _windowX;
		private float _windowY;
		/// <summary>
		/// Becomes true on any set of windowX or windowY. Until then, each layout pass re-centres
		/// the window on the screen.
		/// </summary>
		private bool _hasPosition;
		/// <summary>
		/// Sizes the height to the content. It is ignored while fitToTarget is set, because that
		/// branch is checked first.
		/// </summary>
		private bool _fitToContent = true;
		private bool _modal = true;
		private bool _movable;
		private bool _mergeButtonAreas;
		/// <summary>
		/// Used by the blocker's click handler, or by a GlobalClickable when there is no blocker.
		/// </summary>
		private bool _clickOutsideWindowEqualsEscapeKeyPressed;
		private bool _showBackground = true;
		private bool _showBorder = true;
		private bool _showBackgroundGlow;
		private bool _announceContents = true;
		/// <summary>
		/// When false, contentPadding is zero, so the content area fills the whole client area.
		/// </summary>
		private bool _adjustContentAreaOffsets = true;
		private Color _backgroundGlowColor = Color.white;
		private Vector2 _pointTo;
		/// <summary>
		/// Set by the pointTo setter; it turns the frame's tail on.
		/// </summary>
		private bool _hasPointTo;
		/// <summary>
		/// When set, the window copies this target's world rectangle as its size and centre on
		/// every pass, and it is not clamped.
		/// </summary>
		private RectTransform _fitToTarget;
		private ScrollPanel _contentObjectSizeToFollow;
		private ShowMode _showMode = ShowMode.Immediate;
		private ClampMode _clampMode = ClampMode.Screen;
		private BlockerMode _blockerMode = BlockerMode.Shaded;
		/// <summary>
		/// Used both as the clamp margin and to cap the fitted height at the screen height minus
		/// twice this value.
		/// </summary>
		private float _clampPadding;
		/// <summary>
		/// Applied on the left, right, top and bottom, and again between the title or button areas
		/// and the client area.
		/// </summary>
		private float _frameThickness = 10f;
		private float _titleAreaHeight = 50f;
		private float _buttonAreaHeight = 60f;
		private float _buttonAreaSpacing = 10f;
		private float _backgroundGlowSize = 20f;
		private RectOffset _padding = new RectOffset(10, 10, 10, 10);
		private Color _frameColor = "0xEEEEEE".ToColor();
		private Color _frameOutlineColor = "0xBBBBBB".ToColor();
		private Color _backgroundColor = Color.white;
		private Color _blockerColor = new Color(0f, 0f, 0f, 0.4f);

		// state
		private int _sortingOrder;
		/// <summary>
		/// Set first in Dismiss so that GetFocusedWindow skips the window before the deferred
		/// Destroy removes it.
		/// </summary>
		private bool _dismissed;
		/// <summary>
		/// Stays at -1 until Start, so no fade or zoom is applied before the window is shown.
		/// </summary>
		private float _shownTime = -1f;
		/// <summary>
		/// The gap between the window and the pointer at drag start, kept so that the grabbed point
		/// stays under the pointer.
		/// </summary>
		private Vector3 _dragOffset;

		// components
		private RectTransform _rectTransformComponent;
		private Canvas _canvasComponent;
		private CanvasGroup _canvasGroupComponent;
		private RectTransform _blockerRectTransformComponent;
		private RawImageRounded _glowComponent;
		private WindowFrame _windowFrameComponent;
		private RectTransform _clientRectTransformComponent;
		private RawImage _clientBackgroundComponent;
		private RectTransform _contentArea;
		private RectTransform _titleArea;
		private RectTransform _leftButtonArea;
		private RectTransform _rightButtonArea;

		#region Static

		/// The topmost open window that is not dismissed, or null.
		public static Window GetFocusedWindow()
		{
			// Picks the open window with the highest sort order. Destroyed, dismissed and inactive
			// windows are skipped.
			Window focusedWindow = null;
			foreach (Window window in _openWindows)
			{
				// The >= means that on equal orders, the window later in the list wins.
				if (window != null && !window._dismissed && window.gameObject.activeInHierarchy && (focusedWindow == null || window._sortingOrder >= focusedWindow._sortingOrder))
					focusedWindow = window;
			}
			return focusedWindow;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Fitting can overwrite these values on the next layout pass, as the field notes explain.
		/// </summary>
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
		/// The window's centre in its parent's space; the screen centre until set.
		public float windowX { get { return _windowX; } set { _windowX = value; _hasPosition = true; } }
		public float windowY { get { return _windowY; } set { _windowY = value; _hasPosition = true; } }
		public bool fitToContent { get { return _fitToContent; } set { _fitToContent = value; } }
		public bool modal { get { return _modal; } set { _modal = value; } }
		public bool movable { get { return _movable; } set { _movable = value; } }
		public bool mergeButtonAreas { get { return _mergeButtonAreas; } set { _mergeButtonAreas = value; } }
		public bool clickOutsideWindowEqualsEscapeKeyPressed { get { return _clickOutsideWindowEqualsEscapeKeyPressed; } set { _clickOutsideWindowEqualsEscapeKeyPressed = value; } }
		public bool showBackground { get { return _showBackground; } set { _showBackground = value; } }
		public bool showBorder { get { return _showBorder; } set { _showBorder = value; } }
		public bool showBackgroundGlow { get { return _showBackgroundGlow; } set { _showBackgroundGlow = value; } }
		public bool announceContents { get { return _announceContents; } set { _announceContents = value; } }
		public bool adjustContentAreaOffsets { get { return _adjustContentAreaOffsets; } set { _adjustContentAreaOffsets = value; } }
		public Color backgroundGlowColor { get { return _backgroundGlowColor; } set { _backgroundGlowColor = value; } }
		/// <summary>
		/// A world point. Each layout pass converts it into the window's local space to aim the
		/// frame's tail.
		/// </summary>
		public Vector2 pointTo { get { return _pointTo; } set { _pointTo = value; _hasPointTo = true; } }
		public RectTransform fitToTarget { get { return _fitToTarget; } set { _fitToTarget = value; } }
		public ScrollPanel contentObjectSizeToFollow { get { return _contentObjectSizeToFollow; } set { _contentObjectSizeToFollow = value; } }
		public ShowMode showMode { get { return _showMode; } set { _showMode = value; } }
		public ClampMode clampMode { get { return _clampMode; } set { _clampMode = value; } }
		public BlockerMode blockerMode { get { return _blockerMode; } set { _blockerMode = value; } }
		public float clampPadding { get { return _clampPadding; } set { _clampPadding = value; } }
		/// <summary>
		/// Fixed in Awake and never changed afterwards.
		/// </summary>
		public int sortingOrder { get { return _sortingOrder; } }

		public float leftFrameThickness { get { return _frameThickness; } }
		public float rightFrameThickness { get { return _frameThickness; } }
		/// <summary>
		/// Example: a frame of 10 and a title height of 50 give 70 with a title and 10 without.
		/// </summary>
		public float topFrameThickness { get { return _frameThickness + (hasTitle ? _titleAreaHeight + _frameThickness : 0f); } }
		/// <summary>
		/// Example: a frame of 10 and a button height of 60 give 80 when either button area has
		/// children.
		/// </summary>
		public float bottomFrameThickness { get { return _frameThickness + (hasButtons ? _buttonAreaHeight + _frameThickness : 0f); } }

		/// Size of the area inside the frame, title and button areas.
		public float clientWidth { get { return Mathf.Max(0f, _width - leftFrameThickness - rightFrameThickness); } }
		/// <summary>
		/// Clamped at zero so that a window smaller than its frame never reports a negative size.
		/// </summary>
		public float clientHeight { get { return Mathf.Max(0f, _height - topFrameThickness - bottomFrameThickness); } }

		/// The content area inside the client area (x from its left, y from its top), in window units.
		public Rect contentRectangle
		{
			get
			{
				RectOffset padding = contentPadding;
				// Example: width 800, sides 10 each and padding 10 all round give a client width
				// of 780 and a content width of 760.
				return new Rect(padding.left, padding.top, clientWidth - padding.horizontal, clientHeight - padding.vertical);
			}
		}

		public Rect windowWorldRect { get { return _rectTransformComponent.GetWorldRect(); } }

		/// <summary>
		/// These depend only on child count, so adding an item to an area changes the frame
		/// thicknesses.
		/// </summary>
		private bool hasTitle { get { return _titleArea.childCount > 0; } }
		private bool hasButtons { get { return _leftButtonArea.childCount > 0 || _rightButtonArea.childCount > 0; } }
		/// <summary>
		/// A new zero offset each call when adjustContentAreaOffsets is off.
		/// </summary>
		private RectOffset contentPadding { get { return _adjustContentAreaOffsets ? _padding : new RectOffset(0, 0, 0, 0); } }

		#endregion

		#region Areas

		public void AddToTitleArea(GameObject item)
		{
			AddToArea(_titleArea, item);
		}

		public void AddToContentArea(GameObject item)
		{
			// Equal anchors mean the item is not stretched. Without an ILayoutElement, the
			// horizontal layout would size it from zero preferred sizes.
			if (item.transform is RectTransform rectTransform && rectTransform.anchorMin == rectTransform.anchorMax && item.GetComponent<ILayoutElement>() == null)
			{ // An item made at a fixed size without a layout size of its own (the trap window's caution icon) keeps that size.
				LayoutElement layoutElement = item.AddComponent<LayoutElement>();
				layoutElement.minWidth = layoutElement.preferredWidth = rectTransform.sizeDelta.x;
				layoutElement.minHeight = layoutElement.preferredHeight = rectTransform.sizeDelta.y;
			}
			AddToArea(_contentArea, item);
		}

		public void AddToLeftButtonArea(GameObject item)
		{
			AddToArea(_leftButtonArea, item);
		}

		public void AddToRightButtonArea(GameObject item)
		{
			AddToArea(_rightButtonArea, item);
		}

		/// <summary>
		/// Every Add method comes here.
		/// </summary>
		private void AddToArea(RectTransform area, GameObject item)
		{
			item.transform.SetParent(area, false);
			// Laid out at once, because a first title or button child changes hasTitle or
			// hasButtons and so the frame sizes.
			UpdateLayout();
			LayoutRebuilder.MarkLayoutForRebuild(area);
		}

		#endregion

		#region Actions

		/// <summary>
		/// Safe to call more than once: later calls return at once.
		/// </summary>
		public void Dismiss()
		{
			if (_dismissed)
				return;
			_dismissed = true;
			// OnDestroy removes the window too; removing an absent entry does nothing.
			_openWindows.Remove(this);
			if (ScreenReader.Instance != null)
				ScreenReader.Instance.AnnounceWindowClosed();
			// Unity's Destroy is deferred to the end of the frame, so the window is only gone
			// after that.
			Destroy(gameObject);
		}

		/// <summary>
		/// Unlike the default centring, this fixes the position through the setters. A later change
		/// of screen size does not move the window again.
		/// </summary>
		public void SetPositionToScreenCenter()
		{
			Vector3 localCenter = ToParentSpace(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
			windowX = localCenter.x;
			windowY = localCenter.y;
			UpdateLayout();
		}

		private Vector3 ToParentSpace(Vector3 worldPoint)
		{
			// Without a parent, the screen point is used unchanged.
			return transform.parent != null ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;
		}

		/// The window reads only its own node.
		public XmlNode fullThemeXml { set { } }

		public XmlNode localThemeXml { set { ApplyTheme(value); } }

		/// <summary>
		/// Reads _windowFrameComponent and the areas, so the theme must be applied after Awake.
		/// Each value falls back to its current setting.
		/// </summary>
		private void ApplyTheme(XmlNode xml)
		{
			_width = xml.GetFloat("width", _width);
			_height = xml.GetFloat("height", _height);
			_modal = xml.GetBool("modal", _modal);
			_movable = xml.GetBool("movable", _movable);
			_fitToContent = xml.GetBool("fit_to_content", _fitToContent);
			_frameColor = xml.GetColor("frame/color", _frameColor);
			_frameOutlineColor = xml.GetColor("frame/outline_color", _frameOutlineColor);
			_frameThickness = xml.GetFloat("frame/thickness", _frameThickness);
			// These two fall back to 20 rather than to the frame's current value.
			_windowFrameComponent.buttonAreaRadius = xml.GetFloat("frame/button_area_radius", 20f);
			_windowFrameComponent.tailWidth = xml.GetFloat("frame/tail_width", 20f);
			_backgroundColor = xml.GetColor("background/color", _backgroundColor);
			_titleAreaHeight = xml.GetFloat("title_area/height", _titleAreaHeight);
			_buttonAreaHeight = xml.GetFloat("button_area/height", _buttonAreaHeight);
			_buttonAreaSpacing = xml.GetFloat("button_area/spacing", _buttonAreaSpacing);
			_padding = xml.GetRectOffset("padding/rect_offset", _padding);
			_blockerColor = xml.GetColor("blocker/color", _blockerColor);
			_backgroundGlowSize = xml.GetFloat("background_glow/size", _backgroundGlowSize);
			// Every area got a HorizontalLayoutGroup in Awake, so each lookup finds one. The
			// content and title areas share the button spacing.
			foreach (HorizontalLayoutGroup layout in new[] { _contentArea, _titleArea, _leftButtonArea, _rightButtonArea }.Select(area => area.GetComponent<HorizontalLayoutGroup>()))
				layout.spacing = _buttonAreaSpacing;
			UpdateLayout();
		}

		#endregion

		#region Unity

		private void Awake()
		{
			// Centre anchors and pivot make localPosition the window's centre, which windowX and
			// windowY rely on.
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			_rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

			// Example: with open windows at 1000 and 1010, this window gets 1020. With no open
			// windows it gets 1000.
			_sortingOrder = BASE_SORTING_ORDER;
			foreach (Window window in _openWindows)
			{
				if (window != null)
					_sortingOrder = Mathf.Max(_sortingOrder, window._sortingOrder + 10);
			}
			_openWindows.Add(this);

			_canvasComponent = gameObject.AddOrGetComponent<Canvas>();
			// overrideSorting makes this canvas use its own sortingOrder instead of its parent's.
			_canvasComponent.overrideSorting = true;
			_canvasComponent.sortingOrder = _sortingOrder;
			// A canvas with its own sorting needs its own GraphicRaycaster for its graphics to
			// take pointer input.
			gameObject.AddOrGetComponent<GraphicRaycaster>();
			_canvasGroupComponent = gameObject.AddOrGetComponent<CanvasGroup>();

			// Children are made in drawing order. The glow and body sit behind the frame; the
			// client, title and button areas sit in front.
			_glowComponent = MakeChild("Background Glow").gameObject.AddComponent<RawImageRounded>();
			_glowComponent.raycastTarget = false;
			MakeChild("Body").gameObject.AddComponent<RawImage>().color = Color.clear;  // takes the clicks on the frame

			GameObject frame = new GameObject("Frame");
			frame.transform.SetParent(transform, false);
			_windowFrameComponent = frame.AddComponent<WindowFrame>();

			// The content area stretches inside the client area, and UpdateLayout insets both.
			_clientRectTransformComponent = MakeChild("Client");
			_clientBackgroundComponent = _clientRectTransformComponent.gameObject.AddComponent<RawImage>();
			_contentArea = MakeChild("Content Area", _clientRectTransformComponent);
			MakeAreaLayout(_contentArea, TextAnchor.MiddleCenter, true);

			_titleArea = MakeChild("Title Area");
			MakeAreaLayout(_titleArea, TextAnchor.MiddleLeft, true);

			_leftButtonArea = MakeButtonArea("Left Button Area", TextAnchor.MiddleLeft);
			_rightButtonArea = MakeButtonArea("Right Button Area", TextAnchor.MiddleRight);

			// Enter and Escape reach the window through this Keyable. They only become events when
			// someone has subscribed.
			Keyable keyableComponent = gameObject.AddComponent<Keyable>();
			keyableComponent.priority = InputEventPriority.NORMAL;
			keyableComponent.OnEnterKeyDown += OnKeyableEnterKeyDown;
			keyableComponent.OnEscapeKeyDown += OnKeyableEscapeKeyDown;
		}

		private void Start()
		{
			// Done in Start rather than Awake: AddComponent runs Awake at once, before the caller
			// can set modal, blockerMode or the click-outside flag.
			if (_modal && _blockerMode != BlockerMode.None)
			{
				_blockerRectTransformComponent = MakeChild("Blocker");
				// Put first so that the rest of the window draws over it.
				_blockerRectTransformComponent.SetAsFirstSibling();
				RawImage blocker = _blockerRectTransformComponent.gameObject.AddComponent<RawImage>();
				blocker.color = _blockerColor;
				_blockerRectTransformComponent.gameObject.AddComponent<Clickable>().OnClick += OnClickableClickOutside;
				_blockerRectTransformComponent.gameObject.AddComponent<KeyboardNavigationIgnorer>();
			}
			else if (_clickOutsideWindowEqualsEscapeKeyPressed)
			{
				// Reached when the window is not modal, or when it is modal with BlockerMode.None.
				gameObject.AddComponent<GlobalClickable>().OnDown += OnGlobalClickableDown;
			}

			if (_movable)
			{
				// A clear image makes the title area a raycast target, so it can receive drags.
				_titleArea.gameObject.AddComponent<RawImage>().color = Color.clear;
				Draggable draggableComponent = _titleArea.gameObject.AddComponent<Draggable>();
				draggableComponent.overrideSortingWhenDragging = false;
				draggableComponent.OnDraggableBeginDrag += OnDraggableBeginDrag;
				draggableComponent.OnDraggableDrag += OnDraggableDrag;
			}

			// Starts the fade-and-zoom clock.
			_shownTime = Time.time;
			UpdateLayout();

			if (_announceContents && ScreenReader.Instance != null)
				ScreenReader.Instance.AnnounceWindowOpened(this);
		}

		private void LateUpdate()
		{
			// Runs every frame so that the window follows content, a target, screen size and the
			// fade.
			UpdateLayout();
		}

		private void OnDestroy()
		{
			// Also covers a window destroyed without Dismiss. The handlers are cleared so that no
			// stale subscriber outlives the window.
			_openWindows.Remove(this);
			_onEnterKeyPressed = null;
			_onEscapeKeyPressed = null;
		}

		#endregion

		#region Layout

		private RectTransform MakeChild(string name, Transform parent = null)
		{
			GameObject child = new GameObject(name);
			// Anchors span the parent and the size delta is zero, so the child fills its parent
			// until UpdateLayout sets offsets.
			child.transform.SetParent(parent != null ? parent : transform, false);
			RectTransform rectTransform = child.AddComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(0f, 0f);
			rectTransform.anchorMax = new Vector2(1f, 1f);
			rectTransform.sizeDelta = new Vector2(0f, 0f);
			return rectTransform;
		}

		private RectTransform MakeButtonArea(string name, TextAnchor alignment)
		{
			RectTransform area = MakeChild(name);
			MakeAreaLayout(area, alignment, false);
			return area;
		}

		private void MakeAreaLayout(RectTransform area, TextAnchor alignment, bool expand)
		{
			HorizontalLayoutGroup layout = area.gameObject.AddComponent<HorizontalLayoutGroup>();
			layout.childAlignment = alignment;
			layout.childControlWidth = true;
			layout.childControlHeight = true;
			// The content and title areas stretch their children. Button areas keep preferred
			// sizes so that their preferred width can size them.
			layout.childForceExpandWidth = expand;
			layout.childForceExpandHeight = expand;
			layout.spacing = _buttonAreaSpacing;
		}

		private void UpdateLayout()
		{
			if (_fitToTarget != null)
			{
				// Converts the world size into parent units. Example: a target 400 by 300 in world
				// units under a parent scale of 2 gives a window of 200 by 150.
				Rect targetRect = _fitToTarget.GetWorldRect();
				Vector3 lossyScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
				_width = targetRect.width / lossyScale.x;
				_height = targetRect.height / lossyScale.y;
				Vector3 localCenter = ToParentSpace(targetRect.center);
				_windowX = localCenter.x;
				_windowY = localCenter.y;
			}
			else if (_fitToContent)
			{
				// Example: top 70, bottom 80, padding 20 and content 200 give a height of 370.
				// That is then capped at the screen height in parent units, less twice
				// clampPadding.
				float contentHeight = _contentObjectSizeToFollow != null
					? _contentObjectSizeToFollow.contentSize.y
					: LayoutUtility.GetPreferredHeight(_contentArea);
				_height = topFrameThickness + bottomFrameThickness + contentPadding.vertical + contentHeight;
				float screenHeight = transform.parent != null ? Screen.height / transform.parent.GetLossyScaleYSafe() : Screen.height;
				_height = Mathf.Min(_height, screenHeight - _clampPadding * 2f);
			}

			// Re-centres on every pass until a position is set.
			if (!_hasPosition && _fitToTarget == null)
			{
				Vector3 localCenter = ToParentSpace(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
				_windowX = localCenter.x;
				_windowY = localCenter.y;
			}
			_rectTransformComponent.sizeDelta = new Vector2(_width, _height);
			_rectTransformComponent.localPosition = new Vector3(_windowX, _windowY, 0f);

			// Clamping runs after the position is applied, so it can move the window off windowX
			// and windowY without changing those fields.
			if (_fitToTarget == null)
			{
				if (_clampMode == ClampMode.Screen)
					_rectTransformComponent.ClampToScreen(_clampPadding);
				else if (_clampMode == ClampMode.ScreenContentRectangle)
					_rectTransformComponent.ClampToScreenContentRectangle(transform.GetMainContentRectangle());
			}

			if (_shownTime >= 0f && _showMode == ShowMode.FadeAndZoomIn)
			{
				// Example: 0.1 seconds after Start, t is 0.4, which gives alpha 0.4 and scale
				// 0.88.
				float t = Mathf.Clamp01((Time.time - _shownTime) / SHOW_DURATION);
				_canvasGroupComponent.alpha = t;
				float scale = Mathf.Lerp(0.8f, 1f, t);
				transform.localScale = new Vector3(scale, scale, 1f);
			}

			float left = leftFrameThickness;
			float top = topFrameThickness;
			float bottom = bottomFrameThickness;
			float buttonsY = _frameThickness;

			_titleArea.anchorMin = new Vector2(0f, 1f);
			_titleArea.anchorMax = new Vector2(1f, 1f);
			// The title strip hangs one frame thickness below the top. Its height is zero when it
			// has no children.
			_titleArea.offsetMin = new Vector2(_frameThickness, -_frameThickness - (hasTitle ? _titleAreaHeight : 0f));
			_titleArea.offsetMax = new Vector2(-_frameThickness, -_frameThickness);

			// The client area is inset by the frame on each side, plus the title and button bands.
			_clientRectTransformComponent.offsetMin = new Vector2(left, bottom);
			_clientRectTransformComponent.offsetMax = new Vector2(-rightFrameThickness, -top);
			_clientBackgroundComponent.color = _backgroundColor;
			_clientBackgroundComponent.enabled = _showBackground;

			RectOffset padding = contentPadding;
			_contentArea.offsetMin = new Vector2(padding.left, padding.bottom);
			_contentArea.offsetMax = new Vector2(-padding.right, -padding.top);

			// An empty area counts as zero width, which also hides its frame part below.
			float leftButtonsWidth = _leftButtonArea.childCount > 0 ? LayoutUtility.GetPreferredWidth(_leftButtonArea) : 0f;
			float rightButtonsWidth = _rightButtonArea.childCount > 0 ? LayoutUtility.GetPreferredWidth(_rightButtonArea) : 0f;
			PlaceButtonArea(_leftButtonArea, 0f, new Vector2(_frameThickness, buttonsY), leftButtonsWidth);
			PlaceButtonArea(_rightButtonArea, 1f, new Vector2(-_frameThickness, buttonsY), rightButtonsWidth);

			_windowFrameComponent.visible = _showBorder;
			_windowFrameComponent.frameColor = _frameColor;
			_windowFrameComponent.frameOutlineColor = _frameOutlineColor;
			_windowFrameComponent.frameThickness = _frameThickness;
			_windowFrameComponent.titleAreaWidth = hasTitle ? _width - _frameThickness * 2f : 0f;
			_windowFrameComponent.titleAreaHeight = hasTitle ? _titleAreaHeight : 0f;
			_windowFrameComponent.leftButtonAreaWidth = leftButtonsWidth;
			// An area with no buttons gets zero height, so the frame draws no band for it.
			_windowFrameComponent.leftButtonAreaHeight = leftButtonsWidth > 0f ? _buttonAreaHeight : 0f;
			_windowFrameComponent.rightButtonAreaWidth = rightButtonsWidth;
			_windowFrameComponent.rightButtonAreaHeight = rightButtonsWidth > 0f ? _buttonAreaHeight : 0f;
			_windowFrameComponent.mergeButtonAreas = _mergeButtonAreas;
			_windowFrameComponent.showTail = _hasPointTo;
			if (_hasPointTo)
				_windowFrameComponent.pointTo = transform.InverseTransformPoint(_pointTo);

			_glowComponent.enabled = _showBackgroundGlow;
			_glowComponent.color = _backgroundGlowColor;
			_glowComponent.radius = _backgroundGlowSize;
			RectTransform glowRectTransform = _glowComponent.rectTransform;
			// The glow extends by its size beyond the window on every side.
			glowRectTransform.offsetMin = new Vector2(-_backgroundGlowSize, -_backgroundGlowSize);
			glowRectTransform.offsetMax = new Vector2(_backgroundGlowSize, _backgroundGlowSize);

			if (_blockerRectTransformComponent != null)
			{
				// The blocker covers the whole screen behind the window.
				_blockerRectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
				_blockerRectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
				// Twice the screen in the window's local units. Centred on the screen, this covers
				// the whole screen under any clamped position.
				_blockerRectTransformComponent.sizeDelta = new Vector2(Screen.width / transform.GetLossyScaleXSafe(), Screen.height / transform.GetLossyScaleYSafe()) * 2f;
				_blockerRectTransformComponent.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
			}
		}

		private void PlaceButtonArea(RectTransform area, float side, Vector2 position, float areaWidth)
		{
			// A side of 0 anchors and pivots the area to the bottom-left, and 1 to the
			// bottom-right. The positive or negative frame offset then moves it inwards.
			area.anchorMin = new Vector2(side, 0f);
			area.anchorMax = new Vector2(side, 0f);
			area.pivot = new Vector2(side, 0f);
			area.sizeDelta = new Vector2(areaWidth, _buttonAreaHeight);
			area.anchoredPosition = position;
		}

		#endregion

		#region Event Handlers

		private void OnKeyableEnterKeyDown(Keyable target)
		{
			if (_onEnterKeyPressed != null)
			{
				_onEnterKeyPressed(this);
				// Propagation stops only when a subscriber handled the key, so unhandled keys pass
				// on.
				target.StopPropagation();
			}
		}

		private void OnKeyableEscapeKeyDown(Keyable target)
		{
			if (_onEscapeKeyPressed != null)
			{
				_onEscapeKeyPressed(this);
				target.StopPropagation();
			}
		}

		private void OnClickableClickOutside(Clickable target)
		{
			// The blocker always takes the click, so nothing behind a modal window receives it.
			target.StopPropagation();
			if (_clickOutsideWindowEqualsEscapeKeyPressed && _onEscapeKeyPressed != null)
				_onEscapeKeyPressed(this);
		}

		private void OnGlobalClickableDown(GlobalClickable target)
		{
			// Any press outside the window's world rectangle counts as Escape while someone
			// listens.
			if (!windowWorldRect.Contains(target.worldMousePosition) && _onEscapeKeyPressed != null)
				_onEscapeKeyPressed(this);
		}

		private void OnDraggableBeginDrag(Draggable target)
		{
			// Screen pointer coordinates are treated as world positions here, matching the
			// screen-centre conversions elsewhere.
			_dragOffset = transform.position - (Vector3)target.eventData.position;
		}

		private void OnDraggableDrag(Draggable target)
		{
			Vector3 localPosition = ToParentSpace((Vector3)target.eventData.position + _dragOffset);
			// The setters also set _hasPosition, so a dragged window is no longer re-centred.
			windowX = localPosition.x;
			windowY = localPosition.y;
			UpdateLayout();
		}

		#endregion
	}
}
