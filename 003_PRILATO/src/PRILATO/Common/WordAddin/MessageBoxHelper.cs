/*
 * Shows Windows Forms message boxes owned by the active Word window of the add-in's application.
 * Both overloads look up that window's handle, set it topmost and then clear topmost, and then
 * show the box with that window as its owner.
 */
using System;
using System.Windows.Forms;

using PRILATO.Common.Utils;

using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace PRILATO.Common.WordAddin
{
    class MessageBoxHelper
    {

        public static DialogResult Show(string msg){
            IntPtr hwnd = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
            WindowWrapper win = new WindowWrapper(hwnd);
            try
            {
                // Errors from setting or clearing topmost are swallowed, so the message box is
                // still shown.
                WinAPI.SetTopmost(hwnd);
                WinAPI.SetNoTopmost(hwnd);
            }
            catch (Exception)
            {
            }
            return MessageBox.Show(win, msg);
        }

        public static DialogResult Show(string msg,string caption,MessageBoxButtons buttons,MessageBoxIcon icon)
        {

            IntPtr hwnd = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
            WindowWrapper win = new WindowWrapper(hwnd);
            try
            {
                WinAPI.SetTopmost(hwnd);
                WinAPI.SetNoTopmost(hwnd);
            }
            catch (Exception)
            {
            }
            return MessageBox.Show(win, msg,caption,buttons,icon);
        }

    }
}
