using System;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.PageContentObjects {
	// The drawing pieces ParseEquation builds a formula from. Each part is a GameObject laid out by its layout group
	// and named "<kind>: <its RPN>", so that the operator it was built with can be read back (GetLastOperator).
	public partial class LoadedMediaDriverFormula {
		private const float SCRIPT_SCALE = 0.6f;

		private GameObject MakeGroup(string kind, string rpn, LayoutType layoutType, TextAnchor childAlignment, int spacing, params GameObject[] parts) {
			GameObject group = MakeNewGameObject(layoutType, childAlignment, spacing);
			group.name = kind + ": " + rpn;
			foreach (GameObject part in parts) {
				part.transform.SetParent(group.transform, false);
			}
			return group;
		}

		private GameObject MakeSymbol(string text) {
			return MakeTextField(text, _formatFormula).gameObject;
		}

		private static string Rpn(GameObject part) {
			return GetRpnPortionOfName(part.name);
		}

		private static GameObject Scaled(GameObject part, float scale) {
			part.transform.localScale = new Vector3(scale, scale, 1f);
			return part;
		}

		// The operator token a theme symbol stands for (the symbol itself when it stands for none).
		private string OperatorToken(string symbol) {
			string[] symbols = { STR_PLUS, STR_MINUS, STR_MULTIPLY, STR_MULITPLY_DOT, STR_DIVIDE_SLASH, STR_DIVIDE_INLINE, STR_EQUALS, STR_NOT_EQUALS, STR_LESS_THAN, STR_GREATER_THAN, STR_LESS_THAN_OR_EQUALS, STR_GREATER_THAN_OR_EQUALS, STR_APPROXIMATELY_EQUALS, STR_AND, STR_OR, STR_NOT, STR_PLUS_OR_MINUS };
			string[] tokens = { "+", "-", "*", "**", "/", "///", "=", "!=", "<", ">", "<=", ">=", "~=", "#and", "#or", "#not", "#plusOrMinusPlus" };
			int index = Array.IndexOf(symbols, symbol);
			return index < 0 ? symbol : tokens[index];
		}

		// A line shape that covers the whole part it is added to, in the formula's colour.
		private static void AddOverlay<T>(GameObject part, string colorMark) where T : RawImageBase {
			GameObject overlay = new GameObject(typeof(T).Name);
			Stretch(overlay.AddComponent<RectTransform>());
			overlay.AddComponent<LayoutElement>().ignoreLayout = true;
			T shape = overlay.AddComponent<T>();
			shape.color = ThemedColor(colorMark);
			shape.raycastTarget = false;
			overlay.transform.SetParent(part.transform, false);
		}

		//-------------------------------------------------------------------------------
		// Operators
		//-------------------------------------------------------------------------------

		private GameObject MakeBinaryOperation(GameObject a, GameObject b, GameObject op) {
			return MakeGroup("Binary Operation", Rpn(a) + " " + Rpn(b) + " " + OperatorToken(Rpn(op)), LayoutType.horizontal, TextAnchor.MiddleCenter, INTER_OPERATOR_SPACING, a, op, b);
		}

		private GameObject MakeUnaryOperation(GameObject b, GameObject op) {
			return MakeGroup("Unary Operation", Rpn(b) + " " + OperatorToken(Rpn(op)), LayoutType.horizontal, TextAnchor.MiddleCenter, 0, op, b);
		}

		private GameObject MakeUnaryMinus(GameObject b) {
			return MakeGroup("Unary Minus", Rpn(b) + " #unaryMinus", LayoutType.horizontal, TextAnchor.MiddleCenter, 0, MakeSymbol(STR_MINUS), b);
		}

		private GameObject MakePlusOrMinus(GameObject b) {
			return MakeGroup("Plus Or Minus", Rpn(b) + " #plusOrMinus", LayoutType.horizontal, TextAnchor.MiddleCenter, 0, MakeSymbol(STR_PLUS_OR_MINUS), b);
		}

		private GameObject MakeFactorial(GameObject b) {
			return MakeGroup("Factorial", Rpn(b) + " !", LayoutType.horizontal, TextAnchor.MiddleCenter, 0, b, MakeSymbol(STR_FACTORIAL));
		}

		private GameObject MakePercent(GameObject b) {
			return MakeGroup("Percent", Rpn(b) + " %", LayoutType.horizontal, TextAnchor.MiddleCenter, 0, b, MakeSymbol(STR_PERCENT));
		}

		// The exponent, smaller, level with the top of the base.
		private GameObject MakePowerOperation(GameObject a, GameObject b) {
			return MakeGroup("Power", Rpn(a) + " " + Rpn(b) + " ^", LayoutType.horizontal, TextAnchor.UpperLeft, 0, a, Scaled(b, SCRIPT_SCALE));
		}

		// The index, smaller, level with the bottom of the base.
		private GameObject MakeSubscript(GameObject a, GameObject b) {
			return MakeGroup("Subscript", Rpn(a) + " " + Rpn(b) + " #subscript", LayoutType.horizontal, TextAnchor.LowerLeft, 0, a, Scaled(b, SCRIPT_SCALE));
		}

		// Numerator over a bar over denominator.
		private GameObject MakeStackedFraction(GameObject a, GameObject b) {
			GameObject bar = MakeLine<RawImageFormulaBar>("Fraction Bar", OPERATOR_LINE_COLOR);
			GameObject fraction = MakeGroup("Stacked Fraction", Rpn(a) + " " + Rpn(b) + " //", LayoutType.vertical, TextAnchor.MiddleCenter, 4, a, bar, b);
			fraction.GetComponent<LayoutGroup>().padding = new RectOffset(4, 4, 0, 0);
			fraction.AddComponent<LayoutElement>().flexibleWidth = 0; // the bar spans the fraction, the fraction does not stretch
			return fraction;
		}

		//-------------------------------------------------------------------------------
		// Groups and functions
		//-------------------------------------------------------------------------------

		private GameObject MakeParenGroup(GameObject b, string open, string close) {
			return MakeGroup("Paren Group", Rpn(b) + " " + (open + close).Replace(" ", ""), LayoutType.horizontal, TextAnchor.MiddleCenter, 0, MakeSymbol(open), b, MakeSymbol(close));
		}

		// The radical sign over the radicand, the index (when not 2) small before it.
		private GameObject MakeNthRoot(int n, GameObject b) {
			GameObject root = MakeGroup("Root", Rpn(b) + (n == 2 ? " #sqrt" : " #cubeRoot"), LayoutType.overlap, TextAnchor.MiddleCenter, 0, b);
			root.GetComponent<LayoutGroup>().padding = new RectOffset(28, 4, 8, 2);
			AddOverlay<RawImageFormulaRoot>(root, OPERATOR_LINE_COLOR);
			if (n == 2) {
				return root;
			}
			return MakeGroup("Root", Rpn(root), LayoutType.horizontal, TextAnchor.UpperLeft, 0, Scaled(MakeSymbol(n.ToString()), SCRIPT_SCALE), root);
		}

		private GameObject MakeCeiling(GameObject b) {
			GameObject ceiling = MakeGroup("Ceiling", Rpn(b) + " #ceiling", LayoutType.overlap, TextAnchor.MiddleCenter, 0, b);
			ceiling.GetComponent<LayoutGroup>().padding = new RectOffset(8, 8, 6, 0);
			AddOverlay<RawImageFormulaCeiling>(ceiling, OPERATOR_LINE_COLOR);
			return ceiling;
		}

		private GameObject MakeFloor(GameObject b) {
			GameObject floor = MakeGroup("Floor", Rpn(b) + " #floor", LayoutType.overlap, TextAnchor.MiddleCenter, 0, b);
			floor.GetComponent<LayoutGroup>().padding = new RectOffset(8, 8, 0, 6);
			AddOverlay<RawImageFormulaFloor>(floor, OPERATOR_LINE_COLOR);
			return floor;
		}

		// sin x, or for the inverse sin⁻¹ x.
		private GameObject MakeTrigFunction(string name, GameObject b, bool inverse) {
			GameObject function = inverse ? MakePowerOperation(MakeSymbol(name), MakeSymbol(STR_MINUS + "1")) : MakeSymbol(name);
			return MakeGroup("Function", Rpn(b) + " #" + (inverse ? "a" : "") + name, LayoutType.horizontal, TextAnchor.MiddleCenter, INTER_OPERATOR_SPACING / 2, function, b);
		}

		// log with its base as a subscript (ln, whose base e is in its name, without).
		private GameObject MakeLogFunction(string name, GameObject b, string logBase) {
			GameObject function = logBase == "e" ? MakeSymbol(name) : MakeSubscript(MakeSymbol(name), MakeSymbol(logBase));
			return MakeGroup("Function", Rpn(b) + " #" + name, LayoutType.horizontal, TextAnchor.MiddleCenter, INTER_OPERATOR_SPACING / 2, function, b);
		}

		// name(p1, p2, ...)
		private GameObject MakeNParameterFunction(string name, GameObject[] parameters) {
			GameObject function = MakeGroup("Function", "", LayoutType.horizontal, TextAnchor.MiddleCenter, 0, MakeSymbol(name), MakeSymbol(STR_OPEN_PAREN));
			string rpn = "";
			for (int i = 0; i < parameters.Length; i++) {
				if (i > 0) {
					MakeSymbol(",_").transform.SetParent(function.transform, false);
				}
				parameters[i].transform.SetParent(function.transform, false);
				rpn += Rpn(parameters[i]) + " ";
			}
			MakeSymbol(STR_CLOSE_PAREN).transform.SetParent(function.transform, false);
			function.name = "Function: " + rpn + parameters.Length + " #" + name;
			return function;
		}

		//-------------------------------------------------------------------------------
		// Marks
		//-------------------------------------------------------------------------------

		// Colours the part's text and lines (a colour mark "#0xRRGGBB" after it in the equation).
		private GameObject MakeHighlight(GameObject b, string colorMark) {
			Color color = ThemedColor(colorMark);
			foreach (TextFieldBase textField in b.GetComponentsInChildren<TextFieldBase>(true)) {
				textField.color = color;
			}
			foreach (RawImageBase line in b.GetComponentsInChildren<RawImageBase>(true)) {
				line.color = color;
			}
			b.name += " " + colorMark;
			return b;
		}

		// A bar, double bar, hat, dot or vector arrow over the part, or a slash through it.
		private GameObject MakeTextDecoration(GameObject b, string decoration) {
			GameObject decorated = MakeGroup("Decoration", Rpn(b) + " " + decoration, LayoutType.overlap, TextAnchor.LowerCenter, 0, b);
			int top;
			switch (decoration) {
				case "#bar": top = 6; AddOverlay<RawImageFormulaBar>(decorated, OPERATOR_LINE_COLOR); break;
				case "#doubleBar": top = 10; AddOverlay<RawImageFormulaDoubleBar>(decorated, OPERATOR_LINE_COLOR); break;
				case "#hat": top = 8; AddOverlay<RawImageFormulaHat>(decorated, OPERATOR_LINE_COLOR); break;
				case "#dot": top = 8; AddOverlay<RawImageFormulaDot>(decorated, OPERATOR_LINE_COLOR); break;
				case "#vector": top = 10; AddOverlay<RawImageFormulaVector>(decorated, OPERATOR_LINE_COLOR); break;
				default: top = 0; AddOverlay<RawImageFormulaSlash>(decorated, OPERATOR_LINE_COLOR); break;
			}
			decorated.GetComponent<LayoutGroup>().padding = new RectOffset(0, 0, top, 0);
			return decorated;
		}

		//-------------------------------------------------------------------------------
		// Precedence
		//-------------------------------------------------------------------------------

		// The part in parentheses when the operator binds tighter than the part's own; as a function's argument, any
		// part built with an operator.
		private GameObject FixForPrecedence(GameObject part, GameObject op, bool isFunctionArgument = false) {
			string partOperator = GetLastOperator(part.name);
			if (isFunctionArgument ? partOperator != "" : NeedsParentheses(partOperator, GetRpnPortionOfName(op.name))) {
				return MakeParenGroup(part, STR_OPEN_PAREN, STR_CLOSE_PAREN);
			}
			return part;
		}

		private static readonly string[] SPOKEN_OPERATORS = { "equal", "not_equal", "less_than", "greater_than", "less_than_or_equal", "greater_than_or_equal", "approximately_equal", "or", "and", "plus", "minus", "plus_or_minus", "multiply", "divide", "negative", "not", "superscript", "factorial", "percent" };
		private static readonly string[] SPOKEN_OPERATOR_TOKENS = { "=", "!=", "<", ">", "<=", ">=", "~=", "#or", "#and", "+", "-", "#plusOrMinusPlus", "*", "/", "#unaryMinus", "#not", "^", "!", "%" };

		// The spoken form of a part in parentheses when, outside any parentheses, it speaks an operator that needs them
		// under op (under a function: any operator).
		private string FixForPrecedence(string spoken, GameObject op) {
			string opToken = GetRpnPortionOfName(op.name);
			bool isFunction = Precedence(opToken) == 0 && opToken.StartsWith("#");
			if (Precedence(opToken) == 0 && !isFunction) {
				return spoken;
			}
			string[] texts = Array.ConvertAll(SPOKEN_OPERATORS, name => localThemeXml.GetString("accessibility/operators/" + name + "/display_text"));
			int depth = 0;
			for (int i = 0; i < spoken.Length; i++) {
				depth += spoken[i] == '(' ? 1 : spoken[i] == ')' ? -1 : 0;
				for (int j = 0; depth == 0 && j < texts.Length; j++) {
					if (texts[j] != "" && (isFunction || NeedsParentheses(SPOKEN_OPERATOR_TOKENS[j], opToken)) && spoken.Substring(i).StartsWith(texts[j], StringComparison.Ordinal)) {
						return "(" + spoken + ")";
					}
				}
			}
			return spoken;
		}
	}
}
