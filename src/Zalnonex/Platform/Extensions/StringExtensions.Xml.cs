using System.Xml;

namespace Zalnonex.Platform.Extensions
{
	public static partial class StringExtensions
	{
		/// <summary>
		/// Creates an <see cref="XmlNode"/> from this XML string.
		/// </summary>
		public static XmlNode Create(this string instance, bool preserveWhitespace = false)
		{
			return XmlNodeExtensions.Create(instance, preserveWhitespace);
		}

		/// <summary>
		/// Creates an <see cref="XmlNode"/> from this XML string, owned by the given document.
		/// </summary>
		public static XmlNode Create(this string instance, XmlDocument ownerDocument)
		{
			return XmlNodeExtensions.Create(instance, ownerDocument);
		}
	}
}
