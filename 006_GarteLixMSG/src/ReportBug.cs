/*
 * Carries a user name, a description and raw attachment bytes; the reply has no fields.
 */
using System;

namespace GarteLix.MSG
{
    public class ReportBugREQ
    {
        public String UserName { get; set; }
        public string Description { get; set; }
        public byte[] AttachmentContent { get; set; }//附件内容,为了简化，只能上传附件（一个附件总共不超过4M）
    }

    public class ReportBugANS { }
}
