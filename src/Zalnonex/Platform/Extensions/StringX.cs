using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// String comparers. Each returns -1, 0 or 1 (XmlNodeListExtensions.Sort relies on exactly these values).
	/// </summary>
	public static class StringX
	{
		/// <summary>
		/// Ordinal order.
		/// </summary>
		public class AlphabeticSorter : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				return Math.Sign(string.CompareOrdinal(x, y));
			}
		}

		/// <summary>
		/// Ordinal order, ignoring case.
		/// </summary>
		public class AlphabeticSorterCaseInsensitive : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				return Math.Sign(string.Compare(x, y, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Natural order: runs of digits compare by their value ("2" &lt; "10", "item 9" &lt; "item 10"), the rest ordinally.
		/// </summary>
		public class NumericSorter : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				return CompareNumeric(x, y, StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// Natural order, ignoring case.
		/// </summary>
		public class NumericSorterCaseInsensitive : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				return CompareNumeric(x, y, StringComparison.OrdinalIgnoreCase);
			}
		}

		static readonly Regex CHUNKS = new Regex(@"\d+|\D+");

		static int CompareNumeric(string x, string y, StringComparison comparison)
		{
			if (x == null || y == null)
			{
				return x == y ? 0 : (x == null ? -1 : 1);
			}
			MatchCollection chunksX = CHUNKS.Matches(x);
			MatchCollection chunksY = CHUNKS.Matches(y);
			for (int i = 0; i < Math.Min(chunksX.Count, chunksY.Count); i++)
			{
				string a = chunksX[i].Value;
				string b = chunksY[i].Value;
				int result;
				if (char.IsDigit(a[0]) && char.IsDigit(b[0]))
				{
					string trimmedA = a.TrimStart('0');
					string trimmedB = b.TrimStart('0');
					result = trimmedA.Length != trimmedB.Length ? trimmedA.Length.CompareTo(trimmedB.Length) : string.CompareOrdinal(trimmedA, trimmedB);
				}
				else
				{
					result = string.Compare(a, b, comparison);
				}
				if (result != 0)
				{
					return Math.Sign(result);
				}
			}
			return Math.Sign(chunksX.Count.CompareTo(chunksY.Count));
		}
	}
}
