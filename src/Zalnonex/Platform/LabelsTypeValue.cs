/*
 * String constants for label types, as an IValue type.
 */
namespace Zalnonex.Platform {
	public class LabelsTypeValue : IValue {
		private LabelsTypeValue() {}

		public const string ARC = "arc";
		/// <summary>
		/// Numbered variants such as arc2 and arc3 are separate values with no separator.
		/// </summary>
		public const string ARC2 = "arc2";
		public const string ARC3 = "arc3";
		public const string FLOW = "flow";
		/// <summary>
		/// The bend and curve values come in h and v forms; only the bend forms have a 2 variant.
		/// </summary>
		public const string HBEND = "hbend";
		public const string HBEND2 = "hbend2";
		public const string HCURVE = "hcurve";
		public const string POW = "pow";
		public const string SPEECH = "speech";
		public const string STRAIGHT = "straight";
		public const string TAG = "tag";
		public const string THOUGHT = "thought";
		public const string VBEND = "vbend";
		public const string VBEND2 = "vbend2";
		public const string VCURVE = "vcurve";
	}
}
