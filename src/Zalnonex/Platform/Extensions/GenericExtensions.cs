/*
 * Supplies guard methods that throw ArgumentNullException or ArgumentException when a reference, a
 * Nullable<T> or a string is null, or when a string is empty. Every guard carries [Conditional] on
 * the symbol below, so the C# compiler drops calls to it unless the calling file or project
 * defines that symbol; the other extension files here do that with #define at their top. Each
 * guard comes in three overloads: no name, a parameter name, and a parameter name plus a message.
 * When the name is null or empty, the message falls back to the type name built by TypeName.
 */
using System;
using Conditional = System.Diagnostics.ConditionalAttribute;

namespace Zalnonex.Platform.Extensions
{
  public static class GenericExtensions
  {
    /// <summary>
    /// Callers must #define this exact text. A misspelling silently removes every check from that
    /// file.
    /// </summary>
    private const string NULL_CHECK_SYMBOL = "ZALNONEX_PLATFORM_ENABLE_NULL_CHECKING";

    #region Null Checks

    // Null checked type T
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNull<T>(this T instance) where T : class
    {
      if (null == instance)
      {
        throw new ArgumentNullException(null, $"Type: {TypeName(instance)}");
      }
    }

    // Null checked type Nullable<T>
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNull<T>(this Nullable<T> instance) where T : struct
    {
      // Comparing a Nullable<T> with null is true exactly when it has no value. TypeName then sees
      // its T as the nullable type itself, so the message names the generic type, e.g.
      // "Nullable`1" rather than "Int32".
      if (instance == null)
      {
        throw new ArgumentNullException(null, $"Type: {TypeName(instance)}");
      }
    }

    // Null and Empty checked of string
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNullOrEmpty(this string instance)
    {
      if (instance == null)
      {
        throw new ArgumentNullException(null, $"Type: {TypeName(instance)}");
      }

      // Only the exact empty string fails; whitespace such as " " passes. The "Type: String" text
      // goes into ArgumentException's second argument, which is its parameter name, not its
      // message.
      if (instance == "")
      {
        throw new ArgumentException("Cannot be an empty string.", $"Type: {TypeName(instance)}");
      }
    }


    // Null checked type T
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNull<T>(this T instance, string parameterName) where T : class
    {
      if (null == instance)
      {
        // A null name and an empty name both fall back to the type-name message, so passing ""
        // behaves like the one-argument overload.
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentNullException(parameterName);
        }
        else
        {
          throw new ArgumentNullException(null, $"Type: {TypeName(instance)}");
        }
      }
    }

    // Null checked type Nullable<T>
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNull<T>(this Nullable<T> instance, string parameterName) where T : struct
    {
      if (instance == null)
      {
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentNullException(parameterName);
        }
        else
        {
          throw new ArgumentNullException(null, $"Type: {TypeName(instance)}");
        }
      }
    }

    // Null and Empty checked of string
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNullOrEmpty(this string instance, string parameterName)
    {
      if (instance == null)
      {
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentNullException(parameterName);
        }
        else
        {
          throw new ArgumentNullException(null, $"Type: {TypeName(instance)}");
        }
      }

      if (instance == "")
      {
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentException("Cannot be an empty string.", parameterName);
        }
        else
        {
          throw new ArgumentException("Cannot be an empty string.", $"Type: {TypeName(instance)}");
        }
      }
    }


    // Null checked type T
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNull<T>(this T instance, string parameterName, string message) where T : class
    {
      if (null == instance)
      {
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentNullException(parameterName, message);
        }
        else
        {
          // With no usable parameter name, the caller's message is kept by appending it on a new
          // line after the type name.
          throw new ArgumentNullException(null, $"Type: {TypeName(instance)}\n{message}");
        }
      }
    }

    // Null checked type Nullable<T>
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNull<T>(this Nullable<T> instance, string parameterName, string message) where T : struct
    {
      if (instance == null)
      {
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentNullException(parameterName, message);
        }
        else
        {
          throw new ArgumentNullException(null, $"Type: {TypeName(instance)}\n{message}");
        }
      }
    }

    // Null and Empty checked of string
    [Conditional(NULL_CHECK_SYMBOL)]
    public static void ThrowIfNullOrEmpty(this string instance, string parameterName, string message)
    {
      if (instance == null)
      {
        if (parameterName != null && parameterName != "")
        {
          throw new ArgumentNullException(parameterName, message);
        }
        else
        {
          throw new ArgumentNullException(null, $"Type: {TypeName(instance)}\n{message}");
        }
      }

      if (instance == "")
      {
        if (parameterName != null && parameterName != "")
        {
          // Here the caller's message replaces the default empty-string text.
          throw new ArgumentException(message, parameterName);
        }
        else
        {
          throw new ArgumentException(message, $"Type: {TypeName(instance)}");
        }
      }
    }

    #endregion Null Checks

    /// <summary>
    /// Uses the runtime type when obj is non-null and the static T otherwise, because GetType
    /// cannot be called on null. For example, a null string typed as object yields "Object", while
    /// "" typed as object yields "String".
    /// </summary>
    private static string TypeName<T>(T obj)
    {
      Type type;
      if (obj == null)
      {
        type = typeof(T);
      }
      else
      {
        type = obj.GetType();
      }
      return type.Name;
    }
  }
}
