/*
 * Asks the user to confirm starting an assessment with a title, a message and a Return button on
 * the left and a Continue button on the right. The caller must set both theme nodes and the title,
 * message and Continue caption before Start, which builds the window from them and centers it on
 * the screen. Continue and Enter fire OnBeginAssessment, while Return and Escape fire
 * OnReturnToHome. In each case listeners run first and the window is dismissed afterward, and
 * OnDestroy clears both events.
 */
using System.Xml;
using UnityEngine;

using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
  /// <summary>
  /// Generate a window that prompts to confirm a choice.
  /// </summary>
  /// <remarks>
  /// When the confirmation choice is selected the OnBeginAssessment event is dispatched.
  /// </remarks>
  /// <seealso cref="BeginAssessmentConfirmationWindow"/>
  public class BeginAssessmentConfirmationWindow : MonoBehaviour, IThemed {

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

    private string _title;
    public string title {
      protected get { return _title; }
      set { _title = value; }
    }

    private string _message;
    public string message {
      protected get { return _message; }
      set { _message = value; }
    }

    private string _confirmButonCaption;
    public string confirmButonCaption {
      protected get { return _confirmButonCaption; }
      set { _confirmButonCaption = value; }
    }

    private event System.Action<BeginAssessmentConfirmationWindow> _onBeginAssessment;
    public event System.Action<BeginAssessmentConfirmationWindow> OnBeginAssessment {
      add { _onBeginAssessment += value; }
      remove { _onBeginAssessment -= value; }
    }

    private event System.Action<BeginAssessmentConfirmationWindow> _onReturnToHome;
    public event System.Action<BeginAssessmentConfirmationWindow> OnReturnToHome {
      add { _onReturnToHome += value; }
      remove { _onReturnToHome -= value; }
    }

    private Window _windowComponent;

    /// <summary>
    /// Verify the pre-requisite conditions.
    /// </summary>
    private void VerifyDependencies() {
      Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
      Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
      Contract.Requires(_title != null, "_title is not null");
      Contract.Requires(_message != null, "_message is not null");
      // These are null checks only, so an empty title, message or caption still passes.
      Contract.Requires(_confirmButonCaption != null, "_confirmButonCaption is not null");
    }

    private void Awake() {
    }

    // Start is called before the first frame update
    void Start() {
      VerifyDependencies();
      _windowComponent = gameObject.AddComponent<Window>(localThemeXml.SelectSingleNode("window"));
      _windowComponent.AddToTitleArea(MakeTitle());
      _windowComponent.AddToContentArea(MakeMessage());
      // Return sits in the left button area and Continue in the right, matching the Escape and
      // Enter key routes further down.
      _windowComponent.AddToLeftButtonArea(MakeButton(localThemeXml.SelectSingleNode("buttons/return"), OnClickReturn));
      // Clone gives a deep copy, so writing the caption into "text_field_base/text" changes only
      // this button's theme and leaves the shared theme node untouched.
      var continueThemeNode = localThemeXml.SelectSingleNode("buttons/continue").Clone();
      continueThemeNode.SetInnerText("text_field_base/text", _confirmButonCaption);
      _windowComponent.AddToRightButtonArea(MakeButton(continueThemeNode, OnClickContinue));
      _windowComponent.OnEnterKeyPressed += OnEnterKeyPressed;
      _windowComponent.OnEscapeKeyPressed += OnEscapeKeyPressed;
      // Centering is done last, after the title, message and buttons are in place.
      _windowComponent.SetPositionToScreenCenter();
    }

    private void OnDestroy() {
      // Clearing the events drops the references this window holds to its listeners once it is
      // destroyed.
      _onBeginAssessment = null;
      _onReturnToHome = null;
      StopAllCoroutines();
    }

    private GameObject MakeTitle() {
      GameObject result = new GameObject();
      // The caller's title replaces whatever text the theme node gave the field.
      result.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("title/text_field_base")).text = _title;
      return result;
    }

    private GameObject MakeMessage() {
      GameObject result = new GameObject();
      result.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("message/text_field_base")).text = _message;
      return result;
    }

    private GameObject MakeButton(XmlNode xml, System.Action<Buttons.ButtonBase> onClickCallback) {
      GameObject result = new GameObject();
      result.transform.SetParent(gameObject.transform, false);
      result.MakeButton(xml, OnButtonInitialized).OnClick += onClickCallback;
      return result;
    }

    private void OnButtonInitialized(Buttons.ButtonBase target) {
      // Each button's handler unsubscribes itself, so it runs at most once per button.
      target.OnInitialized -= OnButtonInitialized;
    }

    /// <summary>
    /// Listeners run before the dismissal; the target is never read, so the Enter key can pass
    /// null.
    /// </summary>
    private void OnClickContinue(Buttons.ButtonBase target) {
      if (_onBeginAssessment != null) {
        _onBeginAssessment(this);
      }
      _windowComponent.Dismiss();
    }

    private void OnClickReturn(Buttons.ButtonBase target) {
      if (_onReturnToHome != null) {
        _onReturnToHome(this);
      }
      _windowComponent.Dismiss();
    }

    private void OnEnterKeyPressed(Window target) {
      OnClickContinue(null);
    }

    /// <summary>
    /// Escape takes the Return path, so it fires OnReturnToHome rather than a separate cancel
    /// event.
    /// </summary>
    private void OnEscapeKeyPressed(Window target) {
      OnClickReturn(null);
    }

  }

}
