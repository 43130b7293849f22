/*
 * A WPF dialog for report settings. The detailed constructor fills its controls from an XbrlInfo,
 * the report config and a stored document-map flag. Confirm checks the securities code, copies the
 * control values into the public properties, saves the document-map choice, applies it to the
 * active Word window and returns DialogResult true. The caller reads the properties after the
 * dialog closes, and Cancel returns false without copying anything.
 */
using System.Windows;
using IxlaLix.ReportSystem.WordAddinCommon;
using System;
using System.Collections.Generic;
using NetOffice.WordApi.Enums;
using PRILATO.Common;
using System.Linq;
using PRILATO.Common.DBRepositories;
using PRILATO.Common.WordAddin;
using PRILATO.Common.Utils;
using Condition = PRILATO.Common.Condition;

namespace GarteLix_AddIn
{
    /// <summary>
    /// DocumentSettingMenu.xaml 的交互逻辑
    /// </summary>
    public partial class DocumentSettingMenu : Window
    {
        /// <summary>
        /// Gives the report-type list its choices. It stays null with the parameterless
        /// constructor, which then leaves the list empty.
        /// </summary>
        ReportConfig reportConfig;
        public string ReportNumber
        {
            get; set;
        }
        public DateTime ReportDate
        {
            get; set;
        }
        public int ReportYear
        {
            get; set;
        }
        public string FinacialStatement
        {
            get; set;
        }
        public bool IsRelation
        {
            get;set;
        }

        public string SymbolCode
        {
            get; set;
        }
        public string SymbolName { get; set; }
        public string HostingBroker { get; set; }

        /// <summary>
        /// Set only by the detailed constructor. It decides whether the year and report-type lists
        /// are filled and read back on Confirm.
        /// </summary>
        bool IsYearReport;

        public DocumentSettingMenu()
        {
            InitializeComponent();
            InitYears();
            InitReportTypes();
        }

        /// <summary>
        /// Each property is set to match its control, so the properties hold the incoming values
        /// even if the user changes nothing.
        /// </summary>
        public DocumentSettingMenu(XbrlInfo xbrlInfo, ReportConfig reportConfig,string finacialStatement, bool isYearReport,bool isRelation,NetOffice.WordApi.Document doc)
        {
            InitializeComponent();
            this.reportConfig = reportConfig;
            IsRelation = isRelation;
            cbx_Relation.IsChecked = isRelation;
            IsYearReport = isYearReport;
            //公告编号 日期
            cbx_ReportNumber.Text = xbrlInfo.GongGaoBianHao;
            ReportNumber = xbrlInfo.GongGaoBianHao;
            cbx_ReportDate.SelectedDate = xbrlInfo.GongGaoRiQi;
            ReportDate = xbrlInfo.GongGaoRiQi;

            Tbx_SymbolCode.Text = xbrlInfo.ZhengQuanDaiMa;
            Tbx_SymbolName.Text = xbrlInfo.ZhengQuanJianCheng;
            Tbx_HostingBroker.Text = xbrlInfo.ZhuBanQuanShang;

            // For other reports the year and type lists stay empty and disabled, and Confirm does
            // not read them.
            if (isYearReport)
            {
                InitYears();
                InitReportTypes();
                cbx_ReportYear.SelectedItem = xbrlInfo.ReportYear;
                ReportYear = xbrlInfo.ReportYear;
                cbx_ReportType.SelectedItem = finacialStatement;
                FinacialStatement = finacialStatement;
            }
            else
            {
                cbx_ReportYear.IsEnabled = false;
                cbx_ReportType.IsEnabled = false;

            }

            // A document with no content controls cannot choose a report type, even for a year
            // report.
            if (IsCcDoc(doc) == false)
            {
                cbx_ReportType.IsEnabled = false;
            }

            KeyValueRepository keyvalue = new KeyValueRepository();
            string dcm=keyvalue.GetValue(TorreRelFixedItems.Advanced_DocumentMap);
            // A missing or unparsable stored value falls back to showing the document map.
            if (string.IsNullOrEmpty(dcm)||!bool.TryParse(dcm,out bool value))
            {
                value = true;
            }
            ChbxShowDocumentMap.IsChecked =value ;
        }

