/*
 * A WPF user control that shows XBRL validation results for an open Word report. The constructor
 * creates a view model that is given this control and sets it as the DataContext, so the XAML
 * bindings and the nested item models resolve against it. ShowValidationResult passes the result,
 * the instance, the fact mapping and the Word document straight to that view model. Left clicks on
 * list items are sent to the item model that matches the element's DataContext type.
 * SelectionChangeHandler.TurnOff stays set for the length of each such call. The wheel handler
 * replaces default scrolling with half-size steps, and Release hands cleanup to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static GarteLix.Addin.RibbonHandlers.XbrlValidation;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using GarteLix.Addin.RibbonHandlers;
using WordOpenXml;
using NetOffice.WordApi;
using XBRLKernel;
using GarteLix.Addin.Macros;

namespace GarteLix.Addin.Controls
{
    /// <summary>
    /// ValidationResultPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ValidationResultPanel : UserControl
    {
        /// <summary>
        /// 联系自定义的ViewModel
        /// </summary>
        DataVerificationResultViewModel viewModel;

        /// <summary>
        /// 初始化界面
        /// </summary>
        public ValidationResultPanel()
        {
            InitializeComponent();
            // The view model keeps a reference back to this control, and everything the XAML binds
            // to comes from this DataContext.
            viewModel = new DataVerificationResultViewModel(this);
            this.DataContext = viewModel;
            // PreviewMouseWheel tunnels down before the inner ScrollViewer sees the wheel, so
            // marking it Handled below overrides the default scroll step.
            this.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        /// <summary>
        /// 重写滚轮滚动方法，优化滚轮滚动速度。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollerviewer = this.scrollviewer;
            if (scrollerviewer == null) return;

            // e.Delta / 2 is integer division done before Math.Abs. A notch of 120 moves 60 units
            // and -120 also moves 60, but a Delta of 1 gives 0, which leaves the offset unchanged.
            Double distance = Math.Abs(e.Delta / 2);//设置滚动时的移动距离
            Double offset = 0;
            // A positive Delta scrolls up, and the result is clamped to the range 0 to
            // ScrollableHeight. For example, an offset of 30 scrolled up by 60 gives Math.Max(0,
            // -30) = 0.
            if (e.Delta > 0)//向上滚动
                offset = Math.Max(0, scrollerviewer.VerticalOffset - distance);
            else//向下滚动
                offset = Math.Min(scrollerviewer.ScrollableHeight, scrollerviewer.VerticalOffset + distance);

            // At the top or bottom the offset does not change, so the event is left unhandled and
            // the default wheel handling still runs.
            if (offset != scrollerviewer.VerticalOffset)
            {
                scrollerviewer.ScrollToVerticalOffset(offset);
                e.Handled = true;
            }

        }


        /// <summary>
        /// 刷新窗口显示内容
        /// </summary>
        /// <param name="validationResult">验证结果</param>
        /// <param name="xbrlInstance">XBRL数据文件</param>
        /// <param name="factMap">与Excel报表的映射</param>
        /// <param name="wordDoc">打开的Word报表文档</param>
        internal void ShowValidationResult(GarteLix.Addin.RibbonHandlers.XbrlValidation.ValidationResult validationResult, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap, Document wordDoc)
        {
            this.viewModel.ShowValidationResult(validationResult, xbrlInstance, factMap, wordDoc);
        }


        #region 事件处理
        /// <summary>
        /// 处理列表项选择后的动作，列表项可以为出错的事实、无法验证的事实、断言错误信息、与XSD文档不符的元素和重复计算的列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // If the sender is not a FrameworkElement, the click does nothing.
            if (element != null)
            {
                // The flag is reset in finally, so an exception from SelectNext or Select cannot
                // leave TurnOff set.
                SelectionChangeHandler.TurnOff = true;
                try
                {
                    // The type checks run in this order and the first match returns, so only one
                    // model acts per click.
                    DataVerificationResultViewModel.SummationErrorModel summationItem = element.DataContext as DataVerificationResultViewModel.SummationErrorModel;
                    if (summationItem != null)
                    {
                        summationItem.SelectNext();
                        return;
                    }

                    DataVerificationResultViewModel.CountItemModel item = element.DataContext as DataVerificationResultViewModel.CountItemModel;
                    if (item != null)
                    {
                        item.SelectNext();
                        return;
                    }
                    DataVerificationResultViewModel.EquationErrorModel equation = element.DataContext as DataVerificationResultViewModel.EquationErrorModel;
                    if (equation != null)
                    {
                        equation.SelectNext();
                        return;
                    }
                    DataVerificationResultViewModel.CountItemForVipModel itemvip = element.DataContext as DataVerificationResultViewModel.CountItemForVipModel;
                    if (itemvip != null)
                    {
                        itemvip.SelectNext();
                        return;
                    }
                    DataVerificationResultViewModel.ExistenceErrorModel existence = element.DataContext as DataVerificationResultViewModel.ExistenceErrorModel;
                    if (existence != null)
                    {
                        existence.SelectNext();
                        return;
                    }
                    DataVerificationResultViewModel.StructureErrorModel structure = element.DataContext as DataVerificationResultViewModel.StructureErrorModel;
                    if (structure != null)
                    {
                        structure.SelectNext();
                        return;
                    }
                    DataVerificationResultViewModel.RepeatItemsModel repeat = element.DataContext as DataVerificationResultViewModel.RepeatItemsModel;
                    if (repeat != null)
                    {
                        repeat.SelectNext();
                        return;
                    }

                    DataVerificationResultViewModel.AssertionResultModel assertion = element.DataContext as DataVerificationResultViewModel.AssertionResultModel;
                    if (assertion != null)
                    {
                        assertion.SelectNext();
                        return;
                    }
                    // InputErrorModel is the only case that calls Select instead of SelectNext. A
                    // DataContext of any other type falls through without action.
                    DataVerificationResultViewModel.InputErrorModel input = element.DataContext as DataVerificationResultViewModel.InputErrorModel;
                    if (input != null)
                    {
                        input.Select();
                    }
                }
                finally
                {
                    SelectionChangeHandler.TurnOff = false;
                }
            }
        }

        /// <summary>
        /// 释放ValidationResultPanel。
        /// </summary>
        public void Release()
        {
            // This only forwards to the view model. The wheel handler stays attached to the
            // control.
            viewModel.Release();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
