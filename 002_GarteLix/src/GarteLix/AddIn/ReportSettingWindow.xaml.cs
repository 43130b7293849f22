/*
 * A modal dialog that edits the report metadata held in a Word document's XbrlInfo. The
 * constructor reloads that info through DocumentInfo and fills the controls from it. Year and
 * report-type choices are enabled only for regular reports, and the report type is also disabled
 * when the document has no content controls. Confirm validates the securities code and writes the
 * fields back. It then saves to Word inside a TurnoffTrackVersion scope and rebinds the content
 * controls. Finally it stores and applies the document-map setting and closes with DialogResult
 * true. Callers read FinacialStatementChanged and IsRelatedChanged afterwards to learn what
 * changed.
 */
using PRILATO.Common;
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.XbrlValidation;
using PRILATO.PropertyGrid;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GarteLix.Addin;
using GarteLix.Addin.XbrlProductContext;
using Document = NetOffice.WordApi.Document;
using static PRILATO.Common.ReportConsts;
using PRILATO.Common.ContentControlAutoMapping;

namespace GarteLix.AddIn
{
	/// <summary>
	/// ReportSettingWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ReportSettingWindow : System.Windows.Window
	{
		#region 字段
		private Document wordDoc;
		private ReportConfig reportConfig;
		private XbrlInfo xbrlInfo;
		#endregion


		#region 构造方法
		public ReportSettingWindow()
		{
			InitializeComponent();
		}
		/// <summary>
		/// 构造函数 
		/// </summary>
		public ReportSettingWindow(Document wordDoc) : this()
		{
			try
			{
				// Setting the owner is best effort; any failure is swallowed so the dialog still
				// opens.
				this.SetOwner(WordAddinBase.Instance.Application);
			}
			catch { }
			this.wordDoc = wordDoc;

			var docInfo = DocumentInfo.Get(wordDoc);
			// The info is reloaded before it is read, so the controls reflect the document's
			// current content rather than a cached copy.
			docInfo.ReloadXbrlInfo();
			this.xbrlInfo = docInfo.XbrlInfo;
			this.reportConfig = docInfo.Config;


			cbx_Relation.IsChecked = this.xbrlInfo.IsRelated;
			cbx_ReportNumber.Text = xbrlInfo.GongGaoBianHao;
			cbx_ReportDate.SelectedDate = xbrlInfo.GongGaoRiQi;
			Tbx_SymbolCode.Text = xbrlInfo.ZhengQuanDaiMa;
			Tbx_SymbolName.Text = xbrlInfo.ZhengQuanJianCheng;
			Tbx_HostingBroker.Text = xbrlInfo.ZhuBanQuanShang;
			if (this.xbrlInfo.ReportType == ReportType.Regular)
			{
				// The lists are filled before the stored year and type are selected.
				// InitReportTypes first selects index 0, and the stored value then overrides it.
				InitYears();
				InitReportTypes();
				cbx_ReportYear.SelectedItem = this.xbrlInfo.ReportYear;
				cbx_ReportType.SelectedItem = this.xbrlInfo.FinacialStatement;
			}
			else//非定期报告
			{
				cbx_ReportYear.IsEnabled = false;
				cbx_ReportType.IsEnabled = false;
			}
			// This check runs after the regular-report branch, so it can disable the type combo
			// even for a regular report.
			if (!IsCcDoc(wordDoc))//内容控件不存在（全部是旧模式）,则禁用财报类型选择
			{
				cbx_ReportType.IsEnabled = false;
			}

			 
			 //编辑模式相关设置
			try
			{
				var repo = new KeyValueRepository();
				var val = repo.GetValue(UserSettingKeys.ShowDocumentMap);
				bool show;
				// A missing or unparsable stored value defaults to showing the map. If the
				// repository throws, the error is logged and the checkbox keeps its XAML state.
				if (string.IsNullOrEmpty(val) || !bool.TryParse(val, out show))
				{
					show = true;
				}
				ChbxShowDocumentMap.IsChecked = show;
			}
			catch (Exception ex)
			{
				LogHelper.LogErrMsg(ex);
				 
			}

		}
		#endregion


		#region 辅助方法


		private bool IsCcDoc(Document doc)
		{
			using (var ccs = doc.ContentControls)
			{
				bool flag = ccs.Any();
				return flag;
			}
		}
		private void InitYears()
		{
			List<int> years = new List<int>();
			int year = DateTime.Now.Year;
			// The loop runs from -5 to 4, so year Y gives Y-5 through Y+4, ten entries.
			for (int i = -5; i < 5; i++)
			{
				years.Add(year + i);
			}
			cbx_ReportYear.ItemsSource = years;

		}
		private void InitReportTypes()
		{
			// The choices are the Value of each item in the config condition named
			// ReportTypeCondtionName; without that condition the combo has no items.
			var cond = this.reportConfig.Conditions.Find(x => x.Name == ReportTypeCondtionName);
			if (cond != null)
			{
				var lst = cond.Items.Select(item => item.Value).ToList();

				cbx_ReportType.ItemsSource = lst;
			}
			else
			{
				cbx_ReportType.ItemsSource = null;
			}
			cbx_ReportType.SelectedIndex = 0;
		}
		#endregion


		#region 事件处理
		private void btn_Confirm_Click(object sender, RoutedEventArgs e)
		{
			// The code is normalised with DBC_SBC_Converter.ToDBC and written back first, so the
			// textbox shows exactly the value being validated. On failure nothing is saved and the
			// dialog stays open.
			Tbx_SymbolCode.Text = DBC_SBC_Converter.ToDBC(Tbx_SymbolCode.Text);
			var securitiesId = Tbx_SymbolCode.Text;
			if (!Regex.IsMatch(securitiesId, @"^[0-9|A-Z]{1,6}$"))
			{
				MessageBox.Show("证券代码格式不正确");
				return;
			}

			// The flag is raised only when the checkbox differs from the stored value.
			if (xbrlInfo.IsRelated != cbx_Relation.IsChecked.Value)
			{
				xbrlInfo.IsRelated = cbx_Relation.IsChecked.Value;
				IsRelatedChanged = true;
			}



			xbrlInfo.GongGaoBianHao = cbx_ReportNumber.Text;
			if (cbx_ReportDate.SelectedDate != null)
			{
				System.DateTime d = (DateTime)cbx_ReportDate.SelectedDate;
				xbrlInfo.GongGaoRiQi = d;
			}
			else
			{
				// A cleared date picker stores default(DateTime).
				xbrlInfo.GongGaoRiQi = default(DateTime);
			}
			xbrlInfo.ZhengQuanDaiMa = securitiesId;
			xbrlInfo.ZhengQuanJianCheng = Tbx_SymbolName.Text;
			xbrlInfo.ZhuBanQuanShang = Tbx_HostingBroker.Text;

			if (this.xbrlInfo.ReportType == ReportType.Regular)
			{
				// Only a real change of the financial statement sets FinacialStatementChanged. The
				// year is written without a flag, and only when one is selected.
				if (this.xbrlInfo.FinacialStatement != (string)cbx_ReportType.SelectedItem)
				{
					this.xbrlInfo.FinacialStatement = (string)cbx_ReportType.SelectedItem;
					FinacialStatementChanged = true;
				}


				if (cbx_ReportYear.SelectedItem != null)
				{
					this.xbrlInfo.ReportYear = (int)cbx_ReportYear.SelectedItem;
				}
			}

			using (new TurnoffTrackVersion(wordDoc))
			{
				xbrlInfo.SaveToWord(wordDoc);

				// BindXbrlInfoToCC receives only the document, so it runs after SaveToWord to pick
				// up the new values.
				XbrlInfoBinding.BindXbrlInfoToCC(wordDoc);
			}

			//设置是否现实文档结构图
			var showMap = true;
			// Only an explicit false hides the map; an indeterminate checkbox counts as shown.
			if (ChbxShowDocumentMap.IsChecked == false)
			{
				showMap = false;
			}

			// A failure to persist the setting is logged and does not stop the map being applied
			// or the dialog closing.
			try
			{
				var repo = new KeyValueRepository();
				repo.SetValue(UserSettingKeys.ShowDocumentMap, showMap.ToString());
			}
			catch (Exception ex)
			{
				LogHelper.LogErrMsg(ex);

			}


			using (var app = WordAddinBase.Instance.Application.ActiveWindow)
			{
				// With no active window, the map setting is only persisted, not applied.
				if (app != null)
				{
					app.DocumentMap = showMap;
				}

			}



			this.DialogResult = true;
			this.Close();
		}

		private void btn_Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
		#endregion 

		/// <summary>
		/// Set only by Confirm when the value actually changed; it stays false after Cancel.
		/// </summary>
		public bool FinacialStatementChanged { get; private set; }

		public bool IsRelatedChanged { get; private set; }
	}
}
