using System;
using System.Runtime.InteropServices;

namespace Evviria.PDF
{
    /// <summary>
    /// Text page.
    /// </summary>
    public sealed class TextPage
    {
        /// <summary>
        /// Release the unmanaged resources used by the <see cref="TextPage"/> object.
        /// This function should be used when the text page information is no longer needed.
        /// </summary>
        /// <returns>True if releasing the object successfully, otherwise false.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid handle, OOM, etc.</exception>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Release()
        {
            // The link handle is released before the text page handle.
            if (0 != (m_pTextLink))
            {
                int ret = NativeMethods.FSPDF_TextLink_Release((_FSPDF_TEXTLINK*)m_pTextLink);
                if ((int)ErrorCode.Success != ret)
                {
                    NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                    // Returning here leaves the page handle unreleased; a later call retries from
                    // the link step.
                    return false;
                }

                m_pTextLink = 0;
            }
            // Reached only once the link handle is zero, either from the start or after a
            // successful release.
            if (0 != (m_pTextPage))
            {
                int ret = NativeMethods.FSPDF_TextPage_Release((_FSPDF_TEXTPAGE*)m_pTextPage);
                if ((int)ErrorCode.Success != ret)
                {
                    NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                    return false;
                }

                m_pTextPage = 0;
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
            get { return m_pTextPage; }
            set { m_pTextPage = value; }
        }

        /// <summary>
        /// Get or set the unmanaged pointer of the current object.
        /// <para>This pointer is readable and writable.</para>
        /// </summary>
        /// <value>The unmanaged pointer of the current object or 0 means fail to get/set, otherwise means succeed.</value>
        public long linkPointer
        {
            // This is a separate native link handle that shares this object's lifetime and is
            // freed by Release.
            get { return m_pTextLink; }
            set { m_pTextLink = value; }
        }

        private long m_pTextPage;
        private long m_pTextLink;
    }

}
