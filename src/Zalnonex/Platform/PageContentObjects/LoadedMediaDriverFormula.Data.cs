using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects {
	// The formula data: formulas/formula[@ID] with an rpnEquation (tokens separated by spaces, e.g. "F m a * =") and
	// variables (name, value, unit, ...). A variable's value is a number, an RPN equation of other variables, "NaN"
	// (not known here) or empty (the answer); a token "#0xRRGGBB" colours the part before it.
	public partial class LoadedMediaDriverFormula {

		// The value of the formula's equation with the variables' values put in (NaN when it cannot be worked out).
		public double ComputeResult(int formulaID) {
			return StripColorizationOperators(ShowReduction(formulaID, int.MaxValue, false)).ToDouble();
		}

		// An RPN equation with the values of the formula's variables put in, reduced as far as it goes.
		public string ComputeResultFromString(int formulaID, string equation) {
			return StripColorizationOperators(ShowReduction(formulaID, int.MaxValue, false, equation));
		}

		// The number cut (not rounded) to the decimal places, "..." marking the cut, in the theme's language.
		public string TruncateAndLocalize(double number, int numberOfDecimalPlaces) {
			string truncated = number.Truncate(numberOfDecimalPlaces, TRUNCATION_SUFFIX);
			string suffix = truncated.EndsWith(TRUNCATION_SUFFIX) ? TRUNCATION_SUFFIX : "";
			return truncated.Substring(0, truncated.Length - suffix.Length).ToDouble().Localize(_languageCode, _showTrailingZeros, numberOfDecimalPlaces) + suffix;
		}

		// A term as shown: a number cut or rounded to the decimal places in the theme's language, anything else as it is.
		private string GetValue(string term, bool truncate) {
			double number = term.ToDouble();
			if (double.IsNaN(number) || double.IsInfinity(number)) {
				return term;
			}
			if (truncate) {
				return TruncateAndLocalize(number, _numberOfDecimalPlaces);
			}
			return number.Round(_numberOfDecimalPlaces).Localize(_languageCode, _showTrailingZeros, _numberOfDecimalPlaces);
		}

		private XmlNode GetFormula(int formulaID) {
			return _loadedXml.SelectSingleNode("formulas/formula[@ID='" + formulaID + "']");
		}

		// The equation with each variable of the formula replaced by its value (a value that is itself an equation is
		// worked into it too); variables without a value, or with "NaN", stay as they are.
		private string SubstituteValuesIntoFormula(string equation, int formulaID) {
			var variables = GetFormula(formulaID).SelectNodes("variable").Cast<XmlNode>()
				.Select(variable => new { name = CleanUpInputEquation(variable.GetString("name")), value = CleanUpInputEquation(variable.GetString("value")) })
				.Where(variable => variable.name != "" && variable.value != "" && variable.value != "NaN")
				.OrderByDescending(variable => variable.name.Split(' ').Length).ToList();
			string result = CleanUpInputEquation(equation);
			for (int pass = 0; pass <= variables.Count; pass++) {
				string previous = result;
				foreach (var variable in variables) {
					result = Regex.Replace(result, "(?<=^| )" + Regex.Escape(variable.name) + "(?= |$)", match => variable.value);
				}
				if (result == previous) {
					break;
				}
			}
			return result;
		}

		// Puts the variables' values into the formula's rpnEquation; fixVariables also keeps them there after
		// UnsubstituteValuesIntoFormula.
		private void SubstituteValuesIntoFormula(int formulaID, bool fixVariables) {
			XmlNode formula = GetFormula(formulaID);
			string equation = SubstituteValuesIntoFormula(formula.GetString("rpnEquation"), formulaID);
			formula.SetInnerText("rpnEquation", equation);
			if (fixVariables) {
				_loadedXmlBackup.SelectSingleNode("formulas/formula[@ID='" + formulaID + "']").SetInnerText("rpnEquation", equation);
			}
		}

		// Gives the formula back its equation and variables as loaded.
		private void UnsubstituteValuesIntoFormula(int formulaID) {
			GetFormula(formulaID).InnerXml = _loadedXmlBackup.SelectSingleNode("formulas/formula[@ID='" + formulaID + "']").InnerXml;
		}

		// One line, single spaces between the tokens.
		private static string CleanUpInputEquation(string equation) {
			return equation.CleanUp(true);
		}

		private static string StripColorizationOperators(string equation) {
			return CleanUpInputEquation(Regex.Replace(equation, @"(^|\s)#0x\S*", ""));
		}

		private static void CheckForRequiredOperands<T>(Stack<T> stack, int count, string op, string equation) {
			if (stack.Count < count) {
				throw new FormatException("The operator \"" + GetRpnPortionOfName(op) + "\" needs " + count + " operand(s) in the equation \"" + equation + "\".");
			}
		}

		// The stack from the bottom up, then what is left of the equation.
		private static string Concat(Stack<string> stack, List<string> rest) {
			List<string> parts = new List<string>(stack);
			parts.Reverse();
			parts.AddRange(rest);
			return CleanUpInputEquation(string.Join(" ", parts));
		}

		// The names of the formula's parts end in their RPN: "Text Field: 5", "Binary Operation: a b +".
		private static string GetRpnPortionOfName(string name) {
			int index = name.IndexOf(": ", StringComparison.Ordinal);
			return index < 0 ? name : name.Substring(index + 2);
		}

		// The operator a part was last built with (colour marks skipped), or "" for a term or a closed group.
		private static string GetLastOperator(string name) {
			string[] tokens = GetRpnPortionOfName(name).Split(' ');
			for (int i = tokens.Length - 1; i >= 0; i--) {
				if (!tokens[i].StartsWith("#0x")) {
					return Precedence(tokens[i]) > 0 ? tokens[i] : "";
				}
			}
			return "";
		}

		// How tightly an operator binds (0: not an operator that needs parentheses round its operands).
		private static int Precedence(string op) {
			switch (op) {
				case "=": case "<": case ">": case "<=": case ">=": case "!=": case "~=":
				case "#equal": case "#lessThan": case "#greaterThan": case "#lessThanOrEqual": case "#greaterThanOrEqual": case "#notEqual":
					return 1;
				case "#or": return 2;
				case "#and": return 3;
				case "+": case "-": case "#plusOrMinusPlus": case "#plusOrMinusMinus": return 4;
				case "*": case "**": case "***": case "/": case "///": return 5;
				case "#unaryMinus": case "#not": case "#plusOrMinus": return 6;
				case "^": case "#superscript": return 7;
				case "!": case "%": return 8;
				default: return 0;
			}
		}

		// Same precedence needs parentheses too, except inside the same associative operator: a + b + c, a·b·c.
		private static bool NeedsParentheses(string inner, string outer) {
			int innerPrecedence = Precedence(inner);
			int outerPrecedence = Precedence(outer);
			if (innerPrecedence == 0 || outerPrecedence == 0 || innerPrecedence > outerPrecedence) {
				return false;
			}
			if (innerPrecedence < outerPrecedence) {
				return true;
			}
			bool innerIsProduct = inner.Trim('*') == "";
			bool outerIsProduct = outer.Trim('*') == "";
			return !((innerIsProduct && outerIsProduct) || (inner == outer && (inner == "+" || inner == "#and" || inner == "#or")));
		}
	}
}
