/*
 * Wraps a window through WinForms NativeWindow and raises the parameterless WindowChanged event
 * after the window has handled a move, size, scrollbar-info or parent-notify message.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PRILATO.Common;

namespace GarteLix_AddIn
{
    class NativeWindowWrapper : NativeWindow
    {
        public event Action WindowChanged;

        #region override NativeWindow

        [DebuggerStepThrough]
        protected override void WndProc(ref Message m)
        {
            // The empty catch swallows any exception from default handling or from WindowChanged
            // listeners, so none escapes WndProc.
            try
            {
                base.WndProc(ref m);
                // Message numbers with no WindowsMessages member are skipped before the cast.
                if (Enum.IsDefined(typeof(WindowsMessages), m.Msg))
                {
                    switch ((WindowsMessages)m.Msg)
                    {
                        case WindowsMessages.WM_MOVE:
                        case WindowsMessages.WM_SIZE:
                        case WindowsMessages.SBM_SETSCROLLINFO:
                        case WindowsMessages.WM_PARENTNOTIFY:
                            {
                                this.OnWindowChanged();
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
            catch { }
        }

        #endregion

        #region 事件触发函数

        protected void OnWindowChanged()
        {
            // Copying the delegate first means a listener removed between the null check and the
            // call cannot cause a null invocation.
            var handler = WindowChanged;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion
    }
}
