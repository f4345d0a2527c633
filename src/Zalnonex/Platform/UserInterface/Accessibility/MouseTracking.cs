/*
 * Finds which controllable the mouse is over and raises OnHoveredItemChange when that item
 * changes. On each frame with mouse movement, Update converts the cursor to world space with the
 * main camera and sorts a copy of the supplied controllables by draw order. It then tests the
 * rects of each accessible-focusable one. The chosen item is remembered between frames, so the
 * event fires only when the hovered item changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  using InputEventProcessors.KeyboardControl;

  // Track hovered over items and reading its information
  public class MouseTracking : MonoBehaviour
  {
    #region Properties
    /// <summary>
    /// Replaces the whole list. Update sorts a copy of it, so the caller's list is never reordered.
    /// </summary>
    public List<IControllable> controllables { set => _controllables = value; }
    #endregion


    #region Events
    public event Action<IControllable> OnHoveredItemChange { add => _onHoveredItemChange += value; remove => _onHoveredItemChange -= value; }

    event Action<IControllable> _onHoveredItemChange;
    #endregion


    #region MonoBehaviours
    void Update()
    {
      // Nothing is recomputed while the mouse is still, so the hovered item stays the same even if
      // content moves under the cursor.
      if( Input.mousePositionDelta != Vector3.zero )
      {
        bool currControllableExists = false;
        bool currControllableChanged = false;

        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint( Input.mousePosition );

        IControllable newCurrentItem = null;

        List<IControllable> sortedList = new List<IControllable>( _controllables );
        sortedList.DrawOrderSort();

        foreach( var controllable in sortedList )
        {
          if( controllable.gameObject.IsAccessibleFocusble() ) // Does the gameObject have a component attached that is enabled and has focusable enabled as well.
          {
            bool contains = false;

            foreach( Rect rect in controllable.rects )
            {
              if( rect.Contains( mouseWorldPos ) )
              {
                contains = true;

                break;
              }
            }

            if( contains )
            {
              // A Link wins outright and ends the search, while any other hit counts only if
              // nothing was found yet. Example: if sorting gives [panel, link] and both are under
              // the cursor, the link is chosen.
              if( controllable.type == IControllable.Type.Link )
              {
                newCurrentItem = controllable;

                break;
              }
              else if( newCurrentItem == null )
              {
                newCurrentItem = controllable;
              }
            }
          }
        }

        currControllableExists = newCurrentItem != null;
        // The remembered item changes whenever a different one is hovered, even if the event below
        // cannot be raised for it.
        if( currControllableExists && _currentlyMousedOverControllable != newCurrentItem )
        {
          currControllableChanged = true;
          _currentlyMousedOverControllable = newCurrentItem;
        }

        if( currControllableChanged )
        {
          // The event is skipped for items without an accessibility node and when no handler is
          // subscribed.
          if( _currentlyMousedOverControllable != null && _currentlyMousedOverControllable.accessibilityNode != null && _onHoveredItemChange != null )
          {
            _onHoveredItemChange( _currentlyMousedOverControllable );
          }
        }
        else if( !currControllableExists ) // if the currentControllable becomes null then we should make it null to stop re-reading it when we go something else.
        {
          _currentlyMousedOverControllable = null;
        }
      }
    }
    #endregion


    #region Fields
    List<IControllable> _controllables = new List<IControllable>();
    IControllable _currentlyMousedOverControllable;
    #endregion
  }
}
