/*
 * Resets a password from a phone number and PIN code plus the new password; the reply is empty.
 */
namespace GarteLix.MSG
{
    public class ResetPasswordREQ
    {
        public string PhoneNumber { get; set; }
        public string PinCode { get; set; }
        public string Password { get; set; }
    }

    public class ResetPasswordANS
    {
    }
}
