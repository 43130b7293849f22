/*
 * A WPF user control that shows check results for a Word document and forwards its work to a
 * CheckResultViewModel built around itself and used as its DataContext. Refresh runs the check on
 * a given document, Dispose releases the view model, and selecting a header node in the tree asks
 * the view model to navigate to it.
 */
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.XbrlValidation;
using PRILATO.PropertyGrid;
using NetOffice.WordApi;
using System.Windows;
using System.Windows.Controls;
using static GarteLix.Addin.CheckResultViewModel;
using DataGrid = System.Windows.Controls.DataGrid;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;

namespace GarteLix.Addin
{
	/// <summary>
	/// CheckResultPanel.xaml 的交互逻辑
	/// </summary>
	public partial class CheckResultPanel : UserControl
	{
		CheckResultViewModel viewModel;

		public CheckResultPanel()
		{
			InitializeComponent();
			// The view model is created after InitializeComponent and then becomes the
			// DataContext, so the XAML bindings resolve against it.
			viewModel = new CheckResultViewModel(this);
			this.DataContext = viewModel;

		}

		internal void Refresh(Document wordDoc)
		{
			viewModel.Check(wordDoc);
		}
		internal void Dispose()
		{
			viewModel.Dispose();
		}

		private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var tv = sender as TreeView;
			if (tv.SelectedItem != null)
			{
				// Selected items that are not HeaderModel instances are ignored and cause no
				// navigation.
				var header = tv.SelectedItem as HeaderModel;
				if (header!=null)
				{
					viewModel.Navigate(header);
				}
			}
		}
	}
}
