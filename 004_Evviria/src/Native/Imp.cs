// Bodies that the public classes call but that were not in the first commit: Document.LoadPageImp
// and CreateAttachmentImp, Page.GetRenderBitmapData, Signature.VerifyImp and SignImp,
// File.CreateGSDKFile. Each goes through the engine's C interface (Module1 externs).
using System;
using System.IO;

namespace Evviria.PDF
{
    partial class Document
    {
        private unsafe Page LoadPageImp(int index, uint loadFlag, Pause pause)
        {
            if (0 == pointer)
            {
                Module1.gRet = ErrorCode.InvaildHandle;
                return null;
            }
            _FSCRT_PAGE* nativePage = null;
            int ret = Module1.FSPDF_Doc_GetPage((_FSCRT_DOCUMENT*)pointer, index, &nativePage);
            Module1.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Success != ret)
            {
                return null;
            }
            Page page = new Page();
            page.pointer = (long)nativePage;
            if (0 != ((uint)PageLoadFlags.Annot & loadFlag) && !page.LoadAnnotsWithPage())
            {
                page.Close();
                Module1.gRet = ErrorCode.Error;
                return null;
            }
            Module1.Util_SetErrorCodeFromGSDK((int)ErrorCode.Success);
            return page;
        }

        private unsafe Attachment CreateAttachmentImp(FileInfo fileInfo, int index, bool isEmbedded)
        {
            if (0 == pointer)
            {
                Module1.gRet = ErrorCode.InvaildHandle;
                return null;
            }
            if (null == fileInfo || !fileInfo.Exists)
            {
                Module1.Util_SetErrorCodeFromGSDK((int)ErrorCode.Param);
                return null;
            }
            _FSCRT_DOCUMENT* doc = (_FSCRT_DOCUMENT*)pointer;
            int ret;
            if (null == m_attachments)
            {
                _FSPDF_ATTACHMENTS* attachments = null;
                ret = Module1.FSPDF_Doc_LoadAttachments(doc, &attachments);
                Module1.Util_SetErrorCodeFromGSDK(ret);
                if ((int)ErrorCode.Success != ret)
                {
                    return null;
                }
                m_attachments = attachments;
            }
            _FSPDF_ATTACHMENT* attachment = null;
            ret = Module1.FSPDF_Attachment_Create(doc, &attachment);
            if ((int)ErrorCode.Success == ret)
            {
                _FSCRT_BSTR path;
                Module1.FSCRT_BStr_Init(&path);
                Module1.Tools_StringToBStr(fileInfo.FullName, &path);
                _FSCRT_FILE* file = null;
                ret = Module1.FSCRT_File_CreateFromFileName(&path, (uint)FileMode.ReadOnly, &file);
                Module1.FSCRT_BStr_Clear(&path);
                if ((int)ErrorCode.Success == ret)
                {
                    ret = Module1.FSPDF_Attachment_SetFile(attachment, file);
                    Module1.FSCRT_File_Release(file);
                }
                if ((int)ErrorCode.Success == ret)
                {
                    _FSCRT_BSTR name;
                    Module1.FSCRT_BStr_Init(&name);
                    Module1.Tools_StringToBStr(fileInfo.Name, &name);
                    ret = Module1.FSPDF_Attachment_SetFileName(attachment, &name, 0);
                    Module1.FSCRT_BStr_Clear(&name);
                }
                if ((int)ErrorCode.Success == ret)
                {
                    ret = Module1.FSPDF_Attachments_InsertAttachment(m_attachments, index, attachment);
                }
                if ((int)ErrorCode.Success != ret)
                {
                    Module1.FSPDF_Attachment_Release(doc, attachment);
                }
            }
            Module1.Util_SetErrorCodeFromGSDK(ret);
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
            int ret = Module1.Util_CheckValid_PixelSource(pxsrc, 3u);
            if ((int)ErrorCode.Success != ret)
            {
                return ret;
            }
            if (0 == pointer)
            {
                return (int)ErrorCode.InvaildHandle;
            }
            int format = Module1.Util_TransformMacros2GSDK_BitmapFormat(pxsrc.Format);
            int bpp = System.Drawing.Image.GetPixelFormatSize(pxsrc.Format);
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
                ret = Module1.FSCRT_Bitmap_Create(pxsrc.Width, pxsrc.Height, format, buffer, stride, &bitmap);
                if ((int)ErrorCode.Success != ret)
                {
                    return ret;
                }
                if (fill)
                {
                    Module1.FSCRT_Bitmap_FillRect(bitmap, 0xFFFFFFFFu, null);
                }
                _FSCRT_RENDERER* renderer = null;
                _FSPDF_RENDERCONTEXT* context = null;
                ret = Module1.FSCRT_Renderer_CreateOnBitmap(bitmap, &renderer);
                if ((int)ErrorCode.Success == ret)
                {
                    ret = Module1.FSPDF_RenderContext_Create(&context);
                }
                if ((int)ErrorCode.Success == ret)
                {
                    _FSCRT_MATRIX matrix = new _FSCRT_MATRIX
                    {
                        a = displayMatrix.A, b = displayMatrix.B, c = displayMatrix.C,
                        d = displayMatrix.D, e = displayMatrix.E, f = displayMatrix.F,
                    };
                    Module1.FSPDF_RenderContext_SetMatrix(context, &matrix);
                    Module1.FSPDF_RenderContext_SetFlags(context, renderFlags);
                    _FSCRT_PROGRESS* progress = null;
                    ret = Module1.FSPDF_RenderContext_StartPage(context, renderer, (_FSCRT_PAGE*)pointer, 0, &progress);
                    if ((int)ErrorCode.Success == ret && null != progress)
                    {
                        ret = Module1.FSCRT_Progress_Continue(progress, null);
                        Module1.FSCRT_Progress_Release(progress);
                        ret = 2 == ret ? (int)ErrorCode.Success : ret;
                    }
                }
                if (null != context)
                {
                    Module1.FSPDF_RenderContext_Release(context);
                }
                if (null != renderer)
                {
                    Module1.FSCRT_Renderer_Release(renderer);
                }
                Module1.FSCRT_Bitmap_Release(bitmap);
            }
            return ret;
        }
    }

    partial class Signature
    {
        private unsafe bool VerifyImp(Pause pause)
        {
            if (0 == m_pSignature)
            {
                Module1.gRet = ErrorCode.InvaildHandle;
                return false;
            }
            _FSCRT_PROGRESS* progress = null;
            int ret = Module1.FSPDF_Signature_StartVerify((_FSPDF_SIGNATURE*)m_pSignature, &progress);
            if ((int)ErrorCode.Success == ret && null != progress)
            {
                ret = Module1.FSCRT_Progress_Continue(progress, null);
                Module1.FSCRT_Progress_Release(progress);
            }
            Module1.Util_SetErrorCodeFromGSDK(ret);
            return ErrorCode.Success == Module1.gRet;
        }

        /// <summary>Signs into a file made on the stream; returns the engine code.</summary>
        private unsafe int SignImp(Stream savefileStream, Pause pause)
        {
            if (null == savefileStream)
            {
                return (int)ErrorCode.Param;
            }
            File file = new File();
            file.Create(savefileStream);
            if (0 == file.pointer)
            {
                return (int)Module1.gRet;
            }
            _FSCRT_PROGRESS* progress = null;
            int ret = Module1.FSPDF_Signature_StartSign((_FSPDF_SIGNATURE*)m_pSignature, (_FSCRT_FILE*)file.pointer, &progress);
            if ((int)ErrorCode.Success == ret && null != progress)
            {
                ret = Module1.FSCRT_Progress_Continue(progress, null);
                Module1.FSCRT_Progress_Release(progress);
            }
            file.Release();
            return ret;
        }
    }
}

namespace Evviria
{
    partial class File
    {
        private unsafe void CreateGSDKFile(Stream stream)
        {
            CFS_FileHandler* handler = Module1.CreateFileHandler();
            Module1.GetfileStream(handler, stream);
            Bind(handler);
        }

        private unsafe void CreateGSDKFile(FileInfo file)
        {
            CFS_FileHandler* handler = Module1.CreateFileHandler();
            Module1.GetfileInfo(handler, file);
            Bind(handler);
        }

        /// <summary>Makes the engine file on the handler; on failure the handler is destructed.</summary>
        private unsafe void Bind(CFS_FileHandler* handler)
        {
            _FSCRT_FILE* file = null;
            int ret = Module1.FSCRT_File_Create((_FSCRT_FILEHANDLER*)handler, &file);
            Module1.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Success != ret)
            {
                Module1.ComRelease(handler);
                Module1.va(handler);
                Module1.delete(handler);
                return;
            }
            m_pFile = (long)file;
            m_pFileRW = handler;
        }
    }
}
