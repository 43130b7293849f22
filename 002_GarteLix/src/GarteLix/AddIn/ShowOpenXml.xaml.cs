/*
 * Window class that only loads its XAML layout; it has no code of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarteLix.Addin
{
    /// <summary>
    /// ShowOpenXml.xaml 的交互逻辑
    /// </summary>
    public partial class ShowOpenXml : Window
    {
        public ShowOpenXml()
        {
            InitializeComponent();
        }
     
    }
}
