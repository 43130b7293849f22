using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GarteLix.Addin.Controls;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using XBRLKernel;
using FactDocMappingInfo = GarteLix.Addin.RibbonHandlers.ExportReport.FactDocMappingInfo;
using Item = XBRLKernel.Item;
using Tuple = XBRLKernel.Tuple;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// XBRL fact validation of the export job (ExportReport) and its 校验结果 pane
    /// (ValidationResultHolder / ValidationResultPanel).
    /// </summary>
    internal static class XbrlValidation
    {
        /// <summary>
        /// What one validation found. Each list may be empty; IsPerfect is true when all are.
        /// </summary>
        internal class ValidationResult
        {
            /// <summary>
            /// XBRL errors of the instance: items whose context or unit is missing. (Summation
            /// errors need a calculation linkbase, which the taxonomy model does not load.)
            /// </summary>
            public List<XbrlErrorBase> AllErrors { get; set; }

            /// <summary>Errors of the report's own checks (existence and equation rules).</summary>
            public List<ExtXbrlErrorBase> AllExtErrors { get; set; }

            /// <summary>
            /// Groups of duplicate items (same concept, context and unit under the same parent)
            /// whose values differ.
            /// </summary>
            public List<List<Item>> InconsistentItems { get; set; }

            /// <summary>Results of assertion rules; null when none were evaluated.</summary>
            public List<AssertionResult> AllAssertionResults { get; set; }

            /// <summary>Facts whose document text could not be turned into a valid value.</summary>
            public List<Item> InvalidItems { get; set; }

            public bool IsPerfect
            {
                get
                {
                    return IsEmpty(AllErrors)
                        && IsEmpty(AllExtErrors)
                        && IsEmpty(InconsistentItems)
                        && IsEmpty(InvalidItems)
                        && (AllAssertionResults == null || AllAssertionResults.All(r => r.Satisfied));
                }
            }

            private static bool IsEmpty<T>(List<T> list)
            {
                return list == null || list.Count == 0;
            }
        }

        /// <summary>
        /// Validates the instance: items without their context or unit, duplicate facts with
        /// differing values, and the existence and equation rules of the report's XbrlCheck.
        /// </summary>
        public static ValidationResult Validate(XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            var result = new ValidationResult
            {
                AllErrors = new List<XbrlErrorBase>(),
                AllExtErrors = new List<ExtXbrlErrorBase>(),
                InconsistentItems = new List<List<Item>>(),
                InvalidItems = new List<Item>()
            };
            if (xbrlInstance == null)
                return result;

            foreach (var item in xbrlInstance.FetchAllItems())
            {
                // Blank items are dropped before saving, so only reported values are checked.
                if (item.IsNil || string.IsNullOrEmpty(item.Value))
                    continue;
                if (item.ContextRef == null)
                {
                    result.AllErrors.Add(new ItemStructureError(item, string.Format("事实{0}引用的上下文“{1}”不存在。", item.Name, item.ContextRefName)));
                }
                else if (item.SchemaElement != null && item.SchemaElement.IsNumeric() && item.UnitRef == null)
                {
                    result.AllErrors.Add(new ItemStructureError(item, string.Format("数值型事实{0}没有单位。", item.Name)));
                }
            }
            CollectInconsistentItems(xbrlInstance.Facts, result.InconsistentItems);
            result.AllExtErrors.AddRange(ExtXbrlValidation.VerifyAllExt(xbrlInstance, xbrlCheck));
            return result;
        }

        private class ItemStructureError : XbrlErrorBase, IItemError
        {
            public ItemStructureError(Item item, string message)
            {
                Item = item;
                ErrorMessage = message;
            }

            public Item Item { get; private set; }
        }

        /// <summary>
        /// Works one level at a time (tuples have their own scope), as ExportReport's
        /// RemoveEmptyAndRepeat does. Empty items are not compared: they are dropped before saving.
        /// </summary>
        private static void CollectInconsistentItems(List<Fact> facts, List<List<Item>> inconsistent)
        {
            if (facts == null)
                return;

            var items = new List<Item>();
            foreach (var fact in facts)
            {
                if (fact is Tuple)
                {
                    CollectInconsistentItems((fact as Tuple).Facts, inconsistent);
                }
                else if (fact is Item && !string.IsNullOrEmpty((fact as Item).Value))
                {
                    items.Add(fact as Item);
                }
            }

            var groups = items.GroupBy(i => new { QName = i.QualifiedName, UnitRef = i.UnitRefName, ContextRef = i.ContextRefName });
            foreach (var group in groups)
            {
                if (group.Select(i => i.Value.Trim()).Distinct().Count() > 1)
                {
                    inconsistent.Add(group.ToList());
                }
            }
        }

        /// <summary>
        /// Keeps only what the user can mend in this document: errors about concepts the mapping
        /// does not place in the document are dropped.
        /// </summary>
        public static void FilterValidationResult(ValidationResult result, Mapping mapping)
        {
            if (result == null || mapping == null)
                return;

            if (result.AllErrors != null)
            {
                result.AllErrors = result.AllErrors.Where(e => IsMapped(e, mapping)).ToList();
            }
            if (result.InconsistentItems != null)
            {
                result.InconsistentItems = result.InconsistentItems.Where(g => g.Any(i => mapping.IsMapped(i.QualifiedName))).ToList();
            }
            if (result.InvalidItems != null)
            {
                result.InvalidItems = result.InvalidItems.Where(i => i != null && mapping.IsMapped(i.QualifiedName)).ToList();
            }
        }

        private static bool IsMapped(XbrlErrorBase error, Mapping mapping)
        {
            var summation = error as SummationError;
            if (summation != null && summation.SumItem != null)
            {
                return mapping.IsMapped(new XmlQualifiedName(summation.SumItem.Name, summation.SumItem.Namespace));
            }
            var itemError = error as IItemError;
            if (itemError != null && itemError.Item != null)
            {
                return mapping.IsMapped(itemError.Item.QualifiedName);
            }
            // Context, unit and tuple errors are about the instance as a whole: always kept.
            return true;
        }

        /// <summary>
        /// Opens the 校验结果 pane of the document and shows the result. The pane's view model
        /// takes over the document proxy (it disposes it on the next result or when released).
        /// </summary>
        public static void ShowValidateResult(Document wordDoc, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap, ValidationResult result)
        {
            var taskPane = TaskPaneManager<ValidationResultHolder>.GetTaskPane(wordDoc);
            if (taskPane == null)
                return;

            var holder = taskPane.ContentControl as ValidationResultHolder;
            if (holder == null)
                return;

            taskPane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
            taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;
            holder.WpfControl.ShowValidationResult(result, xbrlInstance, factMap, wordDoc);
            taskPane.Visible = true;
        }

        // Closing the pane releases the document it holds.
        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            if (!customTaskPaneInst.Visible)
            {
                var holder = customTaskPaneInst.ContentControl as ValidationResultHolder;
                try
                {
                    holder?.WpfControl.Release();
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// Hides the 校验结果 panes of every document (on disconnection).
        /// </summary>
        public static void Dispose()
        {
            TaskPaneManager<ValidationResultHolder>.DisposeAll();
        }
    }
}
