using System;
using System.Runtime.InteropServices;

namespace Evviria.PDF
{
    /// <summary>
    /// A generic PDF page.
    /// <para>A PDF page has a width and a height and retains zero or more content objects that can be rendered or displayed in whole or in part.</para> 
    /// <para>The page also has zero or more annotations that provide extra content and information about auxiliary items within the page.</para>
    /// </summary>
    /// <remarks>
    /// Please refer to the samples on how to use it. This class is a core class. It provides many properties and methods to 
    /// help user to render the page, get page information, read annotations, edit annotations, etc.
    /// </remarks>
    public sealed partial class Page
    {
        /// <summary>
        /// Close a page.
        /// </summary>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid handle, OOM, unsupported, etc.</exception>
        /// <remarks>
        /// After close page, user should not use or access the page and its related resources anymore.
        /// </remarks>
        public unsafe void Close()
        {
            // Closing an already closed page reports an invalid handle instead of calling into
            // native code.
            if (0 == pointer)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return;
            }
            // Annotations are unloaded before the page is cleared. The unload result is ignored,
            // and only the clear result is recorded.
            NativeMethods.FSPDF_Page_UnloadAnnots((_FSCRT_PAGE*)pointer);
            NativeMethods.Util_SetErrorCodeFromGSDK(NativeMethods.FSPDF_Page_Clear((_FSCRT_PAGE*)pointer));
            // The handle is zeroed even if the clear fails, so the page cannot be closed twice.
            pointer = 0;
        }

        /// <summary>
        /// Get or set the unmanaged pointer of the current object.
        /// <para>This pointer is readable and writable.</para>
        /// </summary>
        /// <value>The unmanaged pointer of the current object or 0 means fail to get/set, otherwise means succeed.</value>
        public long pointer
        {
            set { m_pPage = value; }
            get { return m_pPage; }
        }

        /// <summary>
        /// Render a page to a pixel source with the specified transformation matrix.
        /// </summary>
        /// <param name="pxsrc">The destination pixel source.</param>
        /// <param name="displayMatrix">The display transform matrix.</param>
        /// <param name="renderFlags">A combination value of the <see cref="Evviria.PDF.RenderFlags"/>.</param>
        /// <param name="pause">A pause interface.</param>
        /// <returns>
        /// True if success, false means fail to render page or user has called <see cref="Evviria.PDF.Page.Close"/> 
        /// to close the page before the parsing is completed.
        /// </returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include
        /// invalid parameter, OOM, unsupported, etc.</exception>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool RenderPage(PixelSource pxsrc, Matrix displayMatrix, uint renderFlags, Pause pause)
        {
            // Both a null pixel source and a null matrix report an invalid parameter without
            // rendering.
            if (null != pxsrc && null != displayMatrix) {
                int ret = GetRenderBitmapData(pxsrc, displayMatrix, renderFlags);
                NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                return ((int)ErrorCode.Success == ret);
            }
            NativeMethods.Util_SetErrorCodeFromGSDK((int)ErrorCode.Param);
            return false;
        }

        // Check whether the annotations are loaded or not.
        // If it has not been loaded, try to load it.
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsAnnotLoaded() {
            // The load happens at most once. After a failure the flag stays false, so the next
            // call tries again.
            if (false == m_bIsAnnotLoaded) {
                int ret = NativeMethods.FSPDF_Page_LoadAnnots((_FSCRT_PAGE*)pointer);
                NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                if ((int)ErrorCode.Success != ret)
                {
                    return false;
                }
                m_bIsAnnotLoaded = true;
            }
            return true;
        }

        /// <summary>
        /// m_bIsAnnotLoaded is not reset in Close.
        /// </summary>
        private long m_pPage;   // Unmanaged page.
        /// <exclude/>
        /// <summary>
        /// Annotations are loaded or not while page loading.
        /// </summary>
        private bool  m_bIsAnnotLoaded;  
    }

}
