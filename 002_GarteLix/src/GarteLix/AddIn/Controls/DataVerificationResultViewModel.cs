/*
 * Turns one XBRL validation result into bindable lists for the validation panel, and lets the user
 * jump from a listed problem to the Word content it came from. ShowValidationResult sorts the raw
 * errors into a row model for each kind. Each row is built against the instance's taxonomy for
 * labels and against the fact-to-document mapping list to collect the content controls or table
 * cells that hold the related facts. Row models keep a cursor into those locations, so repeated
 * SelectNext calls walk through them in turn; the input-error row holds a single location.
 * Assertion results also feed error and warning counts, two cyclic navigation commands and a text
 * export.
 */
using PRILATO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using static GarteLix.Addin.RibbonHandlers.XbrlValidation;
using XBRLKernel;
using Item = XBRLKernel.Item;
using GalaSoft.MvvmLight;
using NetOffice.WordApi;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using PRILATO.Common.XbrlMapping;
using System.Windows.Media;

namespace GarteLix.Addin.Controls
{
    public class DataVerificationResultViewModel : ViewModelBase
    {
        int times = 0;

        /// <summary>
        /// Word document whose content controls and cells the row models select. Each
        /// ShowValidationResult disposes the old wrapper before replacing it, and Release disposes
        /// it.
        /// </summary>
        private Document wordDoc = null;

        /// <summary>
        /// Application of the current document, read only to detach the selection-change handler
        /// further down.
        /// </summary>
        private NetOffice.WordApi.Application wordApp = null;

        /// <summary>
        /// Refreshed from the document info on each ShowValidationResult.
        /// </summary>
        Mapping xbrlMapping = null;

        /// <summary>
        /// The panel itself. Assertion navigation sets SelectedItem on its TvAssertionResults list
        /// and scrolls that list directly, instead of going through a bound property.
        /// </summary>
        private ValidationResultPanel view;

        /// <summary>
        /// Wires each command to its handler. Both assertion cursors start at -1 so that the first
        /// navigation step lands on index 0.
        /// </summary>
        public DataVerificationResultViewModel(ValidationResultPanel view)
        {
            currentAssertionErrorIndex = -1;
            currentAssertionWarnIndex = -1;
            this.view = view;
            this.ExportValidationResultCommand = new RelayCommand(this.ExportValidationResult);
            ShowErrorListCommand = new RelayCommand(this.ShowErrorList);
            ShowSelectedEquationErrorCommand = new RelayCommand<EquationErrorModel>(ShowSelectedEquationError);
            ShowSelectedSummationErrorCommand = new RelayCommand<SummationErrorModel>(ShowSelectedSummationError);

            NavNextErrorCommand = new RelayCommand(NavToNextAssertionError);
            NavNextWarnCommand = new RelayCommand(NavToNextAssertionWarn);
        }

        /// <summary>
        /// Rebuilds every list from one validation run. The document info must be available for
        /// wordDoc. factMap must be non-null whenever InvalidItems is present, because
        /// FirstOrDefault is called on it directly. Errors whose type matches none of the tested
        /// kinds do not appear in any list.
        /// </summary>
        internal void ShowValidationResult(ValidationResult validationResult, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap, Document wordDoc)
        {
            // The previous document's wrapper is disposed before the new one is taken, so at most
            // one wrapper is held at a time.
            if (this.wordDoc != null)
            {
                this.wordDoc.Dispose();
            }
            this.wordDoc = wordDoc;
            this.wordApp = this.wordDoc.Application;
            // The document info supplies the report year and the GongGaoRiQi value, which the
            // summation and repeat-item rows use to turn context names into years.
            var docInfo = DocumentInfo.Get(wordDoc);
            this.xbrlMapping = docInfo.Mapping;
            var info = docInfo.XbrlInfo;

            // The lists are filled locally and assigned to the properties only at the end, so each
            // bound list changes once per run rather than once per added row.
            List<SummationErrorModel> sumErrs = new List<SummationErrorModel>();
            List<EquationErrorModel> equationErrs = new List<EquationErrorModel>();
            List<ExistenceErrorModel> existenceErrs = new List<ExistenceErrorModel>();
            List<StructureErrorModel> structureErrs = new List<StructureErrorModel>();
            List<InputErrorModel> inputErrs = new List<InputErrorModel>();
            // A null error collection is skipped, and the matching lists are then assigned empty
            // rather than null. RepeatItems and AssertionResults, by contrast, become null.
            if (validationResult.AllErrors != null)
            {
                foreach (var err in validationResult.AllErrors)
                {
                    // AllErrors carries summation errors plus context, unit, item and tuple
                    // errors. The four structural kinds share one row model, and any other kind is
                    // skipped.
                    if (err is SummationError)
                    {
                        // GongGaoRiQi is passed as the date argument, which selects the year-based
                        // branch of the context rewrite whenever it has a value.
                        SummationErrorModel e = new SummationErrorModel(xbrlInstance, err as SummationError, info.ReportYear, factMap, info.GongGaoRiQi);
                        sumErrs.Add(e);
                    }
                    else if (err is IContextError || err is IUnitError || err is IItemError || err is ITupleError)
                    {
                        StructureErrorModel e = new StructureErrorModel(err, xbrlInstance, factMap);
                        structureErrs.Add(e);
                    }
                }
            }
            // AllExtErrors carries equation and existence errors; other extended kinds are not
            // shown.
            if (validationResult.AllExtErrors != null)
            {
                foreach (var err in validationResult.AllExtErrors)
                {
                    if (err is EquationError)
                    {
                        EquationErrorModel e = new EquationErrorModel(xbrlInstance, err as EquationError, info.ReportYear, factMap);
                        equationErrs.Add(e);
                        //显示平衡关系错误列表
                    }
                    else if (err is ExistenceError)
                    {
                        //显示存在性错误列表
                        ExistenceErrorModel e = new ExistenceErrorModel(err as ExistenceError, xbrlInstance, factMap);
                        existenceErrs.Add(e);
                    }
                }
            }

            // Each inconsistent group becomes one row. A null group list clears the previous rows
            // instead of leaving them in place.
            if (validationResult.InconsistentItems != null)
            {
                this.RepeatItems = validationResult.InconsistentItems.Select(i =>
                    new RepeatItemsModel(i, xbrlInstance, info, factMap)
                    ).ToList();
            }
            else
            {
                this.RepeatItems = null;
            }

            if (validationResult.AllAssertionResults != null)
            {
                // Assigning AssertionResults also recomputes the error and warning counts and
                // resets both navigation cursors.
                this.AssertionResults = validationResult.AllAssertionResults.Select(i =>
                   new AssertionResultModel(xbrlInstance, i, factMap)
                   ).ToList();
            }
            else
            {
                // A result without assertions clears the previous run's list and counts.
                this.AssertionResults = null;
            }

            // An invalid item is listed only when a mapping for its fact exists, because the row's
            // Select needs that mapping. Unmapped invalid items are dropped.
            if (validationResult.InvalidItems != null)
            {
                foreach (var item in validationResult.InvalidItems)
                {

                    // Takes the first mapping whose Fact compares equal to the item. When one fact
                    // has several mappings, only the first is used for selection.
                    FactDocMappingInfo info2 = factMap.FirstOrDefault(f => f.Fact == item);
                    if (null != info2)
                    {
                        //不合法事实
                        InputErrorModel m = new InputErrorModel(item, xbrlInstance, info2);
                        inputErrs.Add(m);
                    }
                }
            }
            this.SummationErrors = sumErrs;
            this.EquationErrors = equationErrs;
            this.ExistenceErrors = existenceErrs;
            this.StructureErrors = structureErrs;
            this.InputErrors = inputErrs;
            // Each new result returns the panel to the list view, leaving any detail view from the
            // previous run.
            this.CurrentView = View.ErrorList;


        }

