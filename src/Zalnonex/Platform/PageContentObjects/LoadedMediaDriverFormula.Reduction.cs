namespace Zalnonex.Platform.PageContentObjects
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Xml;
	using System;
	using Zalnonex.Platform.PageContentObjects;
	using Zalnonex.Platform.Extensions;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;

	public partial class LoadedMediaDriverFormula : LoadedMediaDriver
	{
		/// <summary>
		/// Runs at most `steps` operations of the RPN token list and returns the partly reduced
		/// equation: the stack, bottom first, followed by the tokens not yet reached. Operands
		/// never use a step. Containers, #superscript, #subscript and the notations also pass
		/// without using one, so a call with steps = 2 can read many tokens but evaluates only two
		/// operators.
		/// </summary>
		private string ShowReduction(int formulaID, int steps, bool showResultObject = true,
			string useThisStringInsteadOfFormulaIDsEquation = null, bool reduce = true, bool circleFinalAnswer = true, bool stopAtEquals = false)
		{
			List<string> formulaSplit = new List<string>();
			Stack<string> returnValue = new Stack<string>();
			double tempDouble;
			double nanTestDouble;
			string tempString;
			string tempString1;
			string tempString2;
			string tempString3 = "";
			string inputString;
			XmlNode formulaNode;

			#region create equation
			if (useThisStringInsteadOfFormulaIDsEquation == null)		// if equation for sub-acomplishment was specified
			{
				formulaNode = GetFormula(formulaID);

				inputString = formulaNode.GetString("rpnEquation");		// set inputString to equation for sub-acomplishment

				// if any variable has been defined as an equation in the <externalEquation> node of an aa of the sub-acomplishment (all variables that are "NaN" (external) will be visited)
				foreach (XmlNode node in formulaNode.SelectNodes("variable"))
				{
					// Blank values mark result variables, as the result search below treats them.
					// So only non-blank undefined values are substituted here.
					if (node.GetString("value").IsNaN() && 							//	if the value of the element is "external" ("NaN")
						node.GetString("value") != "")								//	and it is not blank
					{
						node.SetInnerText("value", 		// set external value in sub-acomplishments XML
							SubstituteValuesIntoFormula(node.GetString("value"),	// to the value in the answer area after it has been run through SubstituteValuesIntoFormula to substitute local variables with non-NaN values (such as colors)
							formulaID));
					}
				}

				// rpnEquation is read again after this call instead of reusing inputString.
				// inputString keeps the text as it was before this substitution, and that text is
				// what CheckForRequiredOperands receives.
				SubstituteValuesIntoFormula(formulaID, false);								// often nesting a sub-acomplishment equation and substituting the LOCAL variables within it (fixVariables = false) is desired
				formulaSplit.AddRange((CleanUpInputEquation(								// and parse the result by spaces and add to end of (variablized, no color) 'formulaSplit'
					StripColorizationOperators(formulaNode.GetString("rpnEquation")))).Split(' '));
			}
			else//	if equation for sub-acomplishment wasn't specified
			{
				inputString = useThisStringInsteadOfFormulaIDsEquation;						// set inputString to the equation gathered for this acomplishment

				// With reduce false the given equation is parsed as written, and no variable
				// values are substituted.
				if (reduce)																	// this is done to replace the values of any variables with equations as their values (and any local variables that are now substituted)
				{
					formulaSplit.AddRange(CleanUpInputEquation(StripColorizationOperators(SubstituteValuesIntoFormula(
						useThisStringInsteadOfFormulaIDsEquation, formulaID))).Split(' '));
				}
				else
				{
					formulaSplit.AddRange(CleanUpInputEquation(StripColorizationOperators(		// and parse the result by spaces and add to end of (variablized, no color) 'formulaSplit'
						useThisStringInsteadOfFormulaIDsEquation)).Split(' '));
				}
			}

			#endregion

			while (steps > 0 && formulaSplit.Count > 0)
			{
				tempString = formulaSplit[0];										// tempString = first element of 'formulaSplit'
				formulaSplit.RemoveAt(0);											// remove first element of 'formulaSplit'

				// When steps is 1 or less, the next operator to use a step is the last one, and
				// its result carries HIGHLIGHT_COLOR. Operands and the step-free tokens read in
				// that pass are pushed without it.
				if (steps <= 1)														// if this is the last step
				{
					tempString3 = HIGHLIGHT_COLOR;									//	add highlight for last step of reduction
				}
				else																//	otherwise (if not the last step)
				{
					tempString3 = "";												//	don't add highlight
				}

				#region use tempString to determine what to do and execute all but the last step of the formula equation (the last step is done by linking all remaining elements together in the return statement at the bottom)

				// A hex color token attaches to the entry on top of the stack and uses no step. It
				// needs an entry already there, because Pop on an empty Stack throws
				// InvalidOperationException.
				if (tempString.StartsWith("#0x"))										// if equation component contains a Hex color identifier
				{
					tempString2 =	returnValue.Pop();								//	pop a value from 'returnValue'
					returnValue.Push(tempString2 + " " + tempString);				//	push concatenation of value popped from 'returnValue' and value in tempString to the top of 'returnValue'
					continue;
				}

				switch (tempString)															// otherwise (if no hex color identifier)
				{
					// operators that take 2 and 2 only
					case "+":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);	//	make sure the required number of operands are in the 'returnValue' stack
						tempString2 =	returnValue.Pop();									//	pop a value from 'returnValue'
						tempString1 =	returnValue.Pop();									//	pop a value from 'returnValue'
						// The step was already spent above, so an operator with an undefined
						// operand still counts. Its operands and the operator are pushed back as
						// one space-joined text entry, e.g. "x 3 +", which keeps that part of the
						// equation unreduced.
						if (tempString1.IsNaN() || tempString2.IsNaN())						//	if the variables in the equation are undefined (contain "NaN" ... no calculation can be executed)
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}

						// The "R" round-trip format lets the pushed text parse back to the same
						// double when a later step reads it.
						returnValue.Push((tempString1.ToDouble() + tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "-":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() - tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "*":
					// All three multiplication spellings compute the same product. The division
					// spellings below do the same for division.
					case "**":
					case "***":
						steps--;
						CheckForRequiredOperands(returnValue,	2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() * tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "/":
					case "//":
					case "///":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() / tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					// comparisions (produce 1 or 0)
					case "#equal":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						// Comparisons and logical operators push "1" or "0" so later steps can
						// treat the result as an operand. Equality here is exact double equality.
						returnValue.Push((tempString1.ToDouble() == tempString2.ToDouble() ? "1" : "0") + tempString3);
						break;
					case "#lessThan":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() < tempString2.ToDouble() ? "1" : "0") + tempString3);
						break;
					case "#greaterThan":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() > tempString2.ToDouble() ? "1" : "0") + tempString3);
						break;
					case "#lessThanOrEqual":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() <= tempString2.ToDouble() ? "1" : "0") + tempString3);
						break;
					case "#greaterThanOrEqual":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() >= tempString2.ToDouble() ? "1" : "0") + tempString3);
						break;
					case "#notEqual":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() != tempString2.ToDouble() ? "1" : "0") + tempString3);
						break;
					// logical
					case "#and":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToBool() && tempString2.ToBool() ? "1" : "0") + tempString3);
						break;
					case "#or":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToBool() || tempString2.ToBool() ? "1" : "0") + tempString3);
						break;
					case "#not":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString2.ToBool() ? "0" : "1") + tempString3);
						break;
					// relational
					case "=":
					case "<":
					case ">":
					case "<=":
					case ">=":
					case "!=":
					case "~=":
						// With stopAtEquals the relational token goes back at the end of the
						// remaining tokens, and steps = -1 ends the loop without using a step. The
						// break leaves only the switch.
						if (stopAtEquals)
						{
							formulaSplit.Add(tempString);
							steps = -1;
							break;
						}
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						// Without stopAtEquals only the right-hand side survives: "x 5 =" reduces
						// to "5" plus any highlight, and the left side is dropped.
						returnValue.Push(tempString2 + tempString3);
						break;
					// advanced operators
					case "^":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((Math.Pow(tempString1.ToDouble(), tempString2.ToDouble())).ToString("R") + tempString3);
						break;
					case "#superscript":
						// Kept as text with no step and no highlight, so superscripts and
						// subscripts always survive into the output.
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						returnValue.Push(tempString1 + " " + tempString2 + " " + tempString);
						break;
					case "#subscript":
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						returnValue.Push(tempString1 + " " + tempString2 + " " + tempString);
						break;
					// containers
					case "()":
					case "[]":
					case "{}":
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString =		returnValue.Pop();		// only removes container
						returnValue.Push(tempString);
						break;
					// built-in math functions
					case "#abs":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(Math.Abs(tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#ceiling":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(Math.Ceiling(tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#floor":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(Math.Floor(tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#sqrt":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(Math.Sqrt(tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#cubeRoot":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						// A negative base is handled by sign, because Math.Pow returns NaN for a
						// negative base with a fractional exponent. -8 gives about -2.
						returnValue.Push((tempString2.ToDouble() < 0 ? -Math.Pow(-tempString2.ToDouble(), 0.3333333333333333) : Math.Pow(tempString2.ToDouble(), 0.3333333333333333)).ToString("R") + tempString3);
						break;
					case "!":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						// The factorial multiplies x, x-1, … while the value stays above 0, so 5
						// gives 120 and 0 gives 1. A non-integer gives a partial product, e.g. 2.5
						// gives 2.5*1.5*0.5 = 1.875.
						tempDouble =		tempString2.ToDouble();
						nanTestDouble =		1;
						if (tempDouble < 0)
						{
							nanTestDouble =		double.NaN;							// factorial is undefined for a negative number, so use NaN here
						}
						else
						{
							while (tempDouble > 0)
							{
								nanTestDouble *=	tempDouble;
								tempDouble--;
							}
						}
						returnValue.Push(nanTestDouble.ToString("R") + tempString3);
						break;
					// helper functions
					case "#plusOrMinus":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						// #plusOrMinus uses a step but only attaches itself to its operand.
						// #plusOrMinusPlus and #plusOrMinusMinus below add and subtract.
						returnValue.Push(tempString2 + " " + tempString + tempString3);
						break;
					case "#plusOrMinusPlus":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() + tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#plusOrMinusMinus":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						tempString2 =	returnValue.Pop();
						tempString1 =	returnValue.Pop();
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((tempString1.ToDouble() - tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#unaryMinus":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push((-tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "%":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						// Percent divides by 100: "25 %" gives 0.25.
						returnValue.Push(tempString2.IsNaN() ? tempString2 + " " + tempString + tempString3 : (tempString2.ToDouble() / 100).ToString("R") + tempString3);
						break;
					// funcitons that operate on 1 value and produce 1 value
					case "#sin":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						// In degree mode the input is converted by DEG_TO_RAD before the call. The
						// inverse functions below convert their result back with RAD_TO_DEG.
						if (_useRadians)
						{
							returnValue.Push(Math.Sin(tempString2.ToDouble()).ToString("R") + tempString3);
						}
						else
						{
							returnValue.Push(Math.Sin(tempString2.ToDouble() * DEG_TO_RAD).ToString("R") + tempString3);
						}
						break;
					case "#cos":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						if (_useRadians)
						{
							returnValue.Push(Math.Cos(tempString2.ToDouble()).ToString("R") + tempString3);
						}
						else
						{
							returnValue.Push(Math.Cos(tempString2.ToDouble() * DEG_TO_RAD).ToString("R") + tempString3);
						}
						break;
					case "#tan":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						if (_useRadians)
						{
							returnValue.Push(Math.Tan(tempString2.ToDouble()).ToString("R") + tempString3);
						}
						else
						{
							returnValue.Push(Math.Tan(tempString2.ToDouble() * DEG_TO_RAD).ToString("R") + tempString3);
						}
						break;
					case "#asin":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						if (_useRadians)
						{
							returnValue.Push(Math.Asin(tempString2.ToDouble()).ToString("R") + tempString3);
						}
						else
						{
							returnValue.Push((Math.Asin(tempString2.ToDouble()) * RAD_TO_DEG).ToString("R") + tempString3);
						}
						break;
					case "#acos":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						if (_useRadians)
						{
							returnValue.Push(Math.Acos(tempString2.ToDouble()).ToString("R") + tempString3);
						}
						else
						{
							returnValue.Push((Math.Acos(tempString2.ToDouble()) * RAD_TO_DEG).ToString("R") + tempString3);
						}
						break;
					case "#atan":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						if (_useRadians)
						{
							returnValue.Push(Math.Atan(tempString2.ToDouble()).ToString("R") + tempString3);
						}
						else
						{
							returnValue.Push((Math.Atan(tempString2.ToDouble()) * RAD_TO_DEG).ToString("R") + tempString3);
						}
						break;
					case "#log":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(Math.Log10(tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					case "#ln":
						steps--;
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =		returnValue.Pop();
						if (tempString2.IsNaN())
						{
							returnValue.Push(tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(Math.Log(tempString2.ToDouble()).ToString("R") + tempString3);
						break;
					// functions that operate on 2 values and produce 1 value
					case "#round":
						steps--;
						CheckForRequiredOperands(returnValue, 2, tempString, inputString);
						// The digit count is on top, above x, so the order in the equation is "x
						// digits #round".
						tempString2 =	returnValue.Pop();			// number of digits
						tempString1 =	returnValue.Pop();			// x
						if (tempString1.IsNaN() || tempString2.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString2 + " " + tempString + tempString3);
							continue;
						}
						returnValue.Push(
							DoubleExtensions.Round(tempString1.ToDouble(), tempString2.ToInt()).ToString("R") + tempString3);
						break;
					// functions that operate on x values and produce 1 value
					case "#max":
					case "#min":
						steps--;
						// The top of the stack is the count n, and the n values lie beneath it,
						// e.g. "4 9 2 3 #max" gives 9. Only the count is checked by
						// CheckForRequiredOperands. With n = 0 the result is Infinity for #min or
						// -Infinity for #max.
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString1 =		returnValue.Pop();			// number of values
						if (tempString1.IsNaN())
						{
							returnValue.Push(tempString1 + " " + tempString + tempString3);
							continue;
						}
						var findExtreams =	true;
						var nanString =		"";
						var minValue =		double.PositiveInfinity;
						var maxValue =		double.NegativeInfinity;
						for (var i = 0; i < tempString1.ToInt(); i++)
						{
							tempString2 =	returnValue.Pop();
							// Prepending rebuilds the values in their original left-to-right
							// order. If any value is undefined, the whole "v1 … vn n op" run is
							// pushed back unreduced.
							nanString =		tempString2 + " " + nanString;
							if (tempString2.IsNaN())
							{
								findExtreams = false;
							}
							else
							{
								minValue =	Math.Min(minValue, tempString2.ToDouble());
								maxValue =	Math.Max(maxValue, tempString2.ToDouble());
							}
						}
						if (findExtreams)
						{
							if (tempString == "#max")
							{
								returnValue.Push(maxValue.ToString("R") + tempString3);

							}
							else
							{
								returnValue.Push(minValue.ToString("R") + tempString3);
							}
						}
						else
						{
							returnValue.Push(nanString + tempString1 + " " + tempString + tempString3);
						}
						break;
					// notations (most literally just concatenate)
					case "#bar":
					case "#doubleBar":
					case "#hat":
					case "#dot":
					case "#vector":
					case "#slash":
						CheckForRequiredOperands(returnValue, 1, tempString, inputString);
						tempString2 =	returnValue.Pop();
						returnValue.Push(tempString2 + " " + tempString);
						break;
					// operands
					default: returnValue.Push(tempString); break;
				}

				#endregion
			}

			if (useThisStringInsteadOfFormulaIDsEquation == null)							// if equation was from acomplishment description of formula
			{
				if (showResultObject)														// add final answer
				{
					var tempArray =		returnValue.ToArray();
					// Stack.ToArray returns the top first, so after reversing, tempResult is the
					// bottom entry. An empty stack gives "".
					Array.Reverse(tempArray);												// the oldest element is now the first element of array
					var tempResult =	(tempArray.Length != 0 ? tempArray[0] : "");
					var showAnswered =	false;													// set when the final answer is shown as a percentage

					string tempUnit = "";

					if (formulaSplit.Count == 1 || !tempResult.IsNaN())							// if sub-acomplishment equation has been completely reduced
					{
						foreach (XmlNode node in GetFormula(formulaID).SelectNodes("variable"))	// look throught each variable of the formula to find the one matching the result if more than one was specified or if final answer variables aren't substituted
						{
							// Only variables with a blank value are result candidates. Variables
							// that have a value are skipped.
							if (node.GetString("value") == "")									// if the value of the element is specified, that means that it is not a result, set and skip
							{
								if ((formulaSplit.Count == 1 &&
								     CleanUpInputEquation(node.GetString("name")) ==
								     tempResult) ||												// if variable in formulafile and final result are the same, or...
								     !tempResult.IsNaN())										// final answer variables aren't substituted
								{
									// With more than one token remaining, the top entry is turned
									// into a percentage. With exactly one token left, the decimal,
									// the rounded percentage and " =" are pushed, e.g. 0.125
									// becomes "0.125 12.5 =" when at least one decimal place is
									// shown.
									if (node.GetString("unit") == "%" && circleFinalAnswer)		// if unit is a percentage and yes was specified
									{
										tempString2 = StripColorizationOperators(returnValue.Pop());
										if (formulaSplit.Count != 1)
										{
											returnValue.Push((tempString2.ToDouble() * 100).ToString("R") + tempString3);	// if not the last step, change decimal to % value
										}
										else
										{
											showAnswered = true;														// if last step, show the decimal and the rounded % value
											returnValue.Push(tempString2 + tempString3 + " " + (tempString2.ToDouble() * 100).Round(_numberOfDecimalPlaces) + tempString3 + " =");
										}
									}

									// Spaces become underscores so the unit stays a single token
									// when the output is split on spaces, e.g. "m per s" becomes "
									// _m_per_s".
									tempUnit =	" _" + node.GetString("unit").Replace(' ', '_');			// spaces in the unit are replaced with underscores
								}
							}
						}
					}

					if (!circleFinalAnswer)
					{
						tempUnit =	"";																// no unit is shown when the final answer is not circled
					}

					// The outline and the widened decimal places apply only when a unit is shown
					// and the bottom entry is not numeric.
					bool inner =	tempUnit != "" && tempResult.IsNaN();

					if (showAnswered && inner)
					{
						// The +2 here and the -2 after AddFormulaToContainer must stay paired, so
						// the wider precision affects only this one render.
						_numberOfDecimalPlaces += 2;
					}

					// The rounding mode is set only for this render and is reset to truncation
					// right after it.
					_roundNumbersInsteadOfTruncating =	tempUnit != "";
					var go =			AddFormulaToContainer(Concat(returnValue, formulaSplit) + tempUnit, true);	// show final formula
					_roundNumbersInsteadOfTruncating =	false;

					if (showAnswered && inner)
					{
						_numberOfDecimalPlaces -= 2;
						showAnswered = false;
					}

					if (inner)
					{
						// make outline around answer

						var outlineWeight			=	(int)localThemeXml.GetFloat("final_answer/raw_image_rounded/stroke/weight");

						// Two nested containers, each padded by twice the stroke weight, leave
						// room for the rounded stroke drawn on the inner one. The outer one scales
						// to fit the parent width.
						var outlinerContainer		=	MakeNewGameObject(LayoutType.overlap, TextAnchor.MiddleCenter, 0, new RectOffset(outlineWeight * 2, outlineWeight * 2, outlineWeight * 2, outlineWeight * 2));
						outlinerContainer.name		=	"Outline Container Container";
						outlinerContainer.transform.SetParent(_currentContainer.transform, false);
						var outlinerContentSizer	=	outlinerContainer.AddComponent<ContentSizeFitterMax>();
						outlinerContentSizer.horizontalFit	=	ContentSizeFitter.FitMode.PreferredSize;
						outlinerContentSizer.scaleToFitParentWidth	=	true;

						var outlineContainer		=	MakeNewGameObject(LayoutType.overlap, TextAnchor.MiddleCenter, 0, new RectOffset(outlineWeight * 2, outlineWeight * 2, outlineWeight * 2, outlineWeight * 2));
						outlineContainer.name		=	"Outline Container";
						outlineContainer.transform.SetParent(outlinerContainer.transform, false);

						go.transform.SetParent(outlineContainer.transform, false);

						var rawImageRounded			=	outlineContainer.AddComponent<RawImageRounded>(localThemeXml.SelectSingleNode("final_answer/raw_image_rounded"));
						if (!localThemeXml.NodeHasValue("final_answer/raw_image_rounded/stroke/color"))
						{
							// The default outline color is used only when the theme gives no
							// stroke color. The "#" is removed before ToColor.
							rawImageRounded.strokeColor		=	FINAL_ANSWER_OUTLINE_COLOR.Trim().Replace("#", "").ToColor();	// if 'stroke/color' was not specified in the theme file, use default
						}
						var outlineContentSizer		=	outlineContainer.AddComponent<ContentSizeFitter>();
						outlineContentSizer.horizontalFit	=	ContentSizeFitter.FitMode.PreferredSize;
						outlineContentSizer.verticalFit		=	ContentSizeFitter.FitMode.PreferredSize;
					}
				}

				// This runs after the result search above has read the substituted variable
				// values, and it runs even when showResultObject is false. It puts back the values
				// written at the start of the method.
				UnsubstituteValuesIntoFormula(formulaID);									// set values back to NaN ("external") to keep from getting confused (and in case someone wants to click a formula again)
			}

			// The remaining tokens follow the stack, so an unfinished reduction still returns the
			// whole equation.
			return Concat(returnValue, formulaSplit);
		}
	}
}
