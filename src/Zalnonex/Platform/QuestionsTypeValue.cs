/*
 * String constants for question types, each a knowledge_ value: check, expansion or pretest.
 */
namespace Zalnonex.Platform {
	public class QuestionsTypeValue : IValue {
		private QuestionsTypeValue() {}

		public const string KNOWLEDGE_CHECK = "knowledge_check";
		public const string KNOWLEDGE_EXPANSION = "knowledge_expansion";
		public const string KNOWLEDGE_PRETEST = "knowledge_pretest";
	}
}
