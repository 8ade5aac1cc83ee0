/*
 * Evaluates an infix formula through three calls that must run in order: Parse splits the text
 * into the infix list and fills Variables, Infix2Postfix reorders infix into postfix, and
 * EvaluatePostfix runs postfix on a stack. Variables are matched by position, not by name: each
 * variable met in postfix takes the next entry of Variables. A caller therefore fills that list
 * between the last two calls. A number is held in m_value, and a text in m_name with isStringValue
 * set. Malformed input ends in a FormatException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorleTec.Core.Math
{
    /// <summary>
    /// Infix formula evaluator. Parse splits the text into symbols, Infix2Postfix puts them in
    /// postfix order and EvaluatePostfix computes the result from the values set in Variables.
    /// Numbers use the dot as decimal separator; text goes between single or double quotes.
    /// Operators: + - * / % ^, the comparisons = == &lt;&gt; != &lt; &gt; &lt;= &gt;= (1 or 0), unary + and -.
    /// </summary>
    public class Function
    {
        /// <summary>
        /// Holds the parsed symbols in written order, brackets and unary signs included; Parse
        /// fills it and Infix2Postfix reads it.
        /// </summary>
        private List<Symbol> infix = new List<Symbol>();
        private List<Symbol> postfix = new List<Symbol>();

        /// <summary>
        /// One symbol for each variable in the formula, in the order they are written, so the
        /// same name written twice is listed twice. A caller sets m_value (or isStringValue and
        /// m_name for text) and assigns the list back before EvaluatePostfix.
        /// </summary>
        public List<Symbol> Variables { get; set; } = new List<Symbol>();

        /// <summary>
        /// Set only by EvaluatePostfix, to the one symbol left on its stack.
        /// </summary>
        public Symbol Result { get; private set; }

        public double ResultAsDouble
        {
            // For a text result this is not the text, so check Result.isStringValue first, as
            // Shared.EvaluateFormula does.
            get { return Result.m_value; }
        }

        public void Parse(string expression)
        {
            // Both lists are replaced, so a second Parse starts clean, and a Variables list
            // fetched before it is no longer the one EvaluatePostfix reads.
            infix = new List<Symbol>();
            Variables = new List<Symbol>();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < expression.Length && char.IsDigit(expression[i + 1])))
                {
                    int start = i;
                    // Any run of digits and dots is taken whole, so "1.2.3" reaches double.Parse
                    // and throws a FormatException there.
                    while (i < expression.Length && (char.IsDigit(expression[i]) || expression[i] == '.'))
                        i++;
                    string text = expression.Substring(start, i - start);
                    Add(text, Type.Value, double.Parse(text, CultureInfo.InvariantCulture));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    // Dots are allowed after the first character, so a field path such as
                    // "DocTes.Nr" stays one name.
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_' || expression[i] == '.'))
                        i++;
                    Add(expression.Substring(start, i - start), Type.Variable, 0);
                    // There is one entry per occurrence: "a+a" gives two entries, both named a.
                    Variables.Add(infix[infix.Count - 1]);
                }
                else if (c == '\'' || c == '"')
                {
                    // There is no escape: the text ends at the next quote of the same kind, so
                    // "it's" can be written inside double quotes.
                    int end = expression.IndexOf(c, i + 1);
                    if (end < 0)
                        throw new FormatException(string.Format("Stringa non chiusa nella formula '{0}'", expression));
                    Symbol s = new Symbol() { m_name = expression.Substring(i + 1, end - i - 1), m_type = Type.Value, isStringValue = true };
                    infix.Add(s);
                    i = end + 1;
                }
                else if (c == '(' || c == ')')
                {
                    Add(c.ToString(), Type.Bracket, 0);
                    i++;
                }
                else
                {
                    // Looks two characters ahead for the two-character operators; on the last
                    // character op starts as "" and then becomes the character itself.
                    string op = i + 1 < expression.Length ? expression.Substring(i, 2) : "";
                    if (op != "<=" && op != ">=" && op != "<>" && op != "!=" && op != "==")
                        op = c.ToString();
                    // A lone "!", or any other character such as "&", is rejected here.
                    if ("+-*/%^=<>".IndexOf(op[0]) < 0 && op != "!=")
                        throw new FormatException(string.Format("Carattere '{0}' non valido nella formula '{1}'", c, expression));
                    // A sign is unary at the start, after an operator or an open bracket.
                    bool unary = (op == "+" || op == "-") && (infix.Count == 0 || IsOperatorOrOpen(infix[infix.Count - 1]));
                    // After a value, a variable or ")", the sign is binary, so in "(1)-2" the
                    // minus subtracts.
                    Add(op, unary ? Type.UnaryOperator : Type.Operator, 0);
                    i += op.Length;
                }
            }
        }

        /// <summary>
        /// Shunting-yard: operands keep their order, so the n-th variable of the postfix list is the
        /// n-th of Variables.
        /// </summary>
        public void Infix2Postfix()
        {
            postfix = new List<Symbol>();
            Stack<Symbol> ops = new Stack<Symbol>();
            foreach (Symbol s in infix)
            {
                switch (s.m_type)
                {
                    case Type.Value:
                    case Type.Variable:
                        postfix.Add(s);
                        break;
                    case Type.UnaryOperator:
                        // A prefix sign pops nothing on arrival. It leaves the stack when the next
                        // binary operator comes, because its precedence of 4 outranks all of them.
                        ops.Push(s);
                        break;
                    case Type.Operator:
                        // Pops while the top binds tighter, or binds equally and the new operator
                        // is not "^". So "8-3-2" gives 8 3 - 2 - = 3, while "2^3^2" gives 2 3 2 ^
                        // ^ = 512. The type test stops at "(".
                        while (ops.Count > 0 && (ops.Peek().m_type == Type.Operator || ops.Peek().m_type == Type.UnaryOperator)
                            && (Precedence(ops.Peek()) > Precedence(s) || (Precedence(ops.Peek()) == Precedence(s) && s.m_name != "^")))
                            postfix.Add(ops.Pop());
                        ops.Push(s);
                        break;
                    case Type.Bracket:
                        if (s.m_name == "(")
                        {
                            ops.Push(s);
                        }
                        else
                        {
                            // Moves operators out down to the matching "(", then Pop drops that
                            // bracket, so no bracket ever reaches postfix.
                            PopUntilOpenBracket(ops);
                            ops.Pop();
                        }
                        break;
                }
            }
            // Any "(" still here had no ")", as in "(1+2".
            while (ops.Count > 0)
            {
                Symbol s = ops.Pop();
                if (s.m_type == Type.Bracket)
                    throw new FormatException("Parentesi non chiuse nella formula");
                postfix.Add(s);
            }
        }

        public void EvaluatePostfix()
        {
            Stack<Symbol> stack = new Stack<Symbol>();
            // Walks Variables in step with the Variable symbols of postfix, relying on the operand
            // order kept by Infix2Postfix. A list shorter than the formula's names makes the
            // indexer throw ArgumentOutOfRangeException.
            int variable = 0;
            foreach (Symbol s in postfix)
            {
                switch (s.m_type)
                {
                    case Type.Value:
                        stack.Push(s);
                        break;
                    case Type.Variable:
                        stack.Push(Variables[variable++]);
                        break;
                    case Type.UnaryOperator:
                        Symbol a = Pop(stack);
                        // A sign works on m_value and always yields a number.
                        stack.Push(NumberOf(s.m_name == "-" ? -a.m_value : a.m_value));
                        break;
                    case Type.Operator:
                        // The right operand is popped first: for "8 3 -", right is 3 and left is
                        // 8, giving 5.
                        Symbol right = Pop(stack);
                        Symbol left = Pop(stack);
                        stack.Push(Apply(s.m_name, left, right));
                        break;
                }
            }
            // Catches leftovers and emptiness: "1 2" leaves two symbols and "" leaves none.
            if (stack.Count != 1)
                throw new FormatException("Formula non valida");
            Symbol result = stack.Pop();
            result.m_type = Type.Result;
            Result = result;
        }

        private void Add(string name, Type type, double value)
        {
            infix.Add(new Symbol() { m_name = name, m_type = type, m_value = value });
        }

        private static bool IsOperatorOrOpen(Symbol s)
        {
            return s.m_type == Type.Operator || s.m_type == Type.UnaryOperator || (s.m_type == Type.Bracket && s.m_name == "(");
        }

        private static int Precedence(Symbol s)
        {
            // Signs bind tighter than "^", so "-2^2" becomes 2 - 2 ^ and gives 4.
            if (s.m_type == Type.UnaryOperator)
                return 4;
            switch (s.m_name)
            {
                case "^": return 3;
                case "*":
                case "/":
                case "%": return 2;
                case "+":
                case "-": return 1;
                // Comparisons fall here at 0 and bind loosest: "1+2=3" is read as (1+2)=3, giving
                // 1.
                default: return 0;
            }
        }

        private void PopUntilOpenBracket(Stack<Symbol> ops)
        {
            while (ops.Count > 0 && !(ops.Peek().m_type == Type.Bracket && ops.Peek().m_name == "("))
                postfix.Add(ops.Pop());
            // A ")" with no "(" before it, as in "1)", runs the stack empty.
            if (ops.Count == 0)
                throw new FormatException("Parentesi non bilanciate nella formula");
        }

        private static Symbol Pop(Stack<Symbol> stack)
        {
            // An operator short of operands, as in "1+", ends here with a FormatException instead
            // of the stack's own InvalidOperationException.
            if (stack.Count == 0)
                throw new FormatException("Operando mancante nella formula");
            return stack.Pop();
        }

        private static Symbol NumberOf(double value)
        {
            return new Symbol() { m_name = "", m_type = Type.Value, m_value = value };
        }

        private static Symbol Apply(string op, Symbol left, Symbol right)
        {
            // Text on either side switches to text rules: numbers become invariant-culture
            // strings, "+" concatenates ('Nr ' + 5 gives "Nr 5") and the other operators compare.
            // "*" and the like throw from Compare.
            if (left.isStringValue || right.isStringValue)
            {
                string l = left.isStringValue ? left.m_name : left.m_value.ToString(CultureInfo.InvariantCulture);
                string r = right.isStringValue ? right.m_name : right.m_value.ToString(CultureInfo.InvariantCulture);
                if (op == "+")
                    return new Symbol() { m_name = l + r, m_type = Type.Value, isStringValue = true };
                // The comparison is ordinal, so it is case-sensitive and goes character by
                // character: '10' < '9' gives 1.
                return NumberOf(Compare(op, string.CompareOrdinal(l, r)));
            }
            double a = left.m_value, b = right.m_value;
            switch (op)
            {
                case "+": return NumberOf(a + b);
                case "-": return NumberOf(a - b);
                case "*": return NumberOf(a * b);
                // Double arithmetic does not throw on zero: 1/0 is Infinity and 0/0 is NaN.
                case "/": return NumberOf(a / b);
                case "%": return NumberOf(a % b);
                case "^": return NumberOf(System.Math.Pow(a, b));
                // Any other operator is a comparison, decided by the sign of CompareTo.
                default: return NumberOf(Compare(op, a.CompareTo(b)));
            }
        }

        private static double Compare(string op, int c)
        {
            bool r;
            switch (op)
            {
                case "=":
                case "==": r = c == 0; break;
                case "<>":
                case "!=": r = c != 0; break;
                case "<": r = c < 0; break;
                case ">": r = c > 0; break;
                case "<=": r = c <= 0; break;
                case ">=": r = c >= 0; break;
                default: throw new FormatException(string.Format("Operatore '{0}' non valido su testo", op));
            }
            // The 1 or 0 is a number, so comparisons combine arithmetically, for example
            // (a>1)*(b>2) for both.
            return r ? 1 : 0;
        }
    }
}
