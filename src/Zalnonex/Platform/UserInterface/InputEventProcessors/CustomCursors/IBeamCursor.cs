/*
 * Replaces the pointer over a TMP input field's text with a drawn black I-beam whose height
 * follows the nearest text line. Pointer moves decide visibility: the I-beam shows only while the
 * field is interactable and the raycast hits its text component. Show builds a child cursor object
 * and hides the system pointer, and Hide destroys that object and brings the pointer back. The
 * empty xpath makes the base class skip image loading, while the base enter, exit, disable and
 * destroy handlers reach these overrides.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors
{
  using TMPro;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  [DisallowMultipleComponent]
  [RequireComponent(typeof(TMP_InputField))]
  public class IBeamCursor : CursorBase, IPointerMoveHandler
  {
    private GameObject _cursor;
    private TMP_InputField _tmpInputFieldComponent;
    /// <summary>
    /// This guards Show and Hide so repeated calls neither rebuild the object nor toggle
    /// Cursor.visible twice.
    /// </summary>
    private bool _isShown;

    public virtual void OnPointerMove(PointerEventData eventData)
    {
      // The component reference is null until Start runs, so early moves only reposition the
      // I-beam.
      if (_tmpInputFieldComponent != null)
      {
        if (_tmpInputFieldComponent.interactable == false)
        {
          Hide();
        }
        else if (eventData.pointerCurrentRaycast.gameObject != _tmpInputFieldComponent.textComponent.gameObject)
        {
          Hide();
        }
        else
        {
          Show();
        }
      }

      if (_cursor != null)
      {
        // The I-beam follows the event's screen position and is resized for the line under it.
        _cursor.transform.position = eventData.position;
        SetSize();
      }
    }

    protected override string localXmlXpath
    {
      get
      {
        // An empty xpath makes the base LoadCursor do nothing, so no image is ever cached for this
        // cursor.
        return "";
      }
    }

    void Start()
    {
      _tmpInputFieldComponent = gameObject.GetComponent<TMP_InputField>();
    }

    protected override void Show()
    {
      if (_isShown == false)
      {
        _isShown = true;

        if (_cursor == null)
        {
          _cursor = new GameObject("Mouse Cursor");
          _cursor.transform.SetParent(gameObject.transform, false);

          RectTransform rectTransform = _cursor.AddComponent<RectTransform>();
          rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
          rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
          rectTransform.pivot = new Vector2(0.5f, 0.5f);
          rectTransform.sizeDelta = Vector2.zero;

          Canvas canvas = _cursor.AddComponent<Canvas>();
          // Its own canvas with an overriding sort order draws the I-beam at the
          // SortingOrder.CURSOR layer instead of the parent's order.
          canvas.overrideSorting = true;
          canvas.sortingOrder = SortingOrder.CURSOR;
          canvas.vertexColorAlwaysGammaSpace = true;

          LayoutElement layoutElement = _cursor.AddComponent<LayoutElement>();
          // Ignoring layout keeps parent layout groups from placing or sizing it.
          layoutElement.ignoreLayout = true;

          RawImageIBeam rawImageIBeam = _cursor.AddComponent<RawImageIBeam>();
          // This keeps the I-beam out of raycasts and masks, and makes it black.
          rawImageIBeam.raycastTarget = false;
          rawImageIBeam.color = Color.black;
          rawImageIBeam.maskable = false;
        }

        SetSize();

        Cursor.visible = false;
      }
    }

    protected override void Hide()
    {
      if (_isShown == true)
      {
        _isShown = false;

        if (_cursor != null)
        {
          // The object is destroyed on every hide and rebuilt on the next show.
          Destroy(_cursor);
          _cursor = null;
        }

        Cursor.visible = true;
      }
    }

    private void SetSize()
    {
      if (_tmpInputFieldComponent != null)
      {
        Vector2 mousePosition = Input.mousePosition;
        Canvas textCanvas = _tmpInputFieldComponent.textComponent.canvas;
        // TMP's text utilities expect a null camera for overlay canvases and the canvas's world
        // camera otherwise.
        Camera eventCamera = (textCanvas == null || textCanvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : textCanvas.worldCamera;
        int line = TMPro.TMP_TextUtilities.FindNearestLine(_tmpInputFieldComponent.textComponent, mousePosition, eventCamera);
        // A result of -1, or one equal to lineCount, skips resizing. Other values index lineInfo.
        // A line height of 18 gives an I-beam of 10 by 20.
        if (line != -1 && line != _tmpInputFieldComponent.textComponent.textInfo.lineCount)
        {
          // _cursor is non-null here because both callers reach this only after the object exists.
          RectTransform rectTransform = _cursor.GetComponent<RectTransform>();
          Vector2 size = rectTransform.sizeDelta;
          size.x = 10f;
          size.y = _tmpInputFieldComponent.textComponent.textInfo.lineInfo[line].lineHeight + 2f;
          rectTransform.sizeDelta = size;
        }
      }
    }
  }
}
