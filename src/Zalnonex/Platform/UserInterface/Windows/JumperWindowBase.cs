/*
 * Builds a themed popup window at the virtual mouse position whose body is a scrollable rich-text
 * message of links. A link click becomes an OK result, and Escape or a click outside the window
 * becomes a cancel. Subclasses supply the title, message and highlighted index in CreateList and
 * any buttons in CreateButtons. Start checks the theme XML and builds the window between those two
 * calls. Ten frames later the highlighted link is scrolled into view. OnOk and OnCancel listeners
 * run before the window is dismissed, so they can read whatever selection a subclass stored just
 * before.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
	public abstract class JumperWindowBase : MonoBehaviour, IThemed {
		private XmlNode _fullThemeXml;
		public XmlNode fullThemeXml {
			protected get { return _fullThemeXml; }
			set {
				_fullThemeXml = value;
			}
		}

		private XmlNode _localThemeXml;
		public XmlNode localThemeXml {
			protected get { return _localThemeXml;}
			set{
				_localThemeXml = value;
			}
		}

		/// <summary>
		/// Runs first in Start; both theme nodes must be assigned before the component starts,
		/// because the window, title and message builders read localThemeXml.
		/// </summary>
		protected virtual void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
		}

		protected Window _windowComponent;
		private TextFieldBase _textFieldBaseComponent;
		private ScrollPanel _scrollPanelComponent;

		protected string _title = null;
		protected string _message = null;

		protected abstract void CreateList();
		protected abstract void CreateButtons();

		/// <summary>
		/// Private backing events behind OnOk and OnCancel; OnDestroy clears them so no listener
		/// stays attached after the window is destroyed.
		/// </summary>
		private event Action<JumperWindowBase> _onOk;

		private event Action<JumperWindowBase> _onCancel;

		public event Action<JumperWindowBase> OnOk
		{
			add { _onOk += value; }
			remove { _onOk -= value; }
		}

		public event Action<JumperWindowBase> OnCancel
		{
			add { _onCancel += value; }
			remove { _onCancel -= value; }
		}

		/// <summary>
		/// Zero-based index of the message link to scroll to; subclasses set it in CreateList.
		/// </summary>
		private Int32 _highlightedItemIndex = 0;
		public Int32 highlightedItemIndex
		{
			get
			{
				return _highlightedItemIndex;
			}
			protected set
			{
				_highlightedItemIndex = value;
			}
		}

		protected virtual void Start()
		{
			VerifyDependencies();
			CreateList();  // the title and message must be created before window
			CreateWindow();
			CreateButtons();

			// The scroll is deferred by this coroutine; OnDestroy stops it if the object goes away
			// first.
			StartCoroutine(_TEST_Camera());
		}

		protected virtual void OnDestroy()
		{
			_onOk = null;
			_onCancel = null;

			StopAllCoroutines();
		}

		/// <summary>
		/// Notifies cancel listeners, then dismisses; Escape and outside clicks arrive here with a
		/// null target.
		/// </summary>
		private void OnClickCancel(ButtonBase target)
		{
			if (_onCancel != null)
			{
				_onCancel(this);
			}

			_windowComponent.Dismiss();
		}

		/// <summary>
		/// Listeners run before Dismiss, so a subclass that stores the chosen link before calling
		/// base.OnLinkClick exposes it to them.
		/// </summary>
		private void OnClickOk(ButtonBase target)
		{
			if (_onOk != null)
			{
				_onOk(this);
			}

			_windowComponent.Dismiss();
		}

		protected void OnEnterKeyPressed(Window target)
		{
			OnClickCancel(null);
		}

		protected void OnEscapeKeyPressed(Window target)
		{
			OnClickCancel(null);
		}

		protected void CreateWindow()
		{
			// TITLE
			_windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
			_windowComponent.AddToTitleArea(MakeTitle());

			// MESSAGE
			_windowComponent.AddToContentArea(MakeMessage());

			_windowComponent.showMode = Window.ShowMode.FadeAndZoomIn;

			_windowComponent.fitToContent = true;
			// Relies on MakeMessage, called above, having assigned _scrollPanelComponent.
			_windowComponent.contentObjectSizeToFollow = _scrollPanelComponent;

			_windowComponent.clickOutsideWindowEqualsEscapeKeyPressed = true;
			_windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;
			_windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;

			_windowComponent.clampMode = Window.ClampMode.Screen;
			_windowComponent.clampPadding = 10.0f;
	
			_windowComponent.mergeButtonAreas = true;

			// Converts the virtual mouse position into the parent's local space, so the window
			// needs a parent transform and opens at the pointer; screen clamping with 10 units of
			// padding then keeps it visible.
			Vector2 mousePosition = (Vector2)gameObject.transform.parent.InverseTransformPoint(KeyboardNavigation.virtualMousePosition);
			_windowComponent.windowX = mousePosition.x;
			_windowComponent.windowY = mousePosition.y;
		}

		private GameObject MakeTitle()
		{
			GameObject titleObject = new GameObject();
			
			TextFieldBase textField = titleObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("title/text_field_base"));
			textField.text = _title;
			// The accessible object reuses the title's theme node and text, so the text must be
			// set first.
			titleObject.AddAccessible(IAccessible.ObjectType.WindowTitle, localThemeXml.SelectSingleNode("title/text_field_base"), null, textField.text);
			
			titleObject.AddComponent<TextFieldBaseMarquee>();
			
			return titleObject;
		}

		private GameObject MakeMessage()
		{
			GameObject container = new GameObject("Container");
			container.AddComponent<RectTransform>();
			container.AddComponent<LayoutElement>();
			container.AddComponent<NullLayoutGroup>();
			
			GameObject scrollPanel = new GameObject("Scroll Panel");
			// Anchors from 0 to 1 with a zero sizeDelta make the scroll panel fill the area the
			// window gives it.
			RectTransform rt = scrollPanel.AddComponent<RectTransform>();
			rt.anchorMin = new Vector2(0.0f, 0.0f);
			rt.anchorMax = new Vector2(1.0f, 1.0f);
			rt.sizeDelta = new Vector2(0.0f, 0.0f);
			_scrollPanelComponent = scrollPanel.AddComponent<ScrollPanel>().Initialize(container);
			_scrollPanelComponent.valign = ScrollPanelVerticalAlign.auto;
			
			GameObject textFieldBase = new GameObject();
			
			_textFieldBaseComponent = textFieldBase.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("message/text_field_base"));
			_textFieldBaseComponent.text = _message;
			// Message link clicks go to OnLinkClick, which subclasses override to record the
			// chosen link id.
			_textFieldBaseComponent.OnLinkClick += OnLinkClick;
			
			_textFieldBaseComponent.gameObject.AddComponent<FingerCursorForLink>();
			
			textFieldBase.transform.SetParent(container.transform, false);
			
			return scrollPanel;
		}

		protected virtual void OnLinkClick(TextFieldBase target, string linkId, string linkText)
		{
			OnClickOk(null);
		}

		/// <summary>
		/// Creates a child of this window, builds a themed button on it from xml, subscribes
		/// onClickCallback to its clicks, and returns the child.
		/// </summary>
		protected GameObject MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback)
		{
			GameObject g = new GameObject();
			Transform t = gameObject.transform;
			g.transform.SetParent(t, worldPositionStays:false);
			
			ButtonBase b = g.MakeButton(xml, OnButtonInitialized);
			b.OnClick += onClickCallback;

			return g;
		}

		private void OnButtonInitialized(ButtonBase target)
		{
			// don't mess with position or size in buttons; leave the theme alone for the most part
		}

		private void ScrollTo(Int32 index)
		{
			// Out-of-range indexes, and any index when the message has no links, do nothing.
			if (_textFieldBaseComponent.linkCount > 0 && index >= 0 && index < _textFieldBaseComponent.linkCount)
			{
				Int32 _unused_ = 0;
				var rects = _textFieldBaseComponent.GetFocusRects(index, out _unused_);
				// Only the link's first focus rect is used, and it is brought to the centre of the
				// panel.
				_scrollPanelComponent.ScrollTo(rects[0], bringToCenter:true);
			}
		}

		private IEnumerator _TEST_Camera()
		{
			for (Int32 i = 0; i < 10; ++i)
			{
				yield return null;
			}

			ScrollTo(highlightedItemIndex);
		}
	}
}
