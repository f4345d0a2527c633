/*
 * Builds a button drawn as a speech bubble from its XML description. Start sets up the root's
 * RectTransform, a fully transparent RawImage and a NullLayoutGroup. It then builds four visual
 * states that differ only in colour, sizes the root, registers accessibility info and reports
 * initialization last.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.UserInterface.Buttons
{
  public class SpeechBubbleButton : ButtonBase
  {
    protected override void Start()
    {
      base.Start();

      gameObject.AddComponent<RectTransform>( xml.SelectSingleNode( "rect_transform" ) );
      // Alpha 0 makes this image invisible; the visible bubble comes from the state objects.
      gameObject.AddComponent<RawImage>().color = new Color( 1f, 1f, 1f, 0f );
      gameObject.AddComponent<NullLayoutGroup>();

      // All four states read the same XML size, so each MakeState call passes the same values to
      // SetPreferredSize.
      defaultState = MakeState( xml.GetColor( "states/default" ) );
      hoveredState = MakeState( xml.GetColor( "states/hovered" ) );
      pressedState = MakeState( xml.GetColor( "states/pressed" ) );
      disabledState = MakeState( xml.GetColor( "states/disabled" ) );

      tooltipText = xml.GetString( "tooltip_text" ).CleanUp( false );
      // Runs after the states are built, because MakeState is what calls SetPreferredSize with the
      // graphic's size.
      gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2( preferredWidth, preferredHeight );
      // The spoken text comes from the XML caption, with the tooltip as the second lookup argument
      // when it is non-empty, otherwise null.
      gameObject.AddAccessible( IAccessible.ObjectType.ButtonSpeechBubble, xml, null, null, xml.GetString( "text_field_base/text", tooltipText != "" ? tooltipText : null ) );

      // Dispatched only after every component and state exists.
      DispatchInitializedEvent();
    }

    private GameObject MakeState( Color color )
    {
      var state = new GameObject();
      state.AddComponent<RectTransform>();

      // The child named "Graphic" carries the bubble drawing, while the state root only lays it
      // out.
      var graphicGameObject = new GameObject( "Graphic" );
      graphicGameObject.transform.SetParent( state.transform, false );
      graphicGameObject.AddComponent<RectTransform>( xml.SelectSingleNode( "rect_transform" ) );

      var graphicLayoutElement = graphicGameObject.AddComponent<LayoutElement>();

      // A zero width or height from the XML is replaced by 40 further down, before
      // SetPreferredSize is called.
      graphicLayoutElement.preferredWidth = xml.GetFloat( "rect_transform/width" );
      graphicLayoutElement.preferredHeight = xml.GetFloat( "rect_transform/height" );

      var rawImageSpeechBubble = graphicGameObject.AddComponent<RawImageSpeechBubble>();
      rawImageSpeechBubble.color = color;
      // The bubble's shape factors are fixed for every speech bubble button and are not read from
      // the XML.
      rawImageSpeechBubble.strokeWidthFactor = 0.08f;
      rawImageSpeechBubble.cornerRadiusFactor = 0.2f;
      rawImageSpeechBubble.cornerSegmentCount = 8;
      rawImageSpeechBubble.tailWidthFactor = 0.22f;
      rawImageSpeechBubble.tailHeightFactor = 0.22f;
      rawImageSpeechBubble.tailPositionFactor = 0.25f;

      // The fill is the state colour blended with white at factor 0.5, and its alpha is then
      // forced to 0.5.
      var fillColor = color.Blend( Color.white, 0.5f );
      fillColor.a = 0.5f;
      rawImageSpeechBubble.fillColor = fillColor;
      rawImageSpeechBubble.fillEnabled = true;

      // A layout group with no forced expansion, together with preferred-size fitting on both
      // axes, sizes each state to the graphic's preferred size. Example: an XML size of 0 by 60
      // yields a 40 by 60 graphic.
      var horizontalLayoutGroup = state.AddComponent<HorizontalLayoutGroup>();
      horizontalLayoutGroup.childForceExpandWidth = false;
      horizontalLayoutGroup.childForceExpandHeight = false;

      var contentSizeFitter = state.AddComponent<ContentSizeFitter>();
      contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
      contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

      if( graphicLayoutElement.preferredWidth == 0f ) graphicLayoutElement.preferredWidth = 40f;
      if( graphicLayoutElement.preferredHeight == 0f ) graphicLayoutElement.preferredHeight = 40f;

      SetPreferredSize( graphicLayoutElement.preferredWidth, graphicLayoutElement.preferredHeight );

      return state;
    }
  }
}
