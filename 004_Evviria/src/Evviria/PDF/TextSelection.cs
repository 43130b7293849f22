using System;
using System.Runtime.InteropServices;

namespace Evviria.PDF
{
    /// <summary>
    /// Text selection.
    /// </summary>
    public sealed class TextSelection
    {
        /// <summary>
        /// Release the unmanaged resources used by the <see cref="TextSelection"/> object.
        /// This function should be used when the text selection information is no longer needed.
        /// </summary>
        /// <returns>True if releasing the object successfully, otherwise false.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid handle, OOM, etc.</exception>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Release()
        {
            // Zero marks a selection with no native handle, so calling Release twice or on an
            // empty object succeeds without a native call.
            if (0 != (m_pTextSelection))
            {
                int ret = NativeMethods.FSPDF_TextSelection_Release((_FSPDF_TEXTSELECTION*)m_pTextSelection);
                if ((int)ErrorCode.Success != ret)
                {
                    NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                    return false;
                }

                // The handle is cleared only after the native release succeeds, so a failed
                // release leaves it set and can be retried.
                m_pTextSelection = 0;
            }
            // The shared error code is reset to success on every successful path, including the
            // no-handle case.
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
            get { return m_pTextSelection; }
            set { m_pTextSelection = value; }
        }

        private long m_pTextSelection;
    }

}
