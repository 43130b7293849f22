/*
 * Implements a WPF task-pane control that shows details for whichever Word content control holds
 * the cursor. It shows the XBRL mapping data (element, label, type, context, unit, decimals,
 * format), the content control's placeholder text and a prompt text. For item mappings it lets the
 * user edit decimals and format and writes them back to the mapping stored in the document.
 * SetHostingDocument hooks the enter and exit events, and nothing is shown until it has been
 * called. On enter, ShowPrompt builds a newline-joined attribute string and passes it through
 * ShowPromptInTaskPane to the Attribute setter, which fills the fields. ContentControlID and
 * HostingWordDoc are set on each enter or exit and are what the save handlers use later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using XBRLKernel;
using System.Windows.Threading;
using PRILATO.Common.WordAddin;
using PRILATO.Common;
using System.Text.RegularExpressions;
using GarteLix.Addin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// PlaceHolderContentControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlaceHolderContentControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Parts of the last attribute string, split on newlines, in the order ShowPrompt builds
        /// it: element name, label, type, context, unit, decimals, format.
        /// </summary>
        private List<string> attribute = new List<string>();
        /// <summary>
        /// Zero (the constructor default) means no year is substituted into the displayed context.
        /// </summary>
        private int year;
        /// <summary>
        /// DateTime.MinValue (the constructor default) means no date is substituted into the
        /// displayed context.
        /// </summary>
        private DateTime date;
        private string placeholder;
        private string prompt;
        /// <summary>
        /// WORD 内容控件ID  
        /// </summary>
        public string ContentControlID;

        private NetOffice.WordApi.Document hostingWordDocument;
        /// <summary>
        /// Decimals text being edited; it is changed only through the validating DecimalsStr
        /// setter.
        /// </summary>
        private string decimalsStr;

        public PlaceHolderContentControl()
        {
            InitializeComponent();
            // Setting DataContext to this control lets XAML bindings reach its own properties,
            // such as DecimalsStr raised through PropertyChanged.
            this.DataContext = this;
            Year = 0;
            Date = DateTime.MinValue;
            // The order of these two options matters: UpdateMappingFormat maps index 0 to a null
            // Format and index 1 to the second string, and ShowPrompt displays the first option
            // when Format is empty.
            this.CBX_Format.ItemsSource = new List<string>() { "千分位", "千分位,四舍五入" };
        }

        #region 文档切换的时候，初始化onenter,onexit事件
        /// <summary>
        /// 文档切换的时候，初始化onenter,onexit事件，
        ///  
        /// </summary>
        /// <param name="wordDoc"></param>
        public void SetHostingDocument(NetOffice.WordApi.Document wordDoc)
        {
            // The previous proxy is disposed only when a different document arrives, and any
            // failure while disposing is ignored so the switch still goes ahead.
            if (HostingWordDoc != null && wordDoc != HostingWordDoc)
            {
                try
                {
                    HostingWordDoc.Dispose();
                }
                catch
                {
                }
            }

            // The stored proxy is the one returned by WordHelper.DuplicateDocProxy rather than
            // wordDoc itself, and it is this proxy that gets disposed on the next switch.
            HostingWordDoc = WordHelper.DuplicateDocProxy(wordDoc);

            // Each handler is removed before it is added so the same handler is never registered
            // twice on the proxy.
            HostingWordDoc.ContentControlOnExitEvent -= new NetOffice.WordApi.Document_ContentControlOnExitEventHandler(doc_ContentControlOnExitEvent);
            HostingWordDoc.ContentControlOnExitEvent += new NetOffice.WordApi.Document_ContentControlOnExitEventHandler(doc_ContentControlOnExitEvent);
            HostingWordDoc.ContentControlOnEnterEvent -= new NetOffice.WordApi.Document_ContentControlOnEnterEventHandler(doc_ContentControlOnEnterEvent);
            HostingWordDoc.ContentControlOnEnterEvent += new NetOffice.WordApi.Document_ContentControlOnEnterEventHandler(doc_ContentControlOnEnterEvent);
        }

        #endregion
        /// <summary>
        /// 当光标离开内容控件之后，清空TaskPane中显示的提示属性
        /// </summary>
        /// <param name="ContentControl"></param>
        private void doc_ContentControlOnExitEvent(NetOffice.WordApi.ContentControl ContentControl, ref bool Cancel)
        {  
            // With screen updating off, the exit event is ignored and the pane keeps what it
            // showed.
            if(!WordAddinBase.Instance.Application.ScreenUpdating)
                return;
            try
            {
                // The using disposes the content-control proxy passed in by the event once the
                // pane is cleared; any exception is swallowed.
                using (ContentControl)
                {

                    ShowPrompt(ContentControl, false, null, null);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 如果比对场景(ScreenUpdating =false)状态下，则退出
        /// </summary>
        /// <param name="ContentControl"></param>
        private void doc_ContentControlOnEnterEvent(NetOffice.WordApi.ContentControl contentControl)
        {
            if (!WordAddinBase.Instance.Application.ScreenUpdating)
                return;
            try
            {
                using (contentControl)
                {
                    // HostingWordDoc is passed as wordDoc, so ShowPromptInTaskPane stores the same
                    // proxy back.
                    ShowPrompt(contentControl, true, contentControl.ID, HostingWordDoc);
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// On exit, clears the pane. On enter, collects the placeholder text, the mapping
        /// attributes and a prompt for the content control, then hands all three to
        /// ShowPromptInTaskPane.
        /// </summary>
        private void ShowPrompt(NetOffice.WordApi.ContentControl contentControl, bool ccEnter, string ccId, NetOffice.WordApi.Document wordDoc)
        {
            string attribute = string.Empty;
            string ccAttrStr = string.Empty;

            using (NetOffice.WordApi.Range range = contentControl.Range)
            {
                NetOffice.WordApi.Document doc = range.Document;
                     
                if (!ccEnter)
                {
                    // On exit ccId is null and the current HostingWordDoc is kept.
                    // ShowPromptInTaskPane then clears ContentControlID until the next enter.
                    ShowPromptInTaskPane("", "","", ccId, HostingWordDoc);
                    return;
                }

                try
                {
                    using (NetOffice.WordApi.BuildingBlock placeHolderBlock = contentControl.PlaceholderText)
                    {
                        // The placeholder text is shown only when the range holds no nested
                        // content controls and the text does not match the pattern.
                        // "BS_BalanceSheet_Cash" matches and is hidden, while exactly
                        // "BS_BalanceSheet" does not match, because the pattern needs at least one
                        // character after the prefix. Any exception leaves attribute empty.
                        if (range.ContentControls.Count == 0 && (!System.Text.RegularExpressions.Regex.IsMatch(placeHolderBlock.Value, @"^BS_BalanceSheet.*[\s\S]$")))
                        {
                            attribute = placeHolderBlock.Value;
                   
                        }
                        else
                        {
                            attribute = "";
                        }
                    }
                }
                catch
                {
                }

                // The taxonomy and report configuration come from the document context, while the
                // mapping and info objects are read from the document itself.
                DocumentContext docContext = DocumentContext.GetContext(doc);

                XbrlTaxonomy xbrlTax = docContext.XbrlTaxonomy;
                XbrlMapping xbrlMp = new XbrlMapping(doc);
                XbrlInfo xbrlInfo = new XbrlInfo(doc);
                XbrlTemplate xbrlTpl = new XbrlTemplate(docContext.ReportConfig);
                string placeHolder = "";
                string promptStr = "";
                string name = "";
                string type = "";
                string context = "";
                string unit = "";
                string decSplit = "";
                string format = "";

                // Without a taxonomy every field stays empty, so ccAttrStr becomes "" and the pane
                // shows the cleared state.
                if (xbrlTax != null)
                {
                    Element element = xbrlTax.GetElement(xbrlMp.GetEleNameFromCCid(contentControl.ID));
                    // mp is null when the content control has no mapping. ccIDTemp keeps the
                    // content control's id only when the element is mapped by more than one
                    // content control; otherwise it is empty, which makes IsImport accept the
                    // first prompt found for an element whatever content-control list it has.
                    Mapping mp = xbrlMp.FindMappingByCC(contentControl.ID);

                    ///因为可能一个指标匹配多个ContextRef
                    ///一个CC对应一个ContextRef
                    ///一个指标（ElementName）对应多个CC
                    string ccIDTemp = mp != null ? mp.CCid : "";
                    //如果只使用了一个CC
                    if (mp == null || xbrlMp.FindMappingByEleName(mp.EleName).Count == 1)
                    {
                        //工商（报表编码  R3003、R3004、R3002）不要求填写完ContextRef
                        ccIDTemp = "";
                    }

                    if (element != null)
                    {
                        name = xbrlTax.GetZhLabel(element, "中文");
                        type = element.TypeName.Name;

                        // Prompts are looked up only for these two report codes; for any other
                        // code promptStr stays empty.
                        if (xbrlInfo.ReportCode == "R3002" || xbrlInfo.ReportCode == "R3004")
                        {
                            List<PresentationLink> pLinkList = xbrlTax.Linkbase.PrsentationLinks;
                            List<string> nodeEleNameList = new List<string>() { element.Name };
                          
                            XbrlPrompt xbrlPrompt = new XbrlPrompt(wordDoc);
                            promptStr = IsImport(nodeEleNameList[0], xbrlPrompt, ccIDTemp, mp != null ? mp.EleName : "");
                            // Walks up the presentation hierarchy until a prompt is found. Each
                            // pass removes the front name, inserts at the front every From node of
                            // arcs whose To is that name, and tries the new front. For example,
                            // with C under B under A and a prompt only for A, the list goes [C],
                            // then [B], then [A], where the prompt is found.
                            while (string.IsNullOrEmpty(promptStr))
                            {
                                List<PresentationArc> arcList = null;
                                string toElement = nodeEleNameList[0];
                                nodeEleNameList.Remove(nodeEleNameList[0]);
                                foreach (PresentationLink pLink in pLinkList)
                                {
                                    arcList = pLink.PresentationArcs.FindAll(arc => ((XlinkNode)arc).To == toElement);

                                    if (arcList.Count > 0)
                                    {
                                        foreach (PresentationArc arc in arcList)
                                        {
                                            nodeEleNameList.Insert(0, ((XlinkNode)arc).From);
                                        }
                                    }
                                }

                                // With no parent left the search stops and promptStr stays empty.
                                if (nodeEleNameList.Count == 0)
                                {
                                    break;
                                }
                                promptStr = IsImport(nodeEleNameList[0], xbrlPrompt, ccIDTemp, mp != null ? mp.EleName : "");
                            }

                        }

                    }

                    ///报表导入加抽样的时候，此处xbrlMp.FindMappingByCC(contentControl.ID) 会返回null
                    if (mp != null)
                    {
                        // The element name becomes the first attribute part; its being non-empty
                        // is what makes the pane show attributes at all.
                        placeHolder = mp.EleName;
                        // Only item mappings carry a context id; any other mapping type shows an
                        // empty context.
                        context = mp.Type() == MappingType.Item ? ((ItemMapping)mp).ContextId : "";
                    }

                    // Unit, decimals and format are filled only for item mappings.
                    if (xbrlTpl != null && mp is ItemMapping)
                    {
                        ItemMapping itemMp = mp as ItemMapping;
                        unit = itemMp.Unit;
                        // The decimals stored on the mapping win; otherwise the element's default
                        // decimals are shown.
                        if (itemMp.Decimals != null  && itemMp.Decimals.HasValue)
                            decSplit = itemMp.Decimals.Value.ToString();
                        else
                        {
                            Element ele = xbrlTax.GetElement(mp.EleName);
                            if (ele != null)
                            {
                                decSplit = ele.GetDefaultDecimals().ToString();
                            }
                        }
                        // Format is reported only for numeric types: an empty Format shows the
                        // first format option, anything else shows the second.
                        if (type == "numeric")
                        {
                            if (string.IsNullOrEmpty(itemMp.Format))
                                format = "千分位";
                            else
                                format = "千分位,四舍五入";                          
                        }
                    }
                }

                // An empty placeholder (no mapping found) sends an empty string, which makes the
                // Attribute setter clear all fields.
                if (placeHolder == "")
                {
                    ccAttrStr = "";
                }
                else
                {
                    // The order of the seven newline-joined parts must match the indexes read by
                    // the Attribute setter.
                    ccAttrStr = placeHolder + "\n" + name + "\n" + type + "\n" + context + "\n" + unit + "\n" + decSplit + "\n" + format;
                }

                ShowPromptInTaskPane(ccAttrStr, attribute, promptStr, ccId, wordDoc);
            }

        }

        /// <summary>
        /// Returns the Content of the first prompt for thisEleName, searching link by link, that
        /// applies to ccID, or "" if none applies. A prompt applies when it lists no
        /// content-control ids, when ccID is empty, when it has no entry for leafNodeEleName, or
        /// when that entry contains ccID.
        /// </summary>
        private static string IsImport(string thisEleName, XbrlPrompt xbrlPrompt, string ccID, string leafNodeEleName)
        {
            string rtnAttr = "";
            foreach (PromptLink l in xbrlPrompt.Links)
            {
                PromptPrompt p = l.Prompts.Find(x => x.EleName == thisEleName);
                if (p != null)
                {
                    if (p.CCIDsList.Count == 0 || string.IsNullOrEmpty(ccID))
                    {
                        rtnAttr = p.Content;
                        break;
                    }
                    else
                    { 
                        ////提示-单元格匹配方式1
                        if (p.CCIDsList.FindAll(a => a.EleName == leafNodeEleName).Count == 0)
                        {
                            rtnAttr = p.Content;
                            break;
                        }
                        else if (p.CCIDsList.Find(a => a.EleName == leafNodeEleName).CCIDs.FindAll(a => a == ccID).Count > 0)
                        {
                            rtnAttr = p.Content;
                            break;
                        }
                    }

                }
            }

            return rtnAttr;
        }

        /// <summary>
        /// 显示内容控件属性到任务窗格中
        /// 可以不用是字符串，考虑直接是对象
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="Text"></param>
        private void ShowPromptInTaskPane(string attribute, string placeholder, string prompt,string ccId, NetOffice.WordApi.Document wordDoc)
        {
            // Any exception from the property setters is swallowed, which can leave the pane only
            // partly updated.
            try
            {
                this.Placeholder = placeholder;
                this.Prompt = prompt;

                this.Attribute = attribute;
                ContentControlID = ccId;

                // This overwrites the document proxy set by SetHostingDocument with the one passed
                // in. The Update methods use whatever it holds when Save is clicked.
                HostingWordDoc = wordDoc;
            }
            catch 
            {
            }
        }

        /// <summary>
        /// 属性
        /// </summary>
        public string Attribute
        {
            // The setter first closes any open decimal or format editor and hides every edit
            // button, so each new content control starts from a closed state. It then splits the
            // value and fills the fields.
            set
            {
                BtnCancelDecimal_Click(null, null);
                BtnCancelFormat_Click(null, null);
                BtnSetDecimal.Visibility = Visibility.Collapsed;
                BtnSetDecimal_Disable.Visibility = Visibility.Collapsed;
                BtnSetFormat.Visibility = Visibility.Collapsed;
                Grid_SetDecimal.Visibility = Visibility.Collapsed;
                Grid_SetFormat.Visibility = Visibility.Collapsed;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    attribute = value.Split(new string[] { "\n" }, StringSplitOptions.None).ToList<string>();
                    // At least six parts are needed; the seventh, the format, is read only for
                    // numeric types. ShowPrompt always builds seven parts.
                    if (attribute.Count >= 6)
                    {
                        TB_Code.Text = attribute[0];
                        TB_Name.Text = attribute[1];
                        TB_Type.Text = attribute[2];

                        string rtnContext = attribute[3];
                        // For example, with Year 2023 the context "CUR_YEAR" splits into only two
                        // parts, so it is kept whole and shown as "2023". A context such as
                        // "a_b_c" shows as "c".
                        if (Year > 0)
                        {
                            // Only the third '_'-separated segment of the context id is kept
                            // before the year tokens are replaced. An id with fewer than two
                            // underscores is kept whole.
                            rtnContext = (rtnContext.Split(new char[] { '_' }).ElementAtOrDefault(2) ?? rtnContext).Replace(
                                "CUR_YEAR", Year.ToString()).Replace("PRV1_YEAR", (Year - 1).ToString()
                                ).Replace("PRV2_YEAR", (Year - 2).ToString()).Replace("Per1_Left", Year.ToString());
                        }
                        else
                        {
                            // When no year is set, the fixed marker text for an unassociated
                            // context is swapped for a fixed label before the segment is taken.
                            if (rtnContext == "未关联场合")
                                rtnContext = "编辑模式";

                            rtnContext = (rtnContext.Split(new char[] { '_' }).ElementAtOrDefault(2) ?? rtnContext).Replace("CUR_YEAR", "CUR_YEAR").Replace("PRV1_YEAR", "PRV1_YEAR"
                               ).Replace("PRV2_YEAR", "PRV2_YEAR");
                        }

                        // Date is applied after Year, so when Year is positive "Per1_Left" has
                        // already been replaced and Date changes nothing.
                        if (Date > DateTime.MinValue)
                        {

                            rtnContext = rtnContext.Replace("Per1_Left", Date.ToString("yyyy-MM-dd"));
                        }
                        else
                        {
                            rtnContext = rtnContext.Replace("Per1_Left", "CUR_DATE");
                        }

                        TB_Context.Text = rtnContext;

                        TB_Unit.Text = attribute[4];
                        TB_Decimal.Text = attribute[5];

                        BackGround1.Visibility = Visibility.Collapsed;
                        BackGround2.Visibility = Visibility.Collapsed;
                        BackGround3.Visibility = Visibility.Collapsed;
                        // The format row is expanded only for numeric types; for any other type
                        // its height is set to zero.
                        if (TB_Type.Text == "numeric")
                        {
                            TB_Format.Text = attribute[6];
                            this.row_format.Height = GridLength.Auto;
                            BtnSetFormat.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.row_format.Height = new GridLength(0);
                        }

                        // Users for whom IsCurrentUserVip is true get BtnSetDecimal; others get
                        // BtnSetDecimal_Disable. Either button is shown only when a decimals value
                        // exists.
                        if (UserVipTypeHelper.IsCurrentUserVip())
                        {
                            if (!string.IsNullOrEmpty(attribute[5]))
                            {
                                BtnSetDecimal.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                BtnSetDecimal.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(attribute[5]))
                            {
                                BtnSetDecimal_Disable.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                BtnSetDecimal_Disable.Visibility = Visibility.Collapsed;
                            }

                        }
                    }
                    else
                    {
                        // Fewer than six parts is treated like an empty value: the fields are
                        // cleared and the background elements shown.
                        attribute = new List<string>();
                        TB_Code.Text = "";
                        TB_Name.Text = "";
                        TB_Type.Text = "";
                        TB_Context.Text = "";
                        TB_Unit.Text = "";
                        TB_Decimal.Text = "";
                        TB_Format.Text = "";

                        BackGround1.Visibility = Visibility.Visible;
                        BackGround2.Visibility = Visibility.Visible;
                        BackGround3.Visibility = Visibility.Visible;
                        BtnSetDecimal.Visibility = Visibility.Collapsed;
                        BtnSetFormat.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    attribute = new List<string>();
                    TB_Code.Text = "";
                    TB_Name.Text = "";
                    TB_Type.Text = "";
                    TB_Context.Text = "";
                    TB_Unit.Text = "";
                    TB_Decimal.Text = "";
                    TB_Format.Text = "";

                    BackGround1.Visibility = Visibility.Visible;
                    BackGround2.Visibility = Visibility.Visible;
                    BackGround3.Visibility = Visibility.Visible;
                    BtnSetDecimal.Visibility = Visibility.Collapsed;
                    BtnSetFormat.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// 设置当Context等于年份string的时候，替换Context对应的年份
        /// </summary>
        public int Year
        {
            get
            {
                return year;
            }
            set
            {
                year = value;
            }
        }
        /// <summary>
        /// 设置当Context等于具体日期的时候，替换Context对应的日期
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }
        /// <summary>
        /// 显示占位符
        /// </summary>
        public string Placeholder
        {
            get
            {
                return placeholder;
            }
            set
            {
                placeholder = value;
                // Null and empty values both show the same default label text.
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        this.palceholderLabel.Text = "占位符";
                    }
                    else
                    {
                        // The label renders HTML, so backslashes, CR and LF each become a break
                        // and "&" is escaped. For example, "a\r\nb & c" becomes "a<BR/><BR/>b &amp
                        // c".
                        this.palceholderLabel.Text = value.Replace("\\", "<BR/>").Replace("\n","<BR/>").Replace("\r", "<BR/>")
                           .Replace("&", "&amp");
                    }
                }
                else
                {
                    this.palceholderLabel.Text = "占位符";
                }
            }
        }

        /// <summary>
        /// 文本
        /// </summary>
        public string Prompt
        {
            get
            {
                return prompt;
            }
            set
            {
                prompt = value;
                if (value != null)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        this.promptRichLabel.Text = "没有控制信息";
                    }
                    else
                    {
                        // Uses the same break-and-escape conversion as Placeholder.
                        this.promptRichLabel.Text = value.Replace("\\", "<BR/>").Replace("\n", "<BR/>").Replace("\r", "<BR/>")
                            .Replace("&", "&amp");
                    }
                }
                else
                {
                    this.promptRichLabel.Text = "没有控制信息";
                }
            }
        }
        /// <summary>
        /// 承载的Word文档
        /// </summary>
        public NetOffice.WordApi.Document HostingWordDoc
        {
            get
            {
                return hostingWordDocument;
            }
            set
            {
                hostingWordDocument = value;
            }
        }

        /// <summary>
        /// Copies the shown decimals into DecimalsStr, opens the editor and puts the caret after
        /// the first character of TBX_Decimal.
        /// </summary>
        private void BtnSetDecimal_Click(object sender, RoutedEventArgs e)
        {
            this.DecimalsStr = TB_Decimal.Text;
            Grid_SetDecimal.Visibility = Visibility.Visible;
            TB_Decimal.Visibility = Visibility.Collapsed;
            BtnSetDecimal.Visibility = Visibility.Collapsed;
            TBX_Decimal.Focus();
            TBX_Decimal.SelectionStart = 1;
        }

        /// <summary>
        /// Saving is refused silently unless IsCurrentUserVip returns true. It also stops when
        /// CheckDecimal fails, leaving the editor open.
        /// </summary>
        private void BtnSaveDecimal_Click(object sender, RoutedEventArgs e)
        {
            if (!UserVipTypeHelper.IsCurrentUserVip())
            {
                return;
            }

            if (!CheckDecimal())
                return;

            TB_Decimal.Text = DecimalsStr.ToString();
            // Writes the new decimals to every matching item mapping in the document before the
            // editor closes.
            UpdateMappingDecimals();
            Grid_SetDecimal.Visibility = Visibility.Collapsed;
            TB_Decimal.Visibility = Visibility.Visible;
            BtnSetDecimal.Visibility = Visibility.Visible;
        }

        private void BtnCancelDecimal_Click(object sender, RoutedEventArgs e)
        {
            Grid_SetDecimal.Visibility = Visibility.Collapsed;
            TB_Decimal.Visibility = Visibility.Visible;
            BtnSetDecimal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fails when the TBX_Decimal binding reports an error (such as the DecimalsStr setter
        /// throwing) or when the text is blank. In both cases it shows a message and returns false.
        /// </summary>
        private bool CheckDecimal()
        {
            if (this.TBX_Decimal.GetBindingExpression(TextBox.TextProperty).HasError || string.IsNullOrWhiteSpace(DecimalsStr))
            {
                MessageBox.Show("需修改为-10~10之间的数字。"); return false;
            }
            return true;
        }

        public string DecimalsStr
        {
            get
            {
                return decimalsStr;
            }
            // An unchanged value is ignored and raises no event. An empty value is accepted.
            // Otherwise the trimmed text must be an integer from -10 to 10: " 3 " is accepted,
            // while "11" and "abc" throw.
            set
            {
                if (decimalsStr != value)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        int actualNum;
                        if (!int.TryParse(value.Trim(), out actualNum))
                        {
                            throw new Exception("需修改为-10~10之间的数字。");
                        }
                        else if (actualNum < -10 || actualNum > 10)
                        {
                            throw new Exception(string.Format("请修改为0,{0}到24之间的数字。", -10, 10));
                        }
                    }
                    decimalsStr = value; RaisePropertyChanged("DecimalsStr");
                }
            }
        }

        /// <summary>
        /// Reloads the mappings from HostingWordDoc and finds the item mapping for
        /// ContentControlID. It sets the decimals on every item mapping with the same element name
        /// and context id, so all content controls for that fact change together, then saves the
        /// mappings to the document. ContentControlID must belong to an item mapping.
        /// </summary>
        private void UpdateMappingDecimals()
        {
            XbrlMapping mp = new XbrlMapping(this.HostingWordDoc);
            ItemMapping mapping = mp.FindMappingByCC(ContentControlID) as ItemMapping;
            foreach(ItemMapping m in mp.ItemMappings.Where(m=> m.EleName == mapping.EleName && m.ContextId == mapping.ContextId))
            {
                m.Decimals = int.Parse(DecimalsStr);
            }

            mp.SaveToWord(this.HostingWordDoc);
        }
        #region INotifyPropertyChanged Members
        /// <summary>
        /// 引发PropertyChang 事件
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means the null check and the call see the same
            // delegate.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Return saves the decimals and Escape cancels the edit; any other key does nothing here.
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

        /// <summary>
        /// Preselects the combo item whose text equals the shown format, then opens the format
        /// editor.
        /// </summary>
        private void BtnSetFormat_Click(object sender, RoutedEventArgs e)
        {
            CBX_Format.SelectedItem = TB_Format.Text;
            Grid_SetFormat.Visibility = Visibility.Visible;
            TB_Format.Visibility = Visibility.Collapsed;
            BtnSetFormat.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saving is refused silently unless IsCurrentUserVip returns true. The selected text is
        /// shown, written to the mappings, and the editor closes.
        /// </summary>
        private void BtnSaveFormat_Click(object sender, RoutedEventArgs e)
        {
            if (!UserVipTypeHelper.IsCurrentUserVip())
            {
                return;
            }

            TB_Format.Text = CBX_Format.SelectedItem as string;
            UpdateMappingFormat();
            Grid_SetFormat.Visibility = Visibility.Collapsed;
            TB_Format.Visibility = Visibility.Visible;
            BtnSetFormat.Visibility = Visibility.Visible;
        }

        private void BtnCancelFormat_Click(object sender, RoutedEventArgs e)
        {
            Grid_SetFormat.Visibility = Visibility.Collapsed;
            TB_Format.Visibility = Visibility.Visible;
            BtnSetFormat.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Index 0 stores a null Format, which ShowPrompt later shows as the first option. Index 1
        /// stores the second string. Any other index, such as -1 with nothing selected, leaves
        /// Format unchanged before the mappings are saved to the document.
        /// </summary>
        private void UpdateMappingFormat()
        {
            XbrlMapping mp = new XbrlMapping(this.HostingWordDoc);
            ItemMapping mapping = mp.FindMappingByCC(ContentControlID) as ItemMapping;
            foreach(ItemMapping m in mp.ItemMappings.Where(m=> m.EleName == mapping.EleName && m.ContextId == mapping.ContextId))
            {
                if(CBX_Format.SelectedIndex == 0)
                    m.Format = null;
                else if(CBX_Format.SelectedIndex == 1)
                    m.Format = "千分位,四舍五入";
            }

            mp.SaveToWord(this.HostingWordDoc);
        }
    }
}
