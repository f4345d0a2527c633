/*
 * Shows a window of five integer sliders for text zoom, paragraph, line, word and character
 * spacing, and applies the chosen values to the shared static settings on TextFieldBase and
 * LayoutPanelText only when OK is confirmed. Start copies the current settings into private
 * fields, builds the window and its sliders, and picks which buttons to show from the OnOk and
 * OnCancel subscribers already attached, so listeners must subscribe before Start runs. Slider
 * callbacks change only the private copies. OnClickOk writes back each value that differs, records
 * that something changed, notifies OK listeners and dismisses the window. Cancel and Escape
 * dismiss without writing anything back.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
  /// <summary>
  /// Generate a window that adjusts the text accessibility settings.
  /// </summary>
  public class AccessibilitySettingsWindow : MonoBehaviour, IThemed {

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

    private event System.Action<AccessibilitySettingsWindow> _onOk;
    public event System.Action<AccessibilitySettingsWindow> OnOk {
      add { _onOk += value; }
      remove { _onOk -= value; }
    }

    private event System.Action<AccessibilitySettingsWindow> _onCancel;
    public event System.Action<AccessibilitySettingsWindow> OnCancel {
      add { _onCancel += value; }
      remove { _onCancel -= value; }
    }

    /// <summary>
    /// Window object.
    /// </summary>
    protected Window _windowComponent;

    int _scaleSetting;
    int _paragraphSpacingSetting;
    int _lineSpacingSetting;
    int _wordSpacingSetting;
    int _characterSpacingSetting;

    /// <summary>
    /// Set in OnClickOk when at least one value is written back and never reset, so it stays true
    /// for the rest of this window's life.
    /// </summary>
    bool _settingsChanged; // whether any settings changed

    /// <summary>
    /// Verify the startup dependencies.
    /// </summary>
    protected virtual void VerifyDependencies() {
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
    }

    // Start is called before the first frame update
    protected virtual void Start() {
      VerifyDependencies();

      // Snapshot the current settings so that sliders the user never moves compare equal in
      // OnClickOk and leave _settingsChanged false.
      _scaleSetting = TextFieldBase.scaleSetting;
      _paragraphSpacingSetting = LayoutPanelText.paragraphSpacingSetting;
      _lineSpacingSetting = TextFieldBase.lineSpacingSetting;
      _wordSpacingSetting = TextFieldBase.wordSpacingSetting;
      _characterSpacingSetting = TextFieldBase.characterSpacingSetting;

      // The window chrome is themed from the local "window" node, while the slider captions and
      // ranges below come from fullThemeXml paths, so both theme nodes are needed.
      _windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
      _windowComponent.AddToTitleArea(MakeTitle(localThemeXml.SelectSingleNode("title")));

      GameObject contentArea = new GameObject();
      _windowComponent.AddToContentArea(contentArea);
      RectTransform contentTransform = contentArea.AddComponent<RectTransform>();
      contentTransform.anchorMin = new Vector2(0, 0);
      contentTransform.anchorMax = new Vector2(1, 1);
      // Anchors at 0..1 with a zero size delta make the content container fill the window's
      // content area.
      contentTransform.sizeDelta = new Vector2(0, 0);
      // Stops the layout group from stretching each slider block vertically to take up spare
      // space.
      contentArea.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
      // Each slider starts at the live setting and ranges from 0 to that setting's maximum; its
      // callback only updates the matching private field, so nothing takes effect until OK.
      MakeSlider(fullThemeXml.SelectSingleNode("accessibility/settings_window/settings/text_zoom"), 0, TextFieldBase.maximumScaleSettingValue, TextFieldBase.scaleSetting,
              delegate (SliderControl target) { _scaleSetting = (int) target.value; }).transform.SetParent(contentArea.transform, false);
      MakeSlider(fullThemeXml.SelectSingleNode("accessibility/settings_window/settings/paragraph_spacing"), 0, LayoutPanelText.maximumParagraphSpacingSettingValue,
          LayoutPanelText.paragraphSpacingSetting, delegate (SliderControl target) { _paragraphSpacingSetting = (int)target.value; }).transform.SetParent(contentArea.transform, false);
      MakeSlider(fullThemeXml.SelectSingleNode("accessibility/settings_window/settings/line_spacing"), 0, TextFieldBase.maximumLineSpacingSettingValue,
          TextFieldBase.lineSpacingSetting, delegate (SliderControl target) { _lineSpacingSetting = (int)target.value; }).transform.SetParent(contentArea.transform, false);
      MakeSlider(fullThemeXml.SelectSingleNode("accessibility/settings_window/settings/word_spacing"), 0, TextFieldBase.maximumWordSpacingSettingValue,
          TextFieldBase.wordSpacingSetting, delegate (SliderControl target) { _wordSpacingSetting = (int)target.value; }).transform.SetParent(contentArea.transform, false);
      MakeSlider(fullThemeXml.SelectSingleNode("accessibility/settings_window/settings/character_spacing"), 0, TextFieldBase.maximumCharacterSpacingSettingValue,
          TextFieldBase.characterSpacingSetting, delegate (SliderControl target) { _characterSpacingSetting = (int)target.value; }).transform.SetParent(contentArea.transform, false);

      _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
      _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;

      // Buttons depend on subscribers at Start: a Cancel subscriber alone gives only Cancel, an OK
      // subscriber alone gives only OK, both give both, and neither still gives OK so the window
      // can always be closed.
      if (hasCancelEventSubscriber)
        _windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/cancel"), OnClickCancel));
      if(hasOkEventSubscriber || (!hasCancelEventSubscriber && !hasOkEventSubscriber))
        _windowComponent.AddToRightButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/ok"), OnClickOk));
    }

    private void OnDestroy() {
      // Clearing the events drops the references this window holds to its listeners once it is
      // destroyed.
      _onOk = null;
      _onCancel = null;
      StopAllCoroutines();
    }

    private GameObject MakeTitle(XmlNode theme) {
      var result = new GameObject();
      var titleTextField = result.AddComponent<TextFieldBase>(theme.SelectSingleNode("text_field_base"));
      result.AddAccessible(Accessibility.IAccessible.ObjectType.WindowTitle, theme.SelectSingleNode("text_field_base"), null, titleTextField.text);
      return result;
    }

    private GameObject MakeSlider(XmlNode theme, int minimumValue, int maximumValue, int value, System.Action<SliderControl> onValueChanged) {

      var result = new GameObject();
      var rc = result.AddComponent<RectTransform>();
      var vgroup = result.AddComponent<VerticalLayoutGroup>();

      // make component caption
      GameObject captionGO = new GameObject();
      captionGO.transform.SetParent(result.transform, false);
      var label = captionGO.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("label/text_field_base"));
      label.text = theme.GetString("caption/display_text");
      captionGO.AddAccessible(Accessibility.IAccessible.ObjectType.StaticText, null, label.text);

      // make component
      GameObject componentGO = new GameObject();
      componentGO.transform.SetParent(result.transform, false);
      var c = componentGO.AddComponent<SliderControl>();
      c.fullThemeXml = fullThemeXml;
      // The slider's own theme comes from the shared "template_component/slider" node of the full
      // theme, not from this window's local theme.
      c.localThemeXml = fullThemeXml.SelectSingleNode("template_component/slider");
      c.preferredHeight = 40.0f;
      c.childForceExpandWidth = true;
      c.minValue = minimumValue;
      c.maxValue = maximumValue;
      // With whole numbers on, the slider value is always integral, so the (int) casts in the
      // callbacks lose no fraction.
      c.wholeNumbers = true;
      c.value = value;
      c.OnValueChanged += onValueChanged;

      return result;
    }

    private GameObject MakeButton(XmlNode xml, System.Action<Buttons.ButtonBase> onClickCallback) {
      GameObject result = new GameObject();
      // The button object starts parented under this window's object before it is handed to the
      // window's button area.
      result.transform.SetParent(gameObject.transform, false);
      result.MakeButton(xml, OnButtonInitialized).OnClick += onClickCallback;
      return result;
    }

    private void OnButtonInitialized(Buttons.ButtonBase target) {
    }

    private void OnClickCancel(Buttons.ButtonBase target) {
      DispatchOnCancelEvent();
    }

    private void OnClickOk(Buttons.ButtonBase target) {
      // Only values that differ from the live setting are written, so confirming with nothing
      // moved leaves every setting and _settingsChanged untouched.
      if (TextFieldBase.scaleSetting != _scaleSetting) {
        TextFieldBase.scaleSetting = _scaleSetting;
        _settingsChanged = true;
      }
      if (LayoutPanelText.paragraphSpacingSetting != _paragraphSpacingSetting) {
        LayoutPanelText.paragraphSpacingSetting = _paragraphSpacingSetting;
        _settingsChanged = true;
      }
      if (TextFieldBase.lineSpacingSetting != _lineSpacingSetting) {
        TextFieldBase.lineSpacingSetting = _lineSpacingSetting;
        _settingsChanged = true;
      }
      if (TextFieldBase.wordSpacingSetting != _wordSpacingSetting) {
        TextFieldBase.wordSpacingSetting = _wordSpacingSetting;
        _settingsChanged = true;
      }
      if (TextFieldBase.characterSpacingSetting != _characterSpacingSetting) {
        TextFieldBase.characterSpacingSetting = _characterSpacingSetting;
        _settingsChanged = true;
      }
      // Listeners are notified only after the settings are written, so they see the new values and
      // the final settingsChanged.
      DispatchOnOkEvent();
    }

    protected void OnEnterKeyPressed(Window target) {
      // Enter follows the same write-back path as the OK button; the null target is fine because
      // OnClickOk never reads it.
      OnClickOk(null);
    }

    protected void OnEscapeKeyPressed(Window target) {
      // Escape cancels even when no Cancel button is shown, which happens when only OK listeners
      // were attached.
      DispatchOnCancelEvent();
    }

    protected bool hasOkEventSubscriber {
      get {
        return _onOk != null;
      }
    }

    protected bool hasCancelEventSubscriber {
      get {
        return _onCancel != null;
      }
    }

    /// <summary>
    /// Listeners run before the window is dismissed, so they can still query this component.
    /// </summary>
    protected void DispatchOnCancelEvent() {
      if (_onCancel != null) {
        _onCancel(this);
      }
      _windowComponent.Dismiss();
    }

    protected void DispatchOnOkEvent() {
      if (_onOk != null) {
        _onOk(this);
      }
      _windowComponent.Dismiss();
    }

    /// <summary>
    /// Dispatches OK without copying the slider values back, so the shared settings and
    /// settingsChanged are left as they are.
    /// </summary>
    public void DoSimulatedOnOk() {
      DispatchOnOkEvent();
    }

    /// <summary>
    /// Takes the same path as Escape, so the window is dismissed and no settings are written.
    /// </summary>
    public void DoSimulatedOnCancel() {
      DispatchOnCancelEvent();
    }

    public bool settingsChanged {
      get { return _settingsChanged; }
    }

  }

}
