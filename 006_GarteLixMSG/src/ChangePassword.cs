/*
 * The request carries the user name with the current and new passwords, and the reply has no
 * fields.
 */
using System;

namespace GarteLix.MSG
{
    public class ChangePasswordREQ
    {
        public String UserName { get; set; }
        public string CurrentPassword { get; set; }
        public String NewPassword { get; set; }
    }
    public class ChangePasswordANS { }
}
