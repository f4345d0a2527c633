/*
 * String constants for fitting a drag-and-drop item to its dragger: nonuniform or uniform.
 */
namespace Zalnonex.Platform {
	public class DragAndDropItemFitToDraggerValue : IValue {
		private DragAndDropItemFitToDraggerValue() {}

		public const string NONUNIFORM = "nonuniform";
		public const string UNIFORM = "uniform";
	}
}
