/*
 * Declares an empty internal class with no members or constants.
 */
namespace Zalnonex.Platform {
	internal class Constants {
	}
}
