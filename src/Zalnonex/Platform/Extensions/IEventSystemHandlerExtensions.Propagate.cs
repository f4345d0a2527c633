/*
 * Lets a pointer or drag handler pass on the event it is handling without naming its type:
 * Propagate finds the calling handler method on the call stack and forwards to the matching
 * Propagate<T>.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.Extensions
{
  public static partial class IEventSystemHandlerExtensions
  {
    #region Propagate

    /// Propagates the event that the calling handler method (OnPointerDown, OnDrag, ...) is handling.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Propagate(this IEventSystemHandler instance, PointerEventData eventData)
    {
      // StackTrace(1) skips Propagate's own frame, which NoInlining keeps in place. Frames are
      // searched outward and the first handler name decides; no match forwards nothing.
      foreach (StackFrame frame in new StackTrace(1).GetFrames())
      {
        switch (frame.GetMethod()?.Name)
        {
          case "OnPointerDown": instance.Propagate<IPointerDownHandler>(eventData); return;
          case "OnPointerUp": instance.Propagate<IPointerUpHandler>(eventData); return;
          case "OnPointerClick": instance.Propagate<IPointerClickHandler>(eventData); return;
          case "OnBeginDrag": instance.Propagate<IBeginDragHandler>(eventData); return;
          case "OnDrag": instance.Propagate<IDragHandler>(eventData); return;
          case "OnEndDrag": instance.Propagate<IEndDragHandler>(eventData); return;
        }
      }
    }

    #endregion Propagate
  }
}
