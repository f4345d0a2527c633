/*
 * Builds a centered caution window with an icon, a themed message and two buttons: Return on the
 * left and Continue on the right. Callers set both theme nodes before Start, which checks them and
 * assembles the Window component from the local theme. Every choice raises its event and then
 * dismisses the window, whether it comes from a click, a key or a public DoSimulated method. Enter
 * maps to Continue and Escape to Return.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Accessibility;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Serialization.Settings;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Panels;

 
namespace Zalnonex.Platform.UserInterface.Windows {
    public class TrapWindow : MonoBehaviour, IThemed {
        #region Fields

        private System.Xml.XmlNode _fullThemeXml;
        private System.Xml.XmlNode _localThemeXml;
        private Window _windowComponent;

        #endregion Fields


        #region Event Handlers

        private event Action<TrapWindow> _onContinue;
        public event Action<TrapWindow> OnContinue {
            add { _onContinue += value; }
            remove { _onContinue -= value; }
        }

        private event Action<TrapWindow> _onReturn;
        public event Action<TrapWindow> OnReturn {
            add { _onReturn += value; }
            remove { _onReturn -= value; }
        }

        #endregion Event Handlers


        #region Public Properties
        /// <summary>
        /// The getters are protected, so outside code can only assign the theme nodes.
        /// </summary>
        public System.Xml.XmlNode fullThemeXml { protected get => _fullThemeXml; set => _fullThemeXml = value; }
        public System.Xml.XmlNode localThemeXml { protected get => _localThemeXml; set => _localThemeXml = value; }
        #endregion Public Properties


        #region Private Methods

        private void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }
        #endregion Private Methods


        #region Event Handlers

        private void Awake() {
        }

        private void Start() {
            VerifyDependencies();

            // Icon and message both go into the content area, in that order.
            _windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
            _windowComponent.AddToContentArea(MakeIcon());
            _windowComponent.AddToContentArea(MakeMessage());
            _windowComponent.AddToLeftButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/return"), OnClickReturn));
            _windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/continue"), OnClickContinue));

            _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
            _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

            _windowComponent.SetPositionToScreenCenter();
        }

        private void OnDestroy() {
            // Both events are cleared, so no subscriber stays referenced after destruction.
            _onContinue = null;
            _onReturn = null;

            StopAllCoroutines();
        }
        #endregion Event Handlers


        #region Object Builders

        /// <summary>
        /// Gives a fixed 400 by 400 rect with a rounded placard. Its colors are set here in code
        /// rather than read from the theme.
        /// </summary>
        private GameObject MakeIcon() {
            var go = new GameObject("Icon");

            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(400f, 400f);

            var iconRaster = go.AddComponent<UnityEngine.UI.RawImageCautionIcon>();
            iconRaster.radius = 30f;
            iconRaster.placardFillColor = "0xD9D9D9".ToColor();
            iconRaster.iconFillColor = "0xE6E6E6".ToColor();

            return go;
        }

        /// <summary>
        /// The field is built from message/text_field_base, and no text is assigned here. The
        /// accessible label is therefore whatever text the field holds right after being built from
        /// that node.
        /// </summary>
        private GameObject MakeMessage() {
            var container = new GameObject();

            var textField = container.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(localThemeXml.SelectSingleNode("message/text_field_base"));

            container.AddAccessible(UserInterface.Accessibility.IAccessible.ObjectType.StaticText,
                                    localThemeXml.SelectSingleNode("message/text_field_base"),
                                    textfield: textField.text);

            return container;
        }

        private GameObject MakeButton(System.Xml.XmlNode xml, Action<ButtonBase> onClickCallback) {
            var buttonObject = new GameObject();
            buttonObject.transform.SetParent(gameObject.transform, false);

            var button = buttonObject.MakeButton(xml, OnButtonInitialized);
            button.OnClick += onClickCallback;

            return buttonObject;
        }
        #endregion Object Builders


        #region Component Event Handlers
        /// <summary>
        /// Unsubscribes itself, so for each button it runs at most once, on the first
        /// initialization.
        /// </summary>
        private void OnButtonInitialized(ButtonBase target) {
            target.OnInitialized -= OnButtonInitialized;
        }
        #endregion Component Event Handlers


        #region Input Event Handlers
        /// <summary>
        /// Raises OnContinue before dismissing; OnClickReturn follows the same order for OnReturn.
        /// Neither reads target, so the key handlers and simulated calls pass null.
        /// </summary>
        private void OnClickContinue(ButtonBase target) {
            _onContinue?.Invoke(this);
            _windowComponent.Dismiss();
        }

        private void OnClickReturn(ButtonBase target) {
            _onReturn?.Invoke(this);
            _windowComponent.Dismiss();
        }

        private void OnEnterKeyPressed(Window target) {
            OnClickContinue(null);
        }

        private void OnEscapeKeyPressed(Window target) {
            OnClickReturn(null);
        }

        /// <summary>
        /// Lets outside code take the Continue path without a click. It raises the same event and
        /// dismisses the window just as the button does.
        /// </summary>
        public void DoSimulatedOnContinue() {
            OnClickContinue(null);
        }

        public void DoSimulatedOnReturn() {
            OnClickReturn(null);
        }
        #endregion Input Event Handlers
    }
}
