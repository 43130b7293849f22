// Compile-only stand-in for HtmlRenderer.WPF's HtmlLabel (not served by any registry). WPF does
// not run under Mono here, so this is never shown; it keeps InputPromptPanel.xaml and
// PlaceHolderContentControl.xaml (<html:HtmlLabel x:Name=".." Background=".."/>) and their code
// (label.Text = "<html>..") compiling. It holds the markup and renders nothing.
using System.Windows;
using System.Windows.Controls;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public class HtmlLabel : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(HtmlLabel), new PropertyMetadata(null));

        /// <summary>The HTML markup to show.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
