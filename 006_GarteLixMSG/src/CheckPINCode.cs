/*
 * Checks a PIN code for a phone number; the reply only reports whether it is valid.
 */
namespace GarteLix.MSG
{
    public class CheckPINCodeREQ
    {
        public string PhoneNumber { get; set; }
        public string PinCode { get; set; }
    }

    public class CheckPINCodeANS
    {
        public bool IsValid { get; set; }
    }
}
