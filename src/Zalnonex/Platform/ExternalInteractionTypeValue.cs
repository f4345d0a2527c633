/*
 * String constant for the single external interaction type, as an IValue.
 */
namespace Zalnonex.Platform {
	public class ExternalInteractionTypeValue : IValue {
		private ExternalInteractionTypeValue() {}

		public const string AI_ASSISTANT_SKILL_BOSS = "ai_assistant_skill_boss";
	}
}