        private List<SummationErrorModel> _summationErrors = null;
        /// <summary>
        /// The summation, equation, existence and structure list setters raise PropertyChanged on
        /// every assignment, even with the same list. The input, repeat-item and assertion list
        /// setters and the selection, flag, count and view setters return early when the value is
        /// unchanged.
        /// </summary>
        public List<SummationErrorModel> SummationErrors
        {
            get
            {
                return _summationErrors;
            }
            set
            {
                _summationErrors = value;
                this.RaisePropertyChanged(() => this.SummationErrors);
            }
        }

        /// <summary>
        /// Row shown in the summation detail view; ShowSelectedSummationError sets it before
        /// switching the view.
        /// </summary>
        private SummationErrorModel _selectedSummationError = null;
        public SummationErrorModel SelectedSummationError
        {
            get
            {
                return _selectedSummationError;
            }
            set
            {
                // Reference comparison, so selecting the same row again raises no change
                // notification.
                if (_selectedSummationError == value)
                {
                    return;
                }

                _selectedSummationError = value;
                this.RaisePropertyChanged(() => this.SelectedSummationError);
            }
        }

        private List<EquationErrorModel> _equationErrors = null;
        public List<EquationErrorModel> EquationErrors
        {
            get
            {
                return _equationErrors;
            }
            set
            {
                _equationErrors = value;
                this.RaisePropertyChanged(() => this.EquationErrors);
            }
        }

        /// <summary>
        /// Row shown in the equation detail view; ShowSelectedEquationError sets it before
        /// switching the view.
        /// </summary>
        private EquationErrorModel _selectedEquationError = null;
        public EquationErrorModel SelectedEquationError
        {
            get
            {
                return _selectedEquationError;
            }
            set
            {
                if (_selectedEquationError == value)
                {
                    return;
                }

                _selectedEquationError = value;
                this.RaisePropertyChanged(() => this.SelectedEquationError);
            }
        }

        /// <summary>
        /// Only valid input rows with a mapping reach this list, as filtered in
        /// ShowValidationResult.
        /// </summary>
        private List<InputErrorModel> _inputErrors;
        public List<InputErrorModel> InputErrors
        {
            get { return _inputErrors; }
            set
            {
                if (_inputErrors == value)
                {
                    return;
                }

                _inputErrors = value;
                this.RaisePropertyChanged(() => this.InputErrors);
            }
        }

        private List<ExistenceErrorModel> _existenceErrors = null;
        public List<ExistenceErrorModel> ExistenceErrors
        {
            get
            {
                return _existenceErrors;
            }
            set
            {
                _existenceErrors = value;
                this.RaisePropertyChanged(() => this.ExistenceErrors);
            }
        }

        private List<StructureErrorModel> _structureErrors = null;
        public List<StructureErrorModel> StructureErrors
        {
            get
            {
                return _structureErrors;
            }
            set
            {
                _structureErrors = value;
                this.RaisePropertyChanged(() => this.StructureErrors);
            }
        }


        /// <summary>
        /// One row per group of inconsistent items, or null when the result has no such groups.
        /// </summary>
        private List<RepeatItemsModel> _repeatItems;

        public List<RepeatItemsModel> RepeatItems
        {
            get { return _repeatItems; }
            set
            {
                if (_repeatItems == value)
                {
                    return;
                }
                _repeatItems = value;
                this.RaisePropertyChanged(() => this.RepeatItems);
            }
        }


        private List<AssertionResultModel> assertionResults;
        private List<AssertionResultModel> assertionErrors;
        private List<AssertionResultModel> assertionWarns;
        /// <summary>
        /// The counts and cursors depend on this list, so it must be set through the property, not
        /// the field, for them to stay in step.
        /// </summary>
        public List<AssertionResultModel> AssertionResults
        {
            get { return assertionResults; }
            set
            {
                if (assertionResults == value)
                {
                    return;
                }
                assertionResults = value;
                this.RaisePropertyChanged(() => this.AssertionResults);
                // Runs only when the reference changes. ShowValidationResult always passes a new
                // list or null; null after null skips this call, and the counts are already zero
                // in that case.
                UpdateAssertionStatistic();
            }
        }

        /// <summary>
        /// Positions within assertionErrors and assertionWarns. -1 means nothing has been visited
        /// yet, so the next step goes to index 0.
        /// </summary>
        int currentAssertionErrorIndex = -1;
        int currentAssertionWarnIndex = -1;
        /// <summary>
        /// Splits unsatisfied assertions by level into the error and warning lists that navigation
        /// walks. Example: five results, two unsatisfied at Error level, one unsatisfied at Warn
        /// level and two satisfied, give AssertionErrorCount 2 and AssertionWarnCount 1. Satisfied
        /// results count in neither list, whatever their level.
        /// </summary>
        void UpdateAssertionStatistic()
        {
            // The cursors are reset first, so navigation after a new run starts at the first item
            // of the new lists instead of at an index left over from the old ones.
            currentAssertionErrorIndex = -1;
            currentAssertionWarnIndex = -1;
            // With no results, every count and flag returns to its empty state and both lists
            // become null. The navigation methods treat null lists as nothing to do.
            if (assertionResults == null)
            {


                this.HasAssertionError = false;
                this.HasAssertionWarn = false;
                this.AssertionErrorCount = 0;
                this.AssertionWarnCount = 0;
                assertionErrors = null;
                assertionWarns = null;
                return;
            }
            // RuleLevel is looked up from the assertion id on each access, so both filters call
            // the helper for every unsatisfied result.
            assertionErrors = this.AssertionResults.Where(ar => !ar.Result.Satisfied && ar.RuleLevel == RuleLevel.Error).ToList();
            assertionWarns = this.AssertionResults.Where(ar => !ar.Result.Satisfied && ar.RuleLevel == RuleLevel.Warn).ToList();
            this.AssertionErrorCount = assertionErrors.Count;
            this.AssertionWarnCount = assertionWarns.Count;
            // Each flag is true exactly when its count is above zero; the flags are kept as
            // separate properties for binding.
            this.HasAssertionError = this.AssertionErrorCount == 0 ? false : true;
            this.HasAssertionWarn = this.AssertionWarnCount == 0 ? false : true;
        }


