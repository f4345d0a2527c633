/*
 * Assertion helpers for preconditions and postconditions. Each public method carries [Conditional]
 * on the symbol defined here, so calls are compiled in only where the calling file or project
 * defines the symbol. Requires without a type argument only logs to the Unity console. Ensures
 * without one throws a plain Exception. The generic forms throw an exception of type T.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Zalnonex.Platform
{
	public static class Contract
	{
		// Fields
		#region fields
		private const	string	CONTRACT_SYMBOL		= "ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING";
		#endregion

		// Constructors
		#region constructors
		static Contract() {}
		#endregion

		// Methods
		#region methods
		#region helper functions
		[Conditional(CONTRACT_SYMBOL)]
		public static void Requires(bool precondition) {
			// With no description, the message reads: Precondition failed. The expectation was
			// "true", but this is false.
			Requires(precondition, "true");
		}

		/// <summary>
		/// Logs the failure and does not throw, so execution continues past a failed precondition.
		/// </summary>
		[Conditional(CONTRACT_SYMBOL)]
		public static void Requires(bool precondition, string conditionDescription) {
			if (!precondition) {
				Debug.LogError(ExceptionDescription("Precondition", conditionDescription));
			}
		}

		[Conditional(CONTRACT_SYMBOL)]
		public static void Requires<T>(bool precondition) where T : Exception, new() {
			Requires<T>(precondition, "true");
		}

		/// <summary>
		/// T must have a constructor taking one string. The new() constraint does not ensure that,
		/// and without it Activator.CreateInstance throws.
		/// </summary>
		[Conditional(CONTRACT_SYMBOL)]
		public static void Requires<T>(bool precondition, string conditionDescription) where T : Exception, new() {
			if (!precondition) {
				throw (T)Activator.CreateInstance(typeof(T), new object[] { ExceptionDescription<T>("Precondition", conditionDescription) });
			}
		}

		[Conditional(CONTRACT_SYMBOL)]
		public static void Ensures(bool postcondition) {
			Ensures(postcondition, "true");
		}

		/// <summary>
		/// Unlike Requires, a failed postcondition throws.
		/// </summary>
		[Conditional(CONTRACT_SYMBOL)]
		public static void Ensures(bool postcondition, string conditionDescription) {
			if (!postcondition) {
				throw new Exception(ExceptionDescription("Postcondition", conditionDescription));
			}
		}

		[Conditional(CONTRACT_SYMBOL)]
		public static void Ensures<T>(bool postcondition) where T : Exception, new() {
			Ensures<T>(postcondition, "true");
		}

		[Conditional(CONTRACT_SYMBOL)]
		public static void Ensures<T>(bool postcondition, string conditionDescription) where T : Exception, new() {
			if (!postcondition) {
				throw (T)Activator.CreateInstance(typeof(T), new object[] { ExceptionDescription<T>("Postcondition", conditionDescription) });
			}
		}

		private static string ExceptionDescription(string assertionType, string description) {
			return string.Format(CultureInfo.InvariantCulture, "{0} failed. The expectation was \"{1}\", but this is false.", assertionType, description);
		}

		private static string ExceptionDescription<T>(string assertionType, string description) where T : Exception {
			if (typeof(T) == typeof(ArgumentNullException)) {
				// ArgumentNullException's string constructor takes a parameter name, so only the
				// first word is kept. For example, "value != null" becomes "value".
				return description.Split(' ')[0];
			}
			return string.Format(CultureInfo.InvariantCulture, "{0} failed. The expectation was \"{1}\", but this is false.", assertionType, description);
		}
		#endregion
		#endregion
	}
}
