/*
 * Builds a button whose four states are 40 by 40 red RawImages in fixed shades, ignoring any state
 * colours in the XML. It then registers its tooltip for accessibility and reports initialization.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.UserInterface.Buttons
{
  public class UnknownButton : ButtonBase
  {
    protected override void Start()
    {
      base.Start();

      gameObject.AddComponent<RectTransform>( xml.SelectSingleNode( "rect_transform" ) );

      defaultState = MakeState( new Color( .8f, 0f, 0f ) );
      hoveredState = MakeState( new Color( 1f, 0f, 0f ) );
      pressedState = MakeState( new Color( .6f, 0f, 0f ) );
      // The disabled state uses the default shade at quarter opacity.
      disabledState = MakeState( new Color( .8f, 0f, 0f, .25f ) );

      tooltipText = xml.GetString( "tooltip_text" ).CleanUp( false );
      gameObject.AddAccessible( IAccessible.ObjectType.ButtonUnknown, xml, null, null, tooltipText != "" ? tooltipText : null );

      DispatchInitializedEvent();
    }

    private GameObject MakeState( Color color )
    {
      var state = new GameObject();

      var rawImage = state.AddComponent<RawImage>();
      rawImage.color = color;

      // RawImage requires a RectTransform, so Unity added one when the image was attached and this
      // lookup finds it.
      state.GetComponent<RectTransform>().sizeDelta = new Vector2( 40, 40 );

      SetPreferredSize( 40, 40 );

      return state;
    }
  }
}
