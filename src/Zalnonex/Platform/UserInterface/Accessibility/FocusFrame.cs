/*
 * Draws a rectangular outline around a focused screen area using immediate-mode GUI. Setting rect
 * caches a copy grown by the border on every side. OnGUI draws that copy with a nine-sliced style
 * whose texture Awake builds once, and it draws nothing while the stored rect has no area.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  using Extensions;

  public class FocusFrame : MonoBehaviour
  {
    #region Constants
    const int BORDER = 4;
    const int PADDING = 0;

    #endregion


    #region Properties
    public Rect? rect
    {
      set
      {
        // Example: a rect of (10, 20, 100, 50) is stored as an inflated rect of (6, 16, 108, 58),
        // because BORDER is 4 and PADDING is 0.
        if( value != null )
        {
          _rect = value.GetValueOrDefault();
          _inflatedRect = new Rect(
              _rect.position.x - BORDER - PADDING,
              _rect.position.y - BORDER - PADDING,
              _rect.size.x + BORDER * 2 + PADDING * 2,
              _rect.size.y + BORDER * 2 + PADDING * 2
          );
        }
        else
        {
          // Only _rect is zeroed here and the old inflated rect is kept, which is enough to hide
          // the frame because OnGUI checks _rect's size.
          _rect = new Rect( 0, 0, 0, 0 );
        }
      }
    }

    #endregion


    #region MonoBehaviours
    void Awake()
    {
      _styleTexture = MakeTexture( Color.clear, "00B0F0".ToColor(), BORDER );

      _style = new GUIStyle( GUIStyle.none );
      // A style border equal to the outline thickness keeps the outline edges unstretched while
      // only the centre of the texture scales with the box.
      _style.border = new RectOffset( BORDER, BORDER, BORDER, BORDER );
      _style.normal.background = _styleTexture;
    }

    void OnGUI()
    {
      if( _rect.size.x > 0 && _rect.size.y > 0 )
      {
        GUI.Box( _inflatedRect, "", _style );
      }
    }

    #endregion


    #region Static Methods
    static Texture2D MakeTexture( Color fillColor, Color outlineColor, int borderThickness )
    {
      // With a thickness of 4 the texture is 9 by 9 pixels. Index 9*4+4 = 40 is the middle pixel,
      // and it is the only one given the fill colour.
      int fullWidth = borderThickness * 2 + 1;
      int fullHeight = borderThickness * 2 + 1;

      Color[] pixels = new Color[fullWidth * fullHeight];
      for( int i = 0; i < pixels.Length; ++i )
      {
        pixels[i] = outlineColor;
      }

      pixels[(fullWidth * borderThickness) + borderThickness] = fillColor;

      var result = new Texture2D( fullWidth, fullHeight );
      // Point filtering stops the single fill pixel from blending into the outline when the
      // texture is stretched.
      result.filterMode = FilterMode.Point;
      result.SetPixels( pixels );
      result.Apply();

      return result;
    }

    #endregion


    #region Fields
    GUIStyle _style;
    Texture2D _styleTexture;

    Rect _rect;
    Rect _inflatedRect;
    #endregion
  }
}
