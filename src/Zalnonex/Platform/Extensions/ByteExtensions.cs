/*
 * Converts a byte to two uppercase hex digits, high nibble first: 0xAF gives "AF".
 */
namespace Zalnonex.Platform.Extensions
{
    public static class ByteExtensions
    {
        static string HEX_ALPHABET = "0123456789ABCDEF";

        public static string ToHex(this byte instance)
        {
            char[] hex = new char[2];

            hex[0] = HEX_ALPHABET[instance >> 0x04];
            hex[1] = HEX_ALPHABET[instance & 0xf];

            return new string(hex);
        }
    }
}
