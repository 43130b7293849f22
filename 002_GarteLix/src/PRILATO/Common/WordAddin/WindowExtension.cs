/*
 * Makes the active Word window the owner of a WPF window, so the window is tied to Word.
 */
using NetOffice.WordApi;
using System;
using System.Windows;
using System.Windows.Interop;

namespace PRILATO.Common.WordAddin
{
    public static class WindowExtension
    {
        public static void SetOwner(this System.Windows.Window win, NetOffice.WordApi.Application app)
        {
            var hwnd = WordHelper.GetActiveWordHwnd(app);

            // When no Word window handle is found, the owner is left unchanged.
            if (hwnd != IntPtr.Zero)
            {
                WindowInteropHelper wih = new WindowInteropHelper(win);
                wih.Owner = hwnd;
            }
        }
    }
}
