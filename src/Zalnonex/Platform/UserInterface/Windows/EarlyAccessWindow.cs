/*
 * Shows a centered notice window with a caution icon, a title and message from the local theme,
 * and a single OK button. Both themes must be set before Start runs, because Start builds the
 * Window component and its contents from them. The OK button, Enter and Escape all raise OnOk and
 * then dismiss the window. OnDestroy drops every OnOk subscriber.
 */
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Buttons;
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.Windows
{
	public class EarlyAccessWindow : MonoBehaviour, Theming.IThemed
	{
		private XmlNode _fullThemeXml;
		/// <summary>
		/// Supplies the "window", "buttons/ok", "title" and "message" nodes read in Start and
		/// MakeMessage.
		/// </summary>
		private XmlNode _localThemeXml;
		/// <summary>
		/// Created in Start, which is also the only place the button and key handlers that dismiss
		/// it are wired up.
		/// </summary>
		private Window _windowComponent;

		/// <summary>
		/// The field: target puts NonSerialized on the delegate field behind the event, so
		/// subscribers are not serialized with the component.
		/// </summary>
		[field:NonSerialized] private event Action<EarlyAccessWindow> _onOk;
		/// <summary>Invoked when the user presses the only button on this window, "OK."</summary>
		public event Action<EarlyAccessWindow> OnOk
		{
			add
			{
				_onOk += value;
			}
			remove
			{
				_onOk -= value;
			}
		}

		/// <summary>Gets or sets the full theme for this window, which contains the entire theme
		/// that will be applied to the platform.</summary>
		public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }

		/// <summary>Gets or sets the local theme for this window, as a subset of the full XML theme
		/// that will be used to initialize the platform. Therefore, the local theme has only a small subset
		/// of the information that the full theme does.</summary>
		public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }

		/// <summary>
		/// Checks only the two themes, which is all Start and the Make methods read.
		/// </summary>
		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
		}

		private void Awake()
		{
		}

		private void Start()
		{
			VerifyDependencies();

			_windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
			// Icon is added before the message, so it comes first in the content area.
			_windowComponent.AddToContentArea(MakeIcon());
			_windowComponent.AddToContentArea(MakeMessage());
			_windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/ok"), OnClickContinue));
			// Enter and Escape both end in OnClickContinue, so either key acts like OK.
			_windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
			_windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;
			_windowComponent.SetPositionToScreenCenter();
		}

		private void OnDestroy()
		{
			// Drops subscribers so that they are not kept alive by a destroyed window.
			_onOk = null;
			StopAllCoroutines();
		}

		private GameObject MakeIcon()
		{
			GameObject iconObject = new GameObject("Icon");

			var rectTransform = iconObject.AddComponent<RectTransform>();
			// Gives the icon a fixed 400 by 400 size; the colors below are parsed from theme-style
			// strings by the ToColor extension.
			rectTransform.sizeDelta = new Vector2(400, 400);

			RawImageCautionIcon icon = iconObject.AddComponent<RawImageCautionIcon>();
			icon.radius = 30;
			icon.placardFillColor = "0xD9D9D9".ToColor();
			icon.iconFillColor = "0xE6E6E6".ToColor();

			return iconObject;
		}

		private GameObject MakeMessage()
		{
			GameObject messageObject = new GameObject("Message");

			var rectTransform = messageObject.AddComponent<RectTransform>();
			// Zero-to-one anchors with a zero sizeDelta make the message stretch to fill its
			// parent.
			rectTransform.anchorMin = new Vector2(0, 0);
			rectTransform.anchorMax = new Vector2(1, 1);
			rectTransform.sizeDelta = new Vector2(0, 0);

			VerticalLayoutGroup layout = messageObject.AddComponent<VerticalLayoutGroup>();
			layout.childAlignment = TextAnchor.MiddleCenter;
			// Title and message keep their preferred heights instead of stretching, and sit 40
			// units apart, centered.
			layout.childForceExpandHeight = false;
			layout.spacing = 40;

			GameObject titleObject = new GameObject();
			// The title is parented first, so it sits above the message in the vertical layout.
			titleObject.AddComponent<TextField.TextFieldBase>(localThemeXml.SelectSingleNode("title/text_field_base"));
			titleObject.transform.SetParent(messageObject.transform, false);
			GameObject messageMessageObject = new GameObject();
			messageMessageObject.AddComponent<TextField.TextFieldBase>(localThemeXml.SelectSingleNode("message/text_field_base"));
			messageMessageObject.transform.SetParent(messageObject.transform, false);

			return messageObject;
		}

		private GameObject MakeButton(XmlNode xml, Action<ButtonBase> onClickCallback)
		{
			GameObject buttonObject = new GameObject();
			// The button starts under this window's object and is then handed to
			// AddToRightButtonArea by Start.
			buttonObject.transform.SetParent(this.gameObject.transform, false);
			var button = buttonObject.MakeButton(xml, OnButtonInitialized);
			button.OnClick += onClickCallback;
			return buttonObject;
		}

		private void OnButtonInitialized(ButtonBase target)
		{
			// Unsubscribes at once, so this handler runs a single time per button.
			target.OnInitialized -= OnButtonInitialized;
		}

		private void OnClickContinue(ButtonBase target)
		{
			// Subscribers are told before Dismiss is called.
			if (_onOk != null)
			{
				_onOk(this);
			}
			_windowComponent.Dismiss();
		}

		private void OnEnterKeyPressed(Window target)
		{	
			// Passes null because no button is involved, and OnClickContinue never reads its
			// argument.
			OnClickContinue(null);
		}

		private void OnEscapeKeyPressed(Window target)
		{
			OnClickContinue(null);
		}
	}
}
