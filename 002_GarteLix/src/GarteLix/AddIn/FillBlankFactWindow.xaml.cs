/*
 * Drives a dialog that steps through a list of fact-to-document mappings in a Word document. It
 * selects each mapped content control or table cell in turn and can overwrite them with one of two
 * placeholder texts picked in a combo box. Find Next moves currentSelected through the list and
 * wraps to the start, and Replace writes into the current entry. Replace All instead scans every
 * mapping and fills only Items with an empty value. Both replace paths share the private Replace
 * helper, which prefers the content control over the cell.
 */
using PRILATO.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using PRILATO.Common.WordAddin;
using XBRLKernel;

namespace GarteLix.Addin
{
    /// <summary>
    /// FillBlankFactWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FillBlankFactWindow : System.Windows.Window
    {
        Document doc;
        List<FactDocMappingInfo> factMapping;
        /// <summary>
        /// The entry last passed to Navigate. It is null before any navigation or when the list is
        /// empty, which makes Replace do nothing and Find Next restart from the first entry.
        /// </summary>
        FactDocMappingInfo currentSelected = null;

        public FillBlankFactWindow()
        {
            InitializeComponent();
            // Item order matters: index 0 maps to Constants.FILLING_LINE and index 1 to
            // Constants.REQUIRED in both replace handlers, and index 1 also picks which preview
            // image is shown.
            CbxOption.ItemsSource = new List<string>
            {
                "填充空值",
                "填充REQUIRED标记"
            };
            CbxOption.SelectedIndex = 0;
        }

        internal FillBlankFactWindow(Document doc, List<FactDocMappingInfo> factMapping)
            : this()
        {
            this.SetOwner(WordAddinBase.Instance.Application);
            this.doc = doc;
            this.factMapping = factMapping;
            Navigate(this.factMapping.FirstOrDefault());
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnFindNext_Click(object sender, RoutedEventArgs e)
        {
            if (currentSelected != null)
            {
                // IndexOf returns -1 for an entry no longer in the list, so the increment lands on
                // 0. Example: with 3 entries and the third selected, index becomes 3, equals
                // Count, and wraps to 0.
                int index = factMapping.IndexOf(currentSelected);
                index++;
                if (index == factMapping.Count)
                {
                    index = 0;
                }
                Navigate(factMapping[index]);
            }
            else
            {
                Navigate(factMapping.FirstOrDefault());
            }
        }    

        private void BtnReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            string replaceText = Constants.FILLING_LINE;
            if (CbxOption.SelectedIndex == 1)
            {
                replaceText = Constants.REQUIRED;
            }

            // The three disposable scopes are released in reverse order after all replacements:
            // TurnoffTrackVersion first, then CustomRecord, then WordAppLockScreen.
            using (new WordAppLockScreen())
            {
                using (new CustomRecord(string.Format("批量填充必填REQUIRED项“{0}”", replaceText)))
                {
                    using (new TurnoffTrackVersion(this.doc))
                    {
                        foreach (FactDocMappingInfo info in factMapping)
                        {
                            Item item = info.Fact as Item;
                            // Non-Item facts and items that already have a value are skipped.
                            if (item != null && string.IsNullOrEmpty(item.Value))
                            {
                                Replace(info, replaceText);
                            }
                        }
                    }
                }
            }

            MessageBox.Show(string.Format("成功填充{0}个必填REQUIRED项为填充样式", factMapping.Count));
        }
       

        private void BtnReplace_Click(object sender, RoutedEventArgs e)
        {
            string replaceText = Constants.FILLING_LINE;
            if (CbxOption.SelectedIndex == 1)
            {
                replaceText = Constants.REQUIRED;
            }

            if (currentSelected != null)
            {
                using (new CustomRecord(string.Format("替换当前“{0}”必填REQUIRED项", replaceText)))
                {
                    using (new TurnoffTrackVersion(this.doc))
                    {
                        Replace(currentSelected, replaceText);
                    }
                }
            }
            WordAddinBase.Instance.Application.ScreenRefresh();
        }

        private void Navigate(FactDocMappingInfo factMap)
        {
            if (factMap != null)
            {
                if (factMap.MappedCC != null)
                {
                    // Selection errors on the content control are ignored, and currentSelected is
                    // still updated below.
                    try
                    {
                        using (var rng = factMap.MappedCC.Range)
                        {
                            rng.Select();
                        }
                    }
                    catch
                    {
                    }
                    
                }
                else if (factMap.MappedCell != null)
                {
                    using (var rng = factMap.MappedCell.Range)
                    {
                        rng.Select();
                    }
                }
            }
            this.currentSelected = factMap;
            WordAddinBase.Instance.Application.ScreenRefresh();
        }

        private void Replace(FactDocMappingInfo factMap, string replaceText)
        {
            // Checkbox content controls are never overwritten; such a mapping falls through to the
            // cell branch if it also has a cell. Errors writing the control's text are swallowed,
            // so one bad control does not stop Replace All.
            if (factMap.MappedCC != null && factMap.MappedCC.Type != WdContentControlType.wdContentControlCheckBox)
            {
                try
                {
                    factMap.MappedCC.Range.Text = replaceText;
                }
                catch
                {
                }
            }
            else if (factMap.MappedCell != null)
            {
                WordHelper.SetCellValue(factMap.MappedCell, replaceText, true, true);
            }
        }

        private void CbxOption_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (CbxOption.SelectedIndex == 1)
            {
                ImgFillBlank.Visibility = Visibility.Visible;
                ImgFillLine.Visibility = Visibility.Collapsed;
            }
            else
            {
                ImgFillBlank.Visibility = Visibility.Collapsed;
                ImgFillLine.Visibility = Visibility.Visible;
            }
        }
    }
}
