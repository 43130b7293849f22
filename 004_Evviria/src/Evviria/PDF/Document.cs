using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Evviria.PDF
{
    /// <summary>
    /// Represents a PDF document loaded from the specified file name or a byte stream.
    /// </summary>
    /// <remarks>
    /// This class is a core class. Provides properties and methods to read, create, save an PDF document.
    /// Please refer to the samples on how to use it.
    /// </remarks>
    public sealed partial class Document
    {
        /// <summary>
        /// Close document.
        /// </summary>
        /// <remarks>
        /// This function closes the PDF document and releases all the associated resources.
        /// User should not use or access the document and its related objects anymore.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid handle, etc.</exception>
        public unsafe void Close()
        {
            // A closed or never-opened document reports an invalid handle.
            if (0 == pointer)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return;
            }

            // Attachments are released before the document is closed, and they are released even
            // if the close then fails.
            if (null != m_attachments) {
                NativeMethods.FSPDF_Attachments_Release(m_attachments);
                m_attachments = null;
            }

            int ret = NativeMethods.FSPDF_Doc_Close((_FSCRT_DOCUMENT*)pointer);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            // When the close fails, the file and the handle are kept, so Close can be called
            // again.
            if ((int)ErrorCode.Success != ret)
            {
                return;
            }
            // The file object is released only after the document has closed successfully.
            if (null != m_file) {
                NativeMethods.FSCRT_File_Release(m_file);
                m_file = null;
            }
            pointer = 0;
        }


        /// <summary>
        /// Add or update attachment.
        /// </summary>
        /// <param name="fileInfo">File information of the attachment.</param>
        /// <param name="index">The index of the annotation in set.</param>
        /// <returns>A object of the <see cref="Attachment"/>. It has been attached to the document.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include  
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, invalid file path, invalid file content, etc.</exception>
        public Attachment CreateAttachment(FileInfo fileInfo, int index, [MarshalAs(UnmanagedType.U1)]bool isEmbedded)
        {
            return CreateAttachmentImp(fileInfo, index, isEmbedded);
        }

        /// <summary>
        /// Get or set the unmanaged pointer of the current object.
        /// <para>This pointer is readable and writable.</para>
        /// </summary>
        /// <value>The unmanaged pointer of the current object or 0 means fail to get/set, otherwise means succeed.</value>
        public long pointer
        {
            get { return m_pDoc; }
            set { m_pDoc = value; }
        }

        /// <summary>
        /// Load a PDF page from document.
        /// </summary>
        /// <param name="index">The page index</param>
        /// <param name="loadFlag">The combine value of <see cref="Evviria.PDF.PageLoadFlags"/>.</param>
        /// <param name="pause">A pause interface.</param>
        /// <returns>A PDF page object. Null if error or interrupted by the pause.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include  
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, invalid file path, invalid file content, etc.</exception>
        public unsafe Page LoadPage(int index, uint loadFlag, Pause pause)
        {
            // Annot is bit 2; for example, a loadFlag of 3 (TextOnly|Annot) triggers a probe with
            // a zero page, which must return invalid parameter before the page loads.
            if (0 != ((uint)PageLoadFlags.Annot & loadFlag)) {
                int ret = NativeMethods.FSPDF_Page_LoadAnnots(null);
                NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                if ((int)ErrorCode.Param != ret)
                {
                    return null;
                }
            }
            return LoadPageImp(index, loadFlag, pause);
        }

        private long m_pDoc;    // Unmanaged document.
    }

}
