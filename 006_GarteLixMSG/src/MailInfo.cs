/*
 * Holds the shipping details attached to an invoice: a nullable mailing time, a tracking number
 * and a remark.
 */
using System;

namespace GarteLix.MSG
{
    public class MailInfo
    {
        public DateTime? MailTime { get; set; }
        public String TrackingNumber { get; set; }
        public String Remark { get; set; }
    }
}
