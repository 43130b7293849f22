/*
 * Handles the Help menu on the Word ribbon: one handler covers a parent "Help" id and five item
 * ids. The constructor fills three collections keyed by control id: the id list reported as
 * RibbonIds, the icons, and the actions. The ribbon callbacks look them up by control.Id. The
 * parent id has an icon but no action, so clicking it does nothing. The items open web pages under
 * AppConfig.WebUrl, a local CHM manual next to the add-in DLL, or the modal contact and bug-report
 * forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi.Behind;
using PRILATO.Common.Utils;
using System.Diagnostics;
using NetOffice.OfficeApi.Enums;
using PRILATO.Common.UI;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils.Logger;

namespace GarteLix.Addin.RibbonHandlers
{
    class HelpMenu : RibbonHandlerBase
    {
        /// <summary>
        /// RibbonIds copies this list into a new array on each read; a new id also needs an entry
        /// in icons and handlers to show an image or respond.
        /// </summary>
        List<string> ids;
        Dictionary<string, System.Drawing.Bitmap> icons;
        Dictionary<string, Action> handlers;

        public override string[] RibbonIds { get { return ids.ToArray(); } }

        public HelpMenu()
        {
            ids = new List<string> { 
                "DeploySolution.Help",              // 帮助
                "DeploySolution.Help.FAQ",          // 知常见问题
                "DeploySolution.Help.Manual",       // 查阅帮助
                "DeploySolution.Help.QuickStart",   // 如何快速制作报告
                "DeploySolution.Help.Contact",      // 联系客服
                "DeploySolution.Help.ReportBug"     // 报告故障
            };
            icons = new Dictionary<string, System.Drawing.Bitmap>();
            handlers = new Dictionary<string, Action>();
            // Icons are loaded once per handler instance and reused on every GetImage call.
            icons["DeploySolution.Help"] = ResourceHelper.TryGetImage("Help.png"); // 帮助
            icons["DeploySolution.Help.FAQ"] = ResourceHelper.TryGetImage("FAQ.png"); // 知常见问题
            icons["DeploySolution.Help.Manual"] = ResourceHelper.TryGetImage("Manual.png");// 查阅帮助
            icons["DeploySolution.Help.QuickStart"] = ResourceHelper.TryGetImage("Quick-start.png");// 如何快速制作报告
            icons["DeploySolution.Help.Contact"] = ResourceHelper.TryGetImage("ContactU.png");// 联系客服
            icons["DeploySolution.Help.ReportBug"] = ResourceHelper.TryGetImage("ReportBug.png");// 报告故障
            handlers["DeploySolution.Help.FAQ"] = this.ShowFAQ;
            handlers["DeploySolution.Help.Manual"] = this.ShowManual;
            handlers["DeploySolution.Help.QuickStart"] = this.ShowQuickStart;
            handlers["DeploySolution.Help.Contact"] = this.ShowTechSupport;
            handlers["DeploySolution.Help.ReportBug"] = this.ReportBug;
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            // Help entries stay enabled whatever document is open.
            return true;
        }
        
        public override System.Drawing.Bitmap GetImage(IRibbonControl control)
        {
            try
            {
                System.Drawing.Bitmap r = null;
                // An unknown id leaves r null, so the control shows no image.
                icons.TryGetValue(control.Id, out r);
                return r;
            }
            catch
            {
                return null;
            }
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            try
            {
                Action action = null; 
                // Ids without an action, such as "DeploySolution.Help", fall through silently, and
                // exceptions from an action are swallowed here, so a failed click only does
                // nothing.
                if (handlers.TryGetValue(control.Id, out action) && action != null) 
                { 
                    action(); 
                } 
            } 
            catch { }
        }
        
        #region "帮助菜单相关事件"
        void ShowFAQ()
        {
            try
            {
                // Opens the FAQ page with the shell's default handler; any failure is ignored.
                Process.Start(Path.Combine(AppConfig.WebUrl, "BZ_0700011.html"));
            }
            catch
            {
            }
        }

        void ShowManual()
        {
            try
            {
                // The manual "用户手册.chm" is expected in the add-in DLL folder; if starting it
                // throws, the user gets the message below instead.
                Process.Start(Path.Combine(DllPathHelper.GetDllLocation(), "用户手册.chm"));
            }
            catch
            {
                MessageBoxHelper.Show("1、帮助菜单已可用，但菜单项还未开发，请联系示例工具集持续改进；\r\n2、帮助菜单还不可用，请参照示例工具集用户使用手册进行工具安装；");
            }
        }

        void ShowQuickStart()
        {
            try
            {
                // Opens the quick-start page the same way as the FAQ; any failure is ignored.
                Process.Start(Path.Combine(AppConfig.WebUrl, "BZ_0700010.html"));
            }
            catch
            {
            }
        }

        void ShowTechSupport()
        {
            // ShowDialog blocks the ribbon callback until the contact form is closed.
            ContactUs frm = new ContactUs();
            frm.ShowDialog();
        }

        void ReportBug()
        {
            // The bug-report form is also modal and is created anew for each click.
            ReportBug frm = new ReportBug();
            frm.ShowDialog();
        }
        #endregion
    }
}
