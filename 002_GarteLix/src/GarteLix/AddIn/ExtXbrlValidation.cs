/*
 * Runs the rule-file checks against an XBRL instance and returns each failure as an error object.
 * VerifyAllExt combines two passes: existence rules, which need a concept (optionally in one
 * context) to be present, to be present when a condition holds, or to match a pattern; and
 * equation rules, which EquationCalculator evaluates. Both passes first strip empty and repeated
 * facts and flatten the rest into items. The calculator indexes those items by name plus context,
 * puts their values into each expression, evaluates both sides with an XPath 2.0 engine and
 * reports sides that differ after rounding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;
using Item = XBRLKernel.Item;
using PRILATO.Common.XbrlMapping;
using System.Text.RegularExpressions;
using System.Xml;
using Wmhelp.XPath2;
using System.Xml.XPath;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils.XPath;
using PRILATO.Common.Utils.Core.TypeConver;

namespace GarteLix.Addin
{
    /// <summary>
    /// Extension methods on XbrlInstance with no shared state; each equation pass builds its own
    /// calculator.
    /// </summary>
    static class ExtXbrlValidation
    {
        /// <summary>
        /// 对XBRL实例进行验证，返回验证错误项
        /// 包含加外部校验的全部校验
        /// </summary>
        /// <param name="xbrlInstance">实例类</param>
        /// <param name="xbrlCheck">外部校验文件</param>
        /// <returns>返回实例文件中的错误项</returns>
        public static List<ExtXbrlErrorBase> VerifyAllExt(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            // Existence errors are added before equation errors, so callers see them in that
            // order.
            List<ExtXbrlErrorBase> errorList = new List<ExtXbrlErrorBase>();

            errorList.AddRange(xbrlInstance.VerifyExistence(xbrlCheck));
            errorList.AddRange(xbrlInstance.VerifyEquations(xbrlCheck));
            return errorList;

        }

        /// <summary>
        /// 相对于原font里面的函数，改为返回的是外部校验的错误项，且返回的值大小不为0
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        /// <returns></returns>
        public static List<ExistenceError> VerifyExistence(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            // A missing check object or an empty rule list gives an empty list rather than null.
            if (xbrlCheck == null || xbrlCheck.Existences == null || xbrlCheck.Existences.Count == 0)
            {
                return new List<ExistenceError>();
            }

            // Empty and repeated facts are removed from the list CloneFactList returns, then
            // FetchAllItems flattens it into the items searched below.
            List<Fact> existenceFactList = XbrlUtilities.CloneFactList(xbrlInstance.Facts);
            XbrlUtilities.RemoveEmptyItems(existenceFactList);
            XbrlUtilities.RemoveRepeatItems(existenceFactList);
            List<Item> itemList = XbrlUtilities.FetchAllItems(existenceFactList);
            List<ExistenceError> errors = new List<ExistenceError>();

            foreach (Existence existence in xbrlCheck.Existences)
            {
                List<Item> items = new List<Item>();
                // With no context the rule accepts the concept in any context; with one, both the
                // name and ContextRefName must match.
                if (string.IsNullOrEmpty(existence.Context))
                {
                    items = itemList.FindAll(f => ((Fact)f).Name == existence.Concept);
                }
                else
                {
                    items = itemList.FindAll(f => ((Fact)f).Name == existence.Concept && f.ContextRefName == existence.Context);
                }
                if (items.Count == 0)
                {
                    // With no matching item, a rule without a condition fails at once.
                    if (existence.Condition == null || string.IsNullOrEmpty(existence.Condition.Element))
                    {
                        //有且只能有一个
                        errors.Add(new ExistenceError()
                        {
                            Existence = existence
                        });
                    }
                    else
                    {
                        // A conditional rule fails only when the first item named by
                        // Condition.Element exists and its value string equals Condition.Value
                        // exactly; if that element is absent, nothing is reported.
                        Item item = itemList.FirstOrDefault(f => ((Fact)f).Name == existence.Condition.Element && f != null);
                        if (item != null && item.Value == existence.Condition.Value)
                        {
                            //有且只有一个的前提下只要有一个执行
                            errors.Add(new ExistenceError()
                            {
                                Existence = existence
                            });
                        }
                    }
                }
                else
                {
                    // When items exist, a rule without Regex passes; with one, each matching
                    // item's value must hold exactly one match.
                    if (!string.IsNullOrEmpty(existence.Regex))
                    {
                        foreach (Item fact in items)
                        {
                            try
                            {
                                // Zero matches and two or more both fail; for example the pattern
                                // \d+ on the value 12-34 finds two matches, so the rule fails.
                                if (new Regex(existence.Regex).Matches(fact.Value).Count != 1)
                                {
                                    errors.Add(new ExistenceError()
                                    {
                                        Existence = existence
                                    });
                                    // At most one error per rule: the loop stops at the first item
                                    // that fails.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception, such as from an invalid pattern, is logged with
                                // the concept and pattern and the next item is tried, so it adds
                                // no error entry.
                                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(existence.Concept + "--" + existence.Regex, ex);
                            }

                        }
                    }

                }

            }
            return errors;
        }

        /// <summary>
        /// 计算合法性的错误项
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        /// <returns></returns>
        public static List<EquationError> VerifyEquations(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            if (xbrlCheck == null || xbrlCheck.Expressions == null || xbrlCheck.Expressions.Count == 0)
            {
                return new List<EquationError>();
            }
            List<EquationError> errors = new List<EquationError>();

            // One calculator serves all expressions, so the item index is built once per call.
            EquationCalculator calculator = new EquationCalculator(xbrlInstance);
            foreach (Expression expression in xbrlCheck.Expressions)
            {
                EquationError error = calculator.CalEquation(expression);
                // A null result means the rule passed or was skipped.
                if (error != null)
                {
                    errors.Add(error);
                }
            }

            return errors;
        }

        /// <summary>
        /// Evaluates equation rules against one instance; CalEquation checks the precondition, the
        /// presence of every referenced fact and then both sides of the equation, in that order.
        /// </summary>
        private class EquationCalculator
        {
            /// <summary>
            /// Maps a fact reference, the item's Name followed directly by its ContextRefName, to
            /// the item itself.
            /// </summary>
            Dictionary<string, Item> thisFactValueDic;

            /// <summary>
            /// Finds fact references inside rule text; each match is looked up verbatim in
            /// thisFactValueDic, so it must equal some item's name plus context to resolve.
            /// </summary>
            static string pattern = @"(((®|ß|†)?[A-Za-z]\w*\d*:\w+-cs_[+a-zA-Z0-9]{40}(_D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3}(-D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3})?)?)|(\^[A-Za-z]\w*\d*:\w+(_D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3}(-D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3})?)?-cs_[+a-zA-Z0-9]{40}(_D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3}(-D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3})?)?))";
            static Regex regex = new Regex(pattern);
            static Regex regexContext = new Regex(@"D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3}-D(3[0-1]|[0-2]\d)(0[1-9]|1[0-2])[12]\d{3}");
            XbrlInstance xbrlInstance;

            public EquationCalculator(XbrlInstance xbrlInstance)
            {
                this.xbrlInstance = xbrlInstance;
                thisFactValueDic = new Dictionary<string, Item>();
                var tmpFactList = XbrlUtilities.CloneFactList(xbrlInstance.Facts);
                XbrlUtilities.RemoveEmptyItems(tmpFactList);
                XbrlUtilities.RemoveRepeatItems(tmpFactList);
                foreach (Item item in XbrlUtilities.FetchAllItems(tmpFactList))
                {
                    // For example, Name p:Cash with context c1 gives the key p:Cashc1, the text a
                    // rule must contain to refer to that fact.
                    string ruleItem = string.Format("{0}{1}", item.Name, item.ContextRefName);

                    // The first item for a key wins and later ones are ignored, so Add never meets
                    // a duplicate key.
                    if (!thisFactValueDic.ContainsKey(ruleItem))
                    {
                        thisFactValueDic.Add(ruleItem, item);
                    }
                }
            }

            public EquationError CalEquation(Expression expression)
            {
                // A false or failed precondition skips the rule with no error.
                if (!IsPreconditionSatisfied(expression.Precondition))
                {
                    return null;
                }

                // If any referenced fact is missing from the instance the rule is skipped, not
                // reported.
                Dictionary<string, Item> relatedItems = GetRelatedItems(expression.Element, out bool allItemExists);

                if (!allItemExists)
                {
                    return null;
                }

                // An error is made only when both sides evaluate and their rounded values differ.
                if (Calculate(expression.Element, out double leftValue, out double rightValue, out int decimals, out Item mainItem) && leftValue != rightValue)
                {
                    return new EquationError()
                    {
                        Equation = expression,
                        Decimals = decimals,
                        LeftValue = leftValue,
                        RightValue = rightValue,
                        RelatedItems = relatedItems,
                        ErrorMessage = GetErrorMessage(expression.Element),
                        MainItem = mainItem
                    };
                }
                return null;
            }

            /// <summary>
            /// 获取错误信息
            /// </summary>
            /// <param name="expression"></param>
            /// <returns></returns>
            private string GetErrorMessage(string expression)
            {
                // Each resolvable fact reference becomes its Chinese label followed by its value
                // in parentheses; unknown references stay as written.
                MatchEvaluator matchEvaluator = new MatchEvaluator(ReplaceFactLabel);
                string result = Regex.Replace(expression, pattern, matchEvaluator);
                // not-equal is shown as != for readability.
                result = result.Replace("not-equal", "!=");

                // Each pass rewrites the first neg-sum( group into a -1*( form; the closing
                // bracket is found by counting opening and closing parentheses until they balance.
                while (result.Contains("neg-sum("))
                {
                    int startIndex = result.IndexOf("neg-sum(");
                    int leftCount = 0;
                    int rightCount = 0;
                    for (int i = startIndex + 6; i < result.Length; i++)
                    {
                        char cur = result[i];
                        if (cur == '(')
                        {
                            leftCount++;
                            continue;
                        }
                        else if (cur == ')')
                        {
                            rightCount++;
                            if (rightCount == leftCount)
                            {
                                string leftStr = result.Substring(0, startIndex);
                                string centerStr = result.Substring(startIndex + 7, i - startIndex - 7);
                                string rightStr = result.Substring(i + 1);
                                result = string.Format(@"{0}-1*({1}){2}", leftStr, centerStr, rightStr);
                                break;
                            }
                        }

                    }



                }

                return result;
            }

            private Dictionary<string, Item> GetRelatedItems(string expression, out bool allItemExists)
            {
                Dictionary<string, Item> relatedItems = new Dictionary<string, Item>();
                allItemExists = true;
                // allItemExists turns false if even one reference has no entry; references found
                // are collected once each, even if repeated in the expression.
                foreach (Match match in regex.Matches(expression))
                {
                    if (thisFactValueDic.TryGetValue(match.Value, out Item item))
                    {
                        if (!relatedItems.ContainsKey(match.Value))
                        {
                            relatedItems[match.Value] = item;
                        }
                        continue;
                    }
                    allItemExists = false;
                }
                return relatedItems;
            }

            /// <summary>
            /// Returns false, leaving zeros and a null main item, whenever the expression cannot be
            /// split, resolved or evaluated; CalEquation then reports nothing.
            /// </summary>
            private bool Calculate(string expression, out double leftValue, out double rightValue, out int decimals, out Item mainItem)
            {
                leftValue = 0;
                rightValue = 0;
                decimals = 0;
                mainItem = null;
                // neg-sum becomes -1* so the XPath engine reads it as multiplication by minus one.
                expression = expression.Replace("neg-sum", "-1*");
                // Empty entries are dropped, so text such as a == b still splits into two sides;
                // anything other than two sides is rejected.
                string[] expressions = expression.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (expressions.Length != 2)
                {
                    return false;
                }

                string leftExpression = expressions[0];
                string rightExpression = expressions[1];

                // The side holding exactly one fact reference supplies the rounding precision and
                // the main item; the right side is tried first. For x = y + z the right side has
                // two references, so x is used.
                if (regex.Matches(rightExpression).Count == 1)
                {
                    if (thisFactValueDic.TryGetValue(regex.Match(rightExpression).Value, out Item item))
                    {

                        decimals = item.Decimals;
                        mainItem = item;
                    }
                    else
                    {
                        return false;
                    }

                }
                else if (regex.Matches(leftExpression).Count == 1)
                {
                    // An unresolvable single reference on either side makes the whole comparison
                    // fail.
                    if (thisFactValueDic.TryGetValue(regex.Match(leftExpression).Value, out Item item))
                    {
                        decimals = item.Decimals;
                        mainItem = item;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    //如果等号两边没有单项存在的表达式，则认为是最多两位小数的合计
                    decimals = 2;
                }
                // Every reference is replaced by its value, giving a pure arithmetic expression
                // for the XPath engine.
                MatchEvaluator matchEvaluator = new MatchEvaluator(ReplaceFactValue);
                leftExpression = Regex.Replace(leftExpression, pattern, matchEvaluator);
                rightExpression = Regex.Replace(rightExpression, pattern, matchEvaluator);

                // {null} marks a reference with no entry in the index.
                if (leftExpression.Contains("{null}") || rightExpression.Contains("{null}"))
                {
                    return false;
                }
                var doc = new XmlDocument();
                XPathNavigator nav = doc.CreateNavigator();
                try
                {
                    // The result is unboxed as decimal; any other result type throws, is caught
                    // and fails the comparison.
                    leftValue = (double)(decimal)nav.XPath2Evaluate(leftExpression);
                    // Positive decimals round to that many places, e.g. 3.14159 with 2 gives 3.14;
                    // negative ones round to tens, hundreds and so on, e.g. 12345.6 with -3 gives
                    // 12 after division, then 12000. Math.Round sends midpoints to the even digit.
                    leftValue = decimals >= 0 ? Math.Round(leftValue, decimals) : Math.Round(leftValue / Math.Pow(10, -decimals)) * Math.Pow(10, -decimals);
                }
                catch
                {
                    return false;
                }
                try
                {
                    rightValue = (double)(decimal)nav.XPath2Evaluate(rightExpression);
                    rightValue = decimals >= 0 ? Math.Round(rightValue, decimals) : Math.Round(rightValue / Math.Pow(10, -decimals)) * Math.Pow(10, -decimals);
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Match evaluator used by Calculate: swaps a reference for its raw value text.
            /// </summary>
            private string ReplaceFactValue(Match match)
            {
                if (thisFactValueDic.TryGetValue(match.Value, out Item item))
                {
                    if (item.RoundedValue >= 0)
                    {
                        return item.Value.ToString();
                    }
                    else
                    {
                        // When RoundedValue is negative the value is wrapped in parentheses, so a
                        // value of -5 after a minus sign reads a - (-5) rather than a --5.
                        return string.Format(@"({0})", item.Value);
                    }
                }
                else
                {
                    return "{null}";
                }
            }

            /// <summary>
            /// Match evaluator used by GetErrorMessage, showing facts by label instead of key.
            /// </summary>
            private string ReplaceFactLabel(Match match)
            {
                if (thisFactValueDic.TryGetValue(match.Value, out Item item))
                {
                    return string.Format(@"{0}({1})", xbrlInstance.Taxonomy.GetZhLabel(item.SchemaElement, ""), item.Value);
                }
                else
                {
                    return match.Value;
                }
            }

            /// <summary>
            /// Only a precondition that evaluates to a boolean true lets the rule run.
            /// </summary>
            private bool IsPreconditionSatisfied(string precondition)
            {
                // No precondition means the rule always applies.
                if (string.IsNullOrEmpty(precondition))
                {
                    return true;
                }
                string _precondition = precondition;
                _precondition = _precondition.Replace("neg-sum", "-1*");
                // Each reference must resolve and its value must parse as a double, otherwise the
                // rule is skipped.
                foreach (Match match in regex.Matches(precondition))
                {
                    string value = match.Value;
                    if (thisFactValueDic.TryGetValue(value, out Item item))
                    {
                        double doubleValue;
                        if (!double.TryParse(item.Value, out doubleValue))
                        {
                            return false;
                        }
                        _precondition = _precondition.Replace(value, doubleValue.ToString());
                    }
                    else
                    {
                        return false;
                    }
                }

                var doc = new XmlDocument();
                XPathNavigator nav = doc.CreateNavigator();
                try
                {
                    // A non-boolean result, such as a number, counts as not satisfied, as does any
                    // evaluation error.
                    object result = nav.XPath2Evaluate(_precondition);
                    if (result is bool)
                    {
                        return (bool)result;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }

            }
        }
    }



}