        private bool hasAssertionError = false;
        public bool HasAssertionError
        {
            get
            {
                return this.hasAssertionError;
            }
            set
            {
                if (this.hasAssertionError == value)
                {
                    return;
                }
                this.hasAssertionError = value;
                this.RaisePropertyChanged(() => this.HasAssertionError);
            }
        }

        private int assertionErrorCount = 0;
        public int AssertionErrorCount
        {
            get
            {
                return this.assertionErrorCount;
            }
            set
            {
                if (this.assertionErrorCount == value)
                {
                    return;
                }
                this.assertionErrorCount = value;
                this.RaisePropertyChanged(() => this.AssertionErrorCount);

            }
        }

        private bool hasAssertionWarn = false;
        public bool HasAssertionWarn
        {
            get
            {

                return this.hasAssertionWarn;
            }
            set
            {
                if (this.hasAssertionWarn == value)
                {
                    return;
                }
                this.hasAssertionWarn = value;
                this.RaisePropertyChanged(() => this.HasAssertionWarn);
            }
        }

        private int assertionWarnCount = 0;
        public int AssertionWarnCount
        {
            get
            {
                return this.assertionWarnCount;
            }
            set
            {
                if (this.assertionWarnCount == value)
                {
                    return;
                }
                this.assertionWarnCount = value;
                this.RaisePropertyChanged(() => this.AssertionWarnCount);
            }
        }
        /// <summary>
        /// Chooses which part of the panel is shown. The show commands switch it, and each new
        /// result resets it to the list.
        /// </summary>
        private View currentView = View.ErrorList;
        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (this.currentView == value)
                {
                    return;
                }
                this.currentView = value;
                this.RaisePropertyChanged(() => this.CurrentView);
            }
        }

        /// <summary>
        /// ErrorList is the overview; the two detail views show SelectedSummationError and
        /// SelectedEquationError.
        /// </summary>
        public enum View
        {
            ErrorList,
            SummationErrorDetail,
            EquationErrorDetail


        }

        #region 列表数据模型

        /// <summary>
        /// Row for a summation error: the sum concept's label, a shortened context, the reported
        /// and recomputed totals, and one CountItemModel per contributing item. Navigation goes to
        /// the document locations of the sum fact itself.
        /// </summary>
        public class SummationErrorModel
        {
            /// <summary>
            /// Document locations of the sum fact. It is null when no mapping list was given and
            /// empty when the error has no sum item; SelectNext does nothing in both cases.
            /// </summary>
            List<FactDocMappingInfo> relatedFactMappings = null;
            /// <summary>
            /// Cursor into relatedFactMappings; it starts at -1 so that the first SelectNext picks
            /// index 0.
            /// </summary>
            int currentIndex = -1;
            XbrlInstance instance;
            internal SummationErrorModel(XbrlInstance instance, SummationError sumErr, int year, List<FactDocMappingInfo> factMap, DateTime? date = null)
            {
                this.Item = sumErr;
                this.instance = instance;
                this.ZhLabel = this.instance.Taxonomy.GetZhLabel(sumErr.SumConcept);
                // The displayed context is taken from the third underscore-separated part of the
                // context name, with its year tokens replaced.
                string c = sumErr.ContextRefName;
                try
                {
                    // With a date, the year tokens become concrete years; without one, they become
                    // period codes. Example: a third part of 上1年 with year 2021 gives 2020 in the
                    // first branch and D0cp1y in the second. The token that is replaced by nothing
                    // leaves an empty string.
                    if (date != null)
                    {
                        if (c == "上一年")
                        {
                            c = "last year end behalf of previous reporting period";
                        }
                        c = c.Split('_')[2].Replace("当年", year.ToString())
                        .Replace("上1年", (year - 1).ToString())
                        .Replace("上2年", (year - 2).ToString())
                        .Replace("季报", date.Value.ToString("yyyyMMdd"))
                        .Replace("年报", "");
                    }
                    else
                    {
                        c = c.Split('_')[2].Replace("当年", "D0")
                          .Replace("上1年", "D0cp1y")
                          .Replace("上2年", "D0cp2y")
                          .Replace("季报", "quaterD0")
                          .Replace("年报", "");
                    }



                }
                catch
                {

                }
                // If the name has fewer than three underscore-separated parts, the index throws,
                // the empty catch swallows it, and c keeps the value it held before the failing
                // step.
                this.Context = c;
                // Each contributing item becomes a row, and the rows' weighted values feed
                // ComputeSum below.
                this.CountItems = sumErr.ContItems.Select(i => new CountItemModel(this.instance, i, factMap)).ToList();
                if (sumErr.SumItem != null)
                {
                    // The recomputed total is the sum of the rows' weighted values, rounded to the
                    // sum item's decimals. Each weighted value is parsed back from its display
                    // text, so every item is first rounded to its own decimals. Example: 100 with
                    // weight +1 and 30.4 with weight -1, both at 0 decimals, display as 100 and
                    // 30, sum to 70, and show as 70.
                    this.ComputeSum = Round(this.CountItems.Sum(i => i.WeightedValue).ToString(), sumErr.SumItem.Decimals);
                }
                else
                {
                    // Without a sum item, the decimals come from the first count row that has an
                    // actual item. If no row has one, the unrounded sum string is kept.
                    string value = this.CountItems.Sum(i => i.WeightedValue).ToString();
                    CountItemModel cm = this.CountItems.FirstOrDefault(ci => ci.Item.Item != null);
                    if (null != cm)
                    {
                        value = Round(value, cm.Item.Item.Decimals);
                    }
                    this.ComputeSum = value;
                }

                // Mappings are collected only when a non-empty mapping list is supplied; otherwise
                // relatedFactMappings stays null.
                if (factMap != null && factMap.Count > 0)
                {
                    if (this.Item.SumItem != null)
                    {
                        // A sum fact that is not among the instance's facts is matched to mappings
                        // by identity. One that is in the instance is matched by name, namespace,
                        // context and unit, so the mappings of every equal fact are found.
                        if (!instance.Facts.Contains(Item.SumItem))
                        {
                            this.relatedFactMappings = factMap.Where(m => m.Fact == this.Item.SumItem).ToList();
                        }
                        else
                        {
                            this.relatedFactMappings = factMap.Where(m => m.Fact is Item && ((Item)m.Fact).Name == Item.SumItem.Name && ((Item)m.Fact).Namespace == Item.SumItem.Namespace && ((Item)m.Fact).ContextRefName == Item.SumItem.ContextRefName && ((Item)m.Fact).UnitRefName == Item.SumItem.UnitRefName).ToList();

                        }
                    }
                    else
                    {

                        // No sum item means there is nothing in the document to point at; the
                        // empty list makes SelectNext a no-op.
                        this.relatedFactMappings = new List<FactDocMappingInfo>();
                    }
                }

            }

            string Round(string oldValue, int dec)
            {
                if (dec <= 0)
                {
                    return Math.Round(Convert.ToDouble(oldValue), 0).ToString("#,##0");
                }
                return Math.Round(Convert.ToDouble(oldValue), dec).ToString("#,##0." + new string('0', dec));
            }


            public SummationError Item { get; private set; }

            public string ZhLabel { get; private set; }

            public string Context { get; private set; }

            /// <summary>
            /// The reported total is the sum item's rounded value, formatted to its decimals. With
            /// no sum item, a fixed label is shown instead of a number.
            /// </summary>
            public string ReportValue
            {
                get
                {
                    if (this.Item.SumItem != null)
                    {
                        return Round(this.Item.SumItem.RoundedValue.ToString(), Item.SumItem.Decimals);
                    }

                    return "计算值";
                }
            }

            public string ComputeSum { get; private set; }

            /// <summary>
            /// Puts the reported value next to the recomputed one for the detail view.
            /// </summary>
            public string ErrorMsg
            {
                get
                {
                    return string.Format("错误数值： 报告值({0}) -  计算值({1})", this.ReportValue, this.ComputeSum);
                }
            }

            public List<CountItemModel> CountItems { get; private set; }

            /// <summary>
            /// Each call moves to the next document location of the sum fact, wraps to the first
            /// after the last, and selects it in Word. The cursor is incremented before use, so the
            /// first call picks index 0. A content control is preferred over a table cell when a
            /// mapping has both. Failures are swallowed after the cursor has moved, so the next
            /// call tries the following location.
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        // The range wrapper is disposed right after Select, so no extra COM
                        // reference outlives the call.
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for one contributing item of a summation: a sign or weight string, its label, its
        /// displayed value, and the weighted value used for the recomputed total.
        /// </summary>
        public class CountItemModel
        {
            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;
            public ContItem Item { get; private set; }
            internal CountItemModel(XbrlInstance instance, ContItem countItem, List<FactDocMappingInfo> factMap)
            {
                this.Item = countItem;
                // Example: weight 1 gives +, -1 gives -, 0.5 gives +0.5 and -2 gives -2. A weight
                // of 0 falls to the last branch and shows 0.
                if (this.Item.Weight == 1.0M)
                {
                    this.WeightStr = "+";
                }
                else if (this.Item.Weight == -1.0M)
                {
                    this.WeightStr = "-";
                }
                else if (this.Item.Weight > 0)
                {
                    this.WeightStr = "+" + this.Item.Weight.ToString();
                }
                else
                {
                    this.WeightStr = this.Item.Weight.ToString();
                }
                this.ZhLabel = instance.Taxonomy.GetZhLabel(countItem.Concept);

                // Mappings are collected only when a non-empty list is given; otherwise SelectNext
                // on this row does nothing.
                if (factMap != null && factMap.Count > 0)
                {

                    // A present item is matched by identity. Without one, mappings are matched by
                    // concept and context, so the row can still point at where that concept
                    // appears for that context.
                    if (countItem.Item != null)
                    {
                        this.relatedFactMappings = factMap.Where(m => m.Fact == countItem.Item).ToList();
                    }
                    else
                    {
                        this.relatedFactMappings = factMap.Where(m =>
                            m.Fact.SchemaElement == countItem.Concept &&
                            m.Fact is Item &&
                            ((Item)m.Fact).ContextRefName == countItem.ContextRefName
                            ).ToList();
                    }
                }

            }
            public string WeightStr { get; private set; }
            /// <summary>
            /// The display value is null when there is no item or no value. Otherwise it is parsed
            /// as a decimal and formatted with the item's decimals. Text that does not parse shows
            /// as 0, because TryParse leaves data at zero. Example: 1234.4 shows 1,234 at 0
            /// decimals and 1,234.40 at 2 decimals.
            /// </summary>
            public string Value
            {
                get
                {
                    if (this.Item == null || this.Item.Item == null || this.Item.Item.Value == null)
                    {
                        return null;
                    }
                    decimal data;
                    decimal.TryParse(this.Item.Item.Value, out data);

                    if (this.Item == null || this.Item.Item == null || this.Item.Item.Decimals <= 0)
                    {
                        return data.ToString("#,##0");
                    }
                    return data.ToString("#,##0." + new string('0', this.Item.Item.Decimals));
                }
            }
            /// <summary>
            /// Converts the formatted Value back to a decimal and multiplies it by the weight, so
            /// rounding in Value carries into the sum. A null Value converts to 0, so a missing
            /// item adds nothing. Example: Value 1,000 with weight -1 gives -1000.
            /// </summary>
            public decimal WeightedValue
            {
                get
                {
                    return Convert.ToDecimal(this.Value) * this.Item.Weight;
                }
            }
            public string ZhLabel { get; private set; }

            /// <summary>
            /// Same cyclic walk as the summation row's SelectNext, over this item's own mappings
            /// and cursor.
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for an equation error: the main item's label, the left and right values, and one row
        /// per distinct operand found in the equation text. Navigation goes to the document
        /// locations of facts equal to the main item.
        /// </summary>
        public class EquationErrorModel
        {



            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;
            XbrlInstance instance;
            /// <summary>
            /// Finds operand tokens in the equation text. A token is word characters, optionally
            /// preceded by segments that end in a colon, followed by a double underscore, c, and
            /// more word characters.
            /// </summary>
            static Regex regex = new Regex(@"(\w*:)*\w*__c\w*");
            /// <summary>
            /// Locates the context suffix inside a token: from the first underscore directly
            /// followed by c to the end of the word characters.
            /// </summary>
            static Regex regexContext = new Regex(@"_c\w*");
            internal EquationErrorModel(XbrlInstance instance, EquationError equationError, int year, List<FactDocMappingInfo> factMap)
            {
                this.Item = equationError;
                this.instance = instance;
                this.ZhLabel = this.instance.Taxonomy.GetZhLabel(equationError.MainItem.SchemaElement);
                this.CountItems = new List<CountItemForVipModel>();
                // Each operand token is looked up in RelatedItems by its full text. A row is added
                // with the operand's label, shortened context and rounded value.
                var matches = regex.Matches(this.Item.Equation.Element);
                foreach (Match m in matches)
                {
                    var name = m.Value;
                    // Removing the context suffix from the token leaves the element name used for
                    // the taxonomy lookup.
                    string context = regexContext.Match(name).Value;
                    string elename = name.Replace(context, "");


                    try
                    {
                        // The suffix begins with an underscore, so splitting it gives an empty
                        // first part, and index 2 is the segment after the second underscore.
                        // Example: _cX_当年 splits into an empty part, cX and 当年; it becomes 2021
                        // with year 2021, or D0 when year is not positive.
                        if (year > 0)
                        {
                            context = context.Split('_')[2].Replace("当年", year.ToString())
                           .Replace("上1年", (year - 1).ToString())
                           .Replace("上2年", (year - 2).ToString())
                           .Replace("年报", "");
                        }
                        else
                        {
                            context = context.Split('_')[2].Replace("当年", "D0")
                           .Replace("上1年", "D0cp1y")
                           .Replace("上2年", "D0cp2y")
                           .Replace("年报", "");
                        }
                        // Indexes RelatedItems with the whole token. When this lookup or the split
                        // above throws, the catch below adds a placeholder row instead.
                        var item = this.Item.RelatedItems[m.Value];
                        //当相等判断的左值与右值同时引用了同一个元素时，这里做了去重处理
                        if (!this.CountItems.Exists(i => i.Item == item))
                        {
                            this.CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename)), context, Round(item.Value, item.Decimals), factMap, item));
                        }



                    }
                    catch
                    {
                        //元素未被上下文引用
                        try
                        {
                            // The placeholder row has value - and no item, so it has no mappings
                            // and cannot be navigated. A repeat of the same label, context and
                            // placeholder is skipped, and if the taxonomy lookup itself throws,
                            // the operand is left out.
                            if (!this.CountItems.Exists(i => i.ZhLabel == instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename)) && i.Context == context && i.Value == "-"))
                            {
                                this.CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename)), context, "-", factMap));
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // Main-item mappings are matched on name, namespace, context and unit rather than
                // identity, so every mapping of an equal fact is included.
                if (factMap != null && factMap.Count > 0 && this.Item.MainItem != null)
                {
                    this.relatedFactMappings = factMap.Where(m => m.Fact is Item && ((Item)m.Fact).Name == Item.MainItem.Name && ((Item)m.Fact).Namespace == Item.MainItem.Namespace && ((Item)m.Fact).ContextRefName == Item.MainItem.ContextRefName && ((Item)m.Fact).UnitRefName == Item.MainItem.UnitRefName).ToList();
                }

            }

            /// <summary>
            /// Same formatting as the summation row's Round, except that a value which does not
            /// convert to a double, or converts to infinity, is returned unchanged instead of
            /// throwing. Example: a non-numeric string passes through as it is.
            /// </summary>
            string Round(string oldValue, int dec)
            {
                try
                {
                    if (double.IsInfinity(Convert.ToDouble(oldValue)))
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    return oldValue;
                }
                if (dec <= 0)
                {
                    return Math.Round(Convert.ToDouble(oldValue), 0).ToString("#,##0");
                }
                return Math.Round(Convert.ToDouble(oldValue), dec).ToString("#,##0." + new string('0', dec));
            }


            public EquationError Item { get; private set; }

            public string ZhLabel { get; private set; }

            /// <summary>
            /// The exported text is the error's own message, not the two values shown in ErrorMsg.
            /// </summary>
            public string StatementForExport
            {
                get { return this.Item.ErrorMessage; }
            }

            /// <summary>
            /// Default ToString of the side's value, with no rounding or grouping, unlike the
            /// operand rows.
            /// </summary>
            public string RightValue
            {
                get
                {
                    return Item.RightValue.ToString();
                }
            }

            public string LeftValue
            {
                get
                {

                    return this.Item.LeftValue.ToString();
                }
            }

            public string ErrorMsg
            {
                get
                {
                    string msg = string.Format("错误数值：左值({0}) != 右值({1})", this.LeftValue, this.RightValue);

                    return msg;
                }
            }

            public List<CountItemForVipModel> CountItems { get; private set; }

            /// <summary>
            /// Same cyclic walk as the summation row's SelectNext, over the mappings of the main
            /// item.
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Operand row for an equation error. The value arrives already formatted, is parsed again
        /// and reformatted with the item's decimals. Text that does not parse, such as the -
        /// placeholder, is shown as given.
        /// </summary>
        public class CountItemForVipModel
        {
            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;
            internal CountItemForVipModel(string zHLabel, string context, string value, List<FactDocMappingInfo> factMap, Item item = null)
            {
                double data;
                bool a = double.TryParse(value, out data);
                int c = 0;
                // Decimals below one, or no item, leave zero fraction digits.
                if (item != null && item.Decimals > 0)
                {
                    c = item.Decimals;
                }
                if (a)
                {
                    // double.TryParse with its default styles accepts group separators, so a value
                    // such as 1,234.57 from Round parses back; with 2 item decimals it shows
                    // 1,234.57 again.
                    this.Value = data.ToString("#,##0." + new string('0', c));
                }
                else
                {
                    this.Value = value;
                }
                this.ZhLabel = zHLabel;
                this.Context = context;
                this.Item = item;
                // Only operands with a real item get mappings. Placeholder rows keep
                // relatedFactMappings null, which makes SelectNext a no-op.
                if (factMap != null && factMap.Count > 0 && this.Item != null)
                {
                    this.relatedFactMappings = factMap.Where(m => m.Fact == this.Item).ToList();
                }
            }
            public Item Item { get; private set; }
            public string Value { get; private set; }

            public string ZhLabel { get; private set; }

            public string Context { get; private set; }

            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for a fact whose value breaks its data type. It holds exactly one mapping, so Select
        /// always goes to the same place instead of cycling.
        /// </summary>
        public class InputErrorModel
        {
            FactDocMappingInfo factMap;
            internal InputErrorModel(Item item, XbrlInstance xbrlInstance, FactDocMappingInfo factMap)
            {
                this.Item = item;
                this.factMap = factMap;
                this.ZhLabel = xbrlInstance.Taxonomy.GetZhLabel(this.Item.SchemaElement);

            }
            public string Message
            {
                get { return "事实值超出数据类型限制"; }
            }

            public string ZhLabel { get; private set; }

            public Item Item { get; private set; }

            /// <summary>
            /// Selects the mapped content control, or the table cell when there is no control, and
            /// ignores any failure.
            /// </summary>
            public void Select()
            {
                if (factMap == null)
                {
                    return;
                }
                if (factMap.MappedCC != null)
                {
                    try
                    {
                        using (var r = factMap.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (factMap.MappedCell != null)
                {
                    try
                    {
                        using (var r = factMap.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for an existence rule failure, with a label and a message that depend on whether the
        /// rule has a condition and a pattern.
        /// </summary>
        public class ExistenceErrorModel
        {
            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;

            internal ExistenceErrorModel(ExistenceError existenceError, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.Item = existenceError;
                XbrlTaxonomy tax = xbrlInstance.Taxonomy;
                // Falls back to the raw concept string as the label when the taxonomy has no such
                // element.
                Element e = tax.GetElement(existenceError.Existence.Concept);
                if (e != null)
                {
                    this.ZhLabel = tax.GetZhLabel(e);

                }
                else
                {
                    this.ZhLabel = existenceError.Existence.Concept;
                }
                // There are four messages. Without a condition, an empty Regex gives the
                // data-required text and a set Regex gives the invalid-data text. With a condition
                // the same split applies, and the text names the condition element's label, or its
                // raw name, together with the required value.
                if (!existenceError.Existence.HasCondition())
                {
                    if (string.IsNullOrEmpty(this.Item.Existence.Regex))
                    {
                        this.Message = "需提供此数据";
                    }
                    else
                    {
                        this.Message = "提供的数据非法";
                    }

                }
                else
                {
                    Element e1 = tax.GetElement(existenceError.Existence.Condition.Element);
                    string ele = existenceError.Existence.Condition.Element;
                    if (e1 != null)
                    {
                        ele = tax.GetZhLabel(e1);
                    }
                    if (string.IsNullOrEmpty(this.Item.Existence.Regex))
                    {
                        this.Message = string.Format("{0}=='{1}'时需提供此数据", ele, existenceError.Existence.Condition.Value);
                    }
                    else
                    {
                        this.Message = string.Format("{0}=='{1}'时需提供正确数据", ele, existenceError.Existence.Condition.Value);
                    }
                }
                if (factMap != null && factMap.Count > 0 && this.Item != null)
                {
                    // When the rule names a context, mappings must match both concept name and
                    // context; otherwise every item of that concept, in any context, is included.
                    if (!string.IsNullOrEmpty(this.Item.Existence.Context))
                    {
                        this.relatedFactMappings = factMap.Where(m => m.Fact.Name == this.Item.Existence.Concept && m.Fact is Item && ((Item)m.Fact).ContextRefName == this.Item.Existence.Context).ToList();
                    }
                    else
                    {
                        this.relatedFactMappings = factMap.Where(m => m.Fact.Name == this.Item.Existence.Concept && m.Fact is Item).ToList();
                    }

                }
            }
            public ExistenceError Item { get; private set; }
            public string Message { get; private set; }

            public string ZhLabel { get; private set; }

            /// <summary>
            /// Same cyclic walk as the summation row's SelectNext, over the concept's mappings.
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for a context, unit, item or tuple error. Only item errors set Item, so only they
        /// collect mappings and can be navigated. Context and unit rows show the Id in place of a
        /// label.
        /// </summary>
        public class StructureErrorModel
        {
            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;
            internal StructureErrorModel(XbrlErrorBase err, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                XbrlTaxonomy tax = xbrlInstance.Taxonomy;
                if (err is IItemError)
                {
                    var e = (err as IItemError).Item;
                    this.Item = e;
                    this.ZhLabel = tax.GetZhLabel(this.Item.SchemaElement);
                }
                else if (err is IContextError)
                {
                    var e = (err as IContextError).Context;

                    this.ZhLabel = e.Id;
                }
                else if (err is IUnitError)
                {
                    var e = (err as IUnitError).Unit;
                    this.ZhLabel = e.Id;
                }
                else if (err is ITupleError)
                {
                    var e = (err as ITupleError).Tuple;
                    ZhLabel = tax.GetZhLabel(e.SchemaElement);
                }


                // The message is the error's own text for every kind.
                this.Message = err.ErrorMessage;
                if (factMap != null && factMap.Count > 0 && this.Item != null)
                {

                    // Mappings of the erroneous item are matched by identity.
                    this.relatedFactMappings = factMap.Where(m => m.Fact == this.Item).ToList();
                }

            }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }
            public Item Item { get; private set; }

            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for a group of items reported with inconsistent values. The label, context and
        /// derived year come from the group's first item, and navigation cycles through the
        /// mappings of every item in the group. The group must hold at least one item, because its
        /// first element is read directly.
        /// </summary>
        public class RepeatItemsModel
        {

            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;
            internal RepeatItemsModel(List<Item> repeatItems, XbrlInstance xbrlInstance, XbrlInfo info, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.EleName = repeatItems[0].GetZhLabel();
                this.Context = repeatItems[0].ContextRefName;
                //当年  D0
                //上1年  D0cp1y
                //上2年  D0cp2y
                XbrlTaxonomy tax = xbrlInstance.Taxonomy;
                string year = "";
                try
                {
                    // The year is derived from the third underscore-separated part of the context
                    // name. The base year is ReportYear when that is above 2000, otherwise the
                    // year of GongGaoRiQi.
                    year = Context.Split(new char[] { '_' })[2];
                    if (year.Contains("cp"))
                    {
                        // For a part that contains cp, the code takes the cp...y match, removes cp
                        // and y, and uses the last remaining character as the number of years
                        // back. Example: D0cp1y with base 2021 matches cp1y, leaves 1, and gives
                        // 2020.
                        Regex regex = new Regex("cp[0-9]*[yqσ]");
                        string a = regex.Match(year).Value.Replace("cp", "").Replace("y", "");
                        a = a.Remove(0, a.Length - 1);
                        int b = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (a == "cp")
                        {
                            year = b.ToString();
                        }
                        else
                        {
                            year = (b - Convert.ToInt32(a)).ToString();

                        }
                    }
                    else
                    {
                        // Without cp, the last character of the part is the offset. Example: D0
                        // with base 2021 gives 0, and so 2021.
                        string a = year.Remove(0, year.Length - 1);
                        int b = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (a == "季报")
                        {
                            year = b.ToString();
                        }
                        else
                        {
                            year = (b - Convert.ToInt32(a)).ToString();

                        }
                    }
                }
                catch
                {
                    // Any failure, such as fewer than three parts or a last character that is not
                    // a digit, shows a fixed unknown-year text.
                    year = "未知";
                }

                this.Year = year;
                // EleName already comes from the first item's label and is looked up as an element
                // name; when no element is found, it is used as it is.
                Element e = tax.GetElement(EleName);
                if (e != null)
                {
                    this.ZhLabel = tax.GetZhLabel(e);

                }
                else
                {
                    this.ZhLabel = EleName;
                }
                this.Message = "事实不一致";
                if (factMap != null && factMap.Count > 0 && repeatItems != null && repeatItems.Count > 0)
                {

                    // Contains on the group list picks every mapping whose fact is one of the
                    // grouped items.
                    this.relatedFactMappings = factMap.Where(m => repeatItems.Contains(m.Fact)).ToList();
                }
            }
            public string EleName { get; private set; }
            public string Year { get; private set; }
            public string Context { get; private set; }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }

            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Row for one assertion result, satisfied or not. Its document locations are the mappings
        /// of the facts the result lists, or, when it lists none, of any fact whose qualified name
        /// is among its concepts.
        /// </summary>
        public class AssertionResultModel
        {
            List<FactDocMappingInfo> relatedFactMappings = null;
            int currentIndex = -1;
            internal AssertionResultModel(XbrlInstance xbrlInstance, AssertionResult result, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.Result = result;
                if (factMap != null && factMap.Count > 0)
                {

                    // Items take priority; concepts are used only when the result lists no items.
                    if (result.Items != null && result.Items.Count > 0)
                    {
                        this.relatedFactMappings = factMap.Where(m => result.Items.Contains(m.Fact)).ToList();
                    }
                    else if (result.Concepts != null && result.Concepts.Count > 0)
                    {

                        this.relatedFactMappings = factMap.Where(m => result.Concepts.Contains(m.Fact.QualifiedName)).ToList();
                    }
                }
            }
            public AssertionResult Result { get; private set; }


            /// <summary>
            /// Looked up from the assertion id on every read and not cached.
            /// UpdateAssertionStatistic, the brush and the tooltip all call it.
            /// </summary>
            internal RuleLevel RuleLevel
            {
                get
                {
                    return PRILATO.Common.XbrlMapping.RuleLevelHelper.GetLevel(this.Result.Assertion.Id);
                }
            }

            /// <summary>
            /// Creates a new brush on each read. Error level shows red and every other level shows
            /// orange, whether or not the assertion was satisfied.
            /// </summary>
            public SolidColorBrush MsgForeground
            {
                get
                {
                    if (RuleLevel == RuleLevel.Error)
                    {
                        return new SolidColorBrush(Colors.Red);
                    }
                    return new SolidColorBrush(Colors.Orange);
                }
            }

            /// <summary>
            /// Satisfied results get one text whatever their level. Unsatisfied ones are told apart
            /// by level, and anything that is not Error takes the warning text.
            /// </summary>
            public string ToolTip
            {
                get
                {
                    if (this.Result.Satisfied)
                    {
                        return "满足断言规则";
                    }
                    if (this.RuleLevel == RuleLevel.Error)
                    {
                        return "不满足错误类型断言规则";
                    }
                    else
                    {
                        return "不满足警告类型断言规则";
                    }
                }
            }
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0)
                {
                    return;
                }
                this.currentIndex++;
                if (currentIndex >= relatedFactMappings.Count)
                {
                    currentIndex = 0;
                }
                var mapping = relatedFactMappings[currentIndex];
                if (mapping.MappedCC != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCC.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (mapping.MappedCell != null)
                {
                    try
                    {
                        using (var r = mapping.MappedCell.Range)
                        {
                            r.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Bound by the panel; all of these are created in the constructor and never replaced.
        /// </summary>
        public RelayCommand ExportValidationResultCommand { get; private set; }
        public RelayCommand<SummationErrorModel> ShowSelectedSummationErrorCommand { get; private set; }
        public RelayCommand<EquationErrorModel> ShowSelectedEquationErrorCommand { get; private set; }

        public RelayCommand ShowErrorListCommand { get; private set; }

        public RelayCommand NavNextErrorCommand { get; private set; }
        public RelayCommand NavNextWarnCommand { get; private set; }

        #endregion
        /// <summary>
        /// Writes a text report: a header with a timestamp, then sections for summation, equation,
        /// existence and structure errors and for assertion results. A section is left out when its
        /// list is null or empty, and input errors and inconsistent items are not written.
        /// Cancelling the dialog writes nothing, and a failed write is reported in a message box.
        /// </summary>
        private void ExportValidationResult()
        {
            string filePath = SelectFileToExport();

            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            // The timestamp uses local time in a fixed format.
            sb.AppendLine("XBRL验证。生成时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            ExportSummationErrors(sb);
            ExportEquationErrors(sb);
            ExportExistenceErrors(sb);
            ExportStructureErrors(sb);
            ExportAssertion(sb);

            try
            {
                // Encoding.UTF8 makes WriteAllText write a byte order mark first. An existing file
                // is replaced; the dialog has already asked about overwriting.
                System.IO.File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("保存失败。错误信息：{0}", ex.Message));
            }
        }

        /// <summary>
        /// Shows the save dialog until the user cancels, which returns null, or picks a path that
        /// is either new or not held open by another program. A chosen file that is in use produces
        /// a message, and the dialog opens again.
        /// </summary>
        private string SelectFileToExport()
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.AddExtension = true;
            dlg.DefaultExt = ".txt";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;

            string fileName = "";

            if (!string.IsNullOrEmpty(fileName))
            {
                dlg.FileName = fileName;
            }
            dlg.Filter = "文本文件|*.txt";
            dlg.Title = "保存验证结果";

            while (true)
            {
                // Any result other than OK leaves the loop, and the method returns null.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) break;
                string filePath = dlg.FileName;

                // IsFileOpened is checked only for files that exist, so a new path is returned at
                // once.
                if (System.IO.File.Exists(filePath) && PRILATO.Common.Utils.WinAPI.IsFileOpened(filePath))
                {
                    MessageBox.Show("导出文件已被其他程序占用，请重新选择要导出的文件！");
                    continue;
                }
                else
                {
                    return filePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Each error is written as a label line, then its count items with their values, a fixed
        /// marker, and the reported value.
        /// </summary>
        private void ExportSummationErrors(StringBuilder sb)
        {
            if (this.SummationErrors != null && this.SummationErrors.Count > 0)
            {
                sb.AppendLine("*** 计算平衡错误 ***");

                foreach (var sumErr in this.SummationErrors)
                {
                    sb.AppendLine("#######" + sumErr.ZhLabel + "#######");
                    string str = "";
                    foreach (var ci in sumErr.CountItems)
                    {
                        str += ci.ZhLabel + "(" + ci.Value + ") + ";
                    }
                    // Drops the final character of the joined string, which is the separator's
                    // trailing space.
                    str = str.Remove(str.Length - 1, 1);
                    str += "    不等于=>    " + sumErr.ZhLabel + "(" + sumErr.ReportValue + ")";
                    sb.AppendLine(str + " \r\n\r\n ");

                }

                sb.AppendLine();
            }

        }

        /// <summary>
        /// Each equation error is written as a label line followed by the error's own message,
        /// taken from StatementForExport.
        /// </summary>
        private void ExportEquationErrors(StringBuilder sb)
        {
            if (this.EquationErrors != null && this.EquationErrors.Count > 0)
            {
                sb.AppendLine("*** 平衡关系错误 ***");

                foreach (var eqErr in this.EquationErrors)
                {
                    sb.AppendLine("#######" + eqErr.ZhLabel + "#######");
                    sb.AppendLine(eqErr.StatementForExport + "\r\n\r\n ");
                }

                sb.AppendLine();
            }
        }

        /// <summary>
        /// Each existence error is written as a label line followed by its built message.
        /// </summary>
        private void ExportExistenceErrors(StringBuilder sb)
        {
            if (this.ExistenceErrors != null && this.ExistenceErrors.Count > 0)
            {
                sb.AppendLine("*** 存在性错误 ***");

                foreach (var extErr in this.ExistenceErrors)
                {
                    sb.AppendLine("#######" + extErr.ZhLabel + "#######");
                    sb.AppendLine(extErr.Message + "\r\n\r\n ");
                }

                sb.AppendLine();
            }

        }

        /// <summary>
        /// Each structure error is written as a label line followed by the error's own text.
        /// </summary>
        private void ExportStructureErrors(StringBuilder sb)
        {
            if (this.StructureErrors != null && this.StructureErrors.Count > 0)
            {
                sb.AppendLine("*** 结构错误 ***");

                foreach (var extErr in this.StructureErrors)
                {
                    sb.AppendLine("#######" + extErr.ZhLabel + "#######");
                    sb.AppendLine(extErr.Message + "\r\n\r\n ");
                }

                sb.AppendLine();
            }

        }

        /// <summary>
        /// Writes every assertion result, satisfied or not, using the result's message.
        /// </summary>
        private void ExportAssertion(StringBuilder sb)
        {
            if (this.AssertionResults != null && this.AssertionResults.Count > 0)
            {
                sb.AppendLine("*** 断言检查结果 ***");

                foreach (var ast in this.AssertionResults)
                {
                    sb.AppendLine(ast.Result.Message + "\r\n\r\n ");
                }

                sb.AppendLine();
            }

        }

        /// <summary>
        /// The row is stored before the view switches, so the detail view already has its data when
        /// it appears.
        /// </summary>
        private void ShowSelectedSummationError(SummationErrorModel err)
        {
            this.SelectedSummationError = err;
            this.CurrentView = View.SummationErrorDetail;
        }
        private void ShowSelectedEquationError(EquationErrorModel err)
        {
            this.SelectedEquationError = err;
            this.CurrentView = View.EquationErrorDetail;
        }
        /// <summary>
        /// Returns to the list; the selected rows are kept for the next time a detail view opens.
        /// </summary>
        private void ShowErrorList()
        {
            this.CurrentView = View.ErrorList;
        }

        /// <summary>
        /// Disposes the selection wrapper it receives and switches the active window to print
        /// layout when another view is active. Once it has made that switch it detaches itself, so
        /// it acts at most once for each time it is attached.
        /// </summary>
        private void Application_WindowSelectionChange(Selection selection)
        {
            selection.Dispose();
            using(NetOffice.WordApi.Window window1 = wordDoc.ActiveWindow)
            {
                if (window1.View.Type != NetOffice.WordApi.Enums.WdViewType.wdPrintView)
                {
                    window1.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                    if (wordApp != null)
                    {
                        wordApp.WindowSelectionChangeEvent -= Application_WindowSelectionChange;
                    }
                }
            }
        }

        /// <summary>
        /// Steps cyclically through unsatisfied error-level assertions, asks the row to select its
        /// next document location, then selects the row in the panel's list and scrolls to it.
        /// Example: with two errors the cursor goes from -1 to 0, then to 1, then wraps to 0. Each
        /// row keeps its own location cursor, so returning to a row moves to its next location.
        /// </summary>
        private void NavToNextAssertionError()
        {
            if (assertionErrors == null || assertionErrors.Count == 0)
            {
                return;
            }
            currentAssertionErrorIndex++;
            if (currentAssertionErrorIndex >= assertionErrors.Count)
            {
                currentAssertionErrorIndex = 0;
            }
            var assertionModel = assertionErrors[currentAssertionErrorIndex];
            assertionModel.SelectNext();
            this.view.TvAssertionResults.SelectedItem = assertionModel;
            this.view.TvAssertionResults.ScrollIntoView(assertionModel);
        }

        /// <summary>
        /// Same cycle as NavToNextAssertionError, over warn-level assertions and with a separate
        /// cursor.
        /// </summary>
        private void NavToNextAssertionWarn()
        {
            if (assertionWarns == null || assertionWarns.Count == 0)
            {
                return;
            }
            currentAssertionWarnIndex++;
            if (currentAssertionWarnIndex >= assertionWarns.Count)
            {
                currentAssertionWarnIndex = 0;
            }
            var assertionModel = assertionWarns[currentAssertionWarnIndex];
            assertionModel.SelectNext();
            this.view.TvAssertionResults.SelectedItem = assertionModel;
            this.view.TvAssertionResults.ScrollIntoView(assertionModel);
        }




        /// <summary>
        /// Call when the panel is finished with the document; failures while disposing are ignored.
        /// </summary>
        public void Release()
        {
            if (this.wordDoc != null)
            {
                try
                {
                    this.wordDoc.Dispose();
                }
                catch
                {

                }
            }
        }
    }
}
