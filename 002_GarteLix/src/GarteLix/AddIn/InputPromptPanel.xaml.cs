/*
 * Shows the XBRL mapping item tied to the current Word selection and lets the user change the
 * decimals and the format kept for its concept in the document. The constructor subscribes to
 * SelectedMappingChangedMessage. SetHostingDocument stores the document proxy and replays the
 * previous selection. OnSelectedMappingChangedMessage fills the read-only fields, looks up a
 * prompt text and shows or hides the edit buttons by concept type and VIP status. The save buttons
 * add or update a CustomFormatItem in the document's format settings, write it back, and then
 * UpdateAll reformats every content control or table cell mapped to the same concept. Messages
 * whose document differs from the stored one are ignored, so SetHostingDocument must run before
 * any selection can show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NetOffice.WordApi;
using PRILATO.Common.XbrlMapping;
using GarteLix.Addin.SelectorViewModel;
using System.Text.RegularExpressions;
using PRILATO.Common;
using System.Xml;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi.Enums;

namespace GarteLix.Addin
{
    /// <summary>
    /// InputPromptPanel.xaml 的交互逻辑
    /// </summary>
    public partial class InputPromptPanel : UserControl, INotifyPropertyChanged
    {


        /// <summary>
        /// Year 0 and Date MinValue make GetPeriodString fall back to its fixed period words until
        /// a caller sets them.
        /// </summary>
        public InputPromptPanel()
        {
            InitializeComponent();
            // Points bindings in the XAML at this control's own properties, such as DecimalsStr
            // for the decimals text box.
            DataContext = this;
            Year = 0;
            Date = DateTime.MinValue;
            CBX_Format.ItemsSource = new List<ItemFormat>() { ItemFormat.百分比, ItemFormat.小数 };
            // The control itself is the recipient, so messages reach
            // OnSelectedMappingChangedMessage for as long as the registration stands.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GarteLix.Addin.Messaging.SelectedMappingChangedMessage>(this, OnSelectedMappingChangedMessage);
            
        }

        
        /// <summary>
        /// Item of the last accepted selection. It is compared by reference to skip repeated
        /// messages, and null means the panel shows its empty state.
        /// </summary>
        private PRILATO.Common.XbrlMapping.Item currentItemMapping = null;
        /// <summary>
        /// Set only when an item is shown and not reset when the selection clears. The preview
        /// handlers return only while it has never been set.
        /// </summary>
        private Mapping mapping = null;

        private NetOffice.WordApi.Document wordDoc = null;
        /// <summary>
        /// Keeps a duplicate proxy rather than the caller's instance, then shows
        /// SelectionChangeHandler.PreSelection at once so the panel is not blank until the next
        /// selection change.
        /// </summary>
        public void SetHostingDocument(NetOffice.WordApi.Document wordDoc)
        {
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
            OnSelectedMappingChangedMessage(new Messaging.SelectedMappingChangedMessage { SelectionInfo = SelectionChangeHandler.PreSelection });
        }

        private void OnSelectedMappingChangedMessage(GarteLix.Addin.Messaging.SelectedMappingChangedMessage msg)
        {
            if (msg.SelectionInfo != null)
            {
                // The same item again needs no refresh. Returning here also leaves an open edit
                // grid as the user left it.
                if(currentItemMapping == msg.SelectionInfo.ItemMapping)
                {
                    return;
                }
                // A selection in another document is dropped without touching currentItemMapping,
                // so the panel keeps showing its own document's item.
                if (wordDoc != msg.SelectionInfo.WordDoc)
                {
                    return;
                }
                currentItemMapping = msg.SelectionInfo.ItemMapping;
            } 
            else
            {
                // A message without SelectionInfo clears the panel whatever document it came from.
                currentItemMapping = null;
            } 


            if(wordDoc != null)
            {
                // Releases the COM child proxies built up while showing the previous item.
                wordDoc.DisposeChildInstances();
            }

            // The cancel handlers close both edit grids but make the set buttons visible, so the
            // lines below hide them again. They are shown later only for the right type and user.
            BtnCancelDecimal_Click(null, null);
            BtnCancelFormat_Click(null, null);
            BtnSetDecimal.Visibility = System.Windows.Visibility.Hidden;
            BtnSetDecimal_Disable.Visibility = System.Windows.Visibility.Hidden;
            BtnSetFormat.Visibility = System.Windows.Visibility.Hidden;
            Grid_SetDecimal.Visibility = System.Windows.Visibility.Hidden;
            Grid_SetFormat.Visibility = System.Windows.Visibility.Hidden;
            
            // Nothing selected: blank every field and show the background overlays.
            if (currentItemMapping == null)
            {
                TB_Code.Text = "";
                TB_Name.Text = "";
                TB_Type.Text = "";
                TB_Context.Text = "";
                TB_Unit.Text = "";
                TB_Decimal.Text = "";
                TB_Format.Text = "";
                Prompt = null;
                BackGround1.Visibility = Visibility.Visible;
                BackGround2.Visibility = Visibility.Visible;
                BackGround3.Visibility = Visibility.Visible;

                BtnSetDecimal.Visibility = System.Windows.Visibility.Hidden;
                BtnSetFormat.Visibility = System.Windows.Visibility.Hidden;
                return;
            }


            mapping = msg.SelectionInfo.Mapping;

            TB_Code.Text = currentItemMapping.Concept.Name;
            // The label comes from the concept object in the message, while the code line above
            // uses the concept name stored on the item.
            TB_Name.Text = mapping.Taxonomy.GetZhLabel(msg.SelectionInfo.Concept);
            TB_Type.Text = msg.SelectionInfo.Concept.TypeName.Name;
            TB_Context.Text = GetPeriodString(currentItemMapping.ContextRef);
            TB_Unit.Text = currentItemMapping.UnitRef;

            int? decimals = null;
            ItemFormat? format = null;
            ItemUnit? unit = null;
            // The format settings saved in the document can override the decimals and format that
            // the item and concept give by themselves.
            var formatSettings = DocumentInfo.Get(wordDoc).FormatSettings;
            ItemFormatHelper.GetDecimalsAndFormat(currentItemMapping, msg.SelectionInfo.Concept, formatSettings, out decimals, out format, out unit);
            // A null decimals value prints as an empty string, so the text block is blank for
            // concepts without decimals.
            TB_Decimal.Text = decimals.ToString();

            // The format row appears only for the one type name compared here. For every other
            // type the row collapses to zero height.
            if (TB_Type.Text == "STR_4688")
            {
                if (format.HasValue)
                {
                    TB_Format.Text = format.ToString();
                    CBX_Format.SelectedItem = format;
                }
                else
                {
                    // With no stored format, the combo box and the text both start at 百分比.
                    CBX_Format.SelectedItem = ItemFormat.百分比;
                    TB_Format.Text = ItemFormat.百分比.ToString();
                }
                row_format.Height = GridLength.Auto;
                BtnSetFormat.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                row_format.Height = new GridLength(0);
            }

            // VIP users get the working decimals button, and only when decimals exist. Other users
            // see the disabled variants instead. The save handlers check VIP again.
            if (UserVipTypeHelper.IsCurrentUserVip())
            {
                if (decimals.HasValue)
                {
                    BtnSetDecimal.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    BtnSetDecimal.Visibility = System.Windows.Visibility.Hidden;
                }
                BtnSaveFormat.Visibility = System.Windows.Visibility.Visible;
                BtnSetFormat_Disable.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                if (decimals.HasValue)
                {
                    BtnSetDecimal_Disable.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    BtnSetDecimal_Disable.Visibility = System.Windows.Visibility.Hidden;
                }
                
                BtnSaveFormat.Visibility = System.Windows.Visibility.Hidden;
                BtnSetFormat_Disable.Visibility = System.Windows.Visibility.Visible;
            }


            if (msg.SelectionInfo.SelectedContentControl != null)
            {
                try
                {
                    // The building block proxy is disposed after its text is read.
                    using (var builingBlock = msg.SelectionInfo.SelectedContentControl.PlaceholderText)
                    {
                        Regex re = new Regex("单击此处輸入.*");
                        // A placeholder matching this pattern counts as no placeholder, so the
                        // label shows its fixed text instead.
                        if (!re.IsMatch(builingBlock.Value))
                        {
                            Placeholder = builingBlock.Value;
                        }
                        else
                        {
                            Placeholder = null;
                        }
                    }
                }
                catch
                {
                    Placeholder = null;
                }

            }
            else
            {
                Placeholder = null;
            }

            var xbrlPrompt = DocumentInfo.Get(wordDoc).XbrlPrompt;
            Prompt = GetPrompt(msg.SelectionInfo.Mapping, currentItemMapping.Concept, xbrlPrompt);

        }

        /// <summary>
        /// Searches the prompt links in order. The first prompt whose EleName, or one of whose
        /// CCIDsList entries, equals the concept's local name wins, and the namespace is ignored. A
        /// match with empty Content is still returned. With no match, it recurses on the parent
        /// element of every occurrence of the concept in the taxonomy model and returns the first
        /// non-empty result. It returns null when no element up the chains has a prompt.
        /// </summary>
        private static string GetPrompt(Mapping mapping, XmlQualifiedName conceptName, XbrlPrompt xbrlPrompt)
        {
            var name = conceptName.Name;

            foreach (var link in xbrlPrompt.Links)
            {
                PromptPrompt prompt = link.Prompts.FirstOrDefault(p =>
                {
                    if (p.EleName == name || p.CCIDsList.Any(c => c.EleName == name))
                    {
                        return true;
                    }
                    return false;
                });
                if (prompt != null)
                {
                    return prompt.Content;
                }
            }
            string prompt_ = null;

            // A concept can occur at several places in the model, and each occurrence's parent
            // chain is tried in turn.
            var concepts = TaxonomyModel.GetInstance(mapping.Taxonomy).GetElements(conceptName);
            foreach (var concept in concepts)
            {
                // Occurrences without a parent end that chain of the recursion.
                if (concept.ParentEle != null)
                {
                    prompt_ = GetPrompt(mapping, concept.ParentEle.Ele.QName, xbrlPrompt);
                    if (!string.IsNullOrEmpty(prompt_))
                    {
                        return prompt_;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 根据上下文ID推测出日期
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string GetPeriodString(string context)
        {
            if (Year > 0)
            {
                // The third '_'-separated segment of the context id holds the period token. Ids
                // with fewer than three segments are kept whole. Example: Year = 2023 and "x_y_Prev"
                // gives "2021".
                context = (context.Split('_').ElementAtOrDefault(2) ?? context).Replace("FY", (Year - 1).ToString()).Replace("Y", Year.ToString())
                        .Replace("Prev", (Year - 2).ToString()).Replace("I", Year.ToString());
            }
            else
            {
                if (context == "Current")
                {
                    // This id has no '_', so the step below keeps it whole.
                    context = "BalanceDateCurrent";
                }
                context = (context.Split('_').ElementAtOrDefault(2) ?? context).Replace("FY", "年末").Replace("Y", "年初").Replace("Prev", "上年初");
            }

            // Only the fallback branch can still contain I. Formatting it with Date needs Date to
            // be set above MinValue.
            if (Date > DateTime.MinValue)
            {
                context = context.Replace("I", Date.ToString("STR_2114"));
            }
            else
            {
                context = context.Replace("I", "当前时间");
            }

            return context;
        }

        #region 数据绑定

        private DateTime date;
        private int year;

        /// <summary>
        /// Year and Date raise no change notification. Setting them updates the period text only
        /// when the next selection message is handled.
        /// </summary>
        public int Year { get => year; set => year = value; }
        public DateTime Date { get => date; set => date = value; }
        private string placeholder;
        public string Placeholder
        {
            // Null and empty both show the same fixed text. Otherwise line breaks become "<br>"
            // and spaces become "&nbsp;" for the label.
            get => placeholder; set
            {
                placeholder = value;
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        palceholderLabel.Text = "STR_12200";
                    }
                    else
                    {
                        // "\r\n" is replaced first so a Windows line break gives one "<br>" rather
                        // than two. For example, "a\r\nb" becomes "a<br>b".
                        palceholderLabel.Text = value.Replace("\r\n", "<br>").Replace("\r", "<br>").Replace("\n", "<br>").Replace(" ", "&nbsp;");
                    }
                }
                else
                {
                    palceholderLabel.Text = "STR_12200";
                }
            }
        }

        private string prompt;
        public string Prompt
        {
            // Same conversion as Placeholder, with a fixed text of its own for null or empty.
            get => prompt; set
            {
                prompt = value;
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        promptRichLabel.Text = "STR_12268";
                    }
                    else
                    {
                        promptRichLabel.Text = value.Replace("\r\n", "<br>").Replace("\r", "<br>").Replace("\n", "<br>").Replace(" ", "&nbsp;");
                    }
                }
                else
                {
                    promptRichLabel.Text = "STR_12268";
                }
            }
        }

        private string decimalsStr;
        public string DecimalsStr
        {
            // Empty or null passes here and is rejected later by CheckDecimal. A value that throws
            // leaves decimalsStr as it was, and CheckDecimal reads that failure from the binding's
            // HasError.
            get => decimalsStr; set
            {
                if (decimalsStr == value)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    // The value is trimmed only for the check, so " 3 " is stored with its spaces.
                    // int.Parse in UpdateMappingDecimals accepts them.
                    if (!int.TryParse(value.Trim(), out int d))
                    {
                        throw new Exception("STR_12322");
                    }
                    // Accepted range is -10 to 10 inclusive. For example, 11 throws, and -10
                    // passes.
                    if (d < -10 || d > 10)
                    {
                        throw new Exception(string.Format("STR_12340 {0} {1}", -10, 10));
                    }
                }
                decimalsStr = value;
                RaisePropertyChanged(nameof(DecimalsStr));
            }
        }

        #endregion

        #region 设置小数位数

        /// <summary>
        /// Opens the editor on the value shown, then puts the caret after the first character of
        /// the text box.
        /// </summary>
        private void BtnSetDecimal_Click(object sender, RoutedEventArgs e)
        {
            DecimalsStr = TB_Decimal.Text;
            Grid_SetDecimal.Visibility = System.Windows.Visibility.Visible;
            TB_Decimal.Visibility = System.Windows.Visibility.Hidden;
            BtnSetDecimal.Visibility = System.Windows.Visibility.Hidden;
            TBX_Decimal.Focus();
            TBX_Decimal.SelectionStart = 1;
        }


        /// <summary>
        /// Order matters: the text block is updated and the setting saved before the editor closes.
        /// A failed check leaves the editor open for correction.
        /// </summary>
        private void BtnSaveDecimal_Click(object sender, RoutedEventArgs e)
        {
            if (!UserVipTypeHelper.IsCurrentUserVip())
            {
                return;
            }
            if (!CheckDecimal())
            {
                return;
            }

            TB_Decimal.Text = DecimalsStr.ToString();
            UpdateMappingDecimals();
            Grid_SetDecimal.Visibility = System.Windows.Visibility.Hidden;
            TB_Decimal.Visibility = System.Windows.Visibility.Visible;
            BtnSetDecimal.Visibility = System.Windows.Visibility.Visible;
        }

        private void BtnCancelDecimal_Click(object sender, RoutedEventArgs e)
        {
            Grid_SetDecimal.Visibility = System.Windows.Visibility.Hidden;
            TB_Decimal.Visibility = System.Windows.Visibility.Visible;
            BtnSetDecimal.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// 检查小数位数的格式
        /// </summary>
        /// <returns></returns>
        private bool CheckDecimal()
        {
            if (TBX_Decimal.GetBindingExpression(TextBox.TextProperty).HasError || string.IsNullOrWhiteSpace(DecimalsStr))
            {
                MessageBox.Show("STR_12284");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新小数位数
        /// </summary>
        private void UpdateMappingDecimals()
        {
            // Finds the custom item for the concept or appends a new one, sets its Decimals, and
            // writes all settings back into the document before reformatting.
            var formatSettings = DocumentInfo.Get(wordDoc).FormatSettings;
            if (formatSettings.Settings == null)
            {
                formatSettings.Settings = new List<CustomFormatSettings.CustomFormatItem>();
            }
            CustomFormatSettings.CustomFormatItem cfi = formatSettings.Settings.FirstOrDefault(s => s.Concept == currentItemMapping.Concept);
            if (cfi == null)
            {
                cfi = new CustomFormatSettings.CustomFormatItem
                {
                    Concept = currentItemMapping.Concept
                };
                formatSettings.Settings.Add(cfi);
            }
            cfi.Decimals = new int?(int.Parse(DecimalsStr));

            CustomFormatSettings.WriteToDoc(wordDoc, formatSettings);

            UpdateAll(cfi);

            // Copies the decimals preview into the format preview so both samples agree after
            // saving.
            TB_FormatSample.Text = TB_DecimalsSample.Text;
        }

        /// <summary>
        /// Enter saves and Escape cancels. The handlers ignore their sender and event arguments, so
        /// this and null serve.
        /// </summary>
        private void TBX_Decimal_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnSaveDecimal_Click(this, null);
            }
            else if (e.Key == Key.Escape)
            {
                BtnCancelDecimal_Click(this, null);
            }
        }
        #endregion

        #region 设置数据格式

        private void BtnSetFormat_Click(object sender, RoutedEventArgs e)
        {
            // TB_Format holds the enum name written by ToString, so parsing it restores the same
            // combo box choice.
            if (Enum.TryParse(TB_Format.Text, out ItemFormat selectedFormat))
            {
                CBX_Format.SelectedItem = selectedFormat;
            }

            Grid_SetFormat.Visibility = System.Windows.Visibility.Visible;
            TB_Format.Visibility = System.Windows.Visibility.Hidden;
            BtnSetFormat.Visibility = System.Windows.Visibility.Hidden;
        }

        private void BtnSaveFormat_Click(object sender, RoutedEventArgs e)
        {
            if (!UserVipTypeHelper.IsCurrentUserVip())
            {
                return;
            }
            // Without a selection the text keeps its old value, but UpdateMappingFormat still
            // stores the combo box's SelectedItem.
            if(CBX_Format.SelectedItem != null)
            {
                TB_Format.Text = CBX_Format.SelectedItem.ToString();
            }
            UpdateMappingFormat();
            Grid_SetFormat.Visibility = System.Windows.Visibility.Hidden;
            TB_Format.Visibility = System.Windows.Visibility.Visible;
            BtnSetFormat.Visibility = System.Windows.Visibility.Visible;
        }

        private void BtnCancelFormat_Click(object sender, RoutedEventArgs e)
        {
            Grid_SetFormat.Visibility = System.Windows.Visibility.Hidden;
            TB_Format.Visibility = System.Windows.Visibility.Visible;
            BtnSetFormat.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 修改数据格式
        /// </summary>
        private void UpdateMappingFormat()
        {
            // Same find-or-create step as UpdateMappingDecimals, but it sets Format instead of
            // Decimals. The other field of the item is left unchanged.
            var formatSettings = DocumentInfo.Get(wordDoc).FormatSettings;
            if (formatSettings.Settings == null)
            {
                formatSettings.Settings = new List<CustomFormatSettings.CustomFormatItem>();
            }
            CustomFormatSettings.CustomFormatItem cfi = formatSettings.Settings.FirstOrDefault(s => s.Concept == currentItemMapping.Concept);
            if (cfi == null)
            {
                cfi = new CustomFormatSettings.CustomFormatItem
                {
                    Concept = currentItemMapping.Concept
                };
                formatSettings.Settings.Add(cfi);
            }
            cfi.Format = new ItemFormat?((ItemFormat)CBX_Format.SelectedItem);

            CustomFormatSettings.WriteToDoc(wordDoc, formatSettings);

            UpdateAll(cfi);
            TB_DecimalsSample.Text = TB_FormatSample.Text;
        }

        /// <summary>
        /// Previews the chosen format with the saved decimals from TB_Decimal, not the value being
        /// typed. A non-numeric TB_Decimal, such as the empty text shown for no decimals, leaves
        /// the sample unchanged. Setting SelectedItem while a selection is shown also fires this
        /// after TB_Decimal is filled.
        /// </summary>
        private void CBX_Format_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if(mapping == null)
            {
                return;
            }
            if(int.TryParse(TB_Decimal.Text, out int decimals))
            {
                var format = ((ItemFormat)CBX_Format.SelectedItem);
                var element = mapping.Taxonomy.GetElement(currentItemMapping.Concept);
                string sign = null;
                // The sample value is "1" for decimals of zero or more and "-1" below zero. For
                // example, 2 gives "1" and -3 gives "-1".
                if(decimals >= 0)
                {
                    sign = "1";
                }
                else
                {
                    sign = "-1";
                }
                TB_FormatSample.Text = "例如：" + ItemFormatHelper.FormatToDisplay(sign, element, mapping.Taxonomy, decimals, format);
            }
        }


        /// <summary>
        /// Live preview while the decimals text box is edited. It uses the combo box's format when
        /// one is selected and no format otherwise.
        /// </summary>
        private void TBX_Decimal_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mapping == null)
            {
                return;
            }
            if (int.TryParse(TBX_Decimal.Text, out int decimals))
            {
                ItemFormat? format = null;
                if (CBX_Format.SelectedItem != null)
                {
                    format = ((ItemFormat)CBX_Format.SelectedItem);
                }
                var element = mapping.Taxonomy.GetElement(currentItemMapping.Concept);
                string sign = null;
                if (decimals >= 0)
                {
                    sign = "1";
                }
                else
                {
                    sign = "-1";
                }
                TB_DecimalsSample.Text = "例如：" + ItemFormatHelper.FormatToDisplay(sign, element, mapping.Taxonomy, decimals, format);
            }

        }
        #endregion

        /// <summary>
        /// Reformats every place in the document bound to the concept of the changed setting. It
        /// reads Mapping afresh from DocumentInfo rather than using the field. It stops when the
        /// concept is missing from the taxonomy or the message box does not return OK.
        /// </summary>
        private void UpdateAll(CustomFormatSettings.CustomFormatItem customFormat)
        {
            Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;
            
            var concept = mapping.Taxonomy.GetElement(customFormat.Concept);
            if (concept == null)
            {
                return;
            }

            var conceptLabel = mapping.Taxonomy.GetZhLabel(concept);
            if (MessageBox.Show(string.Format("STR_49806 {0}", conceptLabel), "STR_49850", MessageBoxButton.OK) != MessageBoxResult.OK)
            {
                return;
            }

            //取出所有的Item
            var items = mapping.GetMappingsByConcept(customFormat.Concept);
            //遍历，查找
            foreach (var item in items)
            {
                // Only Item mappings are reformatted. Other mapping kinds for the concept are
                // skipped.
                if (!(item is Item i))
                {
                    continue;
                }

                var decimals = new int?();
                var format = new ItemFormat?();
                var formatSettings = DocumentInfo.Get(wordDoc).FormatSettings;
                ItemUnit? unit;
                ItemFormatHelper.GetDecimalsAndFormat(i, concept, formatSettings, out decimals, out format, out unit);

                // Directly bound items live in content controls tagged with the item's Id. Each
                // SelectionInfo built for them is disposed after FormatAndSync.
                if (i.IsDirectBinding)
                {
                    foreach (var ctl in wordDoc.SelectContentControlsByTag(i.Id))
                    {
                        using (var selectioninfo = new SelectionChangeHandler.SelectionInfo {
                            Concept = concept,
                            ItemMapping = i,
                            Mapping = mapping,
                            SelectedContentControl = ctl
                        })
                        {
                            SelectionChangeHandler.FormatAndSync(selectioninfo);
                        }
                    }
                }
                else
                {
                    // Other items are found through their table cells. A null result means no
                    // cells, and nothing is done.
                    var cells = MappingUtils.GetAllMappingCells(i, wordDoc);
                    if (cells != null)
                    {
                        foreach (var cell in cells)
                        {
                            SelectionChangeHandler.FormatAndSync(new SelectionChangeHandler.SelectionInfo
                            {
                                Concept = concept,
                                ItemMapping = i,
                                Mapping = mapping,
                                SelectedCell = cell,
                                WordDoc = wordDoc,
                            });
                        }
                    }
                }
            }

            // Releases the COM proxies created while walking the controls and cells.
            wordDoc.DisposeChildInstances();
        }


        public event PropertyChangedEventHandler PropertyChanged;


        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps the null check and the call on the same list of
            // subscribers, even if a handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
