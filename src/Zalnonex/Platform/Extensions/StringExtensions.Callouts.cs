using System;
using Zalnonex.Platform.Callouts;

namespace Zalnonex.Platform.Extensions
{
	public static partial class StringExtensions
	{
		//-------------------------------------------------------------------------------
		// Callout arrow types (labels/@type, @begin_type, @end_type)

		/// <summary>
		/// The callout arrow type named by a labels type; a straight arrow when the name is not an arrow type.
		/// </summary>
		public static CalloutArrow.ArrowType ToArrowType(this string instance)
		{
			return ParseName(instance, CalloutArrow.ArrowType.straight);
		}

		/// <summary>
		/// The head type named by a labels begin or end type; when none is named, the end of an arrow gets an
		/// arrowhead and the beginning none.
		/// </summary>
		public static CalloutArrow.HeadType ToHeadType(this string instance, bool isEnd)
		{
			return ParseName(instance, isEnd ? CalloutArrow.HeadType.arrow : CalloutArrow.HeadType.none);
		}

		static T ParseName<T>(string name, T defaultValue) where T : struct, Enum
		{
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if (string.Equals(value.ToString(), name?.Trim(), StringComparison.OrdinalIgnoreCase)) return value;
			}
			return defaultValue;
		}
	}
}
