/*
 * Converts content control id strings to signed sdt id values and back, keeping the same 32 bits.
 */
using DocumentFormat.OpenXml.Office2010.Word;

namespace PRILATO.Common.WordAddin
{
    internal class SdtIdHelper
    {
        public static int ConvertCCIdToSdtIdVal(string ccId)
        {
            uint code;
            if (uint.TryParse(ccId, out code))
            {
                // "4294967295" gives -1, and ConvertSdtIdValToCCId(-1) returns "4294967295";
                // non-numeric text gives 0.
                return (int)code;
            }

            return 0;
        }
        public static string ConvertSdtIdValToCCId(int sdtIdVal)
        {
            return ((uint)sdtIdVal).ToString();
        }
    }
}
