/*
 * Adds an extension that creates a WPF element and docks it inside a WinForms control through an
 * ElementHost.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace PRILATO.Common.Utils
{
    static class WpfCtrlHostHelper
    {
        public static T HostWpfElement<T>(this Control hostingCtrl) where T: UIElement
        {
            // Creates the instance by type name from T's own assembly, which needs a public
            // parameterless constructor.
            var obj = typeof(T).Assembly.CreateInstance(typeof(T).FullName);
            var wfElemHost = new ElementHost() { Child = obj as UIElement };
            hostingCtrl.Controls.Add(wfElemHost);
            // Fill makes the host, and so the WPF element, follow the control's size.
            wfElemHost.Dock = DockStyle.Fill;
            
            return obj as T;
        }
    }
}
