/*
 * Extension methods that check an XbrlInstance against an XbrlCheck rule set and return error
 * objects for failed rules. VerifyAllExt runs the existence checks, then the equation checks, and
 * merges both into one list in that order. An existence error marks a concept that has no matching
 * items (optionally only when a condition fact holds a given value), or one whose items fail the
 * rule's regex. An equation error marks an expression that is effective but not equal. The error
 * classes just carry the failing rule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRILATO.Common.Utils.Logger;
using XBRLKernel;
using XBRLKernel.Fundamental2008;
using PRILATO.Common.XbrlMapping;
using Item = XBRLKernel.Item;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    static class ExtXbrlValidation
    {
        public static List<ExtXbrlErrorBase> VerifyAllExt(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            var errors = new List<ExtXbrlErrorBase>();
            
            var existenceErrors = xbrlInstance.VerifyExistence(xbrlCheck);
            // VerifyExistence returns null when there are no rules, so the result is checked here,
            // whereas VerifyEquations always returns a list.
            if (existenceErrors != null)
            {
                errors.AddRange(existenceErrors);
            }
            errors.AddRange(xbrlInstance.VerifyEquations(xbrlCheck));

            return errors;
        }

        /// <summary>
        /// 验证内容是否为空或者内容与设定的正则表达式不匹配，符合其中一种情况均会被记录为存在性错误
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        /// <returns></returns>
        public static List<ExistenceError> VerifyExistence(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            if (xbrlCheck == null || xbrlCheck.Existences==null || xbrlCheck.Existences.Count == 0)
            {
                return null;
            }

            var errors = new List<ExistenceError>();

            foreach (var existence in xbrlCheck.Existences)
            {
                List<Item> items = new List<Item>();
                // An empty context on the rule means the concept is matched in any context.
                if (string.IsNullOrEmpty(existence.Context))
                {
                    items = xbrlInstance.FetchAllItems().FindAll(f => f.Name == existence.Concept);
                }
                else
                {
                    items =  xbrlInstance.FetchAllItems().FindAll(f => f.Name == existence.Concept &&f.ContextRefName==existence.Context);
                }
                
                // 内容为空
                if (items.Count == 0)
                {
                    // With no condition, absence alone is an error. With a condition, the error is
                    // raised only when the first Item fact with the condition's element name has
                    // exactly the condition's value; if no such fact exists, no error is raised.
                    if (existence.Condition == null || string.IsNullOrEmpty(existence.Condition.Element))
                    {
                        errors.Add(new ExistenceError { Existence = existence });
                    }
                    else
                    {
                        var fact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == existence.Condition.Element && f is Item);
                        if (fact != null && (fact as Item).Value == existence.Condition.Value)
                        {
                            errors.Add(new ExistenceError { Existence = existence });
                        }
                    }
                }
                // 内容与正则表达式不匹配
                else if (!string.IsNullOrEmpty(existence.Regex))
                {
                    foreach (Item item in items)
                    {
                        try
                        {
                            // The regex must match exactly once: for example, "\d+" on "12-34"
                            // gives two matches and so an error. The break keeps it to one error
                            // per rule. An invalid pattern is logged for each item and no error is
                            // recorded.
                            if (new Regex(existence.Regex).Matches(item.Value).Count != 1)
                            {
                                errors.Add(new ExistenceError { Existence = existence });
                                break;
                            }
                        }
                        catch (System.Exception e)
                        {
                            LogHelper.LogErrMsg(existence.Concept + "的正则表达式" + existence.Regex, e);
                        }
                    }
                }
            }

            return errors;
        }

        public static List<EquationError> VerifyEquations(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            var errors = new List<EquationError>();
            // One Equation is reused for evaluation by reassigning Statement. Each failing
            // expression gets its own new Equation, so every error keeps its own statement. An
            // expression that throws during evaluation yields no error.
            var e = new Equation(xbrlInstance, "");
            foreach (var expression in xbrlCheck.Expressions)
            {
                e.Statement = expression.Element;
                try
                {
                    if ((!e.IsEqual()) && e.IsEffective)
                    {
                        var equation = new Equation(xbrlInstance, expression.Element);
                        errors.Add(new EquationError { Equation = equation });
                    }
                }
                catch{}
            }
            return errors;
        }

    }

    /// <summary>
    /// Common base so that existence and equation errors can share one list in VerifyAllExt.
    /// </summary>
    public class ExtXbrlErrorBase: XbrlErrorBase
    {
    }
    public class ExistenceError : ExtXbrlErrorBase
    {
        private Existence existence;
        public Existence Existence { get { return existence; } set { existence = value; } }
    }

    public class EquationError : ExtXbrlErrorBase
    {
        private Equation equation;
        public Equation Equation
        {
            get { return equation; }
            set { equation = value; }
        }
    }
}
