using System.Xml;
using UnityEngine;

namespace Zalnonex.Platform.Theming
{
  /// <summary>
  /// An object built from a node of the course content.
  /// </summary>
  public interface IXmlDriven
  {
    XmlNode xml { get; set; }
    GameObject gameObject { get; }
  }
}