        private bool IsCcDoc(NetOffice.WordApi.Document doc)
        {
            // Returns true when the dictionary from WordHelper holds at least one content control.
            Dictionary<string, NetOffice.WordApi.ContentControl> dic = WordHelper.GetAllContentControlsDic(doc);
            if(dic.Keys.Count>0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 财务报表默认值
        /// </summary>
        private void InitYears()
        {
            // The loop adds ten years, from five years before the current year to four years after
            // it.
            List<int> yearsList = new List<int>();
            int currentYear = DateTime.Now.Year;
            for (int i = -5; i < 5; i++)
            {
                yearsList.Add(currentYear + i);
            }
            cbx_ReportYear.ItemsSource = yearsList;
        }

        /// <summary>
        /// 财务报表类型
        /// </summary>
        private void InitReportTypes()
        {
            // Uses the values of the condition named "财务报表类型" as choices. A null config or a
            // missing condition leaves the list without items.
            Condition condition = reportConfig?.Conditions.Find(a => a.Name == "财务报表类型");
            if (condition != null)
            {
                List<string> reportTypes = condition.Items.Select(item => item.Value).ToList();
                cbx_ReportType.ItemsSource = reportTypes;
            }
            else
            {
                cbx_ReportType.ItemsSource = null;
            }
            // Preselects the first report type. On a year report the constructor then replaces it
            // with the passed statement.
            cbx_ReportType.SelectedIndex = 0;
        }


        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Confirm_Click(object sender, RoutedEventArgs e)
        {


           
            //校验证券代码
            Tbx_SymbolCode.Text = DBC_SBC_Converter.ToDBC(Tbx_SymbolCode.Text);
            // An empty code is allowed. Anything else must parse as an Int32 and be exactly six
            // characters long, so "12345" and "12a456" are both rejected and the dialog stays
            // open.
            if (!string.IsNullOrEmpty(Tbx_SymbolCode.Text))
            {
                try
                {
                    Convert.ToInt32(Tbx_SymbolCode.Text);
                }
                catch 
                {
                    MessageBox.Show("证券代码只能为空或6位数字");
                    return;
                }
               
                if(Tbx_SymbolCode.Text.Length!=6)
                {
                    MessageBox.Show("证券代码只能为空或6位数字");
                    return;
                }
            }
            ReportNumber = cbx_ReportNumber.Text;
            // With no date picked, ReportDate becomes default(DateTime), not the value from the
            // constructor.
            ReportDate = cbx_ReportDate.SelectedDate ?? default(DateTime);
            IsRelation = (bool)cbx_Relation.IsChecked;
            if (IsYearReport)
            {
                FinacialStatement = (string)cbx_ReportType.SelectedItem;
                // If no year is selected, ReportYear keeps the value set by the constructor.
                if (cbx_ReportYear.SelectedItem != null)
                {
                    ReportYear = (int)cbx_ReportYear.SelectedItem;
                }
            }

            SymbolCode = Tbx_SymbolCode.Text;
            SymbolName = Tbx_SymbolName.Text;
            HostingBroker = Tbx_HostingBroker.Text;
            //高级设置
            bool Advanced_DocumentMapValue = true ;
            // Only an explicit false turns the map off, so an indeterminate (null) check box
            // counts as showing it.
            if(ChbxShowDocumentMap.IsChecked==false)
            {
                Advanced_DocumentMapValue = false;
            }
            // The choice is saved before it is applied, so the next dialog starts from it.
            KeyValueRepository keyvalue = new KeyValueRepository();
            keyvalue.SetValue(TorreRelFixedItems.Advanced_DocumentMap, Advanced_DocumentMapValue.ToString());
            // The using block disposes the window wrapper after the map setting is applied. With
            // no active window, the setting is only saved.
            using (var window = WordAddinBase.Instance.Application.ActiveWindow)
            {
                if (window != null)
                {
                    window.DocumentMap = Advanced_DocumentMapValue;
                }
            }

            // Setting DialogResult to true tells a modal caller that the properties now hold the
            // confirmed values.
            DialogResult = true;
            Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
