/*
 * Drives a WPF tree panel of HeaderModel items bound to a DocumentMappingPanelViewModel.
 * Left-button presses record a start point and the TreeViewItem under the cursor. MouseMove then
 * starts a copy drag once the pointer passes the system drag distance, but only for a section
 * marked Deleted. Right-clicks select the item under the cursor, and every selection change is
 * passed to the view model's Navigate. Refresh and Dispose forward to the view model, and opening
 * a context menu re-evaluates its items' Visibility bindings.
 */
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GarteLix.Addin
{
    /// <summary>
    /// DocumentMappingPanel.xaml 的交互逻辑
    /// </summary>
    public partial class DocumentMappingPanel : UserControl
    {
        /// <summary>
        /// Created with a reference to this panel and used as the DataContext, so the XAML bindings
        /// resolve against it.
        /// </summary>
        DocumentMappingPanelViewModel viewModel;
        public DocumentMappingPanel()
        {
            InitializeComponent();
            viewModel = new DocumentMappingPanelViewModel(this);
            this.DataContext = this.viewModel;
        }

        #region TreeView鼠标事件

        /// <summary>
        /// Shared by both left-button handlers and TreeView_MouseMove; dragingItem is null when the
        /// press was not over a tree item, and then no drag starts.
        /// </summary>
        System.Windows.Point startPoint;
        System.Windows.Controls.TreeViewItem dragingItem;

        private void TreeView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
            dragingItem = FindAnchestor<System.Windows.Controls.TreeViewItem>((DependencyObject)e.OriginalSource);
        }
        private void TreeView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                return;
            }

            Point mousePos = e.GetPosition(null);
            // Moving either way counts: with a threshold of 4, pressing at (10,10) and moving to
            // (15,10) gives |diff.X| = 5 and starts a drag, while (13,10) does not.
            Vector diff = startPoint - mousePos;

            if (Math.Abs(diff.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
            {
                if (dragingItem != null)
                {
                    HeaderModel data = dragingItem.DataContext as HeaderModel;
                    if (data != null)
                    {
                        // Headers that are not sections, and sections not flagged Deleted, are
                        // never dragged.
                        if (data.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo && ((PRILATO.Common.WordAddin.DocumentMap.SectionInfo)data.Header).Deleted)
                        {
                            // Package the data.
                            DataObject dragData = new DataObject(typeof(DragingData), new DragingData() { Header = data });
                            // Inititate the drag-and-drop operation.
                            DragDrop.DoDragDrop(dragingItem, dragData, System.Windows.DragDropEffects.Copy);
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Checks the element itself before its ancestors and returns null when no ancestor of type
        /// T exists.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current)
                where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

      


        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                treeViewItem.IsSelected = true;
                // Marking the press handled keeps later handlers of this right-button press from
                // running, after the item has been selected so the menu acts on it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Does the same walk as FindAnchestor for TreeViewItem but accepts a null source,
        /// returning null.
        /// </summary>
        static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        HeaderModel clickingHeader;
        int clickTime;
        /// <summary>
        /// Because of the Timestamp check, clickingHeader is set only once per press; further calls
        /// carrying the same Timestamp keep the header recorded first.
        /// </summary>
        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                //记录下触发那个点击事件的datacontext
                if(e.Timestamp != clickTime)
                {
                    clickingHeader = treeViewItem.DataContext as HeaderModel;
                    clickTime = e.Timestamp;
                }

                HeaderModel dragItem = treeViewItem.DataContext as HeaderModel;
                HeaderModel currentItem = this.treeView.SelectedItem as HeaderModel;
                if (dragItem != null && currentItem != null)
                {
                    LogHelper.LogDebugMsg("drag:{0} current:{1}", dragItem.Text, currentItem.Text);
                }


                //拖拽
                startPoint = e.GetPosition(null);
                dragingItem = FindAnchestor<System.Windows.Controls.TreeViewItem>((DependencyObject)e.OriginalSource);




            }
        }


        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tr = (sender as TreeView);
            if (tr == null)
            {
                return;
            }
            HeaderModel item = tr.SelectedItem as HeaderModel;

            if (item != null)
            {
                LogHelper.LogDebugMsg("searchdata:{0}", item.Text);
            }

            // Navigate is called even when item is null, for example when the selection is cleared
            // or is not a HeaderModel.
            viewModel.Navigate(item);  
        }

        /// <summary>
        /// Recurses into each child before setting that child's IsExpanded. Items whose containers
        /// ContainerFromItem cannot return, such as those not yet generated, are skipped along with
        /// their subtrees.
        /// </summary>
        private void ExpandAll(ItemsControl items, bool expand)
        {
            foreach (object obj in items.Items)
            {
                ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
                if (childControl != null)
                {
                    ExpandAll(childControl, expand);
                }
                TreeViewItem item = childControl as TreeViewItem;
                if (item != null)
                    item.IsExpanded = expand;
            }
        }
        #endregion

        public void ExpandAll(bool expand)
        {
            this.ExpandAll(this.treeView, expand);   
        }

        internal void Refresh(Document wordDoc)
        {
            this.viewModel.Refresh(wordDoc);
        }

        internal void Dispose()
        {
            this.viewModel.Dispose();
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
           TreeViewItem treeViewItem = sender as TreeViewItem;
           if(treeViewItem == null)
            {
                return;
            }

            // Forcing UpdateTarget re-reads each Visibility binding as the menu opens, so
            // visibility follows the current state even without a change notification; entries
            // that are not MenuItems are skipped.
            foreach (Object item in treeViewItem.ContextMenu.Items)
            {
                MenuItem mi = item as MenuItem;
                if(mi != null)
                {
                    BindingExpression be = mi.GetBindingExpression(MenuItem.VisibilityProperty);
                    if(be != null)
                    {
                        be.UpdateTarget();
                    }
                }                
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
        }
    }
}
