// The formula driver: it evaluates RPN formulas with the variables' values put in (the calculation page's answers and
// anticipated miscalculations), reduces them step by step, lays them out with parentheses where precedence needs
// them, and builds one accordion panel per step of the formula XML.
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.PagePresenters;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.Tests.Formula
{
	/// <summary>
	/// xUnit makes a fresh instance for each test, so the constructor builds a new canvas, theme
	/// and formula media before every test.
	/// </summary>
	public class FormulaTests
	{
		readonly XmlNode _theme;
		readonly LoadedMediaDriverFormula _driver;
		string _errors = "";

		// The driver as a calculation page makes it: a formula media on the dummy file, then SetFormula.
		public FormulaTests()
		{
			Host.Reset();
			// Only Error and Exception messages are collected, and the panel test asserts that
			// none were logged.
			Application.logMessageReceived += (message, stackTrace, type) => { if (type == LogType.Error || type == LogType.Exception) _errors += message + "\n"; };
			var canvas = new GameObject("Canvas");
			canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
			_theme = XmlNodeExtensions.Create(Resources.Load<TextAsset>("modern_v2").text, false);
			var media = new GameObject("Formula").AddComponent<LoadedMedia>();
			media.transform.SetParent(canvas.transform, false);
			media.fullThemeXml = _theme;
			media.localThemeXml = _theme.SelectSingleNode("template_component/content/graphic");
			media.xml = XmlNodeExtensions.Create("<media type=\"formula\" width=\"400\" height=\"300\"><file>" + CalculationPage.DUMMY_FORMULA_FILE_NAME + "</file></media>");
			media.graphicsPath = "";
			media.xmlsPath = "";
			media.startVisible = true;
			media.useTransition = false;
			bool ready = false;
			media.OnReadyToDisplay += target => ready = true;
			// The driver component is fetched only after the media raises OnReadyToDisplay.
			Host.RunUntil(() => ready, 5);
			_driver = media.GetComponent<LoadedMediaDriverFormula>();
		}

		// formulaDisplay with one formula (ID 1) of the given equation and variables "name=value[unit]", and the steps.
		void SetFormula(string rpnEquation, string variables, params string[] steps)
		{
			string xml = "<formulaDisplay><steps>" + string.Concat(steps.Select(step => "<step>" + step + "</step>")) + "</steps><formulas><formula ID=\"1\"><rpnEquation>" + rpnEquation + "</rpnEquation>";
			foreach (string variable in variables.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
			{
				// Splitting on =, [ and ] turns "m=5[kg]" into m, 5, kg and "F=[N]" into F, empty,
				// N, so an empty value marks the unknown. Underscores become spaces first, so
				// "v=a_2_*" passes the expression "a 2 *" as a value.
				string[] parts = variable.Replace('_', ' ').Split('=', '[', ']');
				xml += "<variable><name>" + parts[0] + "</name><value>" + parts[1] + "</value><unit>" + (parts.Length > 2 ? parts[2] : "") + "</unit></variable>";
			}
			_driver.SetFormula(XmlNodeExtensions.Create(xml + "</formula></formulas></formulaDisplay>"));
			Host.RunFrames(3);
		}

		/// <summary>
		/// Joins every non-empty trimmed text under the object with single spaces, so rendered
		/// formulas compare as plain strings.
		/// </summary>
		static string Texts(GameObject part) => string.Join(" ", part.GetComponentsInChildren<TextFieldBase>().Select(t => t.text.Trim()).Where(t => t != ""));

		[Fact]
		public void FormulaDisplayBuildsAPanelPerStepWithGivensSubstitutionAndTheOutlinedAnswer()
		{
			SetFormula("F m a * =", "F=[N] m=5[kg] a=2[m/s²]",
				"<TB><text>Newton's second law</text></TB><command>showFormula(1)</command>",
				"<command>showGivens(1)</command><command>showSubstitution(1)</command><command>showFinalReduction(1, 2)</command>");

			// Inactive panels are included, so collapsed steps still count: one panel per <step>.
			AccordionPanel[] panels = _driver.GetComponentsInChildren<AccordionPanel>(true);
			Assert.Equal(2, panels.Length);
			string[] steps = panels.Select(panel => Texts(panel.gameObject)).ToArray();
			Assert.Equal("Newton's second law F = m × a", steps[0]);
			Assert.EndsWith("Let m = 5 kg a = 2 m/s² Substitute F = 5 × 2 Therefore F = 10.00 N", steps[1]);
			LoadedMediaDriverFormulaSubstitutionArrow[] arrows = panels[1].GetComponentsInChildren<LoadedMediaDriverFormulaSubstitutionArrow>(true);
			// Each substitution arrow's match is the value it brings in, 5 for m then 2 for a.
			Assert.Equal(new[] { "5", "2" }, arrows.Select(arrow => arrow.match.GetComponent<TextFieldBase>().text));
			Assert.NotNull(panels[1].GetComponentsInChildren<RawImageRounded>(true).FirstOrDefault(r => r.gameObject.name == "Outline Container"));
			Host.RunFrames(3);
			Assert.All(arrows, arrow => Assert.NotEmpty(arrow.path.points));
			Assert.Equal("", _errors);
		}

		/// <summary>
		/// Worked values: (1+2)×4/4 = 3; √((−3)²) negated = −3; sin 30 + cos 60 = 1, so angles are
		/// in degrees; #max takes its operand count (3) and gives 30, and 30 minus 4! = 24 gives 6;
		/// a value that is itself RPN, "a 2 *" = 6, plus 3×2 gives 12; NaN carries through.
		/// </summary>
		[Theory]
		[InlineData("F m a * =", "F= m=5 a=2", 10)]
		[InlineData("a b + c * 4 /", "a=1 b=2 c=4", 3)]
		[InlineData("a 2 ^ #sqrt #unaryMinus", "a=-3", -3)]
		[InlineData("30 #sin 60 #cos +", "", 1)]
		[InlineData("a b c 3 #max 4 ! -", "a=1 b=30 c=3", 6)]
		[InlineData("a 2 #round", "a=3.14159", 3.14)]
		[InlineData("a b #lessThan", "a=1 b=2", 1)]
		[InlineData("v a t * +", "v=a_2_* a=3 t=2", 12)]
		[InlineData("x a +", "x=NaN a=3", double.NaN)]
		public void ComputeResultEvaluatesTheEquationWithTheValuesPutIn(string rpnEquation, string variables, double expected)
		{
			SetFormula(rpnEquation, variables);
			// The unknown on the left of = doesn't stop evaluation, which yields the right-hand
			// value, compared here to 10 decimal places.
			Assert.Equal(expected, _driver.ComputeResult(1), 10);
		}

		[Fact]
		public void AnAnticipatedMiscalculationEvaluatesDifferentlyUnknownsStayAndTooFewOperandsThrow()
		{
			SetFormula("F m a * =", "F= m=5 a=2");
			Assert.Equal(10, _driver.ComputeResult(1));
			// ComputeResultFromString evaluates other RPN with this formula's values and returns
			// text: m a + gives "7".
			Assert.Equal("7", _driver.ComputeResultFromString(1, "m a +"));
			// An unknown stays as a symbol, and only the part without it reduces: m a + becomes 7
			// while x remains.
			Assert.Equal("x 7 +", _driver.ComputeResultFromString(1, "x m a + +"));
			// Each operation here involves x, so m is only replaced by 5 and nothing is reduced.
			Assert.Equal("x 5 2 #max x % +", _driver.ComputeResultFromString(1, "x m 2 #max x % +"));
			// An operator without enough operands throws a FormatException instead of returning
			// text.
			Assert.Throws<System.FormatException>(() => _driver.ComputeResultFromString(1, "m +"));
		}

		[Fact]
		public void ReductionStepsShowEachReducedValueHighlighted()
		{
			// F = m × (a + b): the first reduction shows a + b replaced by 3, and the second shows
			// the product 15.
			SetFormula("F m a b + * =", "F= m=5 a=2 b=1", "<command>showReduction(1, 1)</command><command>showReduction(1, 2)</command>");
			GameObject[] formulas = _driver.GetComponentsInChildren<RectTransform>(true).Where(r => r.name.StartsWith("Binary Operation") && r.parent.name == "Equation").Select(r => r.gameObject).ToArray();
			Assert.Equal(new[] { "F = 5 × 3", "F = 15" }, formulas.Select(Texts));
			Color highlight = _theme.GetColor("template_component/content/formula/heading/text_field_base/color");
			// Within a reduction, the newly reduced value (the last text) takes the theme's
			// formula heading colour, while F keeps a different one.
			Assert.Equal(highlight, formulas[0].GetComponentsInChildren<TextFieldBase>().Last().color);
			Assert.NotEqual(highlight, formulas[0].GetComponentsInChildren<TextFieldBase>().First().color);
		}

		// Shown and spoken (the accessible text).
		[Theory]
		[InlineData("a b + c *", "( a + b ) × c", "(a plus b) times c")]
		[InlineData("a b c + *", "a × ( b + c )", "a times (b plus c)")]
		[InlineData("a b - c -", "a − b − c", "(a minus b) minus c")]
		[InlineData("a b c - -", "a − ( b − c )", "a minus (b minus c)")]
		[InlineData("a b + c +", "a + b + c", "a plus b plus c")]
		[InlineData("a b + 2 ^", "( a + b ) 2", "(a plus b) to the power of 2")]
		[InlineData("a b + #sin", "sin ( a + b )", "the sine of (a plus b)")]
		public void ParsedEquationsHaveParenthesesWherePrecedenceNeedsThem(string rpn, string shown, string spoken)
		{
			// ParseEquation builds the display object, and its Accessible value holds the spoken
			// form. The spoken form also brackets a left-nested minus that the display leaves
			// bare, and a power's exponent is shown with no symbol.
			GameObject equation = _driver.ParseEquation(rpn, true);
			Assert.Equal(shown, Texts(equation));
			Assert.Equal(spoken, equation.GetComponent<Accessible>().value);
		}
	}
}
