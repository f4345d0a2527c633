/*
 * String constants for zonepop item shapes: circle or square.
 */
namespace Zalnonex.Platform {
	public class ZonepopItemShapeValue : IValue {
		private ZonepopItemShapeValue() {}

		public const string CIRCLE = "circle";
		public const string SQUARE = "square";
	}
}
