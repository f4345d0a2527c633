/*
 * String constants for the media camera type: first_person or orbital.
 */
namespace Zalnonex.Platform {
	public class MediaCameraTypeValue : IValue {
		private MediaCameraTypeValue() {}

		public const string FIRST_PERSON = "first_person";
		public const string ORBITAL = "orbital";
	}
}
