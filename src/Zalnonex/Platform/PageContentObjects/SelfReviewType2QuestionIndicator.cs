/*
 * Shows a checkbox labelled with a question number. It can be clicked once interactivity is
 * enabled and marked as correct or incorrect. Its layout size is taken from the label's text
 * field. EnableInteractivity adds the cursor, click handling and sound, and each left click then
 * raises OnClick with this indicator. MarkCorrect and MarkIncorrect draw a check or an X and
 * update the spoken value, while MarkActive and MarkInactive switch the box colour. The accessible
 * object is added once both the label and the cursor exist, whichever of Start or
 * EnableInteractivity happens last.
 */
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.PageContentObjects {
  public class SelfReviewType2QuestionIndicator : PageContentObject, IEnablable {
    /// <summary>
    /// Nullable so VerifyDependencies can detect that it was never set; it must be assigned before
    /// Start builds the label.
    /// </summary>
    private int? _questionNumber;

    private RawImageCheckBox _rawImageCheckBoxComponent;
    private GameObject _textField;
    private TextFieldBase _textFieldBaseComponent;

    private string _submittedAnswer;

    private event System.Action<SelfReviewType2QuestionIndicator> _onClick;
    public event System.Action<SelfReviewType2QuestionIndicator> OnClick {
      add { _onClick += value; }
      remove { _onClick -= value; }
    }

    public int questionNumber { get { return _questionNumber.Value; } set { _questionNumber = value; } }

    protected override void VerifyDependencies() {
      base.VerifyDependencies();

      Contract.Requires(_questionNumber != null, "_questionNumber is not null");
    }

    /// <summary>
    /// Until CreateText has made the label, nothing is changed here. Afterwards, the indicator
    /// reports exactly the label's widths to the layout system, and the vertical method does the
    /// same for heights.
    /// </summary>
    public override void CalculateLayoutInputHorizontal() {
      if (_textFieldBaseComponent != null) {
        preferredWidth = _textFieldBaseComponent.preferredWidth;
        minWidth = _textFieldBaseComponent.minWidth;
        flexibleWidth = _textFieldBaseComponent.flexibleWidth;
      }
    }

    public override void CalculateLayoutInputVertical() {
      if (_textFieldBaseComponent != null) {
        preferredHeight = _textFieldBaseComponent.preferredHeight;
        minHeight = _textFieldBaseComponent.minHeight;
        flexibleHeight = _textFieldBaseComponent.flexibleHeight;
      }
    }

    protected override void Awake() {
      base.Awake();
      rectTransformComponent.anchorMin = new Vector2(0, 0);
      rectTransformComponent.anchorMax = new Vector2(1, 1);
      rectTransformComponent.pivot = new Vector2(0, 1);
    }

    protected override void Start() {
      base.Start();
      // CreateCheckbox must come first, because CreateText may call SetAccessibleValue, which
      // reads the checkbox state.
      CreateCheckbox();
      CreateText();
      DispatchReadyToDisplay();
    }

    protected override void OnDestroy() {
      base.OnDestroy();
      // Drops every subscriber when the indicator is destroyed.
      _onClick = null;
    }

    private void CreateCheckbox() {
      GameObject rawImageRoundedContainer = new GameObject("Checkbox");
      rawImageRoundedContainer.transform.SetParent(gameObject.transform, false);

      rawImageRoundedContainer.AddComponent<RectTransform>(localThemeXml.SelectSingleNode("checkbox/rect_transform"));
      _rawImageCheckBoxComponent = rawImageRoundedContainer.AddComponent<RawImageCheckBox>();
      _rawImageCheckBoxComponent.strokeColor = localThemeXml.GetColor("checkbox/raw_image_rounded/stroke/color");
    }

    private void CreateText() {
      GameObject container = new GameObject();
      container.transform.SetParent(gameObject.transform, false);

      _textFieldBaseComponent = container.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text_field_base"));
      // For question 3 the label is the indent tag with the theme's indent value, the theme's
      // question label, a space and "3", then the closing tag.
      _textFieldBaseComponent.text = "<indent=" + localThemeXml.GetString("indent") + ">" + localThemeXml.GetString("strings/question/display_text") + " " + questionNumber.ToString() + "</indent>";

      // Adds accessibility here only if interactivity was enabled before Start; otherwise
      // MakeClickable adds it later.
      AddAccessible();
    }

    private void MakeClickable() {
      // The cursor doubles as the marker that interactivity is on, so repeated EnableInteractivity
      // calls add nothing twice.
      if (gameObject.GetComponent<UserInterface.InputEventProcessors.CustomCursors.FingerCursor>() == null) {
        gameObject.AddComponent<UserInterface.InputEventProcessors.CustomCursors.FingerCursor>();
        UserInterface.InputEventProcessors.Clickable clickableComponent = gameObject.AddComponent<UserInterface.InputEventProcessors.Clickable>();
        // The click id is the question number as text, for example "3".
        clickableComponent.id = questionNumber.ToString();
        clickableComponent.OnLeftClick += OnClickableLeftClickIndicator;
        gameObject.AddComponent<UserInterface.InputEventProcessors.ClickableSound>();
        // Runs after the cursor exists, so AddAccessible passes its first check once CreateText
        // has made the label.
        AddAccessible();
      }
    }

    protected override void FadeInComplete() {
      DispatchDisplayComplete();
    }

    private void OnClickableLeftClickIndicator(UserInterface.InputEventProcessors.Clickable target) {
      // Listeners receive this indicator, and StopPropagation keeps parent handlers from also
      // reacting.
      if (_onClick != null)
        _onClick(this);

      target.StopPropagation();
    }

    private void DrawCorrect() {
      _rawImageCheckBoxComponent.markColor = localThemeXml.GetColor("checkbox/correct/color");
      _rawImageCheckBoxComponent.markStyle = RawImageCheckBox.MarkStyle.Check;
      // A selected box with the Check style is what SetAccessibleValue reads as marked correct.
      _rawImageCheckBoxComponent.selected = true;

      SetAccessibleValue();
    }

    private void DrawIncorrect() {
      _rawImageCheckBoxComponent.markColor = localThemeXml.GetColor("checkbox/incorrect/color");
      _rawImageCheckBoxComponent.markStyle = RawImageCheckBox.MarkStyle.X;
      // A selected box with the X style is what SetAccessibleValue reads as marked incorrect.
      _rawImageCheckBoxComponent.selected = true;

      SetAccessibleValue();
    }

    public void EnableInteractivity() {
      MakeClickable();
    }

    public void MarkActive() {
      // Highlights the box in a fixed yellow that does not come from the theme; MarkInactive
      // restores the theme colour.
      _rawImageCheckBoxComponent.color = new Color(1.0f, 1.0f, 0.0f);
    }

    public void MarkInactive() {
      _rawImageCheckBoxComponent.color = localThemeXml.GetColor("checkbox/raw_image_rounded/color");
    }

    public void MarkCorrect() {
      DrawCorrect();
    }

    public void MarkIncorrect() {
      DrawIncorrect();
    }

    public string submittedAnswer { get { return _submittedAnswer; } set { _submittedAnswer = value; } }

    #region Accessibility
    private void AddAccessible() {
      // Three guards ensure the accessible is added only once and only after both the cursor and
      // the label exist.
      if (gameObject.TryGetComponent(out UserInterface.InputEventProcessors.CustomCursors.FingerCursor _)) {
        if (_textFieldBaseComponent != null) {
          if (!gameObject.TryGetComponent(out UserInterface.Accessibility.IAccessible _)) {
            gameObject.AddAccessible(
              UserInterface.Accessibility.IAccessible.ObjectType.SelfReviewQuestionReviewButton,
              localThemeXml,
              value: _textFieldBaseComponent.text
            );

            SetAccessibleValue();
          }
        }
      }
    }

    private void SetAccessibleValue() {
      string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");

      // Starts from the node's own accessibility text and adds the label. A correct or incorrect
      // announcement is added only while the box is selected.
      string tempString = xml.GetAccessibilityValueText();

      tempString = tempString.Join(_textFieldBaseComponent.text, separator);

      if (_rawImageCheckBoxComponent.selected) {
        if (_rawImageCheckBoxComponent.markStyle == RawImageCheckBox.MarkStyle.Check) {
          tempString = tempString.Join(fullThemeXml.GetString("accessibility/announcements/marked_correct/display_text"), separator);
        } else if (_rawImageCheckBoxComponent.markStyle == RawImageCheckBox.MarkStyle.X) {
          tempString = tempString.Join(fullThemeXml.GetString("accessibility/announcements/marked_incorrect/display_text"), separator);
        }
      }

      gameObject.UpdateAccessible(
        value: tempString
      );
    }
    #endregion
  }
}
