/*
 * Code-behind for a draggable contact window: a close button, an email line that offers to open
 * the mail client or else copies the address, hover colouring for that line, and a button that
 * opens a registration page in the browser.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;

namespace GarteLix.Addin
{
    /// <summary>
    /// ContactUs.xaml 的交互逻辑
    /// </summary>
    public partial class ContactUs : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContactUs()
        {
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            // `ClickCount == 1` keeps double-clicks from starting a drag. `DragMove` is only
            // called while the button is down, which it requires.
            if (e.ClickCount == 1 && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OK opens the default mail client through a `mailto:` shell launch. If that launch
            // throws, for example when no handler is registered, the webmail page opens instead.
            // Cancel copies the address to the clipboard.
            if (MessageBox.Show("是否通过邮件客户端向客服人员发送邮件？\n报告助手客服邮箱：kefu@mailbox.example", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    Process.Start("mailto:kefu@mailbox.example");
                }
                catch {
                    Process.Start("http://mail.vendor.example/coremail/main.jsp");
                }
            }
            else
            {
                Clipboard.Clear();
                Clipboard.SetText("kefu@mailbox.example");
            }
        }

        /// <summary>
        /// The handler expects `sender` to be a `TextBlock`; hovering turns it blue and leaving
        /// restores black.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Foreground = Brushes.Blue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Foreground = Brushes.Black;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Button_Click(object sender, object e)
        {
            string cmd = "http://register.vendor.example/register";
            // Any failure to open the browser is silently ignored.
            try
            {
                Process.Start(cmd);
            }
            catch{
            }
        }

    }
}
