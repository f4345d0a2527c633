/*
 * Builds a rounded-rectangle button with a text caption from its XML description. Start creates
 * four coloured states, each a RawImageRounded with a TextFieldBase child. It then reapplies any
 * caption set earlier and registers accessibility info. The layout callbacks report the default
 * state's rect as the button's size, and how each state is sized depends on whether the XML gives
 * a positive width and height.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.UserInterface.Buttons
{
  using TextField;

  public class TextButton : ButtonBase
  {
    public string caption
    {
      set
      {
        // Skips states that are not created yet or have no TextFieldBase, so a caption set before
        // Start is only stored in _caption.
        void SetText( GameObject state, string text )
        {
          if( state != null && state.GetComponentInChildren<TextFieldBase>() != null )
          {
            state.GetComponentInChildren<TextFieldBase>().text = text;
          }
        }

        _caption = value;

        // Setting null brings back the cleaned-up XML text on all four states; any other value
        // replaces it on each of them.
        if( _caption == null )
        {
          string s = xml.GetString( "text_field_base/text" ).CleanUp( false );
          SetText( defaultState, s );
          SetText( hoveredState, s );
          SetText( pressedState, s );
          SetText( disabledState, s );
        }
        else
        {
          SetText( defaultState, _caption );
          SetText( hoveredState, _caption );
          SetText( pressedState, _caption );
          SetText( disabledState, _caption );
        }
      }
      get => _caption;
    }

    /// <summary>
    /// Width comes from the default state only, and the minimum equals the preferred value, so a
    /// layout cannot shrink the button below the state's width.
    /// </summary>
    public override void CalculateLayoutInputHorizontal()
    {
      if( defaultState != null )
      {
        RectTransform rectTransform = defaultState.GetComponent<RectTransform>();
        if( rectTransform != null )
        {
          preferredWidth = rectTransform.rect.width;
          minWidth = preferredWidth;
        }
      }
    }

    /// <summary>
    /// Same rule for height: the default state's rect height becomes both the preferred and the
    /// minimum height.
    /// </summary>
    public override void CalculateLayoutInputVertical()
    {
      if( defaultState != null )
      {
        RectTransform rectTransform = defaultState.GetComponent<RectTransform>();
        if( rectTransform != null )
        {
          preferredHeight = rectTransform.rect.height;
          minHeight = preferredHeight;
        }
      }
    }

    protected override void Start()
    {
      base.Start();

      gameObject.AddComponent<RectTransform>( xml.SelectSingleNode( "rect_transform" ) );

      defaultState = MakeState( xml.GetColor( "states/default" ) );
      hoveredState = MakeState( xml.GetColor( "states/hovered" ) );
      pressedState = MakeState( xml.GetColor( "states/pressed" ) );
      disabledState = MakeState( xml.GetColor( "states/disabled" ) );

      // Reapplies a caption assigned before Start, now that the states exist to receive it.
      if( _caption != null ) caption = _caption;

      tooltipText = xml.GetString( "tooltip_text" ).CleanUp( false );
      // Passes the XML caption text, and the tooltip when it is non-empty, to the accessibility
      // setup.
      gameObject.AddAccessible( IAccessible.ObjectType.ButtonText, xml, xml.GetString( "text_field_base/text", null ), null, tooltipText != "" ? tooltipText : null );

      DispatchInitializedEvent();
    }

    private GameObject MakeState( Color color )
    {
      var state = new GameObject();

      // 100 and 40 are the defaults passed to the XML lookups for width and height.
      var sizeDelta = new Vector2(
          xml.GetFloat( "rect_transform/width", 100 ),
          xml.GetFloat( "rect_transform/height", 40 )
      );

      var rectTransform = state.AddComponent<RectTransform>();
      rectTransform.sizeDelta = sizeDelta;

      var rawImageRounded = state.AddComponent<RawImageRounded>( xml.SelectSingleNode( "raw_image_rounded" ) );
      rawImageRounded.color = color;

      // The text inset grows with the corner radius but never drops below 10. Example: radius 16
      // gives padding of 16 left and right and 8 top and bottom; radius 4 gives 10 and 5.
      var textMargin = (int)Mathf.Max( 10f, rawImageRounded.radius );

      var textField = new GameObject();
      textField.transform.SetParent( state.transform, false );
      var textFieldBase = textField.AddComponent<TextFieldBase>( xml.SelectSingleNode( "text_field_base" ) );
      textFieldBase.interactable = false;
      textFieldBase.padding = new RectOffset( textMargin, textMargin, ( int )( textMargin * 0.5f ), ( int )( textMargin * 0.5f ) );

      float internalPreferredWidth = -1.0f;
      float internalPreferredHeight = -1.0f;

      // A width or height of zero or less read here counts as missing.
      bool missingWidth = xml.GetFloat( "rect_transform/width" ) <= 0f;
      bool missingHeight = xml.GetFloat( "rect_transform/height" ) <= 0f;

      if( missingWidth || missingHeight )
      {
        // MakeState runs once per state, so this guard keeps the button itself to a single
        // NullLayoutGroup.
        if( gameObject.GetComponent<NullLayoutGroup>() == null )
        {
          gameObject.AddComponent<NullLayoutGroup>();
        }

        textField.AddComponent<NullLayoutGroup>();
        state.AddComponent<NullLayoutGroup>();

        var contentSizeFitter = state.AddComponent<ContentSizeFitter>();
        // With width missing, the state grows sideways to fit the text, and fonts autosize only if
        // a height is given. The preferred width stays -1 when passed to SetPreferredSize.
        if( missingWidth )
        {
          if( !missingHeight ) textFieldBase.fontAutosize = true;
          contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
          internalPreferredHeight = sizeDelta.y;
        }
        // With height missing, the text wraps onto several lines and the state grows downward. The
        // preferred height stays -1 unless width was also missing, in which case both sizes come
        // from sizeDelta.
        if( missingHeight )
        {
          textFieldBase.multiline = true;
          contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
          internalPreferredWidth = sizeDelta.x;
        }
      }
      else
      {
        // With both sizes given, the text autosizes and wraps inside the fixed box, whose size is
        // passed on unchanged.
        textFieldBase.fontAutosize = true;
        textFieldBase.multiline = true;
        internalPreferredWidth = sizeDelta.x;
        internalPreferredHeight = sizeDelta.y;
      }

      SetPreferredSize( internalPreferredWidth, internalPreferredHeight );

      return state;
    }

    private string _caption;
  }
}
