/*
 * Builds the steps of a worked formula as Unity UI objects. ProcessCommandTag parses each step
 * command and appends headings, rows, rules, line breaks and formulas to _currentContainer, which
 * every Add method parents to. ShowGivens records the value fields of a "Let" list in
 * _givenValues. A later ShowSubstitution in the same container matches each of those fields to a
 * term of the substituted formula by the RPN part of their names, and creates an arrow object for
 * each match. LateUpdate reshapes those arrows every frame from the laid out world rectangles, and
 * ReplaceGreekCharacterCodes rewrites Greek letter codes in formula XML.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using LineWorks;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Layout;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.PageContentObjects {
	// The formula driver's state, the step containers and the step commands.
	public partial class LoadedMediaDriverFormula {
		// horizontal and vertical lay their children side by side or stacked; overlap puts them on top of each other;
		// givens is a "name = value" row of the "Let" list
		public enum LayoutType { horizontal, vertical, overlap, givens }

		public enum BackgroundStyle { PlainSolidWhite, ThemedRawImageRounded }

		private readonly List<LoadedMedia>	_loadedMedia = new List<LoadedMedia>();
		private int							_numberOfDecimalPlaces = 4;
		private string						_languageCode = "en";
		private readonly List<GameObject>	_givenValues = new List<GameObject>();
		private readonly List<LoadedMediaDriverFormulaSubstitutionArrow> _substitutionArrows = new List<LoadedMediaDriverFormulaSubstitutionArrow>();

		// set from the theme by SetThemedValues
		private string STR_LET;
		private string STR_SUBSTITUTE;
		private string STR_THEREFORE;
		private string STR_WHERE;
		private string STR_EQUALS;
		private string STR_NOT_EQUALS;
		private string STR_GREATER_THAN;
		private string STR_GREATER_THAN_OR_EQUALS;
		private string STR_LESS_THAN;
		private string STR_LESS_THAN_OR_EQUALS;
		private string STR_PLUS;
		private string STR_MINUS;
		private string STR_MULTIPLY;
		private string STR_MULITPLY_DOT;
		private string STR_DIVIDE_SLASH;
		private string STR_DIVIDE_INLINE;
		private string STR_FACTORIAL;
		private string STR_PLUS_OR_MINUS;
		private string STR_ABSOLUTE_VALUE;
		private string STR_OPEN_PAREN;
		private string STR_CLOSE_PAREN;
		private string STR_OPEN_BRACKET;
		private string STR_CLOSE_BRACKET;
		private string STR_OPEN_BRACE;
		private string STR_CLOSE_BRACE;
		private string STR_SIN;
		private string STR_COS;
		private string STR_TAN;
		private string STR_LOG;
		private string STR_LN;
		private string STR_ROUND;
		private string STR_MAX;
		private string STR_MIN;
		private string STR_PERCENT;
		private string STR_STEP;
		private string STR_OF;
		private string STR_SEPARATOR;
		// not themed
		private string STR_APPROXIMATELY_EQUALS = "&#8776;";
		private string STR_AND = "&#8743;";
		private string STR_OR = "&#8744;";
		private string STR_NOT = "&#172;";

		// " #0xRRGGBB": a colour mark as it stands in an RPN equation
		private string HIGHLIGHT_COLOR = " #0x000000";
		private string FINAL_ANSWER_OUTLINE_COLOR = " #0x000000";
		private string HORIZONTAL_RULE_COLOR = " #0x000000";
		private string OPERATOR_LINE_COLOR = " #0x000000";

		//-------------------------------------------------------------------------------
		// Container building
		//-------------------------------------------------------------------------------

		private GameObject MakeNewGameObject(LayoutType layoutType, TextAnchor childAlignment, int spacing = 0, RectOffset padding = null) {
			// The object is named after the layout type, so a row made for givens is named
			// "givens" until AddRowToContainer renames it.
			GameObject go = new GameObject(layoutType.ToString());
			go.AddComponent<RectTransform>();
			LayoutGroup layoutGroup;
			// An overlap group takes no spacing. Spacing only reaches the horizontal, vertical and
			// givens groups, while padding and alignment apply to all four.
			if (layoutType == LayoutType.overlap) {
				OverlapLayoutGroup overlap = go.AddComponent<OverlapLayoutGroup>();
				overlap.childForceExpandWidth = false;
				overlap.childForceExpandHeight = false;
				layoutGroup = overlap;
			} else {
				ScaledHorizontalOrVerticalLayoutGroup group;
				if (layoutType == LayoutType.vertical) {
					group = go.AddComponent<StaticVerticalLayoutGroup>();
				} else if (layoutType == LayoutType.givens) {
					group = go.AddComponent<ScaledHorizontalLayoutGroupForFormulaGivens>();
				} else {
					group = go.AddComponent<ScaledHorizontalLayoutGroup>();
				}
				group.spacing = spacing;
				// Children keep their own preferred sizes instead of being stretched to fill the
				// group.
				group.childForceExpandWidth = false;
				group.childForceExpandHeight = false;
				layoutGroup = group;
			}
			layoutGroup.childAlignment = childAlignment;
			if (padding != null) {
				layoutGroup.padding = padding;
			}
			return go;
		}

		// A formula part (one line, numbers shown with the current decimal places, "_" as a space) or, multiline, text.
		// The name keeps the text as given after "Text Field: " (see GetRpnPortionOfName).
		private TextFieldBase MakeTextField(string text, XmlNode format, bool multiline = false) {
			GameObject go = new GameObject("Text Field: " + text);
			TextFieldBase textField = go.AddComponent<TextFieldBase>(format);
			textField.multiline = multiline;
			// Multiline text is only HTML-decoded. A single line first goes through GetValue and
			// then has underscores turned to spaces. The replace runs before decoding, so an
			// entity that decodes to an underscore stays an underscore.
			textField.text = WebUtility.HtmlDecode(multiline ? text : GetValue(text, !_roundNumbersInsteadOfTruncating).Replace('_', ' '));
			return textField;
		}

		private GameObject AddTextToContainer(string text, XmlNode format) {
			// Always multiline, so headings and plain text never go through GetValue or lose their
			// underscores.
			TextFieldBase textField = MakeTextField(text, format, true);
			textField.transform.SetParent(_currentContainer.transform, false);
			return textField.gameObject;
		}

		private void AddLineBreakToContainer(int height) {
			GameObject lineBreak = new GameObject("Line Break");
			lineBreak.AddComponent<RectTransform>();
			LayoutElement layoutElement = lineBreak.AddComponent<LayoutElement>();
			layoutElement.minHeight = height;
			layoutElement.preferredHeight = height;
			lineBreak.transform.SetParent(_currentContainer.transform, false);
		}

		private void AddHorizontalRuleToContainer() {
			MakeLine<RawImage>("Horizontal Rule", HORIZONTAL_RULE_COLOR).transform.SetParent(_currentContainer.transform, false);
		}

		// A line 2 high across the layout it is put in, in the colour of the mark.
		private static GameObject MakeLine<T>(string name, string colorMark) where T : RawImage {
			GameObject line = new GameObject(name);
			line.AddComponent<RectTransform>();
			line.AddComponent<T>().color = ThemedColor(colorMark);
			LayoutElement layoutElement = line.AddComponent<LayoutElement>();
			layoutElement.minHeight = 2;
			layoutElement.preferredHeight = 2;
			// A flexibleWidth of 1 lets the line take the free width of its parent, while its
			// height stays fixed at 2.
			layoutElement.flexibleWidth = 1;
			return line;
		}

		private GameObject AddFormulaToContainer(string rpn, bool addAccessibleComponent) {
			GameObject formula = ParseEquation(rpn, addAccessibleComponent);
			formula.transform.SetParent(_currentContainer.transform, false);
			// Only accessible formulas get a ControllableGroup, and LateUpdate looks one up above
			// a denominator term to find the formula's edges.
			if (addAccessibleComponent) {
				formula.AddComponent<ControllableGroup>();
			}
			return formula;
		}

		private static Color ThemedColor(string colorMark) {
			// Example: " #0xRRGGBB" is trimmed and loses its "#", so ToColor gets "0xRRGGBB".
			return colorMark.Trim().Replace("#", "").ToColor();
		}

		//-------------------------------------------------------------------------------
		// Step commands: name(argument, ...), e.g. showReduction(1, 2)
		//-------------------------------------------------------------------------------

		private void ProcessCommandTag(XmlNode xml) {
			string command = xml.InnerText.CleanUp(true);
			// Matches a word, optionally followed by a parenthesised argument list and a
			// semicolon. For example, "showReduction(1, 2);" gives the name "showReduction" and
			// the list "1, 2". When nothing matches, the name group is empty and the default case
			// logs a warning.
			Match match = Regex.Match(command, @"^(\w+)\s*(?:\((.*)\))?\s*;?$");
			string[] arguments = match.Success ? match.Groups[2].Value.SplitCommaDelimitedList() : new string[0];
			// Reads the argument at an index as an integer, or the default when fewer arguments
			// were given, so "showReduction(3)" runs ShowReduction(3, 1).
			int Argument(int index, int defaultValue) => arguments.Length > index ? arguments[index].ToInt() : defaultValue;
			// Any exception from a command is logged here and does not reach the caller.
			try {
				switch (match.Groups[1].Value) {
					case "enableTrailingZeros": _showTrailingZeros = true; break;
					case "disableTrailingZeros": _showTrailingZeros = false; break;
					case "enableVerticalScrollBar":
					case "disableVerticalScrollBar":
						// Both names share one case. The flag is true only for the enable form,
						// and the accordion is then told to update its scroll bar.
						_enableVerticalScrollBar = match.Groups[1].Value == "enableVerticalScrollBar";
						SetAccordionEnableScrollBar();
						break;
					case "setDecimalPlaces": _numberOfDecimalPlaces = Argument(0, _numberOfDecimalPlaces); break;
					case "useDegrees": _useRadians = false; break;
					case "useRadians": _useRadians = true; break;
					case "lineBreak": AddLineBreakToContainer(Argument(0, LINE_SPACING)); break;
					case "horizontalRule": AddHorizontalRuleToContainer(); break;
					case "showFormula": AddFormulaToContainer(GetFormula(Argument(0, 1)).GetString("rpnEquation"), true); break;
					case "showGivens": ShowGivens(Argument(0, 1)); break;
					case "showDefinitions": ShowDefinitions(Argument(0, 1)); break;
					case "showSubstitution": ShowSubstitution(Argument(0, 1)); break;
					case "showReduction": ShowReduction(Argument(0, 1), Argument(1, 1)); break;
					case "showFinalReduction":
						// the answer, rounded to the decimal places given (with trailing zeros) and outlined
						int numberOfDecimalPlaces = _numberOfDecimalPlaces;
						_backupShowTrailingZeros = _showTrailingZeros;
						_numberOfDecimalPlaces = Argument(1, _numberOfDecimalPlaces);
						_showTrailingZeros = true;
						AddTextToContainer(STR_THEREFORE, _formatSubHeading);
						ShowReduction(Argument(0, 1), int.MaxValue, true, null, true, true, true);
						_showTrailingZeros = _backupShowTrailingZeros;
						_numberOfDecimalPlaces = numberOfDecimalPlaces;
						break;
					default:
						Debug.LogWarning("Unknown formula command \"" + command + "\".");
						break;
				}
			} catch (Exception e) {
				Debug.LogError("Formula command \"" + command + "\" failed: " + e.Message);
			}
		}

		// "Let": one "name = value unit" row for each variable that has a number as its value
		private void ShowGivens(int formulaID) {
			AddTextToContainer(STR_LET, _formatSubHeading);
			// Each "Let" replaces the recorded givens, so a later substitution only links to the
			// values of the most recent list.
			_givenValues.Clear();
			foreach (XmlNode variable in GetFormula(formulaID).SelectNodes("variable")) {
				string value = CleanUpInputEquation(variable.GetString("value"));
				// Variables whose cleaned value IsNaN rejects get no row, and so no arrow later.
				if (value.IsNaN()) {
					continue;
				}
				TextFieldBase valueField = MakeTextField(GetValue(value, !_roundNumbersInsteadOfTruncating).Join(variable.GetString("unit"), " "), _formatVariableDefinitionValue);
				// The field is renamed so that its RPN portion is the value itself, which
				// ShowSubstitution compares with the names of the formula's text fields.
				valueField.name = "Given Value: " + value;
				AddRowToContainer("Given: ", variable.GetString("name"), valueField.gameObject);
				_givenValues.Add(valueField.gameObject);
			}
		}

		// "where": one "name = description (unit)" row for each variable that has a description
		private void ShowDefinitions(int formulaID) {
			AddTextToContainer(STR_WHERE, _formatSubHeading);
			foreach (XmlNode variable in GetFormula(formulaID).SelectNodes("variable")) {
				string description = variable.GetString("description").CleanUp(true);
				// Variables without a description are left out. With a unit the text reads, for
				// example, "speed (m/s)", and without one just "speed".
				if (description != "") {
					string unit = variable.GetString("unit").CleanUp(true);
					AddRowToContainer("Definition: ", variable.GetString("name"), MakeTextField(unit != "" ? description + " (" + unit + ")" : description, _formatVariableDefinitionDescription, true).gameObject);
				}
			}
		}

		private void AddRowToContainer(string kind, string variableName, GameObject value) {
			GameObject row = MakeNewGameObject(LayoutType.givens, TextAnchor.MiddleLeft, LINE_SPACING);
			row.name = kind + variableName;
			row.transform.SetParent(_currentContainer.transform, false);
			ParseEquation(variableName).transform.SetParent(row.transform, false);
			MakeTextField(STR_EQUALS, _formatFormula).transform.SetParent(row.transform, false);
			value.transform.SetParent(row.transform, false);
			// The screen-reader text joins the name, with underscores as spaces, to the text of
			// the value field. The value must therefore carry a TextFieldBase, and both callers
			// pass a text field.
			row.AddAccessible(IAccessible.ObjectType.StaticText, text: variableName.Replace("_", " ") + " = " + value.GetComponent<TextFieldBase>().text);
			row.AddComponent<ControllableGroup>();
		}

		// "Substitute": the formula with the values put in, and an arrow from each given of the step's "Let" list to its place
		private void ShowSubstitution(int formulaID) {
			AddTextToContainer(STR_SUBSTITUTE, _formatSubHeading);
			ShowReduction(formulaID, 0);
			// Taken right after ShowReduction, the container's last child is used as the
			// substituted formula whose text fields are searched.
			Transform formula = _currentContainer.transform.GetChild(_currentContainer.transform.childCount - 1);
			List<TextFieldBase> terms = new List<TextFieldBase>(formula.GetComponentsInChildren<TextFieldBase>());
			GameObject arrows = null;
			foreach (GameObject given in _givenValues) {
				// Givens that were destroyed or shown in another container are skipped, so arrows
				// only join a formula to the "Let" list of its own step.
				if (given == null || !given.transform.IsChildOf(_currentContainer.transform)) {
					continue;
				}
				TextFieldBase term = terms.Find(t => GetRpnPortionOfName(t.name) == GetRpnPortionOfName(given.name));
				if (term == null) {
					continue;
				}
				// A matched term is removed, so two givens with the same value go to two different
				// terms.
				terms.Remove(term);
				// The arrow holder is created lazily, stretched over the container and ignored by
				// its layout. A step with no matches gets no holder, and the arrows never shift
				// the rows.
				if (arrows == null) {
					arrows = new GameObject("Substitution Arrows");
					Stretch(arrows.AddComponent<RectTransform>());
					arrows.AddComponent<LayoutElement>().ignoreLayout = true;
					arrows.transform.SetParent(_currentContainer.transform, false);
				}
				GameObject arrowObject = new GameObject("Substitution Arrow");
				Stretch(arrowObject.AddComponent<RectTransform>());
				arrowObject.transform.SetParent(arrows.transform, false);
				LoadedMediaDriverFormulaSubstitutionArrow arrow = arrowObject.AddComponent<LoadedMediaDriverFormulaSubstitutionArrow>();
				arrow.given = given;
				arrow.match = term.gameObject;
				// The row is named "Given: " + variable name, so its RPN portion yields the
				// variable.
				arrow.variableName = GetRpnPortionOfName(given.transform.parent.name);
				arrow.isInDenominator = IsInDenominator(term.transform);
				LW_Canvas canvas = LW_Canvas.Create(arrowObject, "Arrow Canvas");
				canvas.raycastTarget = false;
				// The path starts with no points, and LateUpdate fills them in once positions are
				// known.
				arrow.path = LW_Path2D.Create(new LW_Point2D[0], false);
				arrow.path.styles.Add(LW_Stroke.Create(ThemedColor(HIGHLIGHT_COLOR), 2f));
				canvas.graphic.Add(arrow.path);
				_substitutionArrows.Add(arrow);
			}
		}

		private static bool IsInDenominator(Transform term) {
			// Walks up from the term. The term is in a denominator when it or an ancestor is the
			// third child (index 2) of an object whose name starts with "Stacked Fraction".
			for (Transform child = term; child.parent != null; child = child.parent) {
				if (child.parent.name.StartsWith("Stacked Fraction") && child.GetSiblingIndex() == 2) {
					return true;
				}
			}
			return false;
		}

		private static void Stretch(RectTransform rectTransform) {
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.sizeDelta = Vector2.zero;
		}

		// The arrows follow the laid out givens and terms: right of the given, along and down (or, for a term in a
		// denominator, round the right of the formula and up from below) to the term.
		private void LateUpdate() {
			// Drops arrows whose objects were destroyed, since a destroyed component compares
			// equal to null in Unity.
			_substitutionArrows.RemoveAll(arrow => arrow == null);
			foreach (LoadedMediaDriverFormulaSubstitutionArrow arrow in _substitutionArrows) {
				// Arrows whose given or term is gone, or that are inactive, keep their last path.
				if (arrow.given == null || arrow.match == null || !arrow.gameObject.activeInHierarchy) {
					continue;
				}
				Rect given = WorldRect(arrow.given.transform);
				Rect match = WorldRect(arrow.match.transform);
				// The arrow starts at the middle of the given's right edge. A term outside a
				// denominator is reached at the middle of its top edge. A denominator term is
				// reached at its bottom edge, and the formula's right and bottom edges are passed
				// for the detour.
				arrow.startPoint = new Vector2(given.xMax, given.center.y);
				if (arrow.isInDenominator) {
					Rect formula = WorldRect(arrow.match.transform.parent.GetComponentInParent<ControllableGroup>().transform);
					arrow.endPoint = new Vector2(match.center.x, match.yMin);
					arrow.verticalLineX = formula.xMax;
					arrow.lowerHorizontalLineY = formula.yMin;
				} else {
					arrow.endPoint = new Vector2(match.center.x, match.yMax);
				}
				arrow.path.points = arrow.points;
			}
		}

		private static Rect WorldRect(Transform transform) {
			Vector3[] corners = new Vector3[4];
			((RectTransform)transform).GetWorldCorners(corners);
			// GetWorldCorners yields bottom-left, top-left, top-right and bottom-right, so corners
			// 0 and 2 are the minimum and maximum.
			return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
		}

		/// <summary>
		/// The order matters: each name's index is its offset from alpha in the code points, apart
		/// from the skip after rho.
		/// </summary>
		private static readonly string[] GREEK_LETTERS = { "alpha", "beta", "gamma", "delta", "epsilon", "zeta", "eta", "theta", "iota", "kappa", "lambda", "mu", "nu", "xi", "omicron", "pi", "rho", "sigma", "tau", "upsilon", "phi", "chi", "psi", "omega" };

		// Turns the codes "&alpha;" ... "&Omega;" in the texts and attributes of the formula XML into Greek letters.
		private static void ReplaceGreekCharacterCodes(XmlNode xml) {
			// Text nodes and attribute values of the node and all its descendants are rewritten in
			// place.
			foreach (XmlNode node in xml.SelectNodes("descendant-or-self::text() | descendant-or-self::*/@*")) {
				node.Value = Regex.Replace(node.Value, @"&([A-Za-z]+);", code => {
					int index = Array.IndexOf(GREEK_LETTERS, code.Groups[1].Value.ToLowerInvariant());
					if (index < 0) {
						// Codes that are not Greek letter names, such as "&amp;", are left
						// unchanged.
						return code.Value;
					}
					// the capitals start at U+0391 and the small letters at U+03B1; one code point after rho is skipped
					int first = char.IsUpper(code.Groups[1].Value[0]) ? 0x391 : 0x3B1;
					// Example: "&beta;" has index 1 and gives U+03B2. "&Sigma;" has index 17, past
					// rho at 16, and gives U+0391 + 17 + 1 = U+03A3.
					return ((char)(first + index + (index > 16 ? 1 : 0))).ToString();
				});
			}
		}
	}
}
