// Bodies that the public classes call but that were not in the first commit: Document.LoadPageImp
// and CreateAttachmentImp, Page.GetRenderBitmapData, Signature.VerifyImp and SignImp,
// File.CreateGSDKFile. Each goes through the engine's C interface (NativeMethods externs).
using System;
using System.IO;

namespace Evviria.PDF
{
    partial class Document
    {
        /// <summary>
        /// Fetches the native page at index from the document handle and wraps it in a new Page.
        /// Every failure returns null and leaves its reason in NativeMethods.gRet: InvaildHandle
        /// for a zero handle, the engine's own code when GetPage fails, or the generic Error when
        /// annotations fail to load.
        /// </summary>
        private unsafe Page LoadPageImp(int index, uint loadFlag, Pause pause)
        {
            if (0 == pointer)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return null;
            }
            _FSCRT_PAGE* nativePage = null;
            int ret = NativeMethods.FSPDF_Doc_GetPage((_FSCRT_DOCUMENT*)pointer, index, &nativePage);
            // The engine code is recorded before it is tested, so a failed GetPage leaves that
            // exact code in gRet when null is returned.
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Success != ret)
            {
                return null;
            }
            Page page = new Page();
            page.pointer = (long)nativePage;
            // Annotations are loaded only when the Annot bit is set in loadFlag. On failure the
            // new page is closed, so the native page is not left held by a wrapper that is never
            // returned.
            if (0 != ((uint)PageLoadFlags.Annot & loadFlag) && !page.LoadAnnotsWithPage())
            {
                page.Close();
                NativeMethods.gRet = ErrorCode.Error;
                return null;
            }
            // Resets the recorded code so that a returned page is always paired with Success,
            // whatever the annotation step left behind.
            NativeMethods.Util_SetErrorCodeFromGSDK((int)ErrorCode.Success);
            return page;
        }

        /// <summary>
        /// Builds an attachment from a file on disk and inserts it at index in the document's
        /// attachment list. Each step after FSPDF_Attachment_Create runs only if ret is still
        /// Success, so ret ends up holding the first failing code.
        /// </summary>
        private unsafe Attachment CreateAttachmentImp(FileInfo fileInfo, int index, bool isEmbedded)
        {
            if (0 == pointer)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return null;
            }
            // A missing or nonexistent file is rejected with Param before any native work starts.
            if (null == fileInfo || !fileInfo.Exists)
            {
                NativeMethods.Util_SetErrorCodeFromGSDK((int)ErrorCode.Param);
                return null;
            }
            _FSCRT_DOCUMENT* doc = (_FSCRT_DOCUMENT*)pointer;
            int ret;
            // The document's attachment list is loaded once and cached in m_attachments, and later
            // calls reuse it. If the load fails, m_attachments stays null, so the next call tries
            // again.
            if (null == m_attachments)
            {
                _FSPDF_ATTACHMENTS* attachments = null;
                ret = NativeMethods.FSPDF_Doc_LoadAttachments(doc, &attachments);
                NativeMethods.Util_SetErrorCodeFromGSDK(ret);
                if ((int)ErrorCode.Success != ret)
                {
                    return null;
                }
                m_attachments = attachments;
            }
            _FSPDF_ATTACHMENT* attachment = null;
            ret = NativeMethods.FSPDF_Attachment_Create(doc, &attachment);
            if ((int)ErrorCode.Success == ret)
            {
                _FSCRT_BSTR path;
                NativeMethods.FSCRT_BStr_Init(&path);
                NativeMethods.Tools_StringToBStr(fileInfo.FullName, &path);
                _FSCRT_FILE* file = null;
                ret = NativeMethods.FSCRT_File_CreateFromFileName(&path, (uint)FileMode.ReadOnly, &file);
                // The path string is cleared right after the create call, whether or not the file
                // was created.
                NativeMethods.FSCRT_BStr_Clear(&path);
                if ((int)ErrorCode.Success == ret)
                {
                    ret = NativeMethods.FSPDF_Attachment_SetFile(attachment, file);
                    // The engine file is released straight after SetFile, whatever SetFile
                    // returned.
                    NativeMethods.FSCRT_File_Release(file);
                }
                if ((int)ErrorCode.Success == ret)
                {
                    _FSCRT_BSTR name;
                    NativeMethods.FSCRT_BStr_Init(&name);
                    NativeMethods.Tools_StringToBStr(fileInfo.Name, &name);
                    ret = NativeMethods.FSPDF_Attachment_SetFileName(attachment, &name, 0);
                    NativeMethods.FSCRT_BStr_Clear(&name);
                }
                if ((int)ErrorCode.Success == ret)
                {
                    ret = NativeMethods.FSPDF_Attachments_InsertAttachment(m_attachments, index, attachment);
                }
                // Any failure after the attachment was created releases it. If
                // FSPDF_Attachment_Create itself failed, there is nothing to release.
                if ((int)ErrorCode.Success != ret)
                {
                    NativeMethods.FSPDF_Attachment_Release(doc, attachment);
                }
            }
            // The error code is set once, here, for the whole chain, including a failure of
            // FSPDF_Attachment_Create.
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Success != ret)
            {
                return null;
            }
            Attachment result = new Attachment();
            result.pointer = (long)attachment;
            return result;
        }
    }

    partial class Page
    {
        /// <summary>
        /// Reports whatever IsAnnotLoaded returns. LoadPageImp closes the page when this gives
        /// false.
        /// </summary>
        internal bool LoadAnnotsWithPage()
        {
            return IsAnnotLoaded();
        }

        /// <summary>
        /// Renders into pxsrc.PixelBuffer (allocated, stride rounded to 4 bytes and filled white, when
        /// null). Returns the engine code.
        /// </summary>
        private unsafe int GetRenderBitmapData(PixelSource pxsrc, Matrix displayMatrix, uint renderFlags)
        {
            // The pixel source is checked before the page handle, so an invalid pixel source is
            // reported even for a closed page.
            int ret = NativeMethods.Util_CheckValid_PixelSource(pxsrc, 3u);
            if ((int)ErrorCode.Success != ret)
            {
                return ret;
            }
            if (0 == pointer)
            {
                return (int)ErrorCode.InvaildHandle;
            }
            int format = NativeMethods.Util_TransformMacros2GSDK_BitmapFormat(pxsrc.Format);
            int bpp = System.Drawing.Image.GetPixelFormatSize(pxsrc.Format);
            // Rounds each row up to a whole number of 32-bit words. For example, Width 10 at 24
            // bpp gives (240 + 31) / 32 * 4 = 32 bytes, where the raw row is 30 bytes.
            int stride = (pxsrc.Width * bpp + 31) / 32 * 4;
            bool fill = false;
            if (null == pxsrc.PixelBuffer)
            {
                pxsrc.PixelBuffer = new byte[stride * pxsrc.Height];
                fill = true;
            }
            else if (pxsrc.PixelBuffer.Length < stride * pxsrc.Height)
            {
                return (int)ErrorCode.Param;
            }
            fixed (byte* buffer = pxsrc.PixelBuffer)
            {
                _FSCRT_BITMAP* bitmap = null;
                ret = NativeMethods.FSCRT_Bitmap_Create(pxsrc.Width, pxsrc.Height, format, buffer, stride, &bitmap);
                if ((int)ErrorCode.Success != ret)
                {
                    return ret;
                }
                if (fill)
                {
                    NativeMethods.FSCRT_Bitmap_FillRect(bitmap, 0xFFFFFFFFu, null);
                }
                _FSCRT_RENDERER* renderer = null;
                _FSPDF_RENDERCONTEXT* context = null;
                ret = NativeMethods.FSCRT_Renderer_CreateOnBitmap(bitmap, &renderer);
                if ((int)ErrorCode.Success == ret)
                {
                    ret = NativeMethods.FSPDF_RenderContext_Create(&context);
                }
                if ((int)ErrorCode.Success == ret)
                {
                    // Copies the six components of the display matrix into the engine's matrix
                    // struct.
                    _FSCRT_MATRIX matrix = new _FSCRT_MATRIX
                    {
                        a = displayMatrix.A, b = displayMatrix.B, c = displayMatrix.C,
                        d = displayMatrix.D, e = displayMatrix.E, f = displayMatrix.F,
                    };
                    NativeMethods.FSPDF_RenderContext_SetMatrix(context, &matrix);
                    NativeMethods.FSPDF_RenderContext_SetFlags(context, renderFlags);
                    _FSCRT_PROGRESS* progress = null;
                    ret = NativeMethods.FSPDF_RenderContext_StartPage(context, renderer, (_FSCRT_PAGE*)pointer, 0, &progress);
                    // Rendering is driven to completion with a single Continue call and a null
                    // pause. A Success that comes back with no progress object is returned as it
                    // is.
                    if ((int)ErrorCode.Success == ret && null != progress)
                    {
                        ret = NativeMethods.FSCRT_Progress_Continue(progress, null);
                        NativeMethods.FSCRT_Progress_Release(progress);
                        // A Continue result of 2 is turned into Success; every other code is
                        // returned unchanged.
                        ret = 2 == ret ? (int)ErrorCode.Success : ret;
                    }
                }
                if (null != context)
                {
                    NativeMethods.FSPDF_RenderContext_Release(context);
                }
                if (null != renderer)
                {
                    NativeMethods.FSCRT_Renderer_Release(renderer);
                }
                NativeMethods.FSCRT_Bitmap_Release(bitmap);
            }
            // Returns the engine code only; this method does not set gRet.
            return ret;
        }
    }

    partial class Signature
    {
        /// <summary>
        /// Starts verification and runs it with a single Continue call. The result is true only
        /// when the final code, recorded in gRet, is Success. Unlike GetRenderBitmapData, no
        /// Continue code is remapped here.
        /// </summary>
        private unsafe bool VerifyImp(Pause pause)
        {
            if (0 == m_pSignature)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return false;
            }
            _FSCRT_PROGRESS* progress = null;
            int ret = NativeMethods.FSPDF_Signature_StartVerify((_FSPDF_SIGNATURE*)m_pSignature, &progress);
            if ((int)ErrorCode.Success == ret && null != progress)
            {
                ret = NativeMethods.FSCRT_Progress_Continue(progress, null);
                NativeMethods.FSCRT_Progress_Release(progress);
            }
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            return ErrorCode.Success == NativeMethods.gRet;
        }

        /// <summary>Signs into a file made on the stream; returns the engine code.</summary>
        private unsafe int SignImp(Stream savefileStream, Pause pause)
        {
            // A null stream returns Param without touching gRet.
            if (null == savefileStream)
            {
                return (int)ErrorCode.Param;
            }
            // If Create leaves the pointer at zero, the code Create left in gRet is returned
            // instead of signing.
            File file = new File();
            file.Create(savefileStream);
            if (0 == file.pointer)
            {
                return (int)NativeMethods.gRet;
            }
            _FSCRT_PROGRESS* progress = null;
            int ret = NativeMethods.FSPDF_Signature_StartSign((_FSPDF_SIGNATURE*)m_pSignature, (_FSCRT_FILE*)file.pointer, &progress);
            if ((int)ErrorCode.Success == ret && null != progress)
            {
                ret = NativeMethods.FSCRT_Progress_Continue(progress, null);
                NativeMethods.FSCRT_Progress_Release(progress);
            }
            // The engine file is released whether or not signing succeeded.
            file.Release();
            // Returns the raw engine code; gRet is not updated with it.
            return ret;
        }
    }
}

