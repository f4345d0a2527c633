/*
 * Defining the null-check symbol here keeps the ThrowIfNull calls below compiled in. Propagate
 * lets a component that received a pointer or drag event hand that event on to its ancestors. It
 * picks the matching ExecuteEvents function for T and passes it to Execute. Execute forwards the
 * event only if the calling component is the last enabled MonoBehaviour handler of that type on
 * its GameObject, then walks up the parent chain until some object handles it.
 */
#define ZALNONEX_PLATFORM_ENABLE_NULL_CHECKING

using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;
using System;

namespace Zalnonex.Platform.Extensions
{
  public static partial class IEventSystemHandlerExtensions
  {
    #region Propagate

    public static void Propagate<T>(this IEventSystemHandler instance, PointerEventData eventData) where T : IEventSystemHandler
    {
      instance.ThrowIfNull("instance");
      eventData.ThrowIfNull("eventData");

      // The handler must be a Component; any other implementer fails this cast with
      // InvalidCastException.
      GameObject parentGameObject = ((Component)instance).gameObject;

      // Events already marked used are not forwarded.
      if (!eventData.used && parentGameObject != null)
      {
        // The do/while(false) acts as a block that each matched case leaves with break, so only
        // unmatched types reach the throw.
        do
        {
          Type type = typeof(T);

          if (type == typeof(IPointerDownHandler))
          {
            // Recording the parent as pointerPress and marking the event click-eligible makes the
            // parent the pressed object held in the event data.
            Transform childTransform = parentGameObject.transform.parent;
            if (childTransform != null)
            {
              eventData.pointerPress = childTransform.gameObject;
              eventData.eligibleForClick = true;
            }

            Execute<T, IPointerDownHandler>(instance, parentGameObject, eventData, ExecuteEvents.pointerDownHandler);
            break;
          }

          if (type == typeof(IPointerUpHandler))
          {
            Execute<T, IPointerUpHandler>(instance, parentGameObject, eventData, ExecuteEvents.pointerUpHandler);
            break;
          }

          if (type == typeof(IPointerClickHandler))
          {
            Execute<T, IPointerClickHandler>(instance, parentGameObject, eventData, ExecuteEvents.pointerClickHandler);
            break;
          }

          // Enter and exit are accepted but not forwarded.
          if (type == typeof(IPointerEnterHandler) ||
              type == typeof(IPointerExitHandler))
          {
            break;
          }

          if (type == typeof(IBeginDragHandler))
          {
            Execute<T, IBeginDragHandler>(instance, parentGameObject, eventData, ExecuteEvents.beginDragHandler);
            break;
          }

          if (type == typeof(IDragHandler))
          {
            Execute<T, IDragHandler>(instance, parentGameObject, eventData, ExecuteEvents.dragHandler);
            break;
          }

          if (type == typeof(IEndDragHandler))
          {
            Execute<T, IEndDragHandler>(instance, parentGameObject, eventData, ExecuteEvents.endDragHandler);
            break;
          }

          // Some event types can't be propagated.
          throw new InvalidOperationException($@"The event type ""{type}"" cannot be propagated");

        } while (false);
      }
    }

    #endregion Propagate

    #region Internal

    internal static void Execute<T, THandler>(IEventSystemHandler instance, GameObject eventTarget, PointerEventData pointerEventData, ExecuteEvents.EventFunction<THandler> functor)
        where T : IEventSystemHandler
        where THandler : IEventSystemHandler
    {
      bool isEventHandler = false;
      THandler[] componentsOfType = eventTarget.GetComponents<THandler>();
      // Scanning from the end and stopping at the first enabled MonoBehaviour picks the last
      // enabled handler. Only that one forwards, so when several handlers on one object all call
      // Propagate, the event goes up once.
      for (int i = componentsOfType.Length - 1; i >= 0; i--)
      {
        THandler eventHandler = componentsOfType[i];
        if ((object)eventHandler is MonoBehaviour && (eventHandler as MonoBehaviour).enabled)
        {
          isEventHandler = (object)instance == (object)eventHandler;
          break;
        }
      }

      if (isEventHandler)
      {
        // Pass the event on to the nearest ancestor that handles it.
        for (Transform childTransform = eventTarget.transform.parent; childTransform != null; childTransform = childTransform.parent)
        {
          if (childTransform.gameObject == null ||
              ExecuteEvents.Execute<THandler>(childTransform.gameObject, pointerEventData, functor))
          {
            break;
          }
        }
      }
    }

    #endregion Internal
  }
}
