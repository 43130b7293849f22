using System;
using System.Runtime.InteropServices;

namespace Evviria.PDF
{
    /// <summary>
    /// Text search.
    /// </summary>
    public sealed class TextSearch
    {
        /// <summary>
        /// Release the unmanaged resources used by the <see cref="TextSearch"/> object.
        /// This function should be used when the text search information is no longer needed.
        /// </summary>
        /// <returns>True if releasing the object successfully, otherwise false.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid handle, OOM, etc.</exception>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Release()
        {
            // Zero means there is no native search handle, so repeated calls skip the native
            // release and still report success.
            if (0 != (m_pTextSearch))
            {
                int ret = NativeMethods.FSPDF_TextSearch_Release((_FSPDF_TEXTSEARCH*)m_pTextSearch);
                if ((int)ErrorCode.Success != ret)
                {
                    NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                    return false;
                }

                // The handle is kept when the native release fails, so the caller can retry.
                m_pTextSearch = 0;
            }
            NativeMethods.Util_SetErrorCodeFromGSDK((int)ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// Get or set the unmanaged pointer of the current object.
        /// <para>This pointer is readable and writable.</para>
        /// </summary>
        /// <value>The unmanaged pointer of the current object or 0 means fail to get/set, otherwise means succeed.</value>
        public long pointer
        {
            get { return m_pTextSearch; }
            set { m_pTextSearch = value; }
        }

        private long m_pTextSearch;
    }

}
