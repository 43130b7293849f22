/*
 * Reads and writes named string variables through OfficeInteropeRepository, with each call
 * building its own repository instance. Reading loads every stored entry and matches by name.
 * Writing saves a one-entry list under the repository's shared lock and reports the outcome as a
 * boolean instead of throwing.
 */
using Nordalio;

namespace OfficeInteropeLibrary
{
    using System;
    using System.Collections.Generic;
    using IxlaLix.ReportSystem.Common;
    using System.Linq;

    /// <summary>
    /// 类的说明：Word/Excel加载项跨组件参数传递类。
    /// </summary>
    public class VariableTransport
    {
        /// <summary>
        /// 获取变量值
        /// </summary>
        /// <param name="variableName">变量名</param>
        /// <returns>变量值</returns>
        public static string GetValue(string variableName)
        {
            // Stays null when no entry has the given name, so unknown variables yield null rather
            // than an exception.
            string vStrResult = null;
            var vornRepository = new OfficeInteropeRepository();
            // Filtering happens in memory over all entries; if names repeat, the first one the
            // repository returns wins. Reads take no lock.
            var vobjOfficeInterope =
                vornRepository.GetAllOfficeInteropes()
                    .Where(o => o.VariableName == variableName)
                    .FirstOrDefault();
            if (vobjOfficeInterope != null)
            {
                vStrResult = vobjOfficeInterope.VariableValue;
            }
            return vStrResult;
        }

        /// <summary>
        /// 设定变量值
        /// </summary>
        /// <param name="variableName">变量名</param>
        /// <param name="variableValue">变量值</param>
        /// <param name="logHelper">日志帮助类实例</param>
        /// <returns>true:执行成功，false:执行失败。</returns>
        public static bool SetValue(string variableName, string variableValue, INordalioHelper logHelper = null)
        {
            try
            {
                var vornRepository = new OfficeInteropeRepository();
                // SyncRoot is static, so writes from any caller in this process are serialized,
                // whichever repository instance they use.
                lock (OfficeInteropeRepository.SyncRoot)
                    vornRepository.SaveAllOfficeInteropes(new List<OfficeInterope>
                    {
                        new OfficeInterope
                        {
                            VariableName = variableName,
                            VariableValue = variableValue,
                        }
                    });
                return true;
            }
            catch (Exception vexError)
            {
                // Without a helper the error is swallowed, and false is the only signal.
                if (logHelper != null)
                    logHelper.LogErrMsg(vexError, "VariableTransport.SetValue");
                return false;
            }
        }
    }
}
