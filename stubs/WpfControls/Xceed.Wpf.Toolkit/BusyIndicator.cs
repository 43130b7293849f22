// Compile-only stand-in for Xceed Extended WPF Toolkit's BusyIndicator (not served by any
// registry). WPF does not run under Mono here, so this is never shown; it keeps ReportBug.xaml
// (<xctk:BusyIndicator x:Name="busyIndicator">) and its code (busyIndicator.IsBusy) compiling.
// A plain ContentControl that shows its content and disables it while IsBusy is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false, (d, e) => ((BusyIndicator)d).IsEnabled = !(bool)e.NewValue));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
