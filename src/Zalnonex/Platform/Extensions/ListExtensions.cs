using System;
using System.Collections.Generic;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// Extension methods for <see cref="List{T}"/>.
	/// </summary>
	public static class ListExtensions
	{
		/// <summary>
		/// Adds the item unless an equal one (<see cref="object.Equals(object)"/>) is in the list.
		/// </summary>
		public static void AddUnique<T>(this List<T> instance, T item)
		{
			if (!instance.Contains(item))
			{
				instance.Add(item);
			}
		}

		/// <summary>
		/// Adds each item unless an equal one is in the list.
		/// </summary>
		public static void AddRangeUnique<T>(this List<T> instance, IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				instance.AddUnique(item);
			}
		}

		/// <summary>
		/// Whether this very object (not merely an equal one) is in the list.
		/// </summary>
		public static bool ContainsReference<T>(this List<T> instance, T item) where T : class
		{
			foreach (T element in instance)
			{
				if (ReferenceEquals(element, item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds the item at the end.
		/// </summary>
		public static void Push<T>(this List<T> instance, T item)
		{
			instance.Add(item);
		}

		/// <summary>
		/// Overwrites the items from the given index on with the given items.
		/// </summary>
		public static void ReplaceRange<T>(this List<T> instance, IList<T> items, int index)
		{
			for (int i = 0; i < items.Count; i++)
			{
				instance[index + i] = items[i];
			}
		}

		/// <summary>
		/// Sorts a list or an array in place, keeping the order of items that compare equal (stable).
		/// </summary>
		public static void InsertionSort<T>(this IList<T> instance, Comparison<T> comparison)
		{
			for (int i = 1; i < instance.Count; i++)
			{
				T item = instance[i];
				int j = i - 1;
				for (; j >= 0 && comparison(instance[j], item) > 0; j--)
				{
					instance[j + 1] = instance[j];
				}
				instance[j + 1] = item;
			}
		}

		/// <summary>
		/// Puts the items in random order.
		/// </summary>
		public static void Shuffle<T>(this List<T> instance)
		{
			for (int i = instance.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T item = instance[i];
				instance[i] = instance[j];
				instance[j] = item;
			}
		}

		/// <summary>
		/// Puts the items in a random order that is the same for the same seed.
		/// </summary>
		public static void Shuffle<T>(this List<T> instance, int seed)
		{
			System.Random random = new System.Random(seed);
			for (int i = instance.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T item = instance[i];
				instance[i] = instance[j];
				instance[j] = item;
			}
		}
	}
}
