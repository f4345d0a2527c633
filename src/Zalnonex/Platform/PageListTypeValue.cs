/*
 * String constants for page list types; pre_list_with_target is a separate value from pre_list.
 */
namespace Zalnonex.Platform {
	public class PageListTypeValue : IValue {
		private PageListTypeValue() {}

		public const string NO_LIST = "no_list";
		public const string POST_LIST = "post_list";
		public const string PRE_LIST = "pre_list";
		public const string PRE_LIST_WITH_TARGET = "pre_list_with_target";
	}
}
