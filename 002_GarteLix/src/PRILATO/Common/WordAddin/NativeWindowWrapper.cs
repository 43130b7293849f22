using System;
using System.Windows.Forms;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Subclasses a document window of Word and raises <see cref="WindowDestroy"/> when the window is
    /// destroyed (the document was closed), with the handle it had.
    /// </summary>
    internal class NativeWindowWrapper : NativeWindow
    {
        private const int WM_DESTROY = 0x0002;

        public event Action<NativeWindowWrapper, IntPtr> WindowDestroy;

        /// <summary>The document shown in the window (a proxy of its own).</summary>
        public Document WordDoc { get; set; }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DESTROY)
            {
                IntPtr hwnd = m.HWnd;
                base.WndProc(ref m);
                ReleaseHandle();
                WindowDestroy?.Invoke(this, hwnd);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
