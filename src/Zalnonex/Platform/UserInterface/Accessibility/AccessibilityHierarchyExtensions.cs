/*
 * Flattens an accessibility hierarchy into a list in depth-first, pre-order sequence: each root is
 * added, then all of its descendants, before the next root.
 */
using System.Collections.Generic;
using UnityEngine.Accessibility;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public static class AccessibilityHierarchyExtensions
  {
    #region Instance Methods
    public static List<AccessibilityNode> ToList( this AccessibilityHierarchy instance )
    {
      var list = new List<AccessibilityNode>();
      foreach( var rootNode in instance.rootNodes ) Recurse( rootNode );
      return list;

      // The local function closes over list, so every recursive call appends to the same result.
      void Recurse( AccessibilityNode node )
      {
        list.Add( node );
        foreach( var child in node.children ) Recurse( child );
      }
    }

    #endregion
  }
}