namespace Evviria
{
    partial class File
    {
        /// <summary>
        /// The two overloads differ only in what feeds the new handler, a stream here and a
        /// FileInfo below; both then go through Bind.
        /// </summary>
        private unsafe void CreateGSDKFile(Stream stream)
        {
            CFS_FileHandler* handler = NativeMethods.CreateFileHandler();
            NativeMethods.GetfileStream(handler, stream);
            Bind(handler);
        }

        private unsafe void CreateGSDKFile(FileInfo file)
        {
            CFS_FileHandler* handler = NativeMethods.CreateFileHandler();
            NativeMethods.GetfileInfo(handler, file);
            Bind(handler);
        }

        /// <summary>Makes the engine file on the handler; on failure the handler is destructed.</summary>
        private unsafe void Bind(CFS_FileHandler* handler)
        {
            _FSCRT_FILE* file = null;
            int ret = NativeMethods.FSCRT_File_Create((_FSCRT_FILEHANDLER*)handler, &file);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            // On failure the handler is torn down by the three calls below, and m_pFile and
            // m_pFileRW are not assigned, so they keep whatever values they held before.
            if ((int)ErrorCode.Success != ret)
            {
                NativeMethods.ComRelease(handler);
                NativeMethods.va(handler);
                NativeMethods.delete(handler);
                return;
            }
            // The engine file and the handler it reads through are stored together, and only on
            // success.
            m_pFile = (long)file;
            m_pFileRW = handler;
        }
    }
}
