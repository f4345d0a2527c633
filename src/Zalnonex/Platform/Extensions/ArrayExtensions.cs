using System;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// Extension methods for arrays.
	/// </summary>
	public static class ArrayExtensions
	{
		public static bool Contains<T>(this T[] instance, T item)
		{
			return Array.IndexOf(instance, item) != -1;
		}
	}
}
