/*
 * Read-only contract exposing a GameObject, the selected unit, version, edition, type, lap and
 * theme, jump targets for SOA, page and branch, a content URL and a passcode, all of them strings
 * except the GameObject.
 */
using UnityEngine;

namespace Zalnonex.Platform
{
  public interface ILocationProvider
  {
    GameObject gameObject { get; }
    string selectedUnitName { get; }
    string selectedLetterVersion { get; }
    string selectedEditionNumber { get; }
    string selectedXtype { get; }
    string selectedLapNumber { get; }
    string selectedThemeName { get; }
    string jumpSoaNumber { get; }
    string jumpPageNumber { get; }
    string jumpBranchNumber { get; }
    string jumpBranchPartNumber { get; }
    string contentUrl { get; }
    string passcode { get; }
  }
}
