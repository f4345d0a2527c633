/*
 * Positions up to three text fields inside a container: two number fields share a top row, the
 * first at the left edge and the second right-aligned, and a type field sits below them. The
 * CalculateLayoutInput methods derive the preferred width and height from the fields' text sizes.
 * SetLayoutHorizontal then reads that preferred width to place the right-hand field and to shrink
 * the whole object uniformly when it is wider than the parent. The fields, parent and spacing are
 * injected through write-only properties, and any text field left null is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.Layout 

{
  /// <summary>
  /// Layout the text for the loaded media analysis type
  /// </summary>
  public class LoadedMediaDriverReferenceTextContainerLayoutGroup : MonoBehaviour, ILayoutGroup
  {
    /// <summary>
    /// Supplies the available width; SetLayoutHorizontal reads it without a null check, so it must
    /// be assigned, which Start checks through VerifyDependencies.
    /// </summary>
    private RectTransform _parentRectTransformComponent = null;
    public RectTransform parentRectTransformComponent { set { _parentRectTransformComponent = value; } }
    private TextFieldBase _textFieldBaseComponentMgNumber = null;
    public TextFieldBase textFieldBaseComponentMgNumber { set { _textFieldBaseComponentMgNumber = value; } }
    private TextFieldBase _textFieldBaseComponentShutterstockNumber = null;
    public TextFieldBase textFieldBaseComponentShutterstockNumber { set { _textFieldBaseComponentShutterstockNumber = value; } }
    private TextFieldBase _textFieldBaseComponentType = null;
    public TextFieldBase textFieldBaseComponentType { set { _textFieldBaseComponentType = value; } }
    /// <summary>
    /// x is the gap between the two number fields in the top row; y is the gap between that row and
    /// the type field.
    /// </summary>
    private Vector2 _spacing = new Vector2 (0f, 0f);
    public Vector2 spacing { set { _spacing = value; } }
    
    // ILayoutGroup implementation

    float _minWidth = -1f;
    /// <summary>
    /// Only the preferred width, preferred height and min height are ever recalculated; the other
    /// values keep -1.
    /// </summary>
    float _preferredWidth = -1f;
    float _flexibleWidth = -1f;
    float _minHeight = -1f;
    float _preferredHeight = -1f;
    float _flexibleHeight = -1f;
    int _layoutPriority = -1;
    
    private void VerifyDependencies()
    {
      Contract.Requires (_parentRectTransformComponent != null, "_parentRectTransformComponent is not null");
      Contract.Requires (_spacing != null, "_spacing is not null");
}
    
    void Start ()
    {
      VerifyDependencies ();
    }

    public void SetLayoutHorizontal ()
    {
      if (_textFieldBaseComponentMgNumber != null && _textFieldBaseComponentShutterstockNumber != null)
      {
        _textFieldBaseComponentMgNumber.rectTransform.anchoredPosition = new Vector2(0f,0f);
        // Right-aligns the field against the wider of content and parent: a preferred width of
        // 400, a parent 300 wide and a text width of 150 give x = 250, measured before the scaling
        // below. Before any horizontal calculation _preferredWidth is -1, so the parent width is
        // used.
        _textFieldBaseComponentShutterstockNumber.rectTransform.anchoredPosition = new Vector2(Mathf.Max(_preferredWidth,_parentRectTransformComponent.rect.width) - _textFieldBaseComponentShutterstockNumber.textWidth,0f);
      }
      else if (_textFieldBaseComponentMgNumber != null)
      {
        _textFieldBaseComponentMgNumber.rectTransform.anchoredPosition = new Vector2(0f,0f);
      }
      else if (_textFieldBaseComponentShutterstockNumber != null)
      {
        _textFieldBaseComponentShutterstockNumber.rectTransform.anchoredPosition = new Vector2(Mathf.Max(_preferredWidth,_parentRectTransformComponent.rect.width) - _textFieldBaseComponentShutterstockNumber.textWidth,0f);
      }
      // Uniform shrink to fit: a preferred width of 400 in a parent 300 wide gives 0.75, while
      // content that already fits keeps scale 1 and is never enlarged.
      float scale;
      if (_preferredWidth > _parentRectTransformComponent.rect.width)
      {
        scale = _parentRectTransformComponent.rect.width / _preferredWidth;
      }
      else
      {
        scale = 1;
      }
      gameObject.transform.localScale = new Vector3 (scale,scale,scale);
    }
    
    public void SetLayoutVertical ()
    {
      if (_textFieldBaseComponentType != null)
      {
        if (_textFieldBaseComponentMgNumber != null || _textFieldBaseComponentShutterstockNumber != null)
        {
          // Moves the type field down by its own text height plus spacing.y; the height of the
          // number row is not used here.
          _textFieldBaseComponentType.rectTransform.anchoredPosition = new Vector2(0f,0f - _textFieldBaseComponentType.textHeight - _spacing.y);
        }
        else 
        {
          _textFieldBaseComponentType.rectTransform.anchoredPosition = new Vector2(0f,0f);
        }
      }
    }
    
    /// <summary>
    /// Adds both number widths and the gap when both exist, then widens to the type field if that
    /// is wider: 120 + 10 + 150 = 280, and a type width of 300 gives 300. With no fields the result
    /// is 0.
    /// </summary>
    public void CalculateLayoutInputHorizontal ()
    {
      _preferredWidth = 0f;
      if (_textFieldBaseComponentMgNumber != null && _textFieldBaseComponentShutterstockNumber != null)
      {
        _preferredWidth += _textFieldBaseComponentMgNumber.textWidth + _spacing.x + _textFieldBaseComponentShutterstockNumber.textWidth;
      }
      else if (_textFieldBaseComponentMgNumber != null)
      {
        _preferredWidth += _textFieldBaseComponentMgNumber.textWidth;
      }
      else if (_textFieldBaseComponentShutterstockNumber != null)
      {
        _preferredWidth += _textFieldBaseComponentShutterstockNumber.textWidth;
      }
      if (_textFieldBaseComponentType != null)
      {
        _preferredWidth = Mathf.Max(_preferredWidth,_textFieldBaseComponentType.textWidth);
      }
    }
    
    public void CalculateLayoutInputVertical ()
    {
      // Sums the row height, the gap only when a number field and the type field both exist, and
      // the type height: numbers 20 and 24, spacing.y 5 and type 18 give 24 + 5 + 18 = 47.
      _preferredHeight = 0f;
      if (_textFieldBaseComponentMgNumber != null && _textFieldBaseComponentShutterstockNumber != null)
      {
        _preferredHeight += Mathf.Max(_textFieldBaseComponentMgNumber.textHeight,_textFieldBaseComponentShutterstockNumber.textHeight);
        if (_textFieldBaseComponentType != null)
        {
          _preferredHeight += _spacing.y;
        }
      }
      else if (_textFieldBaseComponentMgNumber != null)
      {
        _preferredHeight += _textFieldBaseComponentMgNumber.textHeight;
        if (_textFieldBaseComponentType != null)
        {
          _preferredHeight += _spacing.y;
        }
      }
      else if (_textFieldBaseComponentShutterstockNumber != null)
      {
        _preferredHeight += _textFieldBaseComponentShutterstockNumber.textHeight;
        if (_textFieldBaseComponentType != null)
        {
          _preferredHeight += _spacing.y;
        }
      }
      if (_textFieldBaseComponentType != null)
      {
        _preferredHeight += _textFieldBaseComponentType.textHeight;
      }
      // Reports no vertical slack: the min height matches the preferred height.
      _minHeight = _preferredHeight;
    }
    
    public float minWidth { get { return _minWidth; } }
    public float preferredWidth { get { return _preferredWidth; } }
    public float flexibleWidth { get { return _flexibleWidth; } }
    public float minHeight { get { return _minHeight; } }
    public float preferredHeight { get { return _preferredHeight; } }
    public float flexibleHeight { get { return _flexibleHeight; } }
    public int layoutPriority { get { return _layoutPriority; } }    
}
}
