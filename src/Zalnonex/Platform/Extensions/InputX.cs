/*
 * Wraps UnityEngine's Input class in small queries about mouse buttons, modifier keys and pointer
 * position. Each call reads the current frame's input state: the Down methods are true only in the
 * frame a key went down, the others while it is held. Control checks switch to the Command keys on
 * macOS. The combined and Only modifier tests build on the single-key methods.
 */
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
  public static class InputX
  {
    #region Constructors

    static InputX()
    {
    }
    #endregion Constructors

    #region Methods

    public static bool AnyMouseButton()
    {
      return (Input.GetKey(KeyCode.Mouse0) ||
              Input.GetKey(KeyCode.Mouse1) ||
              Input.GetKey(KeyCode.Mouse2) ||
              Input.GetKey(KeyCode.Mouse3) ||
              Input.GetKey(KeyCode.Mouse4) ||
              Input.GetKey(KeyCode.Mouse5) ||
              Input.GetKey(KeyCode.Mouse6));
    }

    public static bool AnyMouseButtonDown()
    {
      return (Input.GetKeyDown(KeyCode.Mouse0) ||
              Input.GetKeyDown(KeyCode.Mouse1) ||
              Input.GetKeyDown(KeyCode.Mouse2) ||
              Input.GetKeyDown(KeyCode.Mouse3) ||
              Input.GetKeyDown(KeyCode.Mouse4) ||
              Input.GetKeyDown(KeyCode.Mouse5) ||
              Input.GetKeyDown(KeyCode.Mouse6));
    }

    public static bool AnyModifierPresssed()
    {
      return (AltPressed() ||
              ControlPressed() ||
              ShiftPressed());
    }

    public static bool AltPressed()
    {
      return (Input.GetKey(KeyCode.LeftAlt) ||
              Input.GetKey(KeyCode.RightAlt));
    }

    public static bool ControlPressed()
    {
      // On macOS the Command keys stand in for Control, so every method built on this one,
      // including AnyModifierPresssed and OnlyControlPressed, treats Command as Control there;
      // KeyCodeExtensions.IsControlKey does not.
      if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
      {
        return (Input.GetKey(KeyCode.LeftCommand) ||
                Input.GetKey(KeyCode.RightCommand));
      }
      else
      {
        return (Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.RightControl));
      }
    }

    public static bool ControlDown()
    {
      if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
      {
        return (Input.GetKeyDown(KeyCode.LeftCommand) ||
                Input.GetKeyDown(KeyCode.RightCommand));
      }
      else
      {
        return (Input.GetKeyDown(KeyCode.LeftControl) ||
                Input.GetKeyDown(KeyCode.RightControl));
      }
    }

    public static bool ShiftPressed()
    {
      return (Input.GetKey(KeyCode.RightShift) ||
              Input.GetKey(KeyCode.LeftShift));
    }

    /// <summary>
    /// True only when Alt is the sole modifier held, so Alt+Shift returns false.
    /// </summary>
    public static bool OnlyAltPressed()
    {
      return (AltPressed() &&
             !ControlPressed() &&
             !ShiftPressed());
    }

    public static bool OnlyControlPressed()
    {
      return (ControlPressed() &&
             !AltPressed() &&
             !ShiftPressed());
    }

    public static bool OnlyShiftPressed()
    {
      return (ShiftPressed() &&
             !AltPressed() &&
             !ControlPressed());
    }

    public static bool MouseMoving()
    {
      // Any nonzero mouse delta on either axis this frame counts as movement.
      return (Input.GetAxis("Mouse X") != 0 ||
              Input.GetAxis("Mouse Y") != 0);
    }

    public static bool MouseOverWindow()
    {
      Vector3 mouse = Input.mousePosition;
      float width = Screen.width;
      float height = Screen.height;
      // Upper bounds are exclusive, so a pointer at exactly Screen.width or Screen.height counts
      // as outside the window.
      return (mouse.x >= 0 && mouse.x < width &&
              mouse.y >= 0 && mouse.y < height);
    }

    #endregion Methods
  }
}
