// Compile-only stand-in for the namespace Xceed.Wpf.Toolkit.Primitives of Xceed's Extended WPF
// Toolkit (not served). FlexibleSectionHelper.cs imports the namespace but uses none of its types;
// a namespace exists only through a type, so this one empty control gives it. WPF does not run here.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class WindowControl : ContentControl
    {
    }
}
