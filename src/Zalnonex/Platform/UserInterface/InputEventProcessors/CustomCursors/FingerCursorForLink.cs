namespace Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors
{
  using Zalnonex.Platform.Extensions;
  using Zalnonex.Platform.TextField;
  using TMPro;
  using UnityEngine;
  using UnityEngine.EventSystems;

  [DisallowMultipleComponent]
  [RequireComponent(typeof(TextFieldBase))]
  public class FingerCursorForLink : FingerCursor
  {
    private bool _checkForLinkHover;
    private bool _showingLinkCursor;
    private TextMeshProUGUI _textMeshProUGuiComponent;

    void Start()
    {
      // Update uses this reference without a null check.
      _textMeshProUGuiComponent = gameObject.GetComponentInChildren<TextMeshProUGUI>();
    }

    void Update()
    {
      // Checked every frame, because the pointer can move between link and plain text without
      // leaving the component.
      CheckForGlossaryHandCursor();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
      if (interactivityEnabled && enabled)
        _checkForLinkHover = true;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      _checkForLinkHover = false;
    }

    private void CheckForGlossaryHandCursor()
    {
      if (_checkForLinkHover == true)
      {
        int linkIndex = _textMeshProUGuiComponent.GetLinkIndexUnderCursor();
        if (linkIndex != -1)
        {
          // If we weren't previously hovering over a link, turn the custom hand
          // cursor on.
          if (_showingLinkCursor == false)
          {
            // The flag limits Show and Hide to transitions, so the cursor is not reset on every
            // frame.
            _showingLinkCursor = true;

            // Turn on the custom hand cursor.
            Show();
          }
        }
        else
        {
          // If we were previously hovering over a link, turn the custom hand
          // cursor off.
          if (_showingLinkCursor == true)
          {
            _showingLinkCursor = false;

            // Turn off the custom hand cursor.
            Hide();
          }
        }
      }
      else
      {
        // If we were previously hovering over a link, turn the custom hand
        // cursor off.
        if (_showingLinkCursor == true)
        {
          _showingLinkCursor = false;

          // Turn off the custom hand cursor.
          Hide();
        }
      }
    }
  }
}
