/*
 * Component that stores a GameObject's accessibility description: label, value, hint, role, role
 * text, object type and whether it can take focus, each as a plain stored property.
 */
using UnityEngine;
using UnityEngine.Accessibility;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public class Accessible : MonoBehaviour, IAccessible
  {
    #region Properties
    public string hint
    {
      set => _hint = value;
      get => _hint;
    }

    public bool focusable
    {
      set => _focusable = value;
      get => _focusable;
    }

    public string label
    {
      set => _label = value;
      get => _label;
    }

    public string value
    {
      set => _value = value;
      get => _value;
    }


    public IAccessible.ObjectType objectType
    {
      set => _objectType = value;
      get => _objectType;
    }

    public AccessibilityRole role
    {
      set => _role = value;
      get => _role;
    }

    public string roleText
    {
      set => _roleText = value;
      get => _roleText;
    }

    GameObject IAccessible.gameObject => gameObject;

    #endregion


    #region Instance Methods

    /// <summary>
    /// Builds the screen-reader sentence from label, value, role text and hint, passed in that
    /// order; role and objectType play no part in it.
    /// </summary>
    public string ToString()
    {
      return ScreenReader.GetTextToSay( label, value, roleText, hint );
    }

    #endregion


    #region Fields
    /// <summary>
    /// Objects can take focus unless this is switched off, and the text fields start empty rather
    /// than null.
    /// </summary>
    bool _focusable = true;
    string _hint = "";
    string _label = "";
    string _value = "";
    IAccessible.ObjectType _objectType;
    AccessibilityRole _role;
    string _roleText = "";
    #endregion
  }
}
