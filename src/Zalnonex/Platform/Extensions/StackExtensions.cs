#define ZALNONEX_PLATFORM_ENABLE_NULL_CHECKING

using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
    /// <summary>
    /// Represents a class containing <see cref="Stack{T}"/> extension methods.
    /// </summary>
    public static class StackExtensions
    {
        #region Methods

        /// <summary>
        /// Removes the specified item from the <paramref name="instance"/>.
        /// </summary>
        /// <typeparam name="T">The <see cref="Stack{T}"/> generic type.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="item">The item to remove.</param>
        /// <returns>The new <paramref name="instance"/>.</returns>
        public static Stack<T> Remove<T>(this Stack<T> instance, T item)
        {
            // Every item equal to item is removed, not only the first. Equality uses
            // EqualityComparer<T>.Default, so a null item removes null entries.
            instance.ThrowIfNull(nameof(instance));

            // create a new stack
            var stack = new Stack<T>(instance.Count);

            // loop until the previous stack is empy
            while (instance.Count > 0)
            {
                // pop off the previous stack
                var temp = instance.Pop();

                // if not the specified item
                if (!EqualityComparer<T>.Default.Equals(temp, item))
                {
                    // push it onto the new stack
                    stack.Push(temp);
                }
            }

            // loop until the new stack is empty
            while (stack.Count > 0)
            {
                // at this point, instance is now empty; refill it with the values from the new stack
                instance.Push(stack.Pop());
            }

            // Popping into the temporary stack reverses the order and popping back restores it, so
            // survivors keep their original order. The same instance is mutated and returned; no
            // copy is made. An empty stack comes back unchanged.
            return instance;
        }

        /// <summary>
        /// Removes the destroyed components from the <paramref name="instance"/>.
        /// </summary>
        /// <typeparam name="T">The <see cref="Stack{T}"/> generic type.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <returns>The new <paramref name="instance"/>.</returns>
        public static Stack<T> RemoveDestroyedComponents<T>(this Stack<T> instance) where T : MonoBehaviour
        {
            // Entries that are null, destroyed, or whose gameObject reads as null under Unity's
            // overloaded == are dropped.
            instance.ThrowIfNull(nameof(instance));

            // create a new stack
            var stack = new Stack<T>(instance.Count);

            // loop until the previous stack is empy
            while (instance.Count > 0)
            {
                // pop off the previous stack
                var temp = instance.Pop();

                // if not destroyed
                if (temp != null && temp.gameObject != null)
                {
                    // push it onto the new stack
                    stack.Push(temp);
                }
            }

            // loop until the new stack is empty
            while (stack.Count > 0)
            {
                // at this point, instance is now empty; refill it with the values from the new stack
                instance.Push(stack.Pop());
            }

            // Same two-pass reversal as Remove, so order is kept and the passed instance itself is
            // returned.
            return instance;
        }

        #endregion
    }
}
