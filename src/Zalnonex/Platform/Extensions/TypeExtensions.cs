using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalnonex.Platform.Extensions {

  /// <summary>
  ///   Type extension methods
  /// </summary>
  public static class TypeExtensions {

    /// <summary>
    ///   Get the list of "constants" from the type.
    /// </summary>
    /// 
    /// <param name="type">
    ///   The type reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the list of constants from the type.
    /// </returns>
    public static List<FieldInfo> GetConstants(this Type type) {
      List<FieldInfo> fieldInfos = new List<FieldInfo>();
      foreach (FieldInfo fi in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)) {
        // Const fields are literal and not init-only, so static readonly fields are excluded.
        // FlattenHierarchy adds public constants declared on base types.
        if (fi.IsLiteral && !fi.IsInitOnly) {
          fieldInfos.Add(fi);
        }
      }
      return fieldInfos;
    }
  }
}
