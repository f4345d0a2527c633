/*
 * Builds a full-screen login form at runtime and reports a successful entry through
 * OnLoginSubmitted. Start first restores the user name from PlayerPrefs and any credentials kept
 * in static fields from an earlier submission. When both a name and a password are known, it
 * submits at once and never builds the form. Otherwise AddObjects creates the logo, the two input
 * fields, the remember-me checkbox, a hidden error line and two buttons. After that, edits update
 * the stored values, and either the Enter key or the login button runs the same validation in
 * SubmitLogin. Both theme nodes must be assigned before Start runs.
 */
using System;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Buttons;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Mobile
{
    public class MobilePlatformLoginScreen : MonoBehaviour, IThemed
    {
        private const float INPUT_FIELD_WIDTH = 520f;
        private const float INPUT_FIELD_HEIGHT = 50f;
        private const float INPUT_FIELD_ICON_SIZE = 32f;
        private const int INPUT_FIELD_PADDING = 20;
        private const float INPUT_FIELD_SPACING = 20f;
        /// <summary>
        /// Matches the input row's full width: 520 field + 32 icon + 2×20 padding + 20 spacing =
        /// 612. The remember-me container uses it so its width lines up with the input rows.
        /// </summary>
        private const float INPUT_FIELD_TOTAL_WIDTH = INPUT_FIELD_WIDTH + INPUT_FIELD_ICON_SIZE + INPUT_FIELD_PADDING * 2 + INPUT_FIELD_SPACING;
        /// <summary>
        /// Static, so the values outlive this screen and are shared by every instance; a newly
        /// created screen reads them in Start and submits automatically until ClearSavedLogin
        /// empties them.
        /// </summary>
        private static string _savedUserName = "";
        private static string _savedPassword = "";
        private XmlNode _fullThemeXml;
        private XmlNode _localThemeXml;
        private CanvasGroup _canvasGroupComponent;
        private TextFieldBase _errorMessageTextFieldBaseComponent;
        /// <summary>
        /// Gates Enter-key submission and mirrors the CanvasGroup state set through the
        /// interactable property.
        /// </summary>
        private bool _interactable = true;
        private string _userName = "";
        private string _password = "";
        private bool _rememberUser;

        /// <summary>
        /// Raised only from SubmitLogin, and only once both fields are non-empty.
        /// </summary>
        private event Action<MobilePlatformLoginScreen> _onLoginSubmitted;
        public event Action<MobilePlatformLoginScreen> OnLoginSubmitted
        {
            add => _onLoginSubmitted += value;
            remove => _onLoginSubmitted -= value;
        }

        public XmlNode fullThemeXml
        {
            protected get =>
                _fullThemeXml;

            set =>
                _fullThemeXml = value;
        }

        public XmlNode localThemeXml
        {
            protected get =>
                _localThemeXml;

            set =>
                _localThemeXml = value;
        }

        /// <summary>
        /// Virtual so subclasses can add checks; it is the first thing Start calls, because
        /// AddObjects reads localThemeXml for every string.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
        }

        /// <summary>
        /// Runs before Start, so the CanvasGroup and key handler exist even when Start submits
        /// without building any UI.
        /// </summary>
        private void Awake()
        {
            // Anchors 0..1 with a zero sizeDelta stretch the screen to fill its parent exactly.
            RectTransform myRectTransformComponent = gameObject.AddComponent<RectTransform>();

            myRectTransformComponent.anchorMin = new Vector2(0, 0);
            myRectTransformComponent.anchorMax = new Vector2(1, 1);
            myRectTransformComponent.pivot = new Vector2(.5f, .5f);
            myRectTransformComponent.sizeDelta = new Vector2(0, 0);

            VerticalLayoutGroup myVerticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();

            myVerticalLayoutGroupComponent.padding = new RectOffset(100, 100, 100, 100);
            myVerticalLayoutGroupComponent.spacing = INPUT_FIELD_SPACING;

            // ignoreLayout keeps any layout group on the parent from resizing or moving the
            // full-screen overlay.
            gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

            gameObject.AddComponent<RawImage>().color = new Color(1.0f, 1.0f, 1.0f);

            // Key presses reach OnKeyableKeyDown, which submits on Enter only while the screen is
            // interactable.
            Keyable myKeyableComponent = gameObject.AddComponent<Keyable>();

            myKeyableComponent.priority = InputEventPriority.NORMAL;
            myKeyableComponent.OnKeyDown += OnKeyableKeyDown;

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
        }

        private void Start()
        {
            VerifyDependencies();

            // PlayerPrefs returns an empty string for a missing key, so remember-me starts
            // unchecked when no name was stored.
            _userName = PlayerPrefs.GetString("userName");
            _rememberUser = _userName != "";

            // Names saved earlier in this run take precedence over the PlayerPrefs value.
            if (_savedUserName != "")
            {
                _userName = _savedUserName;
            }

            if (_savedPassword != "")
            {
                _password = _savedPassword;
            }

            // Example: a stored name with no saved password fails this test, so the form is built
            // with the name prefilled.
            if (_userName != "" && _password != "")
            {
                SubmitLogin();
            }
            else
            {
                AddObjects();
            }
        }

        private void AddObjects()
        {
            GameObject logoContainer = new GameObject("Logo Container");

            logoContainer.transform.SetParent(gameObject.transform, false);

            RectTransform logoContainerRectTransformComponent = logoContainer.AddComponent<RectTransform>();

            GameObject logoGameObject = new GameObject("Logo");

            logoGameObject.transform.SetParent(logoContainer.transform, false);

            RawImage logoRawImageComponent = logoGameObject.AddComponent<RawImage>();
            string resourcePath = "Mobile/Textures/E-Learning Logo-transparentbkgd";

            logoRawImageComponent.texture = Resources.Load<Texture2D>(resourcePath);
            // The logo texture must exist under Resources, since both this line and the aspect
            // calculation dereference it.
            logoRawImageComponent.texture.name = "LOADED_TEXTURE2D_RESOURCE";

            AspectRatioFitter logoAspectRatioFitterComponent = logoGameObject.AddComponent<AspectRatioFitter>();

            logoAspectRatioFitterComponent.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            // Width divided by height, e.g. a 400×100 texture gives 4, so the logo's height is its
            // width divided by 4.
            logoAspectRatioFitterComponent.aspectRatio = (float)logoRawImageComponent.texture.width / logoRawImageComponent.texture.height;

            GameObject loginContainer = new GameObject("Login Container");

            loginContainer.transform.SetParent(gameObject.transform, false);

            RectTransform myRectTransformComponent = loginContainer.AddComponent<RectTransform>();

            myRectTransformComponent.anchorMin = new Vector2(0, 0);
            myRectTransformComponent.anchorMax = new Vector2(1, 1);
            myRectTransformComponent.pivot = new Vector2(.5f, .5f);
            myRectTransformComponent.sizeDelta = new Vector2(0, 0);

            VerticalLayoutGroup loginContainerVerticalLayoutGroup = loginContainer.AddComponent<VerticalLayoutGroup>();

            loginContainerVerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            loginContainerVerticalLayoutGroup.childForceExpandWidth = false;
            loginContainerVerticalLayoutGroup.childForceExpandHeight = false;
            // RectOffset order is left, right, top, bottom, so only the right and bottom edges get
            // the 20-unit padding.
            loginContainerVerticalLayoutGroup.padding = new RectOffset(0, INPUT_FIELD_PADDING, 0, INPUT_FIELD_PADDING);
            loginContainerVerticalLayoutGroup.spacing = INPUT_FIELD_SPACING;

            loginContainer.AddComponent<RawImage>();

            // Theme strings fall back to the English defaults when the theme node has no entry.
            GameObject userNameInputField = MakeInputField(_userName, localThemeXml.GetString("strings/enter_user_name/display_text", "Enter user name..."), "Mobile/Textures/username_icon", false, OnUsernameChanged);

            userNameInputField.transform.SetParent(loginContainer.transform, false);

            // MakeInputField returns the row container, so the InputBox is looked up on its child.
            InputBox userNameInputBox = userNameInputField.GetComponentInChildren<InputBox>();

            GameObject passwordInputField = MakeInputField(_password, localThemeXml.GetString("strings/enter_password/display_text", "Enter password..."), "Mobile/Textures/password_icon", true, OnPasswordChanged);

            passwordInputField.transform.SetParent(loginContainer.transform, false);

            InputBox passwordInputBox = passwordInputField.GetComponentInChildren<InputBox>();

            GameObject rememberMeContainer = new GameObject("Remember Me Container");

            rememberMeContainer.transform.SetParent(loginContainer.transform, false);

            LayoutElement rememberMeContainerLayoutElementComponent = rememberMeContainer.AddComponent<LayoutElement>();

            rememberMeContainerLayoutElementComponent.preferredWidth = INPUT_FIELD_TOTAL_WIDTH;

            VerticalLayoutGroup rememberMeContainerVerticalLayoutGroupComponent = rememberMeContainer.AddComponent<VerticalLayoutGroup>();

            rememberMeContainerVerticalLayoutGroupComponent.childForceExpandWidth = false;
            rememberMeContainerVerticalLayoutGroupComponent.childForceExpandHeight = false;

            GameObject rememberMeCheckboxGameObject = new GameObject("Remember Me Checkbox");

            rememberMeCheckboxGameObject.transform.SetParent(rememberMeContainer.transform, false);

            CheckBox checkBoxComponent = rememberMeCheckboxGameObject.AddComponent<CheckBox>();

            checkBoxComponent.caption = localThemeXml.GetString("strings/remember_me/display_text", "Remember Me");
            // Set before the handler is attached, so this initial value does not write to
            // PlayerPrefs.
            checkBoxComponent.selected = _rememberUser;
            checkBoxComponent.OnChanged += OnRememberMeCheckBoxChanged;

            GameObject errorMessageGameObject = new GameObject();

            errorMessageGameObject.transform.SetParent(loginContainer.transform, false);

            _errorMessageTextFieldBaseComponent = errorMessageGameObject.AddComponent<TextFieldBase>();
            _errorMessageTextFieldBaseComponent.color = StringExtensions.ToColor("0xDD0000");
            _errorMessageTextFieldBaseComponent.text = localThemeXml.GetString("strings/enter_login_information/display_text", "Please enter your login information.");
            // Kept invisible until a submission with an empty field sets its alpha to 1; the text
            // never changes.
            _errorMessageTextFieldBaseComponent.alpha = 0;

            GameObject loginButtonGameObject = new GameObject();

            loginButtonGameObject.transform.SetParent(loginContainer.transform, false);

            ButtonBase loginButton = loginButtonGameObject.MakeButton(localThemeXml.SelectSingleNode("buttons/login"), null);

            loginButton.OnClick += OnLoginClick;

            GameObject learnMoreButtonGameObject = new GameObject();

            learnMoreButtonGameObject.transform.SetParent(loginContainer.transform, false);

            ButtonBase learnMoreButton = learnMoreButtonGameObject.MakeButton(localThemeXml.SelectSingleNode("buttons/learn_more"), null);

            learnMoreButton.OnClick += OnLearnMoreClick;

            // Focus rule: both fields filled selects nothing, both empty or only a password
            // focuses the name field, and only a name focuses the password field.
            if (userNameInputBox.text != "" && passwordInputBox.text != "")
            {
            }
            else
            {
                if (userNameInputBox.text == "" && passwordInputBox.text == "")
                {
                    userNameInputBox.Select();
                }
                else if (userNameInputBox.text != "")
                {
                    passwordInputBox.Select();
                }
                else
                {
                    userNameInputBox.Select();
                }
            }
        }

        /// <summary>
        /// Builds one padded, rounded row with the icon and an InputBox of fixed size, then returns
        /// the row. The Password content type masks the typed characters. onValueChanged may be
        /// null.
        /// </summary>
        private GameObject MakeInputField(string initialText, string prompt, string resourcePath, bool isPassword, Action<InputBox> onValueChanged)
        {
            GameObject result = new GameObject("Input Field Container");

            result.AddComponent<RectTransform>();

            HorizontalLayoutGroup horizontalLayoutGroupComponent = result.AddComponent<HorizontalLayoutGroup>();

            horizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleCenter;
            horizontalLayoutGroupComponent.childForceExpandWidth = false;
            horizontalLayoutGroupComponent.childForceExpandHeight = false;
            horizontalLayoutGroupComponent.padding = new RectOffset(INPUT_FIELD_PADDING, INPUT_FIELD_PADDING, INPUT_FIELD_PADDING, INPUT_FIELD_PADDING);
            horizontalLayoutGroupComponent.spacing = INPUT_FIELD_SPACING;

            RawImageRounded rawImageRoundedComponent = result.AddComponent<RawImageRounded>();

            rawImageRoundedComponent.color = StringExtensions.ToColor("0xEEEEEE");
            rawImageRoundedComponent.radius = INPUT_FIELD_SPACING;
            rawImageRoundedComponent.strokeColor = StringExtensions.ToColor("0xA5A5A5");
            rawImageRoundedComponent.strokeWeight = 4;

            GameObject icon = new GameObject("Icon");

            icon.transform.SetParent(result.transform, false);

            icon.AddComponent<RectTransform>();

            LayoutElement iconLayoutElementComponent = icon.AddComponent<LayoutElement>();

            iconLayoutElementComponent.preferredWidth = INPUT_FIELD_ICON_SIZE;
            iconLayoutElementComponent.preferredHeight = INPUT_FIELD_ICON_SIZE;

            RawImage iconRawImageComponent = icon.AddComponent<RawImage>();

            iconRawImageComponent.texture = Resources.Load<Texture2D>(resourcePath);
            iconRawImageComponent.texture.name = "LOADED_TEXTURE2D_RESOURCE";

            GameObject contentsGameObject = new GameObject();

            contentsGameObject.transform.SetParent(result.transform, false);

            InputBox result2 = contentsGameObject.AddComponent<InputBox>();

            result2.x = 0;
            result2.y = 0;
            result2.width = INPUT_FIELD_WIDTH;
            result2.height = INPUT_FIELD_HEIGHT;
            result2.prompt = prompt;
            result2.text = initialText;
            result2.contentType = isPassword ? TMPro.TMP_InputField.ContentType.Password : TMPro.TMP_InputField.ContentType.Standard;
            result2.interactable = true;
            // Selecting everything on focus lets a prefilled value be replaced by typing straight
            // over it.
            result2.onFocusSelectAll = true;

            if (onValueChanged != null)
            {
                result2.OnValueChanged += onValueChanged;
            }

            return result;
        }

        /// <summary>
        /// Stores the name immediately on each toggle, even an empty one. Unchecking removes the
        /// key, so the next Start finds no remembered user.
        /// </summary>
        private void OnRememberMeCheckBoxChanged(CheckBox target)
        {
            _rememberUser = target.selected;

            if (_rememberUser)
            {
                PlayerPrefs.SetString("userName", _userName);
            }
            else
            {
                PlayerPrefs.DeleteKey("userName");
            }
        }

        /// <summary>
        /// Key presses are ignored entirely while the screen is not interactable.
        /// </summary>
        private void OnKeyableKeyDown(Keyable target)
        {
            if (_interactable)
            {
                if (target.currentEvent.keyCode.IsEnterKey())
                {
                    SubmitLogin();
                }
            }
        }

        /// <summary>
        /// Only hides the error once both fields hold text; clearing a field does not show it
        /// again, only SubmitLogin does.
        /// </summary>
        private void OnUsernameChanged(InputBox target)
        {
            _userName = target.text;

            if (_userName != "" && _password != "")
            {
                HideEnterLoginInformationMessage();
            }
        }

        private void OnPasswordChanged(InputBox target)
        {
            _password = target.text;

            if (_userName != "" && _password != "")
            {
                HideEnterLoginInformationMessage();
            }
        }

        private void OnLoginClick(ButtonBase target)
        {
            SubmitLogin();
        }

        /// <summary>
        /// Example: name "a" with an empty password shows the error and raises nothing; with both
        /// filled, the values are saved and subscribers are notified.
        /// </summary>
        private void SubmitLogin()
        {
            if (_userName == "" || _password == "")
            {
                ShowEnterLoginInformationMessage();
            }
            else
            {
                // When remember-me is off, PlayerPrefs is left untouched here; removal happens
                // only in the checkbox handler.
                if (_rememberUser)
                {
                    PlayerPrefs.SetString("userName", _userName);
                }

                // Kept in static fields so a screen created later in this run submits these values
                // at once.
                _savedUserName = _userName;
                _savedPassword = _password;

                // The null check covers the case of no subscribers, where invoking the event would
                // throw.
                if (_onLoginSubmitted != null)
                {
                    _onLoginSubmitted(this);
                }
            }
        }

        private void ShowEnterLoginInformationMessage()
        {
            _errorMessageTextFieldBaseComponent.alpha = 1;
        }

        private void HideEnterLoginInformationMessage()
        {
            _errorMessageTextFieldBaseComponent.alpha = 0;
        }

        private void OnLearnMoreClick(ButtonBase target)
        {
            // Opens a fixed support address in an external window; login state is unaffected.
            ExternalWindowUtilities.Show("https://vendor.example/support/");
        }

        /// <summary>
        /// After clearing, the next Start shows the form, prefilled only with the PlayerPrefs name
        /// if one was remembered.
        /// </summary>
        public static void ClearSavedLogin()
        {
            _savedUserName = "";
            _savedPassword = "";
        }

        public string userName =>
            _userName;

        public string password =>
            _password;

        public bool rememberUser =>
            _rememberUser;

        /// <summary>
        /// There is no getter; the value is applied to the CanvasGroup at once.
        /// </summary>
        public bool interactable
        {
            set
            {
                _interactable = value;

                SetInteractable();
            }
        }

        /// <summary>
        /// The CanvasGroup covers every child, so turning both flags off blocks clicks and focus on
        /// the whole form and lets raycasts pass through to whatever lies behind it.
        /// </summary>
        private void SetInteractable()
        {
            if (_interactable)
            {
                _canvasGroupComponent.blocksRaycasts = true;
                _canvasGroupComponent.interactable = true;
            }
            else
            {
                _canvasGroupComponent.blocksRaycasts = false;
                _canvasGroupComponent.interactable = false;
            }
        }
    }
}
