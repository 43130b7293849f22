/*
 * Backs five Word ribbon controls with the data the ribbon asks for and with the edits they
 * trigger: a font-name combobox, a font-size combobox, and bold, italic and underline toggle
 * buttons. The constructor builds the font-name list from Word and two size tables, then
 * subscribes to selection changes. Each change re-reads the selection's font into CurrentSelInfo
 * and invalidates all five controls, so the ribbon calls back into OnComboboxGetText and
 * GetPressed, which answer only from that snapshot. Edits go through SetFontName, SetFontSize or
 * SetMyFont. All three open a CustomRecord scope, unlock locked content controls in and around the
 * selection, apply the format, then relock in a finally block.
 */
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using Microsoft.Win32;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// Ribbon handler for the five ids in RibbonIds; every callback branches on control.Id to
    /// decide which control it is answering.
    /// </summary>
    class SetFont : RibbonHandlerBase
    {
        /// <summary>
        /// Snapshot of the selection's position and font taken by GetSelectionInfo; the ribbon
        /// getters read it instead of querying Word on every callback.
        /// </summary>
        private class SeletionInfo
        {
            public int RangeStart;
            public int RangeEnd;

            /// <summary>
            /// 0：不加粗，-1：加粗
            /// </summary>
            public int Bold;
            /// <summary>
            /// 0：不倾斜，-1：倾斜
            /// </summary>
            public int Italic;
            /// <summary>
            /// 0：不带下划线，非0：带下划线 其中1代表单线 等等
            /// </summary>
            public int Underline;
            public string FontName;
            /// <summary>
            /// Point size as Word reports it; it is matched exactly against fontSizeNameDic keys,
            /// so 10.5 finds a name but 10.4 does not.
            /// </summary>
            public float FontSize;
        }

        /// <summary>
        /// Control ids this handler serves; the same array is walked to invalidate every control
        /// after a selection change or a button action.
        /// </summary>
        private string[] ids;
        /// <summary>
        /// Word's installed font names minus '@' variants; it feeds the name combobox and is the
        /// list SetFontName checks typed names against.
        /// </summary>
        private List<string> fontNames;
        /// <summary>
        /// Combobox label to point size. It holds two scales: Chinese size names, and numeric
        /// labels that are not points. For example, the label "12" maps to 22 pt and "5.5" maps to
        /// 10.5 pt.
        /// </summary>
        private Dictionary<string, float> fontSizeDic;
        /// <summary>
        /// Copy of fontSizeDic taken once after all entries are added, so a combobox index can be
        /// turned into a label; item count and labels both come from the same 36 entries.
        /// </summary>
        private List<KeyValuePair<string, float>> fontSizeKVList;
        /// <summary>
        /// Reverse table from point size to Chinese name, used only for display; numeric labels are
        /// absent, so 10.5 pt shows as 五号 rather than 5.5.
        /// </summary>
        private Dictionary<float, string> fontSizeNameDic;
        /// <summary>
        /// Null until the first successful read and after any failed read; the getters then report
        /// unpressed buttons and no combobox text.
        /// </summary>
        private SeletionInfo CurrentSelInfo;
        public override string[] RibbonIds { get { return ids; } }

        public SetFont()
        {
            ids = new string[] { "setFontNameCombobox", "setFontSizeCombobox", "setBoldButton", "setItalicButton", "setUnderlineButton" };
            fontNames = new List<string>();
            fontSizeDic = new Dictionary<string, float>();
            fontSizeNameDic = new Dictionary<float, string>();
            // If Word's font list cannot be read, the exception is logged and fontNames stays
            // empty: the name combobox shows no items and SetFontName rejects every name.
            try
            {
                //字体映射更换功能不处理中文覆盖英文 取消带@字符的中文字体
                foreach (var item in WordAddinBase.Instance.Application.FontNames)
                {
                    if (!item.StartsWith("@"))  //字体的@是代表旋转
                    {
                        fontNames.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogDebugMsg(ex, "FontList 为空");
            }

            //设置常用的字号
            fontSizeDic.Add("初号", 42);
            fontSizeDic.Add("小初", 36);
            fontSizeDic.Add("一号", 26);
            fontSizeDic.Add("小一", 24);
            fontSizeDic.Add("二号", 22);
            fontSizeDic.Add("小二", 18);
            fontSizeDic.Add("三号", 16);
            fontSizeDic.Add("小三", 15);
            fontSizeDic.Add("四号", 14);
            fontSizeDic.Add("小四", 12);
            fontSizeDic.Add("五号", 10.5f);
            fontSizeDic.Add("小五", 9);
            fontSizeDic.Add("六号", 7.5f);
            fontSizeDic.Add("小六", 6.5f);
            fontSizeDic.Add("七号", 5.5f);
            fontSizeDic.Add("八号", 5);
            fontSizeDic.Add("1", 5);
            fontSizeDic.Add("1.5", 5.5f);
            fontSizeDic.Add("2", 6.5f);
            fontSizeDic.Add("3", 7.5f);
            fontSizeDic.Add("4", 8);
            fontSizeDic.Add("4.5", 9);
            fontSizeDic.Add("5", 10);
            fontSizeDic.Add("5.5", 10.5f);
            fontSizeDic.Add("6", 11);
            fontSizeDic.Add("7", 12);
            fontSizeDic.Add("8", 14);
            fontSizeDic.Add("9", 16);
            fontSizeDic.Add("10", 18);
            fontSizeDic.Add("11", 20);
            fontSizeDic.Add("12", 22);
            fontSizeDic.Add("14", 24);
            fontSizeDic.Add("16", 26);
            fontSizeDic.Add("18", 28);
            fontSizeDic.Add("20", 36);
            fontSizeDic.Add("22", 48);
            fontSizeKVList = fontSizeDic.ToList();

            fontSizeNameDic.Add(42, "初号");
            fontSizeNameDic.Add(36, "小初");
            fontSizeNameDic.Add(26, "一号");
            fontSizeNameDic.Add(24, "小一");
            fontSizeNameDic.Add(22, "二号");
            fontSizeNameDic.Add(18, "小二");
            fontSizeNameDic.Add(16, "三号");
            fontSizeNameDic.Add(15, "小三");
            fontSizeNameDic.Add(14, "四号");
            fontSizeNameDic.Add(12, "小四");
            fontSizeNameDic.Add(10.5f, "五号");
            fontSizeNameDic.Add(9, "小五");
            fontSizeNameDic.Add(7.5f, "六号");
            fontSizeNameDic.Add(6.5f, "小六");
            fontSizeNameDic.Add(5.5f, "七号");
            fontSizeNameDic.Add(5, "八号");

            // Keeps CurrentSelInfo current; without it the buttons and combobox text would only
            // update after this handler's own actions.
            SelectionChangeHandler.OnSelectionChanged += SelectionChangeHandler_OnSelectionChanged;
        }

        /// <summary>
        /// Refreshes the snapshot before invalidating, because invalidation makes the ribbon call
        /// GetPressed and OnComboboxGetText, which read CurrentSelInfo.
        /// </summary>
        private void SelectionChangeHandler_OnSelectionChanged(Selection obj)
        {
            GetSelectionInfo();
            foreach (var item in ids)
            {
                WordAddinBase.Instance.RibbonUI.InvalidateControl(item);
            }
        }

        private void GetSelectionInfo()
        {
            try
            {
                // Both COM wrappers are disposed at the end of the block; the snapshot copies
                // plain values, so it outlives them.
                using (var selection = WordAddinBase.Instance.Application.Selection)
                using (var font = selection.Font)
                {
                    CurrentSelInfo = new SeletionInfo
                    {
                        RangeStart = selection.Start,
                        RangeEnd = selection.End,
                        Bold = font.Bold,
                        Italic = font.Italic,
                        Underline = (int)font.Underline,
                        FontName = font.Name,
                        FontSize = font.Size,
                    };
                }
            }
            catch (Exception ex)
            {
                // On any failure the previous snapshot is dropped rather than kept, so the ribbon
                // shows a neutral state instead of the last selection's format.
                CurrentSelInfo = null;
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// These controls supply no custom image.
        /// </summary>
        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return null;
        }

        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = default)
        {
            // Only toggle buttons pass a pressed state; a call without one does nothing. pressed
            // carries the button's new state, so true means apply the format.
            if (pressed != null)
            {
                SetMyFont(control.Id, pressed.Value);

                // Re-reads after the edit so the toggles reflect what Word actually holds, then
                // invalidates all five controls.
                GetSelectionInfo();
                foreach (var item in ids)
                {
                    WordAddinBase.Instance.RibbonUI.InvalidateControl(item);
                }
            }
        }
        /// <summary>
        /// Dispatches typed or picked combobox text by control id. Exceptions from the setters are
        /// logged here and not shown to the user, including those rethrown from inside their edit
        /// blocks.
        /// </summary>
        public override void OnComboboxSelectionChange(NetOffice.OfficeApi.IRibbonControl control, string text)
        {
            try
            {
                if (control.Id == "setFontNameCombobox")
                {
                    SetFontName(text);

                }
                else if (control.Id == "setFontSizeCombobox")
                {
                    SetFontSize(text);
                }

            }
            catch (Exception ex)
            {

                LogHelper.LogDebugMsg(ex);
            }
        }

        /// <summary>
        /// Returns 0 for any other id, so an unknown control shows an empty list.
        /// </summary>
        public override int OnComboboxGetItemCount(NetOffice.OfficeApi.IRibbonControl control)
        {
            if (control.Id == "setFontNameCombobox")
            {
                return fontNames.Count;

            }
            else if (control.Id == "setFontSizeCombobox")
            {
                // Counts all 36 labels, Chinese names and numeric ones alike.
                return fontSizeDic.Count;
            }
            return 0;
        }

        public override string OnComboboxGetItemLabel(NetOffice.OfficeApi.IRibbonControl control, int index)
        {
            if (control.Id == "setFontNameCombobox")
            {
                // An out-of-range index gives null.
                if (index >= 0 && index < fontNames.Count)
                {
                    return fontNames[index];
                }
                return null;
            }
            else if (control.Id == "setFontSizeCombobox")
            {
                // The bounds check uses fontSizeDic.Count, which equals fontSizeKVList.Count
                // because the list was copied after the last add.
                if (index >= 0 && index < fontSizeDic.Count)
                {
                    return fontSizeKVList[index].Key;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Answers from the cached snapshot only and never queries Word.
        /// </summary>
        public override string OnComboboxGetText(NetOffice.OfficeApi.IRibbonControl control)
        {

            if (CurrentSelInfo == null)
            {
                return null;
            }
            if (control.Id == "setFontNameCombobox")
            {
                return CurrentSelInfo.FontName;
            }
            else if (control.Id == "setFontSizeCombobox")
            {
                // Uses the same 1 to 1638 range that SetFontSize accepts; sizes outside it return
                // null.
                if (CurrentSelInfo.FontSize >= 1 && CurrentSelInfo.FontSize <= 1638)
                {


                    // Example: 12 pt finds 小四, while 11 pt has no name and falls through to "11".
                    if (fontSizeNameDic.TryGetValue(CurrentSelInfo.FontSize, out string name))
                    {
                        return name;
                    }
                    else
                    {
                        return CurrentSelInfo.FontSize.ToString();
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Applies a font name to the selection. An empty name returns silently, and a listed name
        /// is applied before returning from inside the try. Only an unlisted name reaches the
        /// message and invalidation at the end.
        /// </summary>
        private void SetFontName(string fontName)
        {
            if (string.IsNullOrEmpty(fontName))
            {
                return;
            }

            // Contains is an exact, case-sensitive match, so "arial" is rejected when the list
            // holds "Arial".
            if (fontNames.Contains(fontName))
            {
                // The whole edit runs inside one CustomRecord scope named for the font change,
                // unlocking and relocking included.
                using (new CustomRecord("修改字体"))
                {
                    using (var selection = WordAddinBase.Instance.Application.Selection)
                    using (var contentControls = selection.Range.ContentControls)
                    {
                        // Records only the controls this method itself unlocked, so the finally
                        // block relocks those and leaves controls that were already unlocked
                        // alone.
                        List<ContentControl> contentControlsTemp = new List<ContentControl>();
                        try
                        {
                            //解锁域
                            foreach (ContentControl control2 in contentControls)
                            {
                                if (control2.LockContents)
                                {
                                    // If unlocking throws, the control is not recorded and so is
                                    // not relocked later; the edit proceeds anyway.
                                    try
                                    {
                                        control2.LockContents = false;
                                        contentControlsTemp.Add(control2);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            // The enclosing content control is checked separately from those
                            // inside the range, under the same unlock-and-record rule.
                            var parentContentControl = selection.Range.ParentContentControl;
                            if (parentContentControl != null)
                            {
                                if (parentContentControl.LockContents)
                                {
                                    try
                                    {
                                        parentContentControl.LockContents = false;
                                        contentControlsTemp.Add(parentContentControl);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }

                            //没有选中内容的时候，修改的字体无效，需要重新修改
                            Range range = null;
                            // Start equal to End means a collapsed caret with no text to format.
                            // If the caret yields a table cell, that whole cell's range is
                            // formatted instead; for a caret inside a cell, the entire cell gets
                            // the new font.
                            if (selection.Start == selection.End)
                            {
                                var cell = selection.Range.Cells.FirstOrDefault();
                                if (cell != null)
                                {
                                    range = cell.Range;
                                }
                            }

                            if (range != null)
                            {
                                using (var font = range.Font)
                                {
                                    font.Name = fontName;
                                }
                            }
                            else
                            {
                                // Covers a non-empty selection, or a collapsed caret where no cell
                                // was found: the selection's own Font is set.
                                using (var font = selection.Font)
                                {
                                    font.Name = fontName;
                                }
                            }
                            // Returning here still runs the relock in finally and skips the
                            // unsupported-font message below.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Rethrows to OnComboboxSelectionChange, which logs it; the finally
                            // block runs first.
                            throw ex;
                        }
                        finally
                        {
                            //释放锁定的域
                            foreach (var control2 in contentControlsTemp)
                            {
                                // Each relock is attempted on its own so one failure does not stop
                                // the rest.
                                try
                                {
                                    control2.LockContents = true;
                                }
                                catch { }
                            }
                        }




                    }
                }

            }
            MessageBoxHelper.Show(string.Format("Word不支持{0}字体", fontName));
            // Invalidation makes the ribbon re-query OnComboboxGetText, which replaces the
            // rejected text with the font name held in CurrentSelInfo.
            WordAddinBase.Instance.RibbonUI.InvalidateControl("setFontNameCombobox");


        }

        /// <summary>
        /// Resolves the combobox text to points, first as a fontSizeDic label, then as a plain
        /// number parsed with the current culture. For example, "小四" gives 12 and "12" gives 22
        /// through the label table. "13" is not a label and parses to 13, while "abc" returns
        /// silently.
        /// </summary>
        private void SetFontSize(string fontSize)
        {
            if (string.IsNullOrEmpty(fontSize))
            {
                return;
            }
            float size = 0;

            if (!fontSizeDic.TryGetValue(fontSize, out size))
            {
                //获取中文名称 没有则用参数作为尺寸类型
                if (!float.TryParse(fontSize, out size))
                {
                    return;
                }


            }
            // An out-of-range number such as 0 or 2000 skips the edit and reaches the message at
            // the end; an in-range size returns from inside the try, so the message is skipped.
            if (size >= 1 && size <= 1638)
            {
                // Follows the same unlock, format and relock sequence as SetFontName, with Size in
                // place of Name.
                using (new CustomRecord("修改字体"))
                {
                    using (var selection = WordAddinBase.Instance.Application.Selection)
                    using (var contentControls = selection.Range.ContentControls)
                    {
                        List<ContentControl> contentControlsTemp = new List<ContentControl>();
                        try
                        {
                            //解锁域
                            foreach (ContentControl control2 in contentControls)
                            {
                                if (control2.LockContents)
                                {
                                    try
                                    {
                                        control2.LockContents = false;
                                        contentControlsTemp.Add(control2);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            var parentContentControl = selection.Range.ParentContentControl;
                            if (parentContentControl != null)
                            {
                                if (parentContentControl.LockContents)
                                {
                                    try
                                    {
                                        parentContentControl.LockContents = false;
                                        contentControlsTemp.Add(parentContentControl);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }

                            //没有选中内容的时候，修改的字号无效，需要重新修改
                            Range range = null;
                            // For a collapsed caret in a table cell, the whole cell gets the size,
                            // as in SetFontName.
                            if (selection.Start == selection.End)
                            {
                                var cell = selection.Range.Cells.FirstOrDefault();
                                if (cell != null)
                                {
                                    range = cell.Range;
                                }
                            }

                            if (range != null)
                            {
                                using (var font = range.Font)
                                {
                                    font.Size = size;
                                }
                            }
                            else
                            {
                                using (var font = selection.Font)
                                {
                                    font.Size = size;
                                }
                            }
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Propagates to OnComboboxSelectionChange after the relock in finally.
                            throw ex;
                        }
                        finally
                        {
                            //释放锁定的域
                            foreach (var control2 in contentControlsTemp)
                            {
                                try
                                {
                                    control2.LockContents = true;
                                }
                                catch { }
                            }
                        }




                    }
                }

            }
            MessageBoxHelper.Show("文字大小应介于 1 到 1638 之间。", "Microsoft Word", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Applies or clears bold, italic or single underline. The id is checked first to pick a
        /// CustomRecord name, and any other id returns before touching Word. Exceptions are logged
        /// here, including ones rethrown from the inner block, so OnRibbonAction still refreshes
        /// the snapshot afterwards.
        /// </summary>
        private void SetMyFont(string controlId, bool value)
        {
            try
            {
                string recordName = null;
                if (controlId == "setBoldButton")
                {
                    recordName = "设置加粗";
                }
                else if (controlId == "setItalicButton")
                {
                    recordName = "设置倾斜";
                }
                else if (controlId == "setUnderlineButton")
                {
                    recordName = "设置下划线";
                }
                else
                {
                    return;
                }
                using (new CustomRecord(recordName))
                {
                    using (var selection = WordAddinBase.Instance.Application.Selection)
                    using (var contentControls = selection.Range.ContentControls)
                    {
                        // Uses the same unlock, record and relock bookkeeping as SetFontName.
                        List<ContentControl> contentControlsTemp = new List<ContentControl>();
                        try
                        {
                            //解锁域
                            foreach (ContentControl control2 in contentControls)
                            {
                                if (control2.LockContents)
                                {
                                    try
                                    {
                                        control2.LockContents = false;
                                        contentControlsTemp.Add(control2);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            var parentContentControl = selection.Range.ParentContentControl;
                            if (parentContentControl != null)
                            {
                                if (parentContentControl.LockContents)
                                {
                                    try
                                    {
                                        parentContentControl.LockContents = false;
                                        contentControlsTemp.Add(parentContentControl);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            //没有选中内容的时候，修改的无效，需要重新修改
                            Range range = null;
                            // For a collapsed caret, the first table cell's range gets the format
                            // if one is found; otherwise the selection does.
                            if (selection.Start == selection.End)
                            {
                                var cell = selection.Range.Cells.FirstOrDefault();
                                if (cell != null)
                                {
                                    range = cell.Range;
                                }
                            }

                            if (range != null)
                            {
                                using (var font = range.Font)
                                {
                                    if (controlId == "setBoldButton")
                                    {
                                        if (value)
                                        {
                                            // Word uses -1 for on and 0 for off; the Bi property
                                            // carries the same setting for right-to-left and
                                            // complex-script text, so both are switched together.
                                            font.Bold = -1;
                                            font.BoldBi = -1;
                                        }
                                        else
                                        {
                                            font.Bold = 0;
                                            font.BoldBi = 0;
                                        }
                                    }
                                    else if (controlId == "setItalicButton")
                                    {
                                        if (value)
                                        {
                                            font.Italic = -1;
                                            font.ItalicBi = -1;
                                        }
                                        else
                                        {
                                            font.Italic = 0;//0：不倾斜
                                            font.ItalicBi = 0;
                                        }
                                    }
                                    else if (controlId == "setUnderlineButton")
                                    {
                                        if (value)
                                        {
                                            // Turning the button on always sets single underline;
                                            // turning it off clears any underline style.
                                            font.Underline = WdUnderline.wdUnderlineSingle;
                                        }
                                        else
                                        {
                                            font.Underline = WdUnderline.wdUnderlineNone;
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Makes the same assignments to the selection's own font when no
                                // cell range was chosen.
                                using (var font = selection.Font)
                                {
                                    if (controlId == "setBoldButton")
                                    {
                                        if (value)
                                        {
                                            font.Bold = -1;//-1：加粗
                                            font.BoldBi = -1;
                                        }
                                        else
                                        {
                                            font.Bold = 0;//0：不加粗
                                            font.BoldBi = 0;
                                        }
                                    }
                                    else if (controlId == "setItalicButton")
                                    {
                                        if (value)
                                        {
                                            font.Italic = -1;//-1：倾斜
                                            font.ItalicBi = -1;
                                        }
                                        else
                                        {
                                            font.Italic = 0;//0：不倾斜
                                            font.ItalicBi = 0;
                                        }
                                    }
                                    else if (controlId == "setUnderlineButton")
                                    {
                                        if (value)
                                        {
                                            font.Underline = WdUnderline.wdUnderlineSingle;
                                        }
                                        else
                                        {
                                            font.Underline = WdUnderline.wdUnderlineNone;
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            //释放锁定的域
                            foreach (var control2 in contentControlsTemp)
                            {
                                try
                                {
                                    control2.LockContents = true;
                                }
                                catch { }
                            }
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the caller can still refresh the ribbon.
                LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Toggle state comes from the cached snapshot; a null snapshot or an unknown id gives
        /// false.
        /// </summary>
        public override bool GetPressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            if (CurrentSelInfo == null)
            {
                return false;
            }

            switch (control.Id)
            {
                case "setBoldButton":
                    // Only exactly -1 counts as bold; 0 or any other value leaves the button
                    // unpressed.
                    return CurrentSelInfo.Bold == -1;
                case "setItalicButton":
                    return CurrentSelInfo.Italic == -1;
                case "setUnderlineButton":
                    //wdUnderlineMixed 9999999
                    if (CurrentSelInfo.Underline == 9999999)
                    {
                        return false;
                    }
                    // Any nonzero style counts, so single (1) and other underline kinds all show
                    // pressed, and 0 shows unpressed.
                    return CurrentSelInfo.Underline != 0;

                default:
                    break;
            }
            return false;
        }


    }
}
