/*
 * Helpers that change an IDictionary and return the same instance, so calls can be chained.
 */
namespace Zalnonex.Platform.Extensions
{
    using System.Collections.Generic;

    public static class DictionaryExtensions
    {
        /// <summary>
        /// Pairs are copied with Add, so for Dictionary a key that is already present throws
        /// ArgumentException after earlier pairs are in. A null other changes nothing.
        /// </summary>
        public static IDictionary<TKey, TVal> Merge<TKey, TVal>(this IDictionary<TKey, TVal> instance, IDictionary<TKey, TVal> other)
        {
            instance.ThrowIfNull(nameof(instance));

            if (other != null)
            {
                foreach (KeyValuePair<TKey, TVal> pair in other)
                {
                    instance.Add(pair.Key, pair.Value);
                }
            }

            return instance;
        }

        /// <summary>
        /// A missing key starts at amountToIncrement. Two calls with the default give 2.
        /// </summary>
        public static IDictionary<TKey, int> IncrementValue<TKey>(this IDictionary<TKey, int> instance, TKey key, int amountToIncrement = 1)
        {
            instance.ThrowIfNull(nameof(instance));

            if (instance.ContainsKey(key))
            {
                instance[key] += amountToIncrement;
            }
            else
            {
                instance[key] = amountToIncrement;
            }

            return instance;
        }
    }
}
