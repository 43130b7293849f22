/*
 * Checks arithmetic relations between the numeric facts of an XBRL instance. Evaluate splits the
 * statement at '=', picks the contexts to check from its references, and for each context has
 * TryEvaluate replace every reference by the matching item's number; the resulting text is read by
 * a small recursive-descent parser in which ParseSum calls ParseProduct, which calls ParseFactor,
 * giving * and / precedence over + and -. Each evaluable context yields one comparison, from which
 * IsEffective and IsEqual are derived; the effectiveness flag is cached until Statement changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace XBRLKernel.Fundamental2008
{
    /// <summary>
    /// An arithmetic equation between facts of an instance, written "left = right" with + - *
    /// and /, parentheses, numbers and fact references. A reference is a concept name with its
    /// prefix, optionally followed by a context id in brackets: "demo:Total[c2023]". Without a
    /// context, the reference stands for the concept in every context it is reported in, and the
    /// equation is checked in each of those contexts.
    /// </summary>
    public class Equation
    {
        /// <summary>
        /// Group 1 is the optional bracketed context, brackets included; numbers never match
        /// because a reference must start with a letter or underscore and contain a colon.
        /// </summary>
        private static readonly Regex ReferencePattern = new Regex(@"[A-Za-z_][\w\-\.]*:[A-Za-z_][\w\.]*(\[[^\]]+\])?");

        private readonly XbrlInstance instance;
        private string statement;
        private bool? isEffective;

        public Equation(XbrlInstance instance, string statement)
        {
            this.instance = instance;
            Statement = statement;
        }

        /// <summary>
        /// The statement becomes the concept's local name alone, which has no '=', so such an
        /// equation evaluates in no context and is never effective.
        /// </summary>
        public Equation(XbrlInstance instance, Element element)
            : this(instance, element == null ? string.Empty : element.Name)
        {
        }

        public string Statement
        {
            get { return statement; }
            set
            {
                statement = value ?? string.Empty;
                // A new statement clears the cached effectiveness so it is recomputed against the
                // new text.
                isEffective = null;
            }
        }

        /// <summary>
        /// True when the statement is an equation and, in at least one context, every fact it
        /// refers to is reported with a number.
        /// </summary>
        public bool IsEffective
        {
            get
            {
                if (!isEffective.HasValue)
                {
                    isEffective = Evaluate().Any();
                }
                return isEffective.Value;
            }
        }

        /// <summary>
        /// True when both sides are equal, each rounded to the smallest decimals of the items on
        /// it, in every context where the equation can be evaluated; also true when it cannot be
        /// evaluated anywhere.
        /// </summary>
        public bool IsEqual()
        {
            // With no evaluable context the list is empty and All returns true; the pass also
            // refreshes the cached IsEffective.
            List<bool> results = Evaluate().ToList();
            isEffective = results.Count > 0;
            return results.All(r => r);
        }

        private IEnumerable<bool> Evaluate()
        {
            // Exactly one '=' is needed; none, or two or more, yields no results.
            string[] sides = statement.Split('=');
            if (sides.Length != 2)
            {
                yield break;
            }
            List<Item> items = XbrlUtilities.FetchAllItems(instance.Facts);
            List<Match> references = ReferencePattern.Matches(statement).Cast<Match>().ToList();
            if (references.Count == 0)
            {
                yield break;
            }
            IEnumerable<string> contexts;
            // When every reference names its own context one pass runs with a null context;
            // otherwise the contexts are those where the first unbracketed reference is reported.
            // Example: for "demo:A = demo:B + demo:C" with demo:A in c1 and c2, both are tried,
            // and a context lacking demo:B or demo:C gives no result.
            if (references.All(r => r.Groups[1].Success))
            {
                contexts = new string[] { null };
            }
            else
            {
                string first = references.First(r => !r.Groups[1].Success).Value;
                contexts = items.Where(i => i.Name == first).Select(i => i.ContextRefName).Distinct().ToList();
            }
            foreach (string context in contexts)
            {
                decimal left, right;
                int leftDecimals, rightDecimals;
                if (TryEvaluate(sides[0], items, context, out left, out leftDecimals) && TryEvaluate(sides[1], items, context, out right, out rightDecimals))
                {
                    // Both sides are rounded to the smaller of their decimals, clamped to 0..28:
                    // with left decimals 2 and right 0, 100.40 and 100 both become 100 and compare
                    // equal; a side with decimals -3 is still compared to whole units.
                    int decimals = Math.Max(0, Math.Min(Math.Min(leftDecimals, rightDecimals), 28));
                    yield return Math.Round(left, decimals, MidpointRounding.AwayFromZero) == Math.Round(right, decimals, MidpointRounding.AwayFromZero);
                }
            }
        }

        private static bool TryEvaluate(string side, List<Item> items, string context, out decimal value, out int decimals)
        {
            // Starts at 28, so a side made only of literal numbers reports 28 decimals.
            int minDecimals = 28;
            bool missing = false;
            string expression = ReferencePattern.Replace(side, m =>
            {
                string name = m.Value;
                string ctx = context;
                if (m.Groups[1].Success)
                {
                    name = m.Value.Substring(0, m.Value.Length - m.Groups[1].Value.Length);
                    ctx = m.Groups[1].Value.Trim('[', ']');
                }
                // The first item matching both name and context is used; any later duplicates are
                // ignored.
                Item item = items.FirstOrDefault(i => i.Name == name && i.ContextRefName == ctx);
                decimal number;
                if (item == null || !item.TryGetNumber(out number))
                {
                    missing = true;
                    // The placeholder keeps the text well formed, but the missing flag makes the
                    // whole side fail.
                    return "0";
                }
                minDecimals = Math.Min(minDecimals, item.Decimals);
                // Parentheses keep a negative value a single factor, so "x - (-5)" is read as
                // subtracting a negative number.
                return "(" + number.ToString(CultureInfo.InvariantCulture) + ")";
            });
            decimals = minDecimals;
            value = 0m;
            if (missing)
            {
                return false;
            }
            try
            {
                int position = 0;
                value = ParseSum(expression, ref position);
                SkipSpaces(expression, ref position);
                // Leftover text, such as an unmatched ')', makes the side fail.
                return position == expression.Length;
            }
            catch (FormatException)
            {
                // FormatException comes from ParseFactor or decimal.Parse and
                // DivideByZeroException from a zero divisor; either makes the side unevaluable.
                return false;
            }
            catch (DivideByZeroException)
            {
                return false;
            }
        }

        private static decimal ParseSum(string text, ref int position)
        {
            decimal value = ParseProduct(text, ref position);
            while (true)
            {
                SkipSpaces(text, ref position);
                if (position < text.Length && (text[position] == '+' || text[position] == '-'))
                {
                    char op = text[position++];
                    decimal operand = ParseProduct(text, ref position);
                    // Operators apply left to right, so 10 - 3 - 2 gives 5.
                    value = op == '+' ? value + operand : value - operand;
                }
                else
                {
                    return value;
                }
            }
        }

        private static decimal ParseProduct(string text, ref int position)
        {
            decimal value = ParseFactor(text, ref position);
            while (true)
            {
                SkipSpaces(text, ref position);
                if (position < text.Length && (text[position] == '*' || text[position] == '/'))
                {
                    char op = text[position++];
                    decimal operand = ParseFactor(text, ref position);
                    value = op == '*' ? value * operand : value / operand;
                }
                else
                {
                    return value;
                }
            }
        }

        private static decimal ParseFactor(string text, ref int position)
        {
            SkipSpaces(text, ref position);
            if (position >= text.Length)
            {
                throw new FormatException();
            }
            // A leading minus negates the following factor and may repeat, as in "--5".
            if (text[position] == '-')
            {
                position++;
                return -ParseFactor(text, ref position);
            }
            if (text[position] == '(')
            {
                position++;
                decimal value = ParseSum(text, ref position);
                SkipSpaces(text, ref position);
                if (position >= text.Length || text[position] != ')')
                {
                    throw new FormatException();
                }
                position++;
                return value;
            }
            int start = position;
            // Digits, points and E or e form one token; decimal.Parse rejects an ill-formed token,
            // or an empty one where no number starts, with FormatException.
            while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.' || text[position] == 'E' || text[position] == 'e'))
            {
                position++;
            }
            return decimal.Parse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static void SkipSpaces(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }
    }
}
