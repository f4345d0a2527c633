/*
 * Renders a formula written in Reverse Polish Notation as a tree of Unity GameObjects, and builds
 * a spoken description of it for accessibility at the same time. ParseEquation makes a text field
 * for every space-separated token and then reads the tokens in order. Operands are pushed onto a
 * GameObject stack. Operators pop their operands, combine them through the class's Make… builders
 * and push the result, while a parallel string stack builds the matching phrase from localized
 * text in localThemeXml. Whatever remains is parented into a horizontal container, and any failure
 * destroys the partial work and rethrows.
 */
using Zalnonex.Platform;
using Zalnonex.Platform.DataTypes;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Networking;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// RPN stands for Reverse Polish Notation, and it's what we use to track formulas as objects.
    /// This way, we can edit them, add more variables, and really, they're just all more straightforward
    /// to deal with. There are some terms that are parsed in a custom manner, and that's because
    /// they're different to the computer, but we want similar (or the same in some limited cases) behavior
    /// to users.
    /// </summary>
    public partial class LoadedMediaDriverFormula : LoadedMediaDriver
    {
       /// <summary>
       /// Returns a new container named "Equation" that holds the rendered formula.
       /// addAccesibleComponent only decides whether the spoken text is attached at the end; the
       /// phrase is built either way. Example: for "3 4 +", text fields are made for 3, 4 and +.
       /// The 3 and 4 are pushed, then + pops 4 into b and 3 into a and pushes one binary node
       /// showing 3 plus 4, which ends up as the container's only child.
       /// </summary>
       public GameObject ParseEquation(string rpn, bool addAccesibleComponent = false)
        {
            //THIS CREATES A TERM HORIZONTALLY:
            GameObject term = MakeNewGameObject(LoadedMediaDriverFormula.LayoutType.horizontal, TextAnchor.MiddleCenter);
            term.name = "Equation";

            //get list of terms
            string[] terms = CleanUpInputEquation(rpn).Split(' ');

            //Setup the stack.
            Stack<GameObject> stack = new Stack<GameObject>();
            // a holds the left operand, b the right or only operand, c the combined node of the
            // current step, and t the token being handled. They are declared outside the try so
            // the catch block can still reach and destroy whatever they point at when a step
            // throws.
            GameObject a = null;
            GameObject b = null;
            GameObject c = null;
            GameObject t = null;

            //Setup the Lists of terms, and the stack.
            List<GameObject> terms_list = new List<GameObject>();
            // Runs alongside stack. Every branch pops and pushes the same number of entries on
            // both, except the #0x highlight, which leaves the phrase on top as it is. Both start
            // empty, so they hold equal counts after every token, and popping n phrases here
            // matches the n nodes popped there.
            Stack<string> accessibility_stack = new Stack<string>();

            // go through the terms list
            foreach (string item in terms)
            {
                //add the term to the list
                TextFieldBase textField = MakeTextField(item, _formatFormula);
                // Every token gets a text field up front, operators included. An operator's field
                // is used only for its name and is destroyed once handled, while an operand's
                // field is pushed and becomes part of the output. The operator symbol actually
                // shown is a fresh field made inside each branch.
                terms_list.Add(textField.gameObject);
            }

            // Everything that pops or builds objects sits inside the try so a malformed RPN string
            // leaves no stray GameObjects. For example, Stack.Pop on an empty stack throws
            // InvalidOperationException, which lands in the catch below.
            try
            {
                // Tokens are taken front to back, which is the RPN reading order. An operator's
                // operands always come before it, so they are already on the stack when it is
                // reached.
                while (terms_list.Count > 0)
                {
                    // remove the term from the list
                    t = terms_list[0];
                    // Removing from the front keeps terms_list holding only the tokens not yet
                    // processed.
                    terms_list.RemoveAt(0);

                    // The branch is chosen from the RPN portion that GetRpnPortionOfName derives
                    // from the text field's name, not from the raw token. All comparisons below
                    // are exact and case sensitive.
                    string term_portion = GetRpnPortionOfName(t.name);

                    // Any token starting with #0x wraps the single node on top of the stack with
                    // MakeHighlight and passes the whole token to it. No phrase is pushed or
                    // popped, so the operand's spoken phrase stays on top unchanged.
                    if (term_portion.StartsWith("#0x"))
                    {
                        // Each call passes the number of nodes its branch is about to pop.
                        CheckForRequiredOperands(stack, 1, t.name, rpn);
                        b = stack.Pop();
                        c = MakeHighlight(b, term_portion);
                        stack.Push(c);
                        // The token's own text field is never part of the output, so it is removed
                        // once the highlight is built.
                        Destroy(t);

                        //nothing for accessibility
                    }
                    else if (term_portion == "+")
                    {
                        // Binary branches share one pattern. Check for two operands, pop the right
                        // operand into b first and then the left into a, run both through
                        // FixForPrecedence against the operator token, and combine them around a
                        // new symbol. For "2 3 4 * +", * pops 4 and 3 and pushes 3*4, then + pops
                        // that node as b and 2 as a.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        // t is passed so FixForPrecedence can weigh the operand against this
                        // operator. The object it returns replaces the operand and is what gets
                        // combined.
                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        // A fresh symbol field is created here rather than reusing t, because t is
                        // destroyed on the next lines.
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_PLUS, _formatFormula).gameObject);
                        stack.Push(c);
                        // Unity's Destroy is deferred until after the current update loop, so t is
                        // still a live object when it is passed to FixForPrecedence for the spoken
                        // text just below.
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        // arg1 is popped first, so it is the right operand's phrase and arg2 is
                        // the left one's. The phrase is assembled as left, operator word, right,
                        // with no spaces added here, so any separation comes from the localized
                        // operator text or the phrases themselves.
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/plus/display_text") + arg1);
                    }
                    else if (term_portion == "-")
                    {
                        // Subtraction follows the binary pattern, except for the left operand rule
                        // below.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        // The left operand skips FixForPrecedence when its last operator is
                        // already a minus. A chain such as "x y - z -", read as (x - y) - z,
                        // therefore keeps its left side as built. The right operand is always
                        // passed through, since x - (y - z) has a different value.
                        if (GetLastOperator(a.name) != "-")
                        {
                            a = FixForPrecedence(a, t);
                        }
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_MINUS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        // On the spoken side, the left phrase goes through FixForPrecedence
                        // whatever its last operator is.
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/minus/display_text") + arg1);
                    }
                    else if (term_portion == "*")
                    {
                        // Plain multiplication, drawn with STR_MULTIPLY and spoken with the
                        // multiply text.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_MULTIPLY, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/multiply/display_text") + arg1);
                    }
                    else if (term_portion == "**")
                    {
                        // Same as * but drawn with STR_MULITPLY_DOT. It is spoken with the same
                        // multiply text, so a listener hears no difference.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_MULITPLY_DOT, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/multiply/display_text") + arg1);
                    }
                    else if (term_portion == "***")
                    {
                        // Drawn with the literal three-asterisk string instead of a named symbol,
                        // and still spoken as multiply.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField("***", _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/multiply/display_text") + arg1);
                    }
                    else if (term_portion == "/")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        // Same rule as subtraction: a left operand whose last operator is already
                        // / is left as built, so "x y / z /" stays a left-to-right chain, while
                        // the right operand is always checked.
                        if (GetLastOperator(a.name) != "/")
                        {
                            a = FixForPrecedence(a, t);
                        }
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_DIVIDE_SLASH, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);
                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/divide/display_text") + arg1);
                    }
                    else if (term_portion == "///")
                    {
                        // Inline division. Unlike /, the left operand always goes through
                        // FixForPrecedence, even when it is itself a division. It shares the
                        // divide phrase with / and //.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_DIVIDE_INLINE, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);
                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/divide/display_text") + arg1);
                    }

                    else if (term_portion == "#equal")
                    {
                        // The #-prefixed comparisons from here down to #notEqual draw the same
                        // symbols and speak the same text as the symbolic forms =, <, >, <=, >=
                        // and != handled further down, so either spelling is accepted.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/equal/display_text") + arg1);
                    }
                    else if (term_portion == "#lessThan")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_LESS_THAN, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/less_than/display_text") + arg1);
                    }
                    else if (term_portion == "#greaterThan")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_GREATER_THAN, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/greater_than/display_text") + arg1);
                    }
                    else if (term_portion == "#lessThanOrEqual")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_LESS_THAN_OR_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/less_than_or_equal/display_text") + arg1);
                    }
                    else if (term_portion == "#greaterThanOrEqual")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_GREATER_THAN_OR_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/greater_than_or_equal/display_text") + arg1);
                    }
                    else if (term_portion == "#notEqual")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_NOT_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/not_equal/display_text") + arg1);
                    }
                    else if (term_portion == "#and")
                    {
                        // Logical and/or follow the plain binary pattern with their own symbol and
                        // phrase.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_AND, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/and/display_text") + arg1);
                    }
                    else if (term_portion == "#or")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_OR, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/or/display_text") + arg1);
                    }
                    else if (term_portion == "#not")
                    {
                        // Unary prefix operator: only one node is popped, into b, and a keeps
                        // whatever it held from an earlier step.
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();

                        b = FixForPrecedence(b, t);
                        c = MakeUnaryOperation(b, MakeTextField(STR_NOT, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        // The operator word comes before the operand phrase, matching how the
                        // symbol is drawn before the operand.
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/not/display_text") + arg1);
                    }
                    else if (term_portion == "=")
                    {
                        // Symbolic equals. It produces exactly what #equal produces.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/equal/display_text") + arg1);
                    }
                    else if (term_portion == "<")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_LESS_THAN, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/less_than/display_text") + arg1);
                    }
                    else if (term_portion == "<=")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_LESS_THAN_OR_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/less_than_or_equal/display_text") + arg1);
                    }
                    else if (term_portion == ">")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_GREATER_THAN, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/greater_than/display_text") + arg1);
                    }
                    else if (term_portion == ">=")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_GREATER_THAN_OR_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/greater_than_or_equal/display_text") + arg1);
                    }
                    else if (term_portion == "!=")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_NOT_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/not_equal/display_text") + arg1);
                    }
                    else if (term_portion == "~=")
                    {
                        // Approximately-equals has no #-named twin and uses its own symbol and
                        // phrase key.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_APPROXIMATELY_EQUALS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/approximately_equal/display_text") + arg1);
                    }
                    else if (term_portion == "^" || term_portion == "#superscript")
                    {
                        // Both "^" and "#superscript" produce a power. Only the base a goes
                        // through FixForPrecedence; the exponent b is passed to MakePowerOperation
                        // untouched. Likewise only the base's phrase is adjusted for speech. For
                        // "x 2 ^", a is x and b is 2.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        c = MakePowerOperation(a, b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/superscript/display_text") + arg1);
                    }
                    else if (term_portion == "#subscript")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        // Neither operand nor either phrase goes through FixForPrecedence for
                        // subscripts, and the earlier operand a is passed first.
                        c = MakeSubscript(a, b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/subscript/display_text") + arg1);
                    }
                    else if (term_portion == "//")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        // Stacked fraction: the earlier operand a is passed first and b second, so
                        // "1 2 //" hands 1 then 2 to MakeStackedFraction. No precedence adjustment
                        // is applied, and it is spoken with the same divide text as /.
                        c = MakeStackedFraction(a, b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();

                        accessibility_stack.Push(arg2 + localThemeXml.GetString("accessibility/operators/divide/display_text") + arg1);
                    }
                    else if (term_portion == "()")
                    {
                        // Grouping tokens take one operand and wrap it in a pair of delimiters.
                        // The spoken form of () also wraps the phrase in literal parentheses after
                        // FixForPrecedence, while [] and {} below wrap their phrase without that
                        // call.
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        c = MakeParenGroup(b, STR_OPEN_PAREN, STR_CLOSE_PAREN);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push("(" + arg1 + ")");
                    }
                    else if (term_portion == "[]")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        c = MakeParenGroup(b, STR_OPEN_BRACKET, STR_CLOSE_BRACKET);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push("[" + arg1 + "]");
                    }
                    else if (term_portion == "{}")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        c = MakeParenGroup(b, STR_OPEN_BRACE, STR_CLOSE_BRACE);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push("{" + arg1 + "}");
                    }
                    else if (term_portion == "#abs")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        // Absolute value reuses MakeParenGroup with the same bar symbol on both
                        // sides. Speech only puts the localized word in front, with no closing
                        // word.
                        c = MakeParenGroup(b, STR_ABSOLUTE_VALUE, STR_ABSOLUTE_VALUE);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/absolute_value/display_text") + arg1);
                    }
                    else if (term_portion == "#ceiling")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        // Ceiling and floor each have their own builder. The operand is passed
                        // without precedence adjustment, and only a prefix word is spoken.
                        c = MakeCeiling(b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/ceiling/display_text") + arg1);
                    }
                    else if (term_portion == "#floor")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        c = MakeFloor(b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/floor/display_text") + arg1);
                    }
                    else if (term_portion == "#sqrt")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        // Square root is MakeNthRoot with index 2; the cube-root branch below
                        // passes 3 to the same builder.
                        c = MakeNthRoot(2, b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/square_root/display_text") + arg1);
                    }
                    else if (term_portion == "#cubeRoot")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        c = MakeNthRoot(3, b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/cube_root/display_text") + arg1);
                    }
                    else if (term_portion == "!")
                    {
                        // Postfix operator: the factorial word is appended after the operand
                        // phrase. The % branch below works the same way.
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();

                        b = FixForPrecedence(b, t);
                        c = MakeFactorial(b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg1 + localThemeXml.GetString("accessibility/operators/factorial/display_text"));
                    }
                    else if (term_portion == "#plusOrMinus")
                    {
                        // Unary plus-or-minus in front of a single operand, as opposed to the
                        // two-operand forms that follow.
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();

                        b = FixForPrecedence(b, t);
                        c = MakePlusOrMinus(b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/plus_or_minus/display_text") + arg1);
                    }
                    else if (term_portion == "#plusOrMinusPlus")
                    {
                        // #plusOrMinusPlus and #plusOrMinusMinus render identically, with the
                        // plus-or-minus symbol between two operands. Their spoken form inserts a
                        // literal space before the operator word, which the other binary branches
                        // do not.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_PLUS_OR_MINUS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + " " + localThemeXml.GetString("accessibility/operators/plus_or_minus/display_text") + arg1);
                    }
                    else if (term_portion == "#plusOrMinusMinus")
                    {
                        CheckForRequiredOperands(stack, 2, t.name, rpn);

                        b = stack.Pop();
                        a = stack.Pop();

                        a = FixForPrecedence(a, t);
                        b = FixForPrecedence(b, t);
                        c = MakeBinaryOperation(a, b, MakeTextField(STR_PLUS_OR_MINUS, _formatFormula).gameObject);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        arg2 = FixForPrecedence(arg2, t);
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg2 + " " + localThemeXml.GetString("accessibility/operators/plus_or_minus/display_text") + arg1);
                    }
                    else if (term_portion == "#unaryMinus")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();

                        b = FixForPrecedence(b, t);
                        // Unary minus is spoken with the negative text placed before the operand.
                        c = MakeUnaryMinus(b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/negative/display_text") + arg1);
                    }
                    else if (term_portion == "%")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();

                        b = FixForPrecedence(b, t);
                        c = MakePercent(b);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(arg1 + localThemeXml.GetString("accessibility/operators/percent/display_text"));
                    }
                    else if (term_portion == "#sin")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        // The trig, log and ln branches are the only places here that pass true as
                        // a third argument to FixForPrecedence. Their spoken phrase still uses the
                        // two-argument form.
                        b = FixForPrecedence(b, t, true);
                        c = MakeTrigFunction(STR_SIN, b, false);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/sin/display_text") + arg1);
                    }

                    else if (term_portion == "#cos")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        c = MakeTrigFunction(STR_COS, b, false);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/cos/display_text") + arg1);
                    }
                    else if (term_portion == "#tan")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        c = MakeTrigFunction(STR_TAN, b, false);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/tan/display_text") + arg1);
                    }
                    else if (term_portion == "#asin")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        // Inverse functions reuse the base function's symbol and set the last
                        // argument of MakeTrigFunction to true, so #asin draws STR_SIN with that
                        // flag, and #acos and #atan do likewise.
                        c = MakeTrigFunction(STR_SIN, b, true);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/asin/display_text") + arg1);
                    }
                    else if (term_portion == "#acos")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        c = MakeTrigFunction(STR_COS, b, true);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/acos/display_text") + arg1);
                    }
                    else if (term_portion == "#atan")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        c = MakeTrigFunction(STR_TAN, b, true);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/atan/display_text") + arg1);
                    }
                    else if (term_portion == "#log")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        // The base is given as text: "10" here and "e" for #ln below.
                        c = MakeLogFunction(STR_LOG, b, "10");
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/log/display_text") + arg1);
                    }

                    else if (term_portion == "#ln")
                    {
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        b = FixForPrecedence(b, t, true);
                        c = MakeLogFunction(STR_LN, b, "e");
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        arg1 = FixForPrecedence(arg1, t);
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/ln/display_text") + arg1);

                    }
                    else if (term_portion == "#round")
                    {
                        // Two operands: the value written first, then the places count on top. For
                        // "3.14159 2 #round", a is 3.14159 and b is 2, passed in that order.
                        CheckForRequiredOperands(stack, 2, t.name, rpn);
                        b = stack.Pop();
                        a = stack.Pop();
                        c = MakeNParameterFunction(STR_ROUND, new GameObject[2] { a, b });
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        string arg2 = accessibility_stack.Pop();
                        // The phrase reads round, then the value, then the to text, then the
                        // count, then the places text.
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/round/display_text") + arg2 + localThemeXml.GetString("accessibility/operators/to/display_text") + arg1 + (arg1.ToInt() != 1 ?
                            localThemeXml.GetString("accessibility/operators/places/display_text") :
                            localThemeXml.GetString("accessibility/operators/places/display_text")));

                    }
                    else if (term_portion == "#max" || term_portion == "#min")
                    {
                        //this needs a parameter after
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        //get the next term and see how many parameters are required
                        a = stack.Pop();
                        // #max and #min take any number of arguments, and the token just before
                        // the operator is a count rather than a value. For "4 7 2 3 #max", a is
                        // the token 3, so howMany is 3 and the three nodes beneath it become the
                        // parameters.
                        int howMany = GetRpnPortionOfName(a.name).ToInt();
                        // Checked again once the real count is known; the first check only
                        // guaranteed the count token itself.
                        CheckForRequiredOperands(stack, howMany, t.name, rpn);

                        //create a collection of objects
                        GameObject[] parameters = new GameObject[howMany];
                        for (int itr = 0; itr < howMany; itr++)
                        {
                            // Filled from the back because the stack yields the last-written
                            // operand first. In the example above, 2 goes to index 2, 7 to index 1
                            // and 4 to index 0, which restores written order.
                            parameters[howMany - 1 - itr] = stack.Pop();
                        }

                        //use the max or min function
                        if (term_portion == "#max")
                        {
                            c = MakeNParameterFunction(STR_MAX, parameters);
                        }
                        else
                        {
                            c = MakeNParameterFunction(STR_MIN, parameters);
                        }
                        stack.Push(c);
                        Destroy(t);
                        // The count token is only an instruction, so its text field is destroyed
                        // instead of being shown.
                        Destroy(a);

                        //accessibility
                        accessibility_stack.Pop();
                        // The bare Pop above discards the count's phrase to keep the two stacks in
                        // step. This loop then prepends each argument's phrase so they end up in
                        // written order, with nothing inserted between them.
                        string arg1 = "";
                        for (int itr = 0; itr < howMany; itr++)
                        {
                            arg1 = accessibility_stack.Pop() + arg1;
                        }
                        // The key is built from the operator name without its #, giving
                        // accessibility/operators/max/display_text or the min equivalent, followed
                        // by the localized of text.
                        accessibility_stack.Push(localThemeXml.GetString("accessibility/operators/" + term_portion.Replace("#", "") + "/display_text") + localThemeXml.GetString("accessibility/operators/of/display_text") + arg1);
                    }
                    else if ((term_portion == "#bar") ||
                        (term_portion == "#doubleBar") ||
                        (term_portion == "#hat") ||
                        (term_portion == "#dot") ||
                        (term_portion == "#vector") ||
                        (term_portion == "#slash"))
                    {
                        // Every decoration token takes one operand and passes its full token name
                        // to MakeTextDecoration, which draws the mark.
                        CheckForRequiredOperands(stack, 1, t.name, rpn);

                        b = stack.Pop();
                        c = MakeTextDecoration(b, term_portion);
                        stack.Push(c);
                        Destroy(t);

                        //accessibility
                        string arg1 = accessibility_stack.Pop();
                        // The decoration word is spoken after the operand. The key uses the
                        // lower-cased name without #, so #doubleBar looks up
                        // accessibility/operators/doublebar/display_text.
                        accessibility_stack.Push(arg1 + localThemeXml.GetString("accessibility/operators/" + term_portion.Replace("#", "").ToLower() + "/display_text"));
                    }
                    else
                    {
                        //add this value to the stack
                        stack.Push(t);
                        // Any token not matched above, including an unrecognized #-name, is
                        // treated as an operand: its own text field is pushed as is and stays in
                        // the output. Its phrase comes from GetValue, called with the inverse of
                        // _roundNumbersInsteadOfTruncating.
                        accessibility_stack.Push(GetValue(term_portion, !_roundNumbersInsteadOfTruncating));//str should only be a number or letter
                    }
                }
            }
            catch
            {
                // Finished nodes sit on the stack, and anything popped or built in the failing
                // step is still held by a, b, c or t, so destroying all of these removes the work
                // in progress.
                foreach (GameObject itr in stack)
                {
                    Destroy(itr);
                }
                // The container is destroyed too, so a failed parse hands nothing back.
                Destroy(term);
                // t, a, b and c are null if the failure came before their first assignment, hence
                // the checks.
                if (t != null)
                {
                    Destroy(t);
                }

                if (a != null)
                {
                    Destroy(a);
                }

                if (b != null)
                {
                    Destroy(b);
                }
                if (c != null)
                {
                    Destroy(c);
                }
                // A bare throw rethrows the original exception with its stack trace intact, so the
                // caller sees why parsing failed.
                throw;
            }

            // Stack.ToArray returns items top first. A well-formed formula leaves exactly one
            // node, but leftover operands, as in "x y", are all kept and laid side by side.
            GameObject[] formulaParts = stack.ToArray();

            //reversing is important because the least precedent parts need to added to the formula first.
            Array.Reverse(formulaParts);

            // Parenting the reversed array adds the earliest-written part first, so "x y" shows x
            // to the left of y. worldPositionStays is false, so each part keeps its local
            // transform values under the new parent.
            foreach (GameObject itr in formulaParts)
            {
                itr.transform.SetParent(term.transform, false);
            }

            //accessibility
            string accessibility_string = "";
            // The phrases get the same reversal so the spoken order matches the order in which the
            // parts are shown.
            string[] accessibility_array = accessibility_stack.ToArray();
            Array.Reverse(accessibility_array);
            foreach (string itr in accessibility_array)
            {
                // Underscores are removed from every phrase before it is combined with the running
                // text through the Join extension, with a single space passed as its other
                // argument.
                accessibility_string = accessibility_string.Join(itr.Replace("_", ""), " ");
            }

            if (addAccesibleComponent)
            {
                // The accessible component is typed as a Formula and given the combined phrase as
                // its text.
                term.AddAccessible(IAccessible.ObjectType.Formula, null, accessibility_string);
            }

            // The caller receives the container whether or not an accessible component was added.
            return term;
        }

    }
}
