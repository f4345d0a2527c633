/*
 * Copies a node's role, text, state, frame and interaction flags onto another node and returns the
 * target so calls can chain; the node's children are not among the copied properties.
 */
using UnityEngine.Accessibility;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public static class AccessibilityNodeExtensions
  {
    #region Static Methods
    public static AccessibilityNode CopyFrom(
        this AccessibilityNode instance,
        AccessibilityNode other
    )
    {
      instance.role = other.role;
      instance.value = other.value;
      instance.hint = other.hint;
      instance.state = other.state;
      instance.label = other.label;
      instance.frame = other.frame;
      instance.isActive = other.isActive;
      instance.allowsDirectInteraction = other.allowsDirectInteraction;
      instance.frameGetter = other.frameGetter;
      return instance;
    }

    #endregion
  }
}
