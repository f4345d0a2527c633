/*
 * Cursor component using the theme's "clickable" cursor image and hotspot.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors
{
  using UnityEngine;

  [DisallowMultipleComponent]
  public class FingerCursor : CursorBase
  {
    protected override string localXmlXpath { get { return "template_component/cursors/clickable"; } }
  }
}
