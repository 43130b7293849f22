using System;
using System.Linq;
using System.Windows.Forms;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Imports an XBRL instance into a context report: every item mapping takes the value of the
    /// fact of its element (in its context, when it names one).
    /// </summary>
    public static class ImportXbrlFunc
    {
        /// <summary>
        /// True while an import writes into the document; the floating menu ignores the control
        /// events that the import raises.
        /// </summary>
        public static bool IsImportingXbrl { get; private set; }

        /// <summary>
        /// Asks for the instance file and imports it. With keepExistingData, controls that already
        /// hold a value keep it.
        /// </summary>
        public static void ImportToCurrentDoc(Document wordDoc, bool keepExistingData)
        {
            string path;
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "XBRL实例文档|*.xbrl;*.xml";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                path = dialog.FileName;
            }
            try
            {
                int count = Import(wordDoc, path, keepExistingData);
                MessageBoxHelper.Show(count > 0 ? "导入成功" : "没有导入任何数据");
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "导入XBRL实例文档出错");
                MessageBoxHelper.Show("导入XBRL实例文档出错：" + ex.Message);
            }
        }

        /// <summary>
        /// Writes the instance's facts into the mapped controls and returns how many controls were
        /// written.
        /// </summary>
        internal static int Import(Document wordDoc, string xbrlPath, bool keepExistingData)
        {
            var xbrlInstance = new XbrlInstance(xbrlPath);
            var items = xbrlInstance.FetchAllItems();
            var xbrlMapping = new XbrlMapping(wordDoc);
            var ccs = WordHelper.GetAllContentControlsDic(wordDoc);
            int count = 0;
            IsImportingXbrl = true;
            try
            {
                using (new TurnOffContentControlAddFobidden())
                {
                    foreach (var mapping in xbrlMapping.ItemMappings)
                    {
                        ContentControl cc;
                        if (!ccs.TryGetValue(mapping.CCid, out cc))
                        {
                            continue;
                        }
                        // EleName is the element's name without namespace; a prefixed one matches too.
                        var fact = items.FirstOrDefault(i => (i.QualifiedName.Name == mapping.EleName || i.Name == mapping.EleName)
                            && (string.IsNullOrEmpty(mapping.ContextId) || i.ContextRefName == mapping.ContextId));
                        if (fact == null)
                        {
                            continue;
                        }
                        if (keepExistingData && XbrlUtils.GetCCValue(cc) != "" && XbrlUtils.GetCCValue(cc) != "false")
                        {
                            continue;
                        }
                        XbrlUtils.SetCCValue(cc, fact.Value);
                        count++;
                    }
                }
            }
            finally
            {
                IsImportingXbrl = false;
            }
            return count;
        }
    }
}
