/*
 * Base class for a COM-visible Word add-in that publishes its running instance statically and
 * routes ribbon callbacks to handlers looked up by control Id in RibbonHandlerManager. The
 * constructor stores itself as Instance, prepares AppDomain evidence so per-domain isolated
 * storage can be opened, and hooks OnConnection to log environment details. The callbacks forward
 * to the handler and return null, false or 0 when none is registered or the handler throws. Only
 * OnRibbonAction logs handler exceptions, and only the two action callbacks show a message when no
 * handler exists. WordAppLockScreen sets a wait cursor and turns off screen updating for a using
 * block, then restores both.
 */
using PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Tools;
using System;
using System.Drawing;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Policy;
using System.Threading;

namespace PRILATO.Common.WordAddin
{
    [ComVisible(true), 
    ClassInterface(ClassInterfaceType.AutoDual)]
    public abstract class WordAddinBase : COMAddin
    {
        /// <summary>
        /// Each derived add-in supplies its own COM ProgId.
        /// </summary>
        public abstract string ProgId { get; }

        /// <summary>
        /// Holds the most recently constructed add-in; TaskPaneManager and WordAppLockScreen read
        /// it, so they can be used only after an add-in object exists.
        /// </summary>
        private static WordAddinBase apl;
        public static WordAddinBase Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return apl; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { apl = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WordAddinBase()
        {
            // Instance is assigned before anything else in the constructor, so code reached from
            // the rest of construction and from later events can already find it.
            Instance = this;
            PrepareAppDomainEvidence();
            OnConnection += WordAddinBase_OnConnection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WordAddinBase_OnConnection(object application, NetOffice.Tools.ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            LogHelper.LogInfoMsg("控件加载,当前系统位数为{0},操作系统={1},系统语言={2}",
                Environment.Is64BitProcess, 
                Environment.OSVersion.VersionString, 
                CultureInfo.CurrentCulture.DisplayName);
            // Application is read here, in the connection event, rather than in the constructor.
            LogHelper.LogInfoMsg("当前word实例可见性={0},<{1}>", Application.Visible.ToString(), Application.Version);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PrepareAppDomainEvidence()
        {
            var ev = Thread.GetDomain().Evidence;

            try
            {
                // This call only probes whether the domain's evidence lets isolated storage open;
                // on failure, MyComputer zone evidence is written into the AppDomain's private
                // _Evidence field by reflection and the probe is repeated. If that field is
                // absent, GetField returns null and SetValue throws into the inner catch, so
                // construction continues in any case.
                IsolatedStorageFile.GetUserStoreForDomain();
            }
            catch (Exception)
            {
                // Manually set Domain evidence
                try
                {
                    var domainEvidence = new Evidence();
                    // AddHost, not AddHostEvidence<T>: the same host evidence, and Mono has only this form.
                    domainEvidence.AddHost(new Zone(SecurityZone.MyComputer));

                    AppDomain currentDomain = Thread.GetDomain();
                    currentDomain.GetType().GetField("_Evidence", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(currentDomain, domainEvidence);

                    ev = Thread.GetDomain().Evidence;

                    IsolatedStorageFile.GetUserStoreForDomain();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// TaskPanes Collection
        /// </summary>
        public new NetOffice.OfficeApi.Tools.CustomTaskPaneCollection TaskPanes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.TaskPanes; }
        }

        /// <summary>
        /// Factory for creation CustomTaskPane instances
        /// </summary>
        public new NetOffice.OfficeApi.ICTPFactory TaskPaneFactory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.TaskPaneFactory; }
        }

        /// <summary>
        /// Current word application
        /// </summary>
        public new Application Application
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return base.Application; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            // Handlers are keyed by the ribbon control's Id, so each control Id in the ribbon
            // markup needs a registered handler.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    // Plain buttons pass null for the pressed state; OnToggleRibbonAction passes
                    // the toggle's value through the same handler method.
                    handler.OnRibbonAction(control, null);
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                // A missing handler is reported to the user with the control Id rather than
                // failing silently.
                MessageBoxHelper.Show(string.Format(@"找不到按钮{0}的处理方法", control.Id));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnToggleRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool pressed)
        {
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    // Unlike OnRibbonAction, exceptions from toggle handlers are discarded without
                    // logging.
                    handler.OnRibbonAction(control, pressed);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageBoxHelper.Show(string.Format(@"找不到按钮{0}的处理方法", control.Id));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            // With no handler, or when the handler throws, no image is returned.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetImage(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return null;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            // The false fallback means a control without a working handler is shown disabled.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetEnabled(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetPressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            // The false fallback shows a toggle as unpressed.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetPressed(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetLabel(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return null;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetVisible(NetOffice.OfficeApi.IRibbonControl control)
        {
            // The false fallback hides a control whose handler is missing or throws.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.GetVisible(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnComboboxSelectionChange(NetOffice.OfficeApi.IRibbonControl control, string text)
        {
            // With no handler the selection change is dropped without a message.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    handler.OnComboboxSelectionChange(control, text);
                }
                catch (Exception)
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int OnComboboxGetItemCount(NetOffice.OfficeApi.IRibbonControl control)
        {
            // The 0 fallback shows an empty combo box.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.OnComboboxGetItemCount(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return 0;
            }
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string OnComboboxGetItemLabel(NetOffice.OfficeApi.IRibbonControl control, int index)
        {
            // Returns null when no handler is registered or the handler throws.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.OnComboboxGetItemLabel(control, index);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return null;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string OnComboboxGetText(NetOffice.OfficeApi.IRibbonControl control)
        {
            // Returns null when no handler is registered or the handler throws.
            var handler = RibbonHandlerManager.GetHandler(control.Id);
            if (handler != null)
            {
                try
                {
                    return handler.OnComboboxGetText(control);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return null;
            }
            return null;
        }
    }

    /// <summary>
    /// Meant for a using block around bulk document edits; it captures the current cursor and
    /// screen-updating state and forces a wait cursor with updating off.
    /// </summary>
    class WordAppLockScreen: IDisposable
    {
        private NetOffice.WordApi.System system;
        /// <summary>
        /// 原始光标类型
        /// </summary>
        private WdCursorType oriCursorType;
        /// <summary>
        /// 原始屏幕更新状态
        /// </summary>
        private bool oriScreenUpdating;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WordAppLockScreen()
        {
            Application app = WordAddinBase.Instance.Application;
            system = app.System;
            // The previous values are saved before being changed, so nested uses restore
            // correctly: an outer lock saves ScreenUpdating true and sets false, an inner one
            // saves false, the inner Dispose restores false and the outer restores true.
            oriCursorType = system.Cursor;
            oriScreenUpdating = app.ScreenUpdating;

            //锁屏
            system.Cursor = WdCursorType.wdCursorWait;
            app.ScreenUpdating = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // The cursor is restored through the System object captured in the constructor; there
            // is no try/catch, so COM errors here propagate out of Dispose.
            Application app = WordAddinBase.Instance.Application;
            //解锁屏
            system.Cursor = this.oriCursorType;
            app.ScreenUpdating = oriScreenUpdating;
        }
    }
}
