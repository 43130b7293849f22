/*
 * Shows Word's wait cursor and stops screen updates, saving the prior values so Dispose can put
 * them back; a using block restores them even when the enclosed work throws.
 */
using System;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 锁屏类，构造函数锁屏，Dispose 时恢复锁屏前状态
    /// </summary>
    class WordAppLockScreen: IDisposable
    {
        NetOffice.WordApi.System system;

        WdCursorType oriCursorType;
        bool oriScreenUpdating;
        public WordAppLockScreen()
        {
            NetOffice.WordApi.Application wordApp = WordAddinBase.Instance.Application;
            system = wordApp.System;
            oriCursorType = system.Cursor;
            oriScreenUpdating = wordApp.ScreenUpdating;

            system.Cursor = WdCursorType.wdCursorWait;
            wordApp.ScreenUpdating = false;
        }

        public void Dispose()
        {
            // The application is fetched again here, while the cursor goes back through the System
            // object kept from construction.
            NetOffice.WordApi.Application wordApp = WordAddinBase.Instance.Application;
            system.Cursor = oriCursorType;
            wordApp.ScreenUpdating = oriScreenUpdating;
        }
    }
}
