/*
 * Fixed set of ten keys, built once in the static constructor: the four arrows, Return,
 * KeypadEnter, Escape, Tab, Home and End. Test reports whether a key is one of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
  public static class ValidKeyCode
  {
    private static List<KeyCode> _validKeyCodes;

    static ValidKeyCode()
    {
      _validKeyCodes = new List<KeyCode>();
      _validKeyCodes.Add(KeyCode.UpArrow);
      _validKeyCodes.Add(KeyCode.DownArrow);
      _validKeyCodes.Add(KeyCode.RightArrow);
      _validKeyCodes.Add(KeyCode.LeftArrow);
      _validKeyCodes.Add(KeyCode.KeypadEnter);
      _validKeyCodes.Add(KeyCode.Return);
      _validKeyCodes.Add(KeyCode.Escape);
      _validKeyCodes.Add(KeyCode.Tab);
      _validKeyCodes.Add(KeyCode.Home);
      _validKeyCodes.Add(KeyCode.End);
    }

    /// <summary>
    /// Any key not listed, such as Space, returns false.
    /// </summary>
    public static bool Test(KeyCode keyCode)
    {
      return _validKeyCodes.Contains(keyCode);
    }
  }
}
