using UnityEngine;
using UnityEngine.EventSystems;

namespace Zalnonex.Platform.Extensions
{
  public static class ComponentExtensions
  {
    /// True when the component exists and its GameObject is the event system's current selection.
    public static bool IsCurrentComponent(this Component instance)
    {
      return instance != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == instance.gameObject;
    }
  }
}
