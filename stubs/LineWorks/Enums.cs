// Stand-in for the LineWorks vector library (not its code): the enums the program sets. Each holds the
// values the program uses (several spellings of the same idea come from different versions of the calling
// code); only FillRule, Justification, PaintMode and ScaleMode change what the stand-in draws.
namespace LineWorks
{
	public enum PointType { Corner, Point, STRAIGHT }
	public enum FillRule { NonZero, EvenOdd, None }
	public enum UvMode { BoundingBox }
	public enum PaintMode { Solid, LinearGradient }
	public enum Justification { Center, In }
	public enum Linejoin { Miter, Arc }
	public enum AntiAliasingMode { Off, Normal, MEDIUM, _4x }
	public enum BlendMode { Normal, None, BLEND, Translucent }
	public enum FeatureMode { NormalFeatures, Advanced, STANDARD, FullFeature, Auto }
	public enum JoinsAndCapsMode { NormalJoins, Normal, SOFT, Straight }
	public enum StrokeDrawMode { Correct, Centered, UNIFORM, Solid }
	public enum ScaleMode { ScaleToFit, Viewbox }
}
