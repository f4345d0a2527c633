// Number formatting and parsing as calculation pages use it: variables get random values in steps, the typed answer
// and the correct answer are rounded and padded to decimal places and compared as text, numbers are shown in the
// course language. The program formats with the current culture and expects "." decimals in its own strings.
using System.Globalization;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.Extensions
{
	public class NumberFormattingTests
	{
		public NumberFormattingTests()
		{
			// The invariant culture gives "," grouping and "." decimals, the strings these
			// assertions expect.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}

		// CalculationPage.CheckAnswer: the typed answer is read, rounded to its own decimal places and compared
		// with the correct answer rounded to the page's places (or to the typed places for a rounding error).
		static string Typed(string answer)
		{
			// The decimal places are capped at 10.
			return answer.ToDouble().RoundAndPad(System.Math.Min(10, MathUtilities.NumberOfDecimalPlaces(answer)));
		}

		[Fact]
		public void AnswersAreRoundedHalfAwayFromZeroAndPaddedToTheDecimalPlaces()
		{
			Assert.Equal("2.35", 2.345.RoundAndPad(2));
			// Halves round away from zero: -2.5 gives -3, where banker's rounding would give -2.
			Assert.Equal("-3", (-2.5).RoundAndPad(0));
			Assert.Equal("0.50", 0.5.RoundAndPad(2));
			Assert.Equal("1,234.50", 1234.5.RoundAndPad(2));
			// Negative places round to the left of the point: -3 turns 123456 into 123000.
			Assert.Equal("123000", 123456.0.RoundAndPad(-3));
			Assert.Equal(0.5.RoundAndPad(2), Typed("0.50"));
			Assert.Equal(1234.5.RoundAndPad(1), Typed("1234.5"));
			// "2.3" is compared at its own one place, so it does not match 2.35 at two.
			Assert.NotEqual(2.35.RoundAndPad(2), Typed("2.3"));
		}

		[Fact]
		public void FloatingPointErrorsAreRemovedBeforeRounding()
		{
			Assert.Equal(0.3, (0.1 + 0.2).FixFloatingPointError());
			Assert.Equal(1.45, 1.4499999999999999.FixFloatingPointError());
			Assert.Equal(-2.43, (-2.4300000000000004).FixFloatingPointError());
			// 1.005 is stored just under 1.005. The error is fixed first, so the value rounds up
			// to 1.01.
			Assert.Equal("1.01", 1.005.RoundAndPad(2));
			// A genuinely small value is not mistaken for an error and zeroed.
			Assert.Equal(1e-5, 1e-5.FixFloatingPointError());
		}

		[Fact]
		public void NumbersAreReadWithDecimalPointAndThousandsAndOtherTextIsNotANumber()
		{
			Assert.Equal(1234.5, "1,234.5".ToDouble());
			Assert.Equal(-0.25, " -0.25 ".ToDouble());
			Assert.Equal(2e-7, "2E-07".ToDouble());
			Assert.True("".IsNaN());
			Assert.True("NaN".IsNaN());
			Assert.True("x y +".IsNaN());
			// A trailing unit makes the whole text NaN rather than 12.
			Assert.True(double.IsNaN("12 m".ToDouble()));
			// 3.9 is truncated to 3, and empty text gives 0.
			Assert.Equal(3, "3.9".ToInt());
			Assert.Equal(0, "".ToInt());
			Assert.False("0".ToBool());
			Assert.True("1".ToBool());
		}

		[Fact]
		public void RandomVariablesFallOnTheStepWithinTheRange()
		{
			for (int i = 0; i < 50; i++)
			{
				double value = MathUtilities.RandomRange(1000, 2000, 0.25);
				Assert.InRange(value, 1000, 2000);
				// A multiple of 0.25 times 4 leaves no fraction; both ends of the range are
				// allowed.
				Assert.Equal(0, value * 4 % 1);
			}
		}

		[Fact]
		public void NumbersAreShownInTheCourseLanguage()
		{
			Assert.Equal("1.234.567,5", 1234567.5.Localize("de"));
			Assert.Equal("1 234,25", 1234.25.Localize("fr"));
			// Tamil groups the last three digits, then groups of two.
			Assert.Equal("12,34,567", 1234567.0.Localize("ta"));
			Assert.Equal("-1,234.5", (-1234.5).Localize("en"));
			// The last two arguments pad to 3 places.
			Assert.Equal("7.200", 7.2.Localize("en", true, 3));
			Assert.Equal(",", "ptb".GetDecimalCharacter());
			Assert.Equal(".", "ja".GetDecimalCharacter());
			// "..." is added only when digits are cut; 3.1 has fewer than 2 places and is
			// unchanged.
			Assert.Equal("3.14...", 3.14159.Truncate(2));
			Assert.Equal("3.1", 3.1.Truncate(2));
		}

		// Small values whose round-trip text is in exponent notation (formula values shown rounded or truncated).
		[Fact]
		public void SmallNumbersAreRoundedTruncatedAndShownAsDecimals()
		{
			// 1/30000 = 0.0000333…, whose round-trip text is in exponent form.
			Assert.Equal(0.000033, (1.0 / 30000).Round(6), 12);
			Assert.Equal("0.00003...", (1.0 / 30000).Truncate(5));
			Assert.Equal("0.00003", 0.00003.Localize("en"));
		}
	}
}
