/*
 * Builds a themed dialog on this GameObject with a title, a message and OK/Cancel buttons, then
 * reports the user's choice through OnOk and OnCancel. Callers must set both theme XML nodes, the
 * title and the message before Unity calls Start. Start checks them, builds a Window from the
 * local theme's "window" node and maps Enter to OK and Escape to Cancel. Which buttons appear
 * depends on which events already have subscribers when Start runs.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.Windows
{
	public class OkCancelWindow : UnityEngine.MonoBehaviour, IThemed
	{
		/// <summary>
		/// Checked as non-null but never read by this class; subclasses can reach it through the
		/// protected getter.
		/// </summary>
		private System.Xml.XmlNode _fullThemeXml;

		private System.Xml.XmlNode _localThemeXml;

		protected string _title;

		protected string _message;

		protected Window _windowComponent;

		/// <summary>
		/// Private backing events behind the public accessors, so this class can test them for null
		/// and invoke them.
		/// </summary>
		private event System.Action<OkCancelWindow> _onOk;

		private event System.Action<OkCancelWindow> _onCancel;

		public event System.Action<OkCancelWindow> OnOk
		{
			add { _onOk += value; }
			remove { _onOk -= value; }
		}

		public event System.Action<OkCancelWindow> OnCancel
		{
			add { _onCancel += value; }
			remove { _onCancel -= value; }
		}

		public System.Xml.XmlNode fullThemeXml
		{
			protected get { return _fullThemeXml; }
			set { _fullThemeXml = value; }
		}

		public System.Xml.XmlNode localThemeXml
		{
			protected get { return _localThemeXml; }
			set { _localThemeXml = value; }
		}

		public string title	{ set { _title = value;	} }

		public string message { set { _message = value;	} }

		/// <summary>
		/// Runs first in Start; overrides can add checks for extra dependencies before any UI is
		/// built.
		/// </summary>
		protected virtual void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_title != null, "_title is not null");
			Contract.Requires(_message != null, "_message is not null");
		}
		
		protected virtual void Start() 
		{
			VerifyDependencies();

			_windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
			_windowComponent.AddToTitleArea(MakeTitle());
			_windowComponent.AddToContentArea(MakeMessage());

			_windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
			_windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

			// Subscriptions made after Start add no buttons, so attach handlers before the first
			// frame.
			if(hasCancelEventSubscriber)   _windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/cancel"), OnClickCancel));

			// With no subscribers at all, only OK is shown so the dialog can still be closed. With
			// only Cancel subscribed, only Cancel is shown. With both subscribed, Cancel is added
			// first, then OK.
			if(hasOkEventSubscriber || (!hasCancelEventSubscriber && !hasOkEventSubscriber))   _windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/ok"), OnClickOk));
		}

		/// <summary>
		/// Clearing the events drops this object's references to its subscribers.
		/// </summary>
		void OnDestroy()
		{
			_onOk = null;
			_onCancel = null;

			StopAllCoroutines();
		}

		private GameObject MakeTitle()
		{
			var title = new GameObject();

			var titleTextField = title.AddComponent<Platform.TextField.TextFieldBase>(localThemeXml.SelectSingleNode("title/text_field_base"));
			titleTextField.text = _title;

			title.AddAccessible(Platform.UserInterface.Accessibility.IAccessible.ObjectType.WindowTitle, localThemeXml.SelectSingleNode("title/text_field_base"), null, titleTextField.text, null);

			return title;
		}

		private GameObject MakeMessage()
		{
			var message = new GameObject();

			var messageTextField = message.AddComponent<Platform.TextField.TextFieldBase>(localThemeXml.SelectSingleNode("message/text_field_base"));
			messageTextField.text = _message;

			message.AddAccessible(Platform.UserInterface.Accessibility.IAccessible.ObjectType.StaticText, localThemeXml.SelectSingleNode("message/text_field_base"), null, messageTextField.text, null);

			return message;
		}

		private GameObject MakeButton(XmlNode xml, System.Action<Buttons.ButtonBase> onClickCallback)
		{
			var buttonGameObject = new GameObject();
			// Passing false keeps the button's local transform rather than its world position.
			buttonGameObject.transform.SetParent(gameObject.transform, false);
			var buttonComponent = buttonGameObject.MakeButton(xml, OnButtonInitialized);
			buttonComponent.OnClick += onClickCallback;

			return buttonGameObject;
		}

		private void OnButtonInitialized(Buttons.ButtonBase target)
		{
		}

		private void OnClickCancel(Buttons.ButtonBase target)
		{
			DispatchOnCancelEvent();
		}

		private void OnClickOk(Buttons.ButtonBase target)
		{
			DispatchOnOkEvent();
		}

		protected void OnEnterKeyPressed(Window target)
		{
			DispatchOnOkEvent();
		}

		protected void OnEscapeKeyPressed(Window target)
		{
			DispatchOnCancelEvent();
		}

		protected bool hasOkEventSubscriber
		{
			get { return _onOk != null; }
		}

		protected bool hasCancelEventSubscriber
		{
			get { return _onCancel != null; }
		}

		/// <summary>
		/// Subscribers run before Dismiss, so they see the window still present. The window is
		/// dismissed even when no subscriber exists.
		/// </summary>
		protected void DispatchOnCancelEvent()
		{
			if(_onCancel != null)
				_onCancel(this);

			_windowComponent.Dismiss();
		}

		protected void DispatchOnOkEvent()
		{
			if(_onOk != null)
				_onOk(this);

			_windowComponent.Dismiss();
		}

		/// <summary>
		/// Follows the same path as a click or key press, including dismissal.
		/// </summary>
		public void DoSimulatedOnOk()
		{
			DispatchOnOkEvent();
		}

		public void DoSimulatedOnCancel()
		{
			DispatchOnCancelEvent();
		}
	}
}
