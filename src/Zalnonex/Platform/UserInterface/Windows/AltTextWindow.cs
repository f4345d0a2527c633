/*
 * Shows the label, value and hint text read from an item's XML in a themed message field, with a
 * window title and a single Close button. Start builds the window, hooks Enter and Escape, adds
 * the button and composes the text. The Close button, Enter and Escape all reach Dismiss, which
 * notifies OnDismissed listeners and then dismisses the window. The theme nodes and the item XML
 * must be assigned before Start.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
  /// <summary>
  /// Generate a window that displays the alternative text of an item.
  /// </summary>
  public class AltTextWindow : MonoBehaviour, IThemed {

    private XmlNode _fullThemeXml;
    public XmlNode fullThemeXml {
      protected get { return _fullThemeXml; }
      set { _fullThemeXml = value; }
    }

    private XmlNode _localThemeXml;
    public XmlNode localThemeXml {
      protected get { return _localThemeXml; }
      set { _localThemeXml = value; }
    }

    /// <summary>
    /// Set-only item node that supplies the three accessibility texts; VerifyDependencies requires
    /// it before Start builds anything.
    /// </summary>
    private XmlNode _xml;
    public XmlNode xml {
      set { _xml = value; }
    }

    private event System.Action<AltTextWindow> _onDismissed;
    public event System.Action<AltTextWindow> OnDismissed {
      add { _onDismissed += value; }
      remove { _onDismissed-= value; }
    }

    private Window _windowComponent;
    /// <summary>
    /// MakeButton increments this and each button's initialized callback decrements it, so it holds
    /// the number of buttons not yet initialized.
    /// </summary>
    private int _numberOfButtonsToLoad;
    private GameObject _closeButton;

    private void VerifyDependencies() {
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
      Contract.Requires(_xml != null, "_xml is not null");
    }

    private void Awake() {
    }

    // Start is called before the first frame update
    void Start() {
      VerifyDependencies();
      _windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
      _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
      _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;
      _windowComponent.AddToTitleArea(MakeTitle(localThemeXml.SelectSingleNode("title")));

      // Reset before the only MakeButton call, so that the count starts from zero.
      _numberOfButtonsToLoad = 0;
      _closeButton = MakeButton(localThemeXml.SelectSingleNode("buttons/close"), OnClickClose);
      _windowComponent.AddToRightButtonArea(_closeButton);
      var textObject = new GameObject();
      var textField = textObject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("message/text_field_base"));
      // Joins the label, value and hint text onto the field's existing text in that order, with a
      // newline as the separator.
      textField.text = textField.text.AppendToItemList(_xml.GetAccessibilityLabelText(), "\n");
      textField.text = textField.text.AppendToItemList(_xml.GetAccessibilityValueText(), "\n");
      textField.text = textField.text.AppendToItemList(_xml.GetAccessibilityHintText(), "\n");
      // The accessible object is given the combined text, so it has to come after all three
      // appends.
      textObject.AddAccessible(Accessibility.IAccessible.ObjectType.StaticText, null, textField.text);
      var textLayoutElement = textObject.AddComponent<LayoutElement>();
      // Preferred width is taken from the text field's current rect width; layout priority 2 lets
      // this element's sizes take precedence over any lower-priority layout sources on the object.
      textLayoutElement.preferredWidth = textField.rectTransform.rect.width;
      textLayoutElement.layoutPriority = 2;
      _windowComponent.AddToContentArea(textObject);
    }

    private GameObject MakeTitle(XmlNode theme) {
      var result = new GameObject();
      var textField = result.AddComponent<TextFieldBase>(theme.SelectSingleNode("text_field_base"));
      result.AddAccessible(Accessibility.IAccessible.ObjectType.WindowTitle, theme.SelectSingleNode("text_field_base"), null, textField.text);
      return result;
    }

    private GameObject MakeButton(XmlNode xml, System.Action<Buttons.ButtonBase> onClickCallback) {
      _numberOfButtonsToLoad++;
      GameObject result = new GameObject();
      result.transform.SetParent(gameObject.transform, false);
      result.MakeButton(xml, OnButtonInitialized).OnClick += onClickCallback;
      return result;
    }

    private void OnButtonInitialized(Buttons.ButtonBase target) {
      _numberOfButtonsToLoad--;
    }

    private void OnEnterKeyPressed(Window target) {
      OnClickClose(null);
    }

    private void OnEscapeKeyPressed(Window target) {
      OnClickClose(null);
    }

    private void OnClickClose(Buttons.ButtonBase target) {
      Dismiss();
    }

    /// <summary>
    /// Dismiss the window.
    /// </summary>
    private void Dismiss(bool restoreLoadedMediaToOriginalParent = true) {
      // Listeners are notified before the window is dismissed.
      if(_onDismissed != null) {
        _onDismissed(this);
      }
      _windowComponent.Dismiss();
    }

  }

}
