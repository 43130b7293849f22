/*
 * Asks for a PIN code for a phone number, tagged as Register (0) or ResetPassword (1).
 */
namespace GarteLix.MSG
{
    public enum PINCodePurpose { 
        Register,
        ResetPassword
    }
    public class SendPhonePINCodeREQ
    {
        public string PhoneNumber { get; set; }
        public PINCodePurpose Purpose { get; set; }
    }

    public class SendPhonePINCodeANS
    {
    }
}
