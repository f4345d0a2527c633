/*
 * Shows one fill-in-the-blank statement: a numbered circle next to a sentence whose blank holds an
 * answer object placed from elsewhere, or bold underscores while empty. The sentence comes from
 * the XML node's text, split around a bracketed number that also names the expected answer.
 * Setting selectedAnswer moves answers out of and back into their pool. Setting showRemediation
 * recolours the sentence and circle by correctness and locks the question once it is correct. Each
 * change rebuilds the rich text, and clicking the question clears its answer.
 */
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.PageContentObjects {
  public class SelfReviewType1Question : PageContentObject, IDisablable {
    private const float SPACING = 20f;
    /// <summary>
    /// Shown in bold in place of the answer while nothing is placed and no debug answer applies.
    /// </summary>
    private const string ANSWER_BLANK = "__________";

    private HorizontalLayoutGroup _horizontalLayoutGroupComponent;
    private TextFieldBase _questionNumberTextFieldBaseComponent;
    private RawImageRounded _questionNumberRawImageRoundedComponent;
    private TextFieldBase _questionTextFieldBaseComponent;

    private int _questionNumber;
    private SelfReviewType1Answer _correctAnswer, _selectedAnswer;
    private bool _showRemediation;
    /// <summary>
    /// Cleared only by DisableInteractivity; once false, the selectedAnswer setter ignores every
    /// assignment, including the null sent by a click.
    /// </summary>
    private bool _canAcceptAnswer = true;

    /// <summary>
    /// Must be set before Start, because CreateNumber reads it once to fill the circle; later
    /// changes are not shown.
    /// </summary>
    public int questionNumber { set { _questionNumber = value; } }

    protected override void Awake() {
      base.Awake();

      rectTransformComponent.anchorMin = new Vector2(0, 0);
      rectTransformComponent.anchorMax = new Vector2(1, 1);
      rectTransformComponent.pivot = new Vector2(0, 1);
    }

    protected override void Start() {
      base.Start();

      // CreateNumber has to run before CreateText: CreateText calls SetQuestionText, which sets
      // the circle's stroke colour, and SetAccessibleValue reads both text fields.
      CreateNumber();
      CreateText();

      gameObject.AddComponent<UserInterface.InputEventProcessors.CustomCursors.FingerCursor>();
      gameObject.AddComponent<UserInterface.InputEventProcessors.Clickable>().OnLeftClick += OnClickableLeftClickQuestion;
      gameObject.AddComponent<UserInterface.InputEventProcessors.ClickableSound>();
      _horizontalLayoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
      _horizontalLayoutGroupComponent.childAlignment = TextAnchor.MiddleLeft;
      _horizontalLayoutGroupComponent.childForceExpandHeight = false;
      _horizontalLayoutGroupComponent.childForceExpandWidth = false;
      _horizontalLayoutGroupComponent.padding = new RectOffset(8, 0, 8, 0);
      _horizontalLayoutGroupComponent.spacing = SPACING;

      // Added after both children exist, so SetAccessibleValue can read the number and the
      // sentence text.
      gameObject.AddAccessible(UserInterface.Accessibility.IAccessible.ObjectType.Question);
      SetAccessibleValue();

      DispatchReadyToDisplay();
    }

    protected override void OnDestroy() {
      base.OnDestroy();

      // An answer placed here has been taken out of its pool, and the question destroys it when
      // the question goes away.
      Destroy(_selectedAnswer);
    }

    private void OnClickableLeftClickQuestion(UserInterface.InputEventProcessors.Clickable target) {
      // A click on the question removes the placed answer, which the setter returns to the pool;
      // StopPropagation keeps parent handlers from also reacting.
      selectedAnswer = null;

      target.StopPropagation();
    }

    private void CreateNumber() {
      GameObject container = new GameObject();
      container.transform.SetParent(gameObject.transform, false);

      _questionNumberTextFieldBaseComponent = container.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("number/text_field_base"));
      _questionNumberTextFieldBaseComponent.text = _questionNumber.ToString().CleanUp();

      _questionNumberRawImageRoundedComponent = container.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("circle/raw_image_rounded"));

      LayoutElement layoutElementComponent = container.AddComponent<LayoutElement>();
      // At least 60 on each side: a theme radius of 40 gives 60 by 60, and a radius of 80 gives 80
      // by 80.
      layoutElementComponent.minWidth = Mathf.Max(_questionNumberRawImageRoundedComponent.radius, 60);
      layoutElementComponent.minHeight = Mathf.Max(_questionNumberRawImageRoundedComponent.radius, 60);
    }

    private void CreateText() {
      GameObject container = new GameObject();
      container.transform.SetParent(gameObject.transform, false);

      _questionTextFieldBaseComponent = container.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("text/text_field_base"));

      SetQuestionText();
    }

    protected override void FadeInComplete() {
      DispatchDisplayComplete();
    }

    public bool IsCorrrectAnswer(SelfReviewType1Answer answer) {
      // Compares the answer's number with the bracketed one; for example, an answer numbered 3
      // matches a sentence containing [3]. A null answer is never correct.
      if (answer != null && answer.answerNumber == answerNumber.ToInt())
      {
          return true;
      }

      return false;
    }

    public SelfReviewType1Answer correctAnswer { set { _correctAnswer = value; } }
    public bool hasCorrectAnswer {
      get {
        // A placed answer decides the result. With none placed, debug mode judges the configured
        // correct answer instead.
        if (_selectedAnswer != null)
          return _selectedAnswer.answerNumber == answerNumber.ToInt();

        return PlatformSettings.knowledgeCheckDebugMode && _correctAnswer != null && _correctAnswer.answerNumber == answerNumber.ToInt();
      }
    }
    private bool hasAnswer {
      get {
        if (_selectedAnswer != null)
          return true;

        // Debug mode counts a configured correct answer as an answer, so remediation colours apply
        // before anything is picked.
        if (PlatformSettings.knowledgeCheckDebugMode && _correctAnswer != null)
          return true;

        return false;
      }
    }

    public SelfReviewType1Answer selectedAnswer {
      set {
        if (_canAcceptAnswer) {
          // The previous answer is made visible again and returned to the pool before it is
          // replaced, so it can be chosen again.
          if (_selectedAnswer != null) {
            _selectedAnswer.visible = true;
            _selectedAnswer.ReturnToAnswerPool();
          }

          _selectedAnswer = value;

          if (_selectedAnswer != null) {
            // The new answer is hidden and taken out of the pool because its text now appears
            // inside the sentence.
            _selectedAnswer.HideAndDeactivate();
            _selectedAnswer.RemoveFromAnswerPool();
          } else {
            // On removal, the text and accessible value are refreshed before the announcement so
            // the screen reader reports the emptied blank. Without a screen reader, only the
            // refresh below runs.
            if (UserInterface.Accessibility.ScreenReader.Instance != null) {
              SetQuestionText();
              SetAccessibleValue();

              UserInterface.Accessibility.ScreenReader.Instance.AnnounceSelfReviewAnswerRemoved(this);
            }
          }

          SetQuestionText();
          SetAccessibleValue();
        }
      }
    }
    public bool showRemediation { set {
        // Refreshes the sentence and circle colours. A correct answer also disables interactivity,
        // so it can no longer be removed or replaced.
        _showRemediation = value;

        SetQuestionText();

        if (_showRemediation && hasCorrectAnswer) {
          DisableInteractivity();
        }
      }
    }
    public bool canAcceptAnswer { get { return _canAcceptAnswer; } }
    #region QuestionText
    private void SetQuestionText() {
      // The text is rebuilt from scratch each time: leading text, colour tag, bold answer or
      // blank, closing tags, then trailing text. Removing "0x" from the theme's colour string lets
      // it follow "#" in the rich-text tag.
      _questionTextFieldBaseComponent.text = "";

      _questionTextFieldBaseComponent.text += textBeforeAnswer;

      // Right and wrong colours apply only when an answer exists and remediation is on; otherwise
      // both the text and the circle take the unanswered colour.
      if (hasAnswer && _showRemediation) {
        if (hasCorrectAnswer) {
          _questionTextFieldBaseComponent.text += "<color=#" + localThemeXml.GetString("circle/right_framecolor").Replace("0x", "") + ">";
          _questionNumberRawImageRoundedComponent.strokeColor = localThemeXml.GetColor("circle/right_framecolor");
        } else {
          _questionTextFieldBaseComponent.text += "<color=#" + localThemeXml.GetString("circle/wrong_framecolor").Replace("0x", "") + ">";
          _questionNumberRawImageRoundedComponent.strokeColor = localThemeXml.GetColor("circle/wrong_framecolor");
        }
      } else {
        _questionTextFieldBaseComponent.text += "<color=#" + localThemeXml.GetString("circle/unanswered_framecolor").Replace("0x", "") + ">";
        _questionNumberRawImageRoundedComponent.strokeColor = localThemeXml.GetColor("circle/unanswered_framecolor");
      }

      _questionTextFieldBaseComponent.text += "<b>";

      if (_selectedAnswer != null) {
        // When the sentence starts with the blank, the answer's first letter is upper-cased, so
        // "blue sky" becomes "Blue sky".
        if (textBeforeAnswer == "")
          _questionTextFieldBaseComponent.text += _selectedAnswer.answerText.Substring(0, 1).ToUpper() + _selectedAnswer.answerText.Substring(1);
        else
          _questionTextFieldBaseComponent.text += _selectedAnswer.answerText;
      } else if (PlatformSettings.knowledgeCheckDebugMode && _correctAnswer != null) {
        _questionTextFieldBaseComponent.text += _correctAnswer.answerText;
      } else
        _questionTextFieldBaseComponent.text += ANSWER_BLANK;

      _questionTextFieldBaseComponent.text += "</b>";

      _questionTextFieldBaseComponent.text += "</color>";

      _questionTextFieldBaseComponent.text += textAfterAnswer;
    }

    private string textBeforeAnswer {
      get {
        // If the raw leading part ended in a space, exactly one space is kept after the cleaned
        // text so the answer does not run into the last word. A part that cleans to empty gets no
        // space, so the answer starts the sentence.
        string returnValue = GetPart(0);

        if (returnValue.Length > 0 && returnValue.CharAt(returnValue.Length - 1) == " ") {
          returnValue = returnValue.CleanUp();

          if (returnValue.Length > 0) {
            returnValue += " ";
          }
        } else {
          returnValue = returnValue.CleanUp();
        }

        return returnValue;
      }
    }

    private string textAfterAnswer {
      get {
        // Mirrors textBeforeAnswer: a leading space in the raw trailing part becomes exactly one
        // space before the cleaned text, unless nothing remains after cleaning.
        string returnValue = GetPart(2);

        if (returnValue.Length > 0 && returnValue.CharAt(0) == " ") {
          returnValue = returnValue.CleanUp();

          if (returnValue.Length > 0) {
            returnValue = " " + returnValue;
          }
        } else {
          returnValue = returnValue.CleanUp();
        }

        return returnValue;
      }
    }

    /// <summary>
    /// Part 1 is read as the bracketed marker, such as "[3]"; removing both brackets leaves "3",
    /// which the checks above compare as an int.
    /// </summary>
    private string answerNumber { get { return GetPart(1).ReplaceRegex("(\\[|\\])", "").CleanUp(); } }

    private string GetPart(int partIndex) {
      // The node text is split on every "[digits]" marker and re-read on each call. A sentence
      // without a marker yields fewer parts, and any missing part comes back as an empty string.
      string[] parts = xml.GetString(".").SplitRegex("(\\[\\d+\\])");

      if (parts.Length > partIndex) {
        return parts[partIndex];
      } else {
        return "";
      }
    }
    #endregion

    public void DisableInteractivity() {
      // After this, the selectedAnswer setter ignores assignments, and removing the cursor and
      // Clickable stops clicks from clearing the answer.
      _canAcceptAnswer = false;
      Destroy(gameObject.GetComponent<UserInterface.InputEventProcessors.CustomCursors.FingerCursor>());
      Destroy(gameObject.GetComponent<UserInterface.InputEventProcessors.Clickable>());
    }
    #region Accessibility
    private void SetAccessibleValue() {
      // The spoken value combines the number and the sentence with ": ", with the blank replaced
      // by the theme's spoken word. Remediation adds a marked correct or incorrect phrase, and
      // hasAnswer picks which hint is read.
      string separator = fullThemeXml.GetString("accessibility/announcements/separator/display_text");

      string tempString = "";

      tempString = tempString.Join(
        tempString.Join(
          _questionNumberTextFieldBaseComponent.text,
          _questionTextFieldBaseComponent.text.ReplaceAnswerBlank(fullThemeXml.GetString("accessibility/announcements/question_blank/display_text")),
          ": "
        ),
        separator
      );
      if (_showRemediation) {
        if (hasCorrectAnswer) {
          tempString = tempString.Join(fullThemeXml.GetString("accessibility/announcements/marked_correct/display_text"), separator);
        } else {
          tempString = tempString.Join(fullThemeXml.GetString("accessibility/announcements/marked_incorrect/display_text"), separator);
        }
      }

      if (hasAnswer) {
        gameObject.UpdateAccessible(
          value: tempString,
          hint: fullThemeXml.GetString("accessibility/announcements/self_review_type_one_question_has_answer_hint/display_text")
        );
      } else {
        gameObject.UpdateAccessible(
          value: tempString,
          hint: fullThemeXml.GetString("accessibility/announcements/self_review_type_one_question_no_answer_hint/display_text")
        );
      }
    }
    #endregion
  }
}
