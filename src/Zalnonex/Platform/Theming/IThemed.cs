using System.Xml;

namespace Zalnonex.Platform.Theming
{
  /// <summary>
  /// An object styled by the theme: it receives the whole theme and the theme node of its own.
  /// </summary>
  public interface IThemed
  {
    XmlNode fullThemeXml { set; }
    XmlNode localThemeXml { set; }
  }
}
