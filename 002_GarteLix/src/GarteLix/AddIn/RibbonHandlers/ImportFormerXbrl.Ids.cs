namespace GarteLix.Addin.RibbonHandlers
{
    partial class ImportFormerXbrl
    {
        /// <summary>
        /// Ribbon id of 导入往期数据 (import an earlier XBRL, keeping existing data).
        /// </summary>
        private const string ADDIN_ARM_RIBBON_ID = "btnImportFormerXbrl";

        /// <summary>
        /// Its icon: the one of 导入XBRL (ImportXbrl).
        /// </summary>
        private const string IMPORT_XBRL_IMAGE = "download_red16.png";
    }
}
