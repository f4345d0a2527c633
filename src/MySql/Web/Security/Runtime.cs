/*
 * Checks once, on the first read of IsMono, whether the Mono runtime type is present and caches
 * the answer for later reads.
 */
using System;

namespace MySql.Web.Security
{
  internal static class Runtime
  {
    static bool inited = false;
    static bool isMono;

    public static bool IsMono
    {
      get
      {
        if (!inited)
          Init();
        return isMono;
      }
    }

    #region Methods


    private static void Init()
    {
      isMono = Type.GetType("Mono.Runtime") != null;
      inited = true;
    }

    #endregion
  }
}
