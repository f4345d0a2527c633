/*
 * Shows loaded media inside a themed window with a close button. Callers set both theme XML nodes
 * and loadedMedia before Unity calls Start, which checks them, adds a Window built from the
 * "window" theme node, puts the close button in its right button area and stretches the media into
 * the content area. Clicking close, Enter and Escape all go through OnClickClose to Dismiss, which
 * notifies OnDismissed subscribers and then dismisses the window.
 */
using System;
using System.Xml;

using UnityEngine;
using UnityEngine.UI;

using static Zalnonex.Platform.Extensions.GameObjectExtensions;
using ButtonBase = Zalnonex.Platform.UserInterface.Buttons.ButtonBase;

using TMPro;

namespace Zalnonex.Platform.UserInterface.Windows
{
	//----------------------------------------------------------------------------------------------
	//
	//	Zalnonex.UserInterface.MediaWindow
	//
	//----------------------------------------------------------------------------------------------

	// Public Classes ------------------------------------------------------------------------------

	/// <summary>
	/// This window plays video content, such as the ones used as help within the curriculum.
	/// </summary>
	public class MediaWindow : MonoBehaviour, Theming.IThemed
	{
		// Private Fields --------------------------------------------------------------------------

		XmlNode         _fullThemeXml;
		XmlNode         _localThemeXml;

		PageContentObjects.LoadedMedia _loadedMedia;
		RectTransform   _loadedMediaRectTransformComponent;

		/// <summary>
		/// Counts buttons created by MakeButton whose initialization callback has not yet arrived.
		/// </summary>
		int             _numberOfButtonsToLoad;

		Window          _windowComponent;

		GameObject      _closeButton;

		// Events ----------------------------------------------------------------------------------

		event Action<MediaWindow> _onDismissed;
		/// <summary>
		/// Raised from Dismiss with this window as the argument, before the underlying Window is
		/// dismissed.
		/// </summary>
		public event Action<MediaWindow> OnDismissed
		{
			add { _onDismissed += value; }
			remove { _onDismissed -= value; }
		}

		// IThemed Interface Implementations / Satisfactions --------------------------------------

		public XmlNode fullThemeXml
		{
			protected get { return _fullThemeXml; }
			set { _fullThemeXml = value; }
		}

		public XmlNode localThemeXml
		{
			protected get { return _localThemeXml; }
			set { _localThemeXml = value; }
		}

		// Public Properties -----------------------------------------------------------------------

		public PageContentObjects.LoadedMedia loadedMedia
		{
			set {
				_loadedMedia = value;
				// The RectTransform is cached here because Start repositions the media through it.
				_loadedMediaRectTransformComponent = _loadedMedia.GetComponent<RectTransform>();
			}
		}

		// Private Event Handlers and Method Implementations ---------------------------------------
		// Verify Dependencies
		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_loadedMedia != null, "_loadedMedia is not null");
		}

		// Unity
		private void Awake() { }

		private void Start()
		{
			// The contracts fail unless both theme nodes and the media were assigned before Start
			// runs.
			VerifyDependencies();

			_windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
			_windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
			_windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

			_numberOfButtonsToLoad = 0;

			_closeButton = MakeButton(localThemeXml.SelectSingleNode("buttons/close"), OnClickClose);
			_windowComponent.AddToRightButtonArea(_closeButton);

			// Anchors at 0 and 1 with zero position and size delta make the media fill whatever
			// rect it is parented to, so it takes up the whole content area.
			_loadedMediaRectTransformComponent.anchorMin = new Vector2(0.0f, 0.0f);
			_loadedMediaRectTransformComponent.anchorMax = new Vector2(1.0f, 1.0f);
			_loadedMediaRectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			_loadedMediaRectTransformComponent.anchoredPosition = new Vector2(0.0f, 0.0f);
			_loadedMediaRectTransformComponent.sizeDelta = new Vector2(0.0f, 0.0f);

			_windowComponent.AddToContentArea(_loadedMediaRectTransformComponent.gameObject);

		}

		GameObject MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback)
		{
			_numberOfButtonsToLoad++;
			GameObject result = new GameObject();
			// With worldPositionStays false, the button keeps its local layout values instead of
			// having them recomputed to hold its world position.
			result.transform.SetParent(gameObject.transform, worldPositionStays: false);
			// The init callback undoes the increment made just above, and the click handler is
			// attached to the button that the extension MakeButton returns.
			result.MakeButton(xml, OnButtonInitialized).OnClick += onClickCallback;
			return result;
		}

		void OnButtonInitialized(ButtonBase target)
		{
			_numberOfButtonsToLoad--;
		}

		// Component.Window
		void OnEnterKeyPressed(Window target)
		{
			// Enter and Escape both act like the close button, passing null because no button was
			// clicked.
			OnClickClose(null);
		}
		void OnEscapeKeyPressed(Window target)
		{
			OnClickClose(null);
		}

		// Component.Button
		void OnClickClose(ButtonBase target)
		{
			Dismiss();
		}

		void Dismiss(bool restoreLoadedMediaToOriginalParent = true)
		{
			// Subscribers run while the window is still live, and the null check skips the call
			// when nobody has subscribed.
			if (_onDismissed != null)
			{
				_onDismissed(this);
			}
			_windowComponent.Dismiss();
		}
	}
}
