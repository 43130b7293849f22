namespace PRILATO.Common.Localization
{
    /// <summary>Texts of the bug-report dialog (Chinese UI).</summary>
    public static class Lang
    {
        public static string 报告的Bug_单次文件最大为10M_请压缩后上传 { get { return "单次上传的文件最大为10M，请压缩后上传。"; } }
        public static string 报告的Bug_描述_TXT_和附件不能为空 { get { return "问题描述和附件不能都为空。"; } }
        /// <summary>Folder of the attachments inside the report's zip file.</summary>
        public static string 报告的Bug_附件目录 { get { return "附件"; } }
        public static string 报告的Bug_反馈成功 { get { return "反馈成功，感谢您的反馈！"; } }
        public static string 报告的Bug_反馈失败 { get { return "反馈问题失败"; } }
        public static string 报告的Bug_反馈失败_请联系管理员 { get { return "反馈失败，请联系管理员。"; } }
    }
}
