/*
 * String constants for resource types: config or scene, as an IValue.
 */
namespace Zalnonex.Platform {
	public class ResourceTypeValue : IValue {
		private ResourceTypeValue() {}

		public const string CONFIG = "config";
		public const string SCENE = "scene";
	}
}
