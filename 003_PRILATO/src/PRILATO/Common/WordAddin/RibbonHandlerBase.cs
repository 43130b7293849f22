/*
 * Base for ribbon control handlers: a subclass supplies the click action, the icon and the control
 * ids it owns, and may override the state, label and combobox callbacks, whose defaults give an
 * enabled, unpressed, visible control with an empty list. RefreshRibbon invalidates each owned id
 * on the shared add-in ribbon so Office asks the callbacks again.
 */
using PRILATO.Common.Utils.Logger;
using NetOffice.OfficeApi;
using System;
using System.Drawing;

namespace PRILATO.Common.WordAddin
{
    internal abstract class RibbonHandlerBase
    {
        /// <summary>
        /// 按钮被按下的时候触发
        /// </summary>
        public abstract void OnRibbonAction(IRibbonControl control, bool? pressed = null);

        /// <summary>
        /// 获取按钮图标的方法
        /// </summary>
        public abstract Bitmap GetImage(IRibbonControl control);

        /// <summary>
        /// GetEnabled回调 - 菜单项根据ID加载，其他类型需要重写此方法进行加载。
        /// </summary>
        public virtual bool GetEnabled(IRibbonControl control)
        {
            return true;
        }

        /// <summary>
        /// GetPressed回调 - 菜单项根据ID加载，其他类型需要重写此方法进行加载。
        /// </summary>
        public virtual bool GetPressed(IRibbonControl control)
        {
            return false;
        }
        /// <summary>
        /// GetLabel回调 - 菜单项根据ID加载，其他类型需要重写此方法进行加载。
        /// </summary>
        public virtual string GetLabel(IRibbonControl control)
        {
            return null;
        }
        /// <summary>
        /// Visible回调 - 菜单项根据ID加载，其他类型需要重写此方法进行加载。
        /// </summary>
        public virtual bool GetVisible(IRibbonControl control)
        {
            return true;
        }

        public virtual void OnComboboxSelectionChange(IRibbonControl control, string text)
        {
        }

        public virtual int OnComboboxGetItemCount(IRibbonControl control)
        {
            // Zero items leaves the combobox list empty until a subclass overrides this.
            return 0;
        }

        public virtual string OnComboboxGetItemLabel(IRibbonControl control, int index)
        {
            return null;
        }

        public virtual string OnComboboxGetText(IRibbonControl control)
        {
            return null;
        }

        public void RefreshRibbon()
        {
            // With no ids listed, nothing is invalidated.
            if (RibbonIds == null) return;
            foreach (var ribbonId in RibbonIds)
            {
                // Each id is invalidated on its own, so a failure on one is logged and the rest
                // are still refreshed.
                try
                {
                    WordAddinBase.Instance.RibbonUI.InvalidateControl(ribbonId);
                }
                catch (Exception ex)
                {
                    ex.LogErrMsg();
                }
            }
        }

        /// <summary>
        /// Control ids this handler serves; RefreshRibbon invalidates exactly these.
        /// </summary>
        public abstract string[] RibbonIds { get; }
    }
}
