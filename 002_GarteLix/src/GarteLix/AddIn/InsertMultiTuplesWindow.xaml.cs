/*
 * WPF dialog that asks where and how many tuples to insert. The choices come back through Above
 * and Lines, which the caller reads once ShowDialog returns true after OK passes validation.
 */
using System.Collections.Generic;
using System.Windows;
using PRILATO.Common.WordAddin;

namespace GarteLix.Addin
{
	/// <summary>
	/// Interaktionslogik für InsertMultiTuplesWindow.xaml
	/// </summary>
	public partial class InsertMultiTuplesWindow : Window {
		public bool Above { get; set; }
		public int Lines { get; set; }

		public InsertMultiTuplesWindow() 
		{
			InitializeComponent();
			// Index 0 means above and index 1 below; the OK handler sets Above to true only for
			// index 0.
			CbxPosition.ItemsSource = new List<string> { "der aktuellen Zeile" , "unter der aktuellen Zeile" };
			CbxPosition.SelectedIndex = 1;
			CbxRowCount.ItemsSource = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 20, 50, 100 };
			CbxRowCount.SelectedIndex = 0;
			// Any failure to set the Word owner is swallowed, so the dialog still opens without an
			// owner.
			try
			{
				this.SetOwner(WordAddinBase.Instance.Application);
			}
			catch
			{
			}
		}

		private void BtnOK_Click(object sender, RoutedEventArgs e) 
		{
			if (CbxPosition.SelectedIndex == 0) 
			{
				Above = true;
			}
			else 
			{
				Above = false;
			}
			int x;
			// Reads Text rather than the selected item, so a typed value also counts; for example,
			// "150" or "abc" shows the message and leaves the dialog open.
			if (int.TryParse(CbxRowCount.Text, out x)) 
			{
				if (x > 100 || x <= 0) 
				{
					MessageBox.Show(string.Format("Bitte geben Sie eine Tupelanzahl zwischen 1 bis max. {0} Tupel ein.", 100));
					CbxRowCount.Focus();
					return;
				} 
				Lines = x;
				DialogResult = true;
				Close();
			}				
			else
			{
				MessageBox.Show(string.Format("Bitte geben Sie eine Tupelanzahl zwischen 1 bis max. {0} Tupel ein.", 100));
				CbxRowCount.Focus();
			}
		}
	}
}
