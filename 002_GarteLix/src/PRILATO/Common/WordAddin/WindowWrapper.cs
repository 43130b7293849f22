/*
 * Exposes a raw window handle as a WinForms IWin32Window so it can be passed as an owner.
 */
using System;
using System.Windows.Forms;

namespace PRILATO.Common.WordAddin
{
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
