/*
 * Character helpers: a fixed-list whitespace test and a lookup from a character to the Unity
 * KeyCode with the same numeric value.
 */
namespace Zalnonex.Platform.Extensions
{
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public static class CharExtensions
    {
        /// <summary>
        /// Returns true only for the listed code points: tab, line feed, vertical tab, form feed,
        /// carriage return, space, and the listed Unicode spaces and line/paragraph separators.
        /// Every other character, including other control characters, gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsWhiteSpace(this char instance)
        {
            switch (instance)
            {
                case '\n':
                case '\v':
                case '\f':
                case '\r':
                case ' ':
                case '\x0085':
                case '\x00A0':
                case '\u1680':
                case '\u2000':
                case '\u2001':
                case '\u2002':
                case '\u2003':
                case '\u2004':
                case '\u2005':
                case '\u2006':
                case '\u2007':
                case '\u2008':
                case '\u2009':
                case '\u200A':
                case '\u2028':
                case '\u2029':
                case '\u202F':
                case '\u205F':
                case '\u3000':
                case '\t':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Line feed is mapped to KeyCode.Return explicitly, because Return's value is 13, the
        /// carriage return. Other characters go through a linear scan of every KeyCode value and
        /// the first equal one wins, so 'a' (97) gives KeyCode.A. No match leaves 0 (KeyCode.None).
        /// </summary>
        public static KeyCode ToKeyCode(this char instance)
        {
            KeyCode key = 0;

            if (instance == '\n')
            {
                key = KeyCode.Return;
            }
            else
            {
                foreach (KeyCode kc in System.Enum.GetValues(typeof(KeyCode)))
                {
                    if (instance == (int)kc)
                    {
                        key = kc;
                        break;
                    }
                }
            }

            return key;
        }
    }
}
