/*
 * Groups the Word edits made inside a using block into one undo step: the constructor starts a
 * custom undo record when the version check passes, and Dispose ends it and releases it, so
 * callers must dispose.
 */
using System;
using PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 用于自定义多个操作包含到一个撤销记录里
    /// 在using范围内对offices文档操作
    /// 比如删除文本后添加内容，只有一步撤销
    /// </summary>
    internal class CustomRecord : IDisposable
    {
        /// <summary>
        /// 记录对象
        /// </summary>
        private UndoRecord undoRecord;

        /// <summary>
        /// 已开始
        /// </summary>
        private bool started = false;

        /// <summary>
        /// 构造一个自定义记录对象
        /// </summary>
        /// <param name="name">撤销记录名称</param>
        public CustomRecord(string name)
        {
            NetOffice.WordApi.Application app = WordAddinBase.Instance.Application;
            // Below version 14 no record is fetched or started, so Dispose ends nothing.
            if (!(WordHelper.GetVersionInt(app) < 14))
            {
                undoRecord = ((_Application)app).UndoRecord;
                try
                {
                    undoRecord.StartCustomRecord(name);
                    // Set only after the start call returns, so a failed start is never ended.
                    started = true;
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (started)
            {
                undoRecord.EndCustomRecord();
            }
            try
            {
                // Errors while releasing are swallowed, so Dispose never throws from here.
                undoRecord.Dispose();
            }
            catch { }
        }
    }
}
