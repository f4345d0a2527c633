/*
 * Builds a centered feedback window with a title, a message and one close button, and plays a
 * correct- or incorrect-answer sound with a matching background glow. A caller sets the two theme
 * nodes, the title, the message and correct through the write-only properties before Start runs.
 * Start checks all five values, then builds the Window component and its parts from the local
 * theme node. Close clicks, Enter and Escape all go through OnClickCloseWindow, which raises
 * OnDismissed and then dismisses the window. OnDestroy drops subscribers and stops the coroutines
 * and sounds tied to this component.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Accessibility;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.Serialization.Settings;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.Panels;

 
namespace Zalnonex.Platform.UserInterface.Windows {
    public class RemediationWindow : MonoBehaviour, IThemed {
        #region Fields

        private System.Xml.XmlNode _fullThemeXml;
        private System.Xml.XmlNode _localThemeXml;

        private String _title;
        private String _message;
        /// <summary>
        /// Nullable, which lets VerifyDependencies reject a window whose correct flag was never
        /// assigned, as distinct from one set to false.
        /// </summary>
        private Boolean? _correct;

        private Window _windowComponent;

        #endregion Fields


        #region Event Handlers

        private event Action<RemediationWindow> _onDismissed;
        public event Action<RemediationWindow> OnDismissed {
            add { _onDismissed += value; }
            remove { _onDismissed -= value; }
        }
        #endregion Event Handlers


        #region Public Properties

        public System.Xml.XmlNode fullThemeXml { set { _fullThemeXml = value; } }
        public System.Xml.XmlNode localThemeXml { set { _localThemeXml = value; } }
 
        public String title { set { _title = value; } }
        public String message { set { _message = value; } }
        /// <summary>
        /// The getter is private and reads _correct.Value, which throws InvalidOperationException
        /// if the flag was never set. Start runs VerifyDependencies before the first read.
        /// </summary>
        public bool correct { private get { return _correct.Value; } set { _correct = value; } }

        #endregion Public Properties

 
        #region Private Methods

        /// <summary>
        /// Must run before any builder, since Start and the Make methods read every one of these
        /// fields.
        /// </summary>
        private void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_title != null, "_title is not null");
            Contract.Requires(_message != null, "_message is not null");
            Contract.Requires(_correct != null, "_correct is not null");
        }
        #endregion Private Methods


        #region Event Handlers

        private void Awake() {
        }

        private void Start() {
            VerifyDependencies();

            // The Window is configured from the "window" child of the local theme. The title,
            // message and close button then go into its title, content and right button areas.
            _windowComponent = gameObject.AddComponent<Window>(_localThemeXml.SelectSingleNode("window"));
            _windowComponent.AddToTitleArea(MakeTitle());
            _windowComponent.AddToContentArea(MakeMessage());
            _windowComponent.AddToRightButtonArea(MakeButton(_localThemeXml.SelectSingleNode("buttons/close"), OnClickCloseWindow));
            _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
            _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

            _windowComponent.SetPositionToScreenCenter();
            _windowComponent.showBackgroundGlow = true;

            // The flag picks both the sound and the glow color. The color comes from the same
            // correct or incorrect text_field_base node that MakeMessage uses to style the message
            // text.
            if (correct) {
                Sound.PlaySoundEffect(this, Sound.SoundEffectType.CorrectAnswer, _fullThemeXml);
                _windowComponent.backgroundGlowColor = _localThemeXml.GetColor("correct/text_field_base/color");
            }
            else {
                Sound.PlaySoundEffect(this, Sound.SoundEffectType.IncorrectAnswer, _fullThemeXml);
                _windowComponent.backgroundGlowColor = _localThemeXml.GetColor("incorrect/text_field_base/color");
            }
        }

        private void OnDestroy() {
            // Clearing the event drops every subscriber, so the destroyed component keeps no
            // references to them.
            _onDismissed = null;

            StopAllCoroutines();
            gameObject.DestroyTextures();
            // Pairs with the PlaySoundEffect calls in Start, which passed this same component.
            Sound.StopSounds(this);
        }
        #endregion Event Handlers


        #region Object Builders
        private GameObject MakeTitle() {
            var container = new GameObject();

            // The title/text_field_base node is read twice: once to style the field, and once for
            // the accessible entry, which gets the title text as its label.
            var textField = container.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(_localThemeXml.SelectSingleNode("title/text_field_base"));
            textField.text = _title;

            container.AddAccessible(IAccessible.ObjectType.WindowTitle,
                                    _localThemeXml.SelectSingleNode("title/text_field_base"),
                                    textfield: textField.text);

            return container;
        }

        /// <summary>
        /// Returns a root that stretches to fill its parent and carries the layout size hints, with
        /// the themed text field on an unnamed child. With minWidth 200, the minimum height works
        /// out to 200 × 0.5 = 100.
        /// </summary>
        private GameObject MakeMessage() {
            var root = new GameObject("Message");
            var rt = root.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.pivot     = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(0, 0); // fill parent

            var layoutElement = root.AddComponent<LayoutElement>();
            layoutElement.minWidth  = 200f;
            layoutElement.minHeight = layoutElement.minWidth * 0.5f;
            layoutElement.preferredWidth  = 533.3334f;

            root.AddComponent<NullLayoutGroup>();

            var container = new GameObject();
            container.transform.SetParent(root.transform, false);

            Zalnonex.Platform.TextField.TextFieldBase textField;
            // The branches differ only in the theme node, correct/ or incorrect/text_field_base.
            // In both, the accessible entry gets no theme node, only the message text.
            if (correct) {
                textField = container.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(_localThemeXml.SelectSingleNode("correct/text_field_base"));
                textField.text = _message;
                container.AddAccessible(IAccessible.ObjectType.StaticText, (string)null, textField.text, null);
            }
            else {
                textField = container.AddComponent<Zalnonex.Platform.TextField.TextFieldBase>(_localThemeXml.SelectSingleNode("incorrect/text_field_base"));
                textField.text = _message;
                container.AddAccessible(IAccessible.ObjectType.StaticText, (string)null, textField.text, null);
            }

            return root;
        }

        /// <summary>
        /// Parents the button object to this window's own GameObject, keeping local transform
        /// values, and wires its click to the given callback. Start places the returned object in a
        /// button area.
        /// </summary>
        private GameObject MakeButton(System.Xml.XmlNode xml, Action<ButtonBase> onClickCallback) {
            var buttonObject = new GameObject();
            buttonObject.transform.SetParent(gameObject.transform, false);

            var button = buttonObject.MakeButton(xml, OnButtonInitialized);
            button.OnClick += onClickCallback;

            return buttonObject;
        }
        #endregion Object Builders


        #region Component Event Handlers

        private void OnButtonInitialized(ButtonBase target) {
        }
        #endregion Component Event Handlers


        #region Input Event Handlers

        /// <summary>
        /// Subscribers run before Dismiss. Enter and Escape reach here with a null target, which
        /// this method never reads.
        /// </summary>
        private void OnClickCloseWindow(ButtonBase target) {
            _onDismissed?.Invoke(this);
            _windowComponent.Dismiss();
        }

        private void OnEnterKeyPressed(Window target) {
            OnClickCloseWindow(null);
        }

        private void OnEscapeKeyPressed(Window target) {
            OnClickCloseWindow(null);
        }
        #endregion Input Event Handlers
    }
}
