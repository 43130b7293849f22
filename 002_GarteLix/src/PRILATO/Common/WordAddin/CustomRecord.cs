/*
 * Groups every Word edit made inside a using block into one named undo entry, by calling
 * StartCustomRecord in the constructor and EndCustomRecord in Dispose.
 */
using NetOffice.WordApi;
using System;

namespace PRILATO.Common.WordAddin
{
    class CustomRecord : IDisposable
    {
        private UndoRecord undoRecord;
        private bool started = false;

        /// <summary>
        /// 仅当word版本大于等于2010时生效
        /// </summary>
        /// <param name="name"></param>
        public CustomRecord(string name)
        {
            var app= WordAddinBase.Instance.Application;
            var version = WordHelper.GetVersionInt(app);
            // Version 14 is Word 2010. Older versions skip recording altogether, and an unknown
            // version (null) still tries.
            if (version.HasValue && version < 14)
            {
                return;
            }
            this.undoRecord = app.UndoRecord;
            try
            {
                this.undoRecord.StartCustomRecord(name);
                this.started = true;
            }
            catch (Exception exception)
            {
                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(exception);
            }

        }
        public void Dispose()
        {
            // EndCustomRecord is called only when StartCustomRecord succeeded. Errors from
            // disposing the record object are swallowed, including when none was obtained.
            if (this.started)
            {
                this.undoRecord.EndCustomRecord();
            }

            try
            {
                this.undoRecord.Dispose();
            }
            catch
            {
                ;
            }

        }
    }
}
