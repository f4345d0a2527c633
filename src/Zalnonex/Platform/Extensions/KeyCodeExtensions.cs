/*
 * Sorts Unity KeyCode values into groups such as arrows, digits, letters, modifiers and
 * whitespace. The static constructor fills the arrow and digit lists once, before any method first
 * runs, and the list-based tests search those lists. The other tests compare against fixed key
 * codes or a range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
  public static class KeyCodeExtensions
  {
    #region Constants and Statics

    private static readonly List<KeyCode> _arrows;
    private static readonly List<KeyCode> _numbers;
    private static readonly List<KeyCode> _letters;

    #endregion Constants and Statics

    #region Constructors

    static KeyCodeExtensions()
    {
      _arrows = new List<KeyCode>();
      _arrows.Add(KeyCode.LeftArrow);
      _arrows.Add(KeyCode.RightArrow);
      _arrows.Add(KeyCode.UpArrow);
      _arrows.Add(KeyCode.DownArrow);

      _numbers = new List<KeyCode>();
      _numbers.Add(KeyCode.Alpha0);
      _numbers.Add(KeyCode.Alpha1);
      _numbers.Add(KeyCode.Alpha2);
      _numbers.Add(KeyCode.Alpha3);
      _numbers.Add(KeyCode.Alpha4);
      _numbers.Add(KeyCode.Alpha5);
      _numbers.Add(KeyCode.Alpha6);
      _numbers.Add(KeyCode.Alpha7);
      _numbers.Add(KeyCode.Alpha8);
      _numbers.Add(KeyCode.Alpha9);

      // Digit keys include both the top row and the keypad, so Keypad5 counts as a number key.
      _numbers.Add(KeyCode.Keypad0);
      _numbers.Add(KeyCode.Keypad1);
      _numbers.Add(KeyCode.Keypad2);
      _numbers.Add(KeyCode.Keypad3);
      _numbers.Add(KeyCode.Keypad4);
      _numbers.Add(KeyCode.Keypad5);
      _numbers.Add(KeyCode.Keypad6);
      _numbers.Add(KeyCode.Keypad7);
      _numbers.Add(KeyCode.Keypad8);
      _numbers.Add(KeyCode.Keypad9);
    }

    #endregion Constructors

    #region Methods

    public static bool IsArrowKey(this KeyCode instance)
    {
      return _arrows.Contains(instance);
    }

    public static bool IsNavigationKey(this KeyCode instance)
    {
      // Tab counts as navigation here and also as whitespace in IsWhitespaceKey.
      return (instance.IsArrowKey() ||
              instance == KeyCode.Home ||
              instance == KeyCode.End ||
              instance == KeyCode.Tab ||
              instance == KeyCode.PageDown ||
              instance == KeyCode.PageUp);
    }

    public static bool IsNumberKey(this KeyCode instance)
    {
      return _numbers.Contains(instance);
    }

    public static bool IsLetterKey(this KeyCode instance)
    {
      // Relies on KeyCode.A through KeyCode.Z being consecutive enum values; digit and keypad
      // codes fall outside that range.
      return (instance >= KeyCode.A && instance <= KeyCode.Z);
    }

    public static bool IsModifierKey(this KeyCode instance)
    {
      return (instance.IsAltKey() ||
              instance.IsControlKey() ||
              instance.IsShiftKey());
    }

    public static bool IsAltKey(this KeyCode instance)
    {
      return (instance == KeyCode.LeftAlt ||
              instance == KeyCode.RightAlt);
    }

    /// <summary>
    /// Only the Control keys match here; the Command keys that InputX.ControlPressed uses on macOS
    /// are not counted as modifiers.
    /// </summary>
    public static bool IsControlKey(this KeyCode instance)
    {
      return (instance == KeyCode.LeftControl ||
              instance == KeyCode.RightControl);
    }

    public static bool IsShiftKey(this KeyCode instance)
    {
      return (instance == KeyCode.LeftShift ||
              instance == KeyCode.RightShift);
    }

    public static bool IsEnterKey(this KeyCode instance)
    {
      // Both the main Return key and the keypad Enter count as Enter.
      return (instance == KeyCode.KeypadEnter ||
              instance == KeyCode.Return);
    }

    public static bool IsWhitespaceKey(this KeyCode instance)
    {
      return (instance == KeyCode.KeypadEnter ||
              instance == KeyCode.Return ||
              instance == KeyCode.Space ||
              instance == KeyCode.Tab);
    }

    #endregion Methods
  }
}
