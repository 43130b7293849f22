/*
 * Backs the ParseCleanDocWindow dialog, where the user picks a report configuration and, if that
 * configuration has a financial report type condition, one of that condition's items. Init loads
 * the visible regular report configs and creates the start command. Setting SelectedReport fills
 * or clears FinacialStatements. StartParse checks the selections and closes the view with
 * DialogResult true, so the caller reads SelectedReport and SelectedFinacialStatement after the
 * dialog returns. Every setter raises change notifications for binding.
 */
using PRILATO.Common;
using PRILATO.Dict;
using PRILATO.Dict.Dictionary;
using PRILATO.Dict.Instance;
using PRILATO.DocHandler;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GarteLix.Addin
{
    public class ParseCleanDocViewModel:ViewModelBase
    {
        private ParseCleanDocWindow view;

        public ParseCleanDocViewModel(ParseCleanDocWindow view)
        {
            this.view = view;
            Init();
        }

        private void Init()
        {
            // The list is built once, at construction, and holds only configs whose Visible flag
            // is set.
            AllReportConfigs = Configuration.GetAllRegularReportConfigs().Where(c => c.Visible).ToList();
            StartParseCommand = new RelayCommand(StartParse);
        }

        private void StartParse()
        {
            if (SelectedReport == null)
            {
                MessageBox.Show(view, "请选择待解析的报告类型！");
                return;
            }
            // A financial statement is required only when the chosen report offers a non-empty
            // item list. When FinacialStatements is null or empty, no choice is needed.
            if (FinacialStatements != null && FinacialStatements.Count > 0 && SelectedFinacialStatement == null)
            {
                MessageBox.Show(view, "请选择待解析的财务报告类型！");
                return;
            }
            // DialogResult must be set before Close so that ShowDialog returns true. The warning
            // paths return without closing the dialog.
            this.view.DialogResult = true;
            this.view.Close();
        }

        private List<ReportConfig> allReportConfigs;

        public List<ReportConfig> AllReportConfigs
        {
            get { return allReportConfigs; }
            set
            {
                allReportConfigs = value;
                RaisePropertyChanged(() => AllReportConfigs);
            }
        }

        private ReportConfig selectedReport;

        public ReportConfig SelectedReport
        {
            get { return selectedReport; }
            set
            {
                // Picking the report that is already selected returns early. The financial
                // statement list is not rebuilt and no notification is raised.
                if (selectedReport == value)
                    return;
                selectedReport = value;
                RaisePropertyChanged(() => SelectedReport);

                if(selectedReport != null && selectedReport.Conditions != null)
                {
                    // The condition is matched by its Name against ConditionConsts.财务报告类型. If
                    // there are several, only the first one found is used.
                    var finacialRptCondition = selectedReport.Conditions.FirstOrDefault(c => c.Name == PRILATO.Dict.Dictionary.ConditionConsts.财务报告类型);
                    if (finacialRptCondition != null)
                    {
                        // The view binds directly to the condition's own Items list.
                        FinacialStatements = finacialRptCondition.Items;
                    }
                    else
                    {
                        FinacialStatements = null;
                    }
                }
                else
                {
                    // A null report, or a report without conditions, clears the list in the same
                    // way as a missing condition. StartParse then asks for no financial choice.
                    FinacialStatements = null;
                }
            }
        }

        private List<PRILATO.Common.ConditionItem> finacialStatements;

        public List<PRILATO.Common.ConditionItem> FinacialStatements
        {
            get { return finacialStatements; }
            set 
            { 
                finacialStatements = value;
                RaisePropertyChanged(() => FinacialStatements);
            }
        }

        private PRILATO.Common.ConditionItem selectedFinacialStatement;

        public PRILATO.Common.ConditionItem SelectedFinacialStatement
        {
            get { return selectedFinacialStatement; }
            set 
            {
                if (selectedFinacialStatement == value)
                    return;
                selectedFinacialStatement = value; 
                RaisePropertyChanged(() => SelectedFinacialStatement);
            }
        }


        public RelayCommand StartParseCommand { get; private set; }
    }
}
