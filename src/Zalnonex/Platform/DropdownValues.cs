/*
 * Fills a string list with the value of each public const field on an IValue type, and converts
 * implicitly to a string array.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Zalnonex.Platform {
	public class DropdownValues<T> : List<string> where T : IValue {
		public DropdownValues() {
			foreach (var fieldInfo in typeof(T).GetFields()) {
				// Only literal fields pass, so static readonly fields are skipped.
				if (fieldInfo.IsPublic && fieldInfo.IsLiteral && !fieldInfo.IsInitOnly) {
					Add((string)fieldInfo.GetValue(null));
				}
			}
		}

		/// <summary>
		/// Puts the extra value at index 0, ahead of the constants.
		/// </summary>
		public DropdownValues(string prependedValue) : this() {
			Insert(0, prependedValue);
		}

		public static implicit operator string[](DropdownValues<T> dropdownValues) {
			return dropdownValues.ToArray();
		}
	}
}
