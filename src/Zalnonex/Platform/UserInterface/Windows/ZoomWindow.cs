using System;
using System.Collections;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UnityCallbackDispatchers;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Windows {
	public class ZoomWindow : MonoBehaviour, IThemed {
		private float _zoomFactor = 1.0f;
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private LoadedMedia _loadedMedia;
		private RectTransform _loadedMediaRectTransformComponent;
		private RectTransform _zoomContainerRectTransformComponent;
		private int _numberOfButtonsToLoad;
		private Window _windowComponent;
		private GameObject _closeButton;
		private GameObject _zoomInButton;
		private GameObject _zoomOutButton;
		private Transform _originalParent;
		private int _originalSiblingIndex;
		private GameObject _placeholder;
		private bool _dismissed;
		private event Action<ZoomWindow> _onDismissed;
		public event Action<ZoomWindow> OnDismissed { add { _onDismissed += value; } remove { _onDismissed -= value; } }
		public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }
		public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }
		public LoadedMedia loadedMedia {
			set {
				_loadedMedia = value;
				// The RectTransform is cached here because every zoom and clamp step reads its
				// rect.
				_loadedMediaRectTransformComponent = _loadedMedia.GetComponent<RectTransform>();
			}
		}

		private void VerifyDependencies() {
			// All three must be assigned before Start runs.
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_loadedMedia != null, "_loadedMedia is not null");
		}

		private void Awake() {
		}

		private IEnumerator Start() {
			VerifyDependencies();

			// Recorded before the media is reparented below, so the placeholder can take its slot
			// and Dismiss can put it back.
			_originalSiblingIndex = _loadedMedia.gameObject.transform.GetSiblingIndex();
			_originalParent = _loadedMedia.gameObject.transform.parent;

			// Window
			_windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
			_windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
			_windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

			// Buttons
			_numberOfButtonsToLoad = 0;
			_closeButton = MakeButton(localThemeXml.SelectSingleNode("buttons/close"), OnClickClose);
			_windowComponent.AddToRightButtonArea(_closeButton);
			_zoomOutButton = MakeButton(localThemeXml.SelectSingleNode("buttons/zoom_out"), OnClickZoomOut);
			_windowComponent.AddToLeftButtonArea(_zoomOutButton);
			_zoomInButton = MakeButton(localThemeXml.SelectSingleNode("buttons/zoom_in"), OnClickZoomIn);
			_windowComponent.AddToLeftButtonArea(_zoomInButton);

			// Add a temporary layout element so the layout recalculation gives a reliable size, then remove it.
			LayoutElement layoutElementComponent = _loadedMedia.gameObject.AddComponent<LayoutElement>();

			layoutElementComponent.ignoreLayout = true;

			// HACK: We always have a layout group, so this is guaranteed to be a proper recalc of the layout.
			_loadedMediaRectTransformComponent.RecalculateLayoutGroups();

			// Remove the temp LayoutElement.
			Destroy(layoutElementComponent);

			// Loaded media, i.e. the thing to zoom
			// Put pivot and anchor of loaded media rect transform in the center, which we will be positioning at
			// the zero of the zoom container below.
			_loadedMediaRectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
			_loadedMediaRectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
			_loadedMediaRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			_loadedMediaRectTransformComponent.anchoredPosition = new Vector2(0, 0);
			// With centred anchors, sizeDelta is the rect size. Zoom factor 1 therefore shows the
			// media at maxSize, which is what minimumZoomFactor measures against.
			_loadedMediaRectTransformComponent.sizeDelta = _loadedMedia.maxSize;

			// Zoom container
			GameObject zoomContainerGameObject = new GameObject("Zoom Container");
			_zoomContainerRectTransformComponent = zoomContainerGameObject.AddComponent<RectTransform>();
			// Anchors reach zoomFactor parent sizes past each side, which gives the container room
			// to be dragged. The setter keeps them in step with the zoom.
			_zoomContainerRectTransformComponent.anchorMin = new Vector2(0f - zoomFactor, 0f - zoomFactor);
			_zoomContainerRectTransformComponent.anchorMax = new Vector2(1f + zoomFactor, 1f + zoomFactor);
			_zoomContainerRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			// With zero sizeDelta the container's rect is exactly the anchor span.
			_zoomContainerRectTransformComponent.sizeDelta = new Vector2(0f, 0f);

			RawImage zoomContainerRawImageComponent = zoomContainerGameObject.AddComponent<RawImage>();
			// A clear graphic draws nothing but still receives pointer hits, so a drag anywhere on
			// the container reaches the Draggable.
			zoomContainerRawImageComponent.color = Color.clear;

			Draggable draggableComponent = zoomContainerGameObject.AddComponent<Draggable>();
			draggableComponent.overrideSortingWhenDragging = false;
			draggableComponent.OnDraggableDrag += OnDraggableDrag;

			zoomContainerGameObject.AddComponent<FingerCursor>();

			// Loaded media
			_loadedMedia.gameObject.transform.SetParent(zoomContainerGameObject.transform, false);

			// Loaded media, zoom container, and finally the whole containter.
			_windowComponent.AddToContentArea(zoomContainerGameObject);

			// Create placeholder that's a copy of the loaded media
			_placeholder = new GameObject();
			// The placeholder takes the media's original parent and index while the media is shown
			// in this window.
			_placeholder.transform.SetParent(_originalParent, false);
			_placeholder.transform.SetSiblingIndex(_originalSiblingIndex);
			LoadedMediaDummy loadedMediaDummyComponent = _placeholder.AddComponent<LoadedMediaDummy>();
			loadedMediaDummyComponent.loadedMediaToMatch = _loadedMedia;

			// Tabs documents skip all zoom_mode placement and keep the window's default layout.
			if (!_loadedMedia.xml.NodeRoot().IsDocumentTypeTabs()) {
				if (_loadedMedia.xml.GetString("@zoom_mode") == "fullscreen") {
					// Bring to front. Copied from OpenFlashcardWindow.cs
					Page page = loadedMediaDummyComponent.gameObject.GetComponentInParent<Page>();
					LayoutPanelText layoutPanelMediaComponent = page.gameObject.GetComponentInChildren<LayoutPanelText>();

					bool originalShowBackground = layoutPanelMediaComponent.showBackground;
					layoutPanelMediaComponent.showBackground = true;

					Canvas canvasComponent = layoutPanelMediaComponent.gameObject.GetComponent<Canvas>();
					bool originalOverrideSorting = canvasComponent.overrideSorting;
					int originalSortingOrder = canvasComponent.sortingOrder;
					canvasComponent.overrideSorting = true;
					// One above the window's order, so this panel's canvas sorts above the window.
					canvasComponent.sortingOrder = _windowComponent.sortingOrder + 1;

					// The originals are captured here and restored when the placeholder is
					// destroyed, which Dismiss does.
					_placeholder.AddComponent<OnDestroyDispatcher>().OnDestroyInvoked += target => {
						// Restore the previous settings once the placeholder is destroyed.
						layoutPanelMediaComponent.showBackground = originalShowBackground;

						canvasComponent.overrideSorting = originalOverrideSorting;
						canvasComponent.sortingOrder = originalSortingOrder;
					};
				} else if (_loadedMedia.xml.GetString("@zoom_mode") == "in_place") {
					LayoutPanelMedia layoutPanelMediaComponent = loadedMediaDummyComponent.gameObject.GetComponentInParent<LayoutPanelMedia>();
					if (layoutPanelMediaComponent != null) {
						if (layoutPanelMediaComponent.isFullscreenLayout == false) {
							// Non-fullscreen layouts are placed inside a rect transform.
							FitWindowToTarget(loadedMediaDummyComponent.GetComponent<RectTransform>());
						}
						// Do nothing for fullscreen layouts, which do not have a rect transform.
					} else {
						// Not a layout, so not inside of the media panel; we can have the window fit inside of it.
						FitWindowToTarget(loadedMediaDummyComponent.GetComponent<RectTransform>());
					}
				} else if (_loadedMedia.xml.GetString("@zoom_mode") == "micro") {
					// Queries the parent of the loaded media, which can exist inside a rect transform,
					// a fullscreen layout, or be basically all other cases.
					LayoutPanelMedia layoutPanelMediaComponent = loadedMediaDummyComponent.gameObject.GetComponentInParent<LayoutPanelMedia>();
					if (layoutPanelMediaComponent != null) {
						if (layoutPanelMediaComponent.isFullscreenLayout == false) {
							// Micro mode fits to the whole media panel rather than to the media's
							// own slot.
							FitWindowToTarget(layoutPanelMediaComponent.gameObject.GetComponent<RectTransform>());
						}
					} else {
						// Check if the parent of the dummied loaded media has a rect transform. If so, we fit to that rectTransform.
						if (loadedMediaDummyComponent.transform.parent.gameObject.GetComponent<RectTransform>() != null) {
							FitWindowToTarget(loadedMediaDummyComponent.transform.parent.gameObject.GetComponent<RectTransform>());
						} else {
							// Not a layout, so not inside of the media panel; we can have the window fit inside of it.
							FitWindowToTarget(loadedMediaDummyComponent.GetComponent<RectTransform>());
						}
					}
				}
			}

			// Start off blank for a cleaner look.
			yield return null;
			// Assigned through the setter so button states, scale, anchors and clamping all follow
			// the starting zoom.
			zoomFactor = minimumZoomFactor;
		}

		private GameObject MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback) {
			// Counts buttons whose initialization has not yet reported back, and
			// OnButtonInitialized counts it down. It is reset to 0 before the three buttons are
			// made.
			_numberOfButtonsToLoad++;
			GameObject button = new GameObject();
			button.transform.SetParent(gameObject.transform, false);
			button.MakeButton(xml, OnButtonInitialized).OnClick += onClickCallback;
			return button;
		}

		private void OnButtonInitialized(ButtonBase target) {
			_numberOfButtonsToLoad--;
		}

		private void OnEnterKeyPressed(Window target) {
			OnClickClose();
		}

		private void OnEscapeKeyPressed(Window target) {
			OnClickClose();
		}

		private void OnDraggableDrag(Draggable target) {
			// Pointer position plus the offset captured at the start of the drag, clamped
			// afterwards so the media stays covering the window.
			_zoomContainerRectTransformComponent.transform.position = (Vector3)target.eventData.position + target.dragOffset;
			ClampPosition();
		}

		private void OnClickClose(ButtonBase target = null) {
			Dismiss();
		}

		private void OnClickZoomIn(ButtonBase target) {
			zoomFactor++;
		}

		private void OnClickZoomOut(ButtonBase target) {
			zoomFactor--;

			// If minimum zoom factor is zoomed into, clear the anchor position.
			if (!_zoomOutButton.GetComponent<ButtonBase>().interactable) {
				_zoomContainerRectTransformComponent.anchoredPosition = new Vector2(0, 0);
			}
		}

		/// <summary>
		/// The setter touches the buttons and the container, so it may run only after Start has
		/// created them.
		/// </summary>
		private float zoomFactor {
			get {
				return _zoomFactor;
			}
			set {
				float previousZoomFactor = _zoomFactor;

				_zoomFactor = value;
				// Every write, including ++ and -- from the buttons, is clamped into [minimum,
				// maximum].
				_zoomFactor = Mathf.Clamp(_zoomFactor, minimumZoomFactor, maximumZoomFactor);

				// Update buttons' interactability.
				_zoomInButton.GetComponent<ButtonBase>().interactable = _zoomFactor < maximumZoomFactor;
				_zoomOutButton.GetComponent<ButtonBase>().interactable = _zoomFactor > minimumZoomFactor;

				// Scale the zoom container.
				_zoomContainerRectTransformComponent.transform.localScale = new Vector3(_zoomFactor, _zoomFactor, 1f);

				// Update the anchors based on the zoom factor.
				// Setting this allows for dragging the image around.
				_zoomContainerRectTransformComponent.anchorMin = new Vector2(0f - _zoomFactor, 0f - _zoomFactor);
				_zoomContainerRectTransformComponent.anchorMax = new Vector2(1f + _zoomFactor, 1f + _zoomFactor);

				// Where the image is.
				Vector2 anchorPosition = _zoomContainerRectTransformComponent.transform.localPosition;

				// Previous size.
				Vector2 previousSize = new Vector2(_loadedMediaRectTransformComponent.rect.width, _loadedMediaRectTransformComponent.rect.height) * previousZoomFactor;

				// New size.
				Vector2 newSize = new Vector2(_loadedMediaRectTransformComponent.rect.width, _loadedMediaRectTransformComponent.rect.height) * _zoomFactor;

				// Percentages
				float xPercent = (anchorPosition.x / previousSize.x);
				float yPercent = (anchorPosition.y / previousSize.y);

				// Adjust the position by the size change, based on the percentages.
				anchorPosition.x += (newSize.x - previousSize.x) * xPercent;
				anchorPosition.y += (newSize.y - previousSize.y) * yPercent;

				// Assign it.
				_zoomContainerRectTransformComponent.transform.localPosition = anchorPosition;

				ClampPosition();
			}
		}

		private float maximumZoomFactor {
			get {
				// Ten steps of the minimum. A minimum of 0.5 gives a maximum of 5.
				return minimumZoomFactor * 10;
			}
		}

		private float minimumZoomFactor {
			get {
				Vector2 windowClientSize = new Vector2(_windowComponent.clientWidth, _windowComponent.clientHeight);
				Vector2 maximumSize = _loadedMedia.maxSize;
				// Zoom at which the whole media fits the client area, never above 1. Example:
				// client 800x600 and maxSize 1600x900 give min(0.5, 0.667) = 0.5.
				return Mathf.Min(1.0f, Mathf.Min((windowClientSize.x / maximumSize.x), (windowClientSize.y / maximumSize.y)));
			}
		}

		/// <summary>
		/// Keeps the zoomed media covering the client area on each axis. Smaller media is centred,
		/// and media of equal size is pinned to 0 because both bounds meet there.
		/// </summary>
		private void ClampPosition() {
			// Values based on editors opinions of what looks "nice".
			float quarterValue;

			if (_loadedMedia.xml.NodeRoot().IsDocumentTypeTabs()) {
				quarterValue = 0.5f;
			} else if (_loadedMedia.xml.GetString("@zoom_mode") == "fullscreen") {
				quarterValue = 0.75f;
			} else if (_loadedMedia.xml.GetString("@zoom_mode") == "in_place") {
				quarterValue = 0.5f;
			} else if (_loadedMedia.xml.GetString("@zoom_mode") == "micro") {
				quarterValue = 0.5f;
			} else if (_loadedMedia.xml.GetString("@zoom_mode") == "standard") {
				quarterValue = 0.5f;
			} else {
				quarterValue = 0.5f;
			}

			RectTransform zoomContainerRectTransformComponent = _zoomContainerRectTransformComponent;

			Vector2 anchorPosition = zoomContainerRectTransformComponent.transform.localPosition;
			Vector2 windowClientSize = new Vector2(_windowComponent.clientWidth, _windowComponent.clientHeight);
			Vector2 loadedMediaSize = new Vector2(_loadedMediaRectTransformComponent.rect.width, _loadedMediaRectTransformComponent.rect.height) * zoomFactor;

			if (loadedMediaSize.x < windowClientSize.x) {
				//If loaded media is smaller than window, center x axis
				anchorPosition.x = 0;

			} else if (loadedMediaSize.x > windowClientSize.x) {
				// loaded media is wider than window

				// Check to see if left border of zoomContainer is to be right of window.
				if ((anchorPosition.x + (loadedMediaSize.x * quarterValue)) < (0 + (windowClientSize.x * (0.5f)))) {
					anchorPosition.x = 0 + ((windowClientSize.x * (0.5f))) - (loadedMediaSize.x * quarterValue);
				}
				// Check to see if right border of zoomContainer is to be left of window.
				else if ((anchorPosition.x - (loadedMediaSize.x * quarterValue)) > (0 - (windowClientSize.x * (0.5f)))) {
					anchorPosition.x = 0 - ((windowClientSize.x * (0.5f))) + (loadedMediaSize.x * quarterValue);
				}
			}
			// Loaded media has the same width as the window.
			else if (anchorPosition.x < (0 - (windowClientSize.x * (0.5f)) + (loadedMediaSize.x * (0.5f)))) {
				anchorPosition.x = 0 - ((windowClientSize.x * (0.5f))) + (loadedMediaSize.x * (0.5f));
			}
			else if (anchorPosition.x > (0 + (windowClientSize.x * (0.5f)) - (loadedMediaSize.x * (0.5f)))) {
				anchorPosition.x = 0 + ((windowClientSize.x * (0.5f))) - (loadedMediaSize.x * (0.5f));
			}

			// Same for Height.
			if (loadedMediaSize.y < windowClientSize.y) {
				//If loaded media is smaller than window, center y axis
				anchorPosition.y = 0;

			} else if (loadedMediaSize.y > windowClientSize.y) {
				// Check to see if bottom border of zoomContainer is to be above the window's.
				if ((anchorPosition.y + (loadedMediaSize.y * quarterValue)) < (0 + (windowClientSize.y * (0.5f)))) {
					anchorPosition.y = 0 + ((windowClientSize.y * (0.5f))) - (loadedMediaSize.y * quarterValue);
				}
				// Check to see if top border of zoomContainer is to be below the window's.
				else if ((anchorPosition.y - (loadedMediaSize.y * quarterValue)) > (0 - (windowClientSize.y * (0.5f)))) {
					anchorPosition.y = 0 - ((windowClientSize.y * (0.5f))) + (loadedMediaSize.y * quarterValue);
				}
			}
			// Loaded media has the same height as the window.
			else if (anchorPosition.y < (0 - (windowClientSize.y * (0.5f)) + (loadedMediaSize.y * (0.5f)))) {
				anchorPosition.y = 0 - ((windowClientSize.y * (0.5f))) + (loadedMediaSize.y * (0.5f));
			}
			else if (anchorPosition.y > (0 + (windowClientSize.y * (0.5f)) - (loadedMediaSize.y * (0.5f)))) {
				anchorPosition.y = 0 + ((windowClientSize.y * (0.5f))) - (loadedMediaSize.y * (0.5f));
			}

			// Set it.
			zoomContainerRectTransformComponent.transform.localPosition = anchorPosition;
		}

		/// <summary>
		/// Safe to call more than once: the flag is set before the placeholder is destroyed, so the
		/// Dismiss(false) that the placeholder's destroy handler may call later returns at once.
		/// </summary>
		private void Dismiss(bool restoreLoadedMediaToOriginalParent = true) {
			if (_dismissed) {
				return;
			}
			_dismissed = true;

			Destroy(_placeholder);

			// Skipped when called from the placeholder's destroy handler.
			if (restoreLoadedMediaToOriginalParent) {
				_loadedMedia.gameObject.transform.SetParent(_originalParent, false);
				_loadedMedia.gameObject.transform.SetSiblingIndex(_originalSiblingIndex);
			}

			if (_onDismissed != null) {
				_onDismissed(this);
			}

			// Close the window itself.
			_windowComponent.Dismiss();
		}

		// Fits the window to the given rect transform.
		private void FitWindowToTarget( RectTransform fitToTarget) {
			if (fitToTarget != null) {
				// Set the RectTransform to align to.
				_windowComponent.fitToTarget = fitToTarget;

				// Make it not modal so we can still click the layoutPanel
				_windowComponent.modal = false;
				// With no blocker, input still reaches the content around the fitted window.
				_windowComponent.blockerMode = Window.BlockerMode.None;

				// We need to dismiss this when the parent one is destroyed.
				_placeholder.AddComponent<OnDestroyDispatcher>().OnDestroyInvoked += (target) => { Dismiss(false); };
			}
		}
	}
}
