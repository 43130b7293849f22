using System.Runtime.InteropServices;
using System.IO;

namespace Evviria
{
    /// <summary>
    /// The file interface used to read or write buffers (byte array).
    /// </summary>
    internal sealed partial class File
    {
        /// <summary>
        /// Construct an object.
        /// </summary>
        public unsafe File()
        {
            // A new object owns neither a native file nor a handler until Create is called.
            m_pFile = 0;
            m_pFileRW = null;
        }

        /// <summary>
        /// Creates a file from a byte stream.
        /// </summary>
        /// <param name="stream">A byte stream will be created a file. The parameter <paramref name="stream"/> must be readable and seekable.</param>
        public void Create(Stream stream)
        {
            // A null stream records an invalid-parameter error and returns without throwing; there
            // is no other result.
            if (null == stream)
            {
                NativeMethods.Util_SetErrorCodeFromGSDK((int)ErrorCode.Param);
                return;
            }
            CreateGSDKFile(stream);
        }

        /// <summary>
        /// Creates a file from specified file.
        /// </summary>
        /// <param name="file">File information contains the path of the file which will create to a file.</param>
        public void Create(FileInfo file)
        {
            if (null == file)
            {
                NativeMethods.Util_SetErrorCodeFromGSDK((int)ErrorCode.Param);
                return;
            }
            CreateGSDKFile(file);
        }

        /// <summary>
        /// Release the file object.
        /// This function should be used when the object is no longer needed.
        /// </summary>
        /// <returns>True if releasing the object successfully, otherwise false.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Release() {
            // When a native file exists, releasing it also drops the handler reference without
            // freeing the handler directly.
            if (0 != m_pFile)
            {
                int iRet = NativeMethods.FSCRT_File_Release((_FSCRT_FILE*)m_pFile);
                NativeMethods.Util_SetErrorCodeFromGSDK(iRet);
                if ((int)ErrorCode.Success != iRet)
                {
                    // On failure both handles are kept so that Release can be retried.
                    return false;
                }
                m_pFile = 0;
                m_pFileRW = null;
            }
            // This branch is reached only when there is a handler but no native file; the handler
            // is cleaned up and then deleted.
            if (null != m_pFileRW) {
                CFS_FileHandler* pTmpFile = m_pFileRW;
                NativeMethods.va(pTmpFile);
                NativeMethods.delete(pTmpFile);
                m_pFileRW = null;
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
            get { return m_pFile; }
            set { m_pFile = value; }
        }

        /// <summary>
        /// Unmanaged file.
        /// </summary>
        private long m_pFile;
        /// <summary>
        /// This is a raw native pointer owned by this object and freed in Release.
        /// </summary>
        private unsafe CFS_FileHandler* m_pFileRW;
    }

}
