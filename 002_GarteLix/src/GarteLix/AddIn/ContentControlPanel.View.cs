using System.Windows;
using System.Windows.Controls;

namespace GarteLix.Addin
{
    /// <summary>
    /// 控件树: the view of ContentControlPanelViewModel (ContentControlPanel.xaml.cs), hosted by
    /// ContentControlPanelPanelHolder.
    /// </summary>
    public partial class ContentControlPanel : UserControl
    {
        private ContentControlPanelViewModel viewModel;

        public ContentControlPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the tree for the active document. Runs each time the pane becomes visible; the
        /// view model binds to the document that is active when it is created.
        /// </summary>
        public void Load()
        {
            viewModel = new ContentControlPanelViewModel();
            viewModel.GenerateCCTree();
            DataContext = viewModel;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            viewModel?.SelectCC(e.NewValue as CCModel);
        }
    }
}
