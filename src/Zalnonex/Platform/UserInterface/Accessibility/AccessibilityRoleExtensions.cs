/*
 * Looks up spoken text for an accessibility role in theme XML, keyed by the role's enum name in
 * lower case. For example, AccessibilityRole.Button is looked up under "button".
 */
using System.Xml;
using UnityEngine.Accessibility;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public static class AccessibilityRoleExtensions
  {
    #region Constants
    const string THEME_TEXT_MISSING = "missing";

    #endregion


    #region Static Methods
    public static void Validate()
    {
    }

    public static string GetThemedText( this AccessibilityRole instance, XmlNode localThemeXml )
    {
      if( localThemeXml != null )
      {
        string strMissing = "";
        return localThemeXml.GetString( instance.ToString().ToLower(), strMissing ).CleanUp( false );
      }

      // Without theme XML no lookup happens and the result is an empty string, not null.
      return "";
    }

    #endregion
  }
}
