/*
 * Drives a window where the user writes a bug description and picks attachment files, then sends
 * everything to the data service as one zip. The attachment list is an observable collection; each
 * change shows or hides the list and refreshes the total-size label. Sending first checks the 10
 * MiB size limit and that a description or attachment exists, then zips the attachments with
 * today's log folders into a temp file and passes its bytes, the most recently logged-in user name
 * and the description to the service. A busy indicator stays on until the service callback, which
 * is marshalled back to the UI thread, closes the window on success or reports the failure.
 */
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Localization;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix.Addin
{
    public partial class ReportBug : Window
    {
        static string[] Suffix = new[] { " B", " KB", " MB", " GB", " TB" };

        private ObservableCollection<string> attachments;

        public ReportBug()
        {
            attachments = new ObservableCollection<string>();
            InitializeComponent();
            listview_Attaches.ItemsSource = attachments;
            attachments.CollectionChanged += attachments_CollectionChanged;
            try
            {
                // Failure to attach the window to the Word application is ignored so the window
                // still opens.
                this.SetOwner(WordAddinBase.Instance.Application);
            }
            catch
            {
            }
        }

        void attachments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (attachments.Count == 0)
            {
                listview_Attaches.Visibility = Visibility.Collapsed;
            }
            else
            {
                listview_Attaches.Visibility = Visibility.Visible;
            }
            run_AttatchmentLength.Text = FormatBytes(GetAttatchmentSize());
        }

        /// <summary>
        /// Divides by 1024 until less than 1024 remains, counting steps to pick the suffix; 1536
        /// gives number 1.5 and counter 1, shown as "1.5 KB".
        /// </summary>
        string FormatBytes(long bytes)
        {
            int counter = 0;
            double number = bytes;
            while ((int)(bytes / 1024) > 0)
            {
                number = bytes / 1024.0;
                bytes /= 1024;
                counter++;
            }
            return string.Format("{0:n1}{1}", number, Suffix[counter]);
        }

        /// <summary>
        /// Files that no longer exist are skipped, so they add nothing to the total.
        /// </summary>
        long GetAttatchmentSize()
        {
            long size = 0;
            foreach (var attachment in attachments)
            {
                FileInfo fileInfo = new FileInfo(attachment);
                if (fileInfo.Exists)
                {
                    size += fileInfo.Length;
                }
            }
            return size;
        }

        private void btn_ReportBug_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ValidateInput())
                {
                    return;
                }
                // Cleared again by the callback, or by the catch below if sending throws before
                // the service is reached.
                busyIndicator.IsBusy = true;
                SendBugReport();
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                busyIndicator.IsBusy = false;
            }
        }

        private bool ValidateInput()
        {
            // The limit is 1024 * 1024 * 10 bytes, which is 10 MiB.
            long ONE_MB = 1024 * 1024 * 10;
            if (GetAttatchmentSize() > ONE_MB)
            {
                MessageBox.Show(Lang.报告的Bug_单次文件最大为10M_请压缩后上传);
                return false;
            }
            // A report needs either some description text or at least one attachment.
            if (string.IsNullOrWhiteSpace(tbx_Description.Text) && this.attachments.Count == 0)
            {
                MessageBox.Show(Lang.报告的Bug_描述_TXT_和附件不能为空);
                return false;
            }
            return true;
        }

        private void SendBugReport()
        {
            var tmpfile = Path.GetTempFileName();
            // UTF-8 is used for entry names only where they need it, which covers the non-ASCII
            // attachment folder name.
            using (ZipFile zip = new ZipFile())
            {
                zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                zip.AlternateEncoding = Encoding.UTF8;
                foreach (var item in attachments)
                {
                    // Opening the file fails if it is missing or locked; that exception reaches
                    // the click handler, which logs it and clears the busy indicator.
                    using (File.Open(item, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        if (File.Exists(item))
                        {
                            zip.AddFile(item, Lang.报告的Bug_附件目录);
                        }
                    }
                }
                foreach (var item in GetLogFiles())
                {
                    zip.AddFile(item.FullName, string.Format("{0}\\Logs", item.Directory.Name));
                }
                zip.Save(tmpfile);
            }
            // The whole zip is read into memory and handed to the service as one byte array.
            var bytes = File.ReadAllBytes(tmpfile);
            string userName = GetUserName();
            DataServiceLocator.GetDataService().ReportBug(
                userName,
                tbx_Description.Text,
                bytes,
                ReportBugCallback);
        }

        private void ReportBugCallback(Exception ex)
        {
            // The service may call back on another thread, so UI updates are sent through the
            // window's dispatcher; a null exception means the report was accepted.
            this.Dispatcher.Invoke(new Action(() =>
            {
                busyIndicator.IsBusy = false;
                if (ex == null)
                {
                    MessageBox.Show(Lang.报告的Bug_反馈成功);
                    this.Close();
                }
                else
                {
                    LogHelper.LogErrMsg(ex, Lang.报告的Bug_反馈失败);
                    MessageBox.Show(Lang.报告的Bug_反馈失败_请联系管理员);
                }
            }));
        }


        /// <summary>
        /// Collects the files directly inside each subfolder of the Logs folder next to the DLL,
        /// but only for subfolders last written today.
        /// </summary>
        List<FileInfo> GetLogFiles()
        {
            List<FileInfo> result = new List<FileInfo>();
            string logFolder = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Logs");
            if (Directory.Exists(logFolder))
            {
                foreach (var folder in Directory.GetDirectories(logFolder))
                {
                    DirectoryInfo di = new DirectoryInfo(folder);
                    if (di.LastWriteTime.Date == DateTime.Now.Date)
                    {
                        foreach (var f in di.GetFiles())
                        {
                            if (f.Exists)
                            {
                                result.Add(f);
                            }
                        }
                    }
                }
            }
            return result;
        }

        private void btn_AddAttachment_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == true)
            {
                foreach (var fileName in ofd.FileNames)
                {
                    // Duplicates are skipped ignoring case, so the same path picked twice is
                    // listed once.
                    if (!attachments.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                    {
                        attachments.Add(fileName);
                    }
                }
            }
        }

        private void Btn_DeleteAttatchment_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's data context is the attachment path string it is shown for.
            string fileName = (sender as Button).DataContext as string;
            if (fileName != null && attachments.Contains(fileName))
            {
                attachments.Remove(fileName);
            }
        }

        /// <summary>
        /// Returns the user name with the latest login time, or null when no user info is stored.
        /// </summary>
        private string GetUserName()
        {
            UserInfoRepository repo = new UserInfoRepository();
            var userList = repo.GetAllUserInfos();
            if (userList != null)
            {
                var u = userList.OrderByDescending(x => x.LastLoginTime).FirstOrDefault();
                if (u != null)
                {
                    return u.UserName;
                }
            }
            return null;
        }
    }
}
