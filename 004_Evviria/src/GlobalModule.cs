/*
 * Bridges the managed PDF wrapper and a native engine. It covers annotation setters and action
 * removers, icon-provider registration, and file-handler and pause callbacks that reach managed
 * objects through GCHandles stored at fixed pointer-sized slots of native structs. It also
 * converts native action and destination data to managed objects and back, and validates pixel
 * sources, path points and destinations. Native codes are stored in the shared static gRet through
 * Util_SetErrorCodeFromGSDK, so callers read gRet right after each call. The path helpers keep
 * their points in a managed List that the native path struct reaches through its first slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
namespace Evviria;

internal static partial class NativeMethods
{
    ///<summary>
    ///@brief Set state of annotation should have the same type with state model.
    ///
    ///@param[in] annotPointer   A pointer of the base native object.
    ///@param[in] state            Annotation's state.
    ///@return Nothing.
    internal static unsafe void FSPDF_AnnotUtil_SetState(Int64 annotPointer, Evviria.PDF.Annotations.State state)
    {
        // Check the module is valid.
        int ret = FSCRT_CheckAnnotFeature(null, 2);

        // The feature check runs before the handle check, so a failing module reports its own code
        // even when the pointer is also zero.
        if (0 != ret)
        {
            Util_SetErrorCodeFromGSDK(ret);
            return;
        }
        if (0L == annotPointer)
        {
            // A zero handle writes gRet directly instead of going through the code mapping.
            gRet = Evviria.ErrorCode.InvaildHandle;
            return;
        }

        // Only state values 1 through 7 reach the native call; for example 0 or 8 stores -9, which
        // the mapping passes through unchanged.
        if (1 <= (int)state && 7 >= (int)state)
        {
            // The state model is derived from the state itself, so callers pass a single value and
            // both native arguments stay consistent.
            Util_SetErrorCodeFromGSDK(
                FSPDF_Annot_SetState((_FSCRT_ANNOT*)annotPointer, Util_GetStateModelByState(state),
                    Util_TransformMacros2GSDK_State(state)));
        }
        else
        {
            Util_SetErrorCodeFromGSDK(-9);
        }
    }

    ///<summary>
    ///@brief Set a file attachment object that will be associated with this annot. valid only for annots with type = e_AnnotFileAttachment.
    ///
    ///@param[in] annotPointer   A pointer of the base native object.
    ///@param[in] attachment       A file attachment object.
    ///@return Nothing.
    internal static unsafe void FSPDF_AnnotUtil_SetAttachment(Int64 annotPointer, Evviria.PDF.Attachment attachment)
    {
        // Check the module is valid.
        int ret = FSCRT_CheckAnnotFeature(null, 2);

        if (0 != ret)
        {
            Util_SetErrorCodeFromGSDK(ret);
            return;
        }
        if (0L == annotPointer)
        {
            gRet = Evviria.ErrorCode.InvaildHandle;
            return;
        }

        // A null attachment and an attachment with a zero native pointer are both rejected with -9
        // before any native call.
        if (null == attachment || 0L == attachment.pointer)
        {
            Util_SetErrorCodeFromGSDK(-9);
            return;
        }

        Util_SetErrorCodeFromGSDK(FSPDF_Annot_SetAttachment((_FSCRT_ANNOT*)annotPointer,
            (_FSPDF_ATTACHMENT*)attachment.pointer));
    }

    ///<summary>
    ///@brief Set highlighting mode.
    ///
    ///@param[in] annotPointer   A pointer of the base native object.
    ///@param[in] highlightingMode    The highlighting mode to be set.
    ///@return Nothing.
    internal static unsafe void FSPDF_AnnotUtil_SetHighlightingMode(Int64 annotPointer,
        Evviria.PDF.Annotations.HighlightingMode highlightingMode)
    {
        // Check the module is valid.
        int ret = FSCRT_CheckAnnotFeature(null, 2);

        if (0 != ret)
        {
            Util_SetErrorCodeFromGSDK(ret);
            return;
        }
        if (0L == annotPointer)
        {
            gRet = Evviria.ErrorCode.InvaildHandle;
            return;
        }

        // The enum is passed as its integer value with no range check here, so any out-of-range
        // value is left for the native side to reject.
        Util_SetErrorCodeFromGSDK(FSPDF_Annot_SetHighlightingMode((_FSCRT_ANNOT*)annotPointer,
            (int)highlightingMode));

    }

    ///<summary>
    ///@brief Remove an action of some trigger.
    ///
    ///@param[in] annotPointer   A pointer of the base native object.
    ///@param[in] trigger                    The action trigger that to trigger the action.
    ///@param[in] index                      The index of an action. This param must be more or equal to 0, less than the count of actions.
    ///@return true if the action was removed, otherwise false.
    internal static unsafe bool FSPDF_AnnotUtil_RemoveAction(Int64 annotPointer, Evviria.PDF.Annotations.ActionTrigger trigger, int index)
    {
        // Check the module is valid.
        int gsdkRet, ret = FSCRT_CheckAnnotFeature(null, 2);
        if (0 != ret)
        {
            Util_SetErrorCodeFromGSDK(ret);
            return (bool)false;
        }

        if (0L == annotPointer)
        {
            gRet = Evviria.ErrorCode.InvaildHandle;
            return (bool)false;
        }


        // The index is forwarded unchecked; the native call decides whether it lies within the
        // action count for the trigger.
        gsdkRet = FSPDF_Annot_RemoveAction((_FSCRT_ANNOT*)annotPointer,
            (int)trigger, index);

        Util_SetErrorCodeFromGSDK(gsdkRet);
        // Only a native 0 yields true; a native 2, which the mapping turns into Success in gRet,
        // still returns false here.
        return 0 == gsdkRet ? (bool)true : (bool)false;
    }

    ///<summary>
    ///@brief remove all actions of an action trigger.
    ///
    ///@param[in] annotPointer   A pointer of the base native object.
    ///@param[in] trigger                    The action trigger to be removed. 
    ///@return true if the actions were removed, otherwise false.
    internal static unsafe bool FSPDF_AnnotUtil_RemoveAllActions(Int64 annotPointer,
         Evviria.PDF.Annotations.ActionTrigger trigger)
    {
        // Check the module is valid.
        int gsdkRet, ret = FSCRT_CheckAnnotFeature(null, 2);
        if (0 != ret)
        {
            Util_SetErrorCodeFromGSDK(ret);
            return (bool)false;
        }

        if (0L == annotPointer)
        {
            gRet = Evviria.ErrorCode.InvaildHandle;
            return (bool)false;
        }


        // Removes every action bound to the trigger in one native call; the result follows the
        // same 0-only rule as RemoveAction.
        gsdkRet = FSPDF_Annot_RemoveAllActions((_FSCRT_ANNOT*)annotPointer, (int)trigger);


        Util_SetErrorCodeFromGSDK(gsdkRet);
        return 0 == gsdkRet ? (bool)true : (bool)false;
    }

    /**
    * @brief Set an AnnotIconProvider object as the icon provider for annots. */
    internal static unsafe void FSPDF_AnnotUtil_SetIconProvider(Evviria.PDF.Annotations.AnnotIconProvider iconProvider)
    {
        // All seven delegates must be present because the native table calls each of them; one
        // missing delegate stores -9 and nothing is allocated.
        if (null == iconProvider
            || null == iconProvider.ReleaseFunc
            || null == iconProvider.GetInfoFunc
            || null == iconProvider.HasIconFunc
            || null == iconProvider.CanChangeColorFunc
            || null == iconProvider.GetIconFunc
            || null == iconProvider.SetShadingColorFunc
            || null == iconProvider.GetDisplaySizeFunc)
        {
            Util_SetErrorCodeFromGSDK(-9);
            return;
        }

        CFSPDFIconProvider* pCallbacks;
        // Ten pointer-sized slots are allocated for the native callback table; if the constructor step throws,
        // the finally block frees them.
        CFSPDFIconProvider* pMemory = (CFSPDFIconProvider*)@new((uint)(10 * sizeof(IntPtr)));
        bool constructed = false;
        try
        {
            // When allocation returns null, pCallbacks stays null and ret keeps its initial -5,
            // which is then stored in gRet.
            if (null == pMemory)
            {
                pCallbacks = null;
            }
            else
            {
                pCallbacks = GetPointerPointer(pMemory);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pMemory);
            }
        }
        // Copies the managed delegates into the native table before the table is handed to the
        // engine.
        SetCommonIconProvider(pCallbacks, iconProvider);

        int ret = -5;
        if (null != pCallbacks)
        {
            ret = FSPDF_Annot_SetIconProvider((_FSPDF_ICONPROVIDER*)pCallbacks);
            // The table is stored as library private data only after the engine accepts it, so a
            // rejected provider is never recorded.
            if (0 == ret)
            {
                int privateData = FSCRT_FSPDF_LibraryModule;
                ret = FSCRT_Library_SetPrivateData(privateData, (void*)pCallbacks, privateData);
            }
        }

        Util_SetErrorCodeFromGSDK(ret);
    }

    internal static unsafe void GetfileInfo(CFS_FileHandler* pFileHandler, FileInfo pFile)
    {
        // Slot 7 of the handler (pointer-sized slots) holds a GCHandle for the FileInfo and slot 8
        // one for the stream; the other file callbacks read these same offsets, so the
        // layout must stay fixed.
        IntPtr handle = (*(IntPtr*)((byte*)pFileHandler + 7 * sizeof(IntPtr)));
        GCHandle gCHandle = (GCHandle)handle;
        gCHandle.Target = pFile;

        //read steam
        IntPtr fileInfoPointer = (*(IntPtr*)((byte*)pFileHandler + 7 * sizeof(IntPtr)));
        GCHandle gchFileInfo = (GCHandle)fileInfoPointer;
        // A stream is opened only when slot 7 now holds a FileInfo; the new read stream replaces
        // whatever slot 8 held before.
        if (null != gchFileInfo.Target)
        {
            IntPtr steamPointer = (*(IntPtr*)((byte*)pFileHandler + 8 * sizeof(IntPtr)));
            GCHandle gchSteam = (GCHandle)steamPointer;
            FileStream steEam = ((FileInfo)gchFileInfo.Target).OpenRead();

            gchSteam.Target = steEam;
        }
    }

    internal static unsafe void GetfileStream(CFS_FileHandler* pFileHandler, Stream stream)
    {
        // A null stream leaves slot 8 unchanged; a non-null one is cast to FileStream, so any
        // other Stream type throws InvalidCastException.
        if (null != stream)
        {
            IntPtr steamPointer = (*(IntPtr*)((byte*)pFileHandler + 8 * sizeof(IntPtr)));
            GCHandle gchSteam = (GCHandle)steamPointer;
            gchSteam.Target = (FileStream)stream;
        }
    }

    internal static unsafe void ComRelease(CFS_FileHandler* FileHandler)
    {
        //read steam
        IntPtr fileInfoPointer = (*(IntPtr*)((byte*)FileHandler + 7 * sizeof(IntPtr)));
        GCHandle gchFileInfo = (GCHandle)fileInfoPointer;
        // The stream is closed only when a FileInfo is present, meaning this handler opened it in
        // GetfileInfo; a stream supplied through GetfileStream is only detached.
        if (null != gchFileInfo.Target)
        {
            IntPtr steamPointer = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
            GCHandle gchSteam = (GCHandle)steamPointer;
            Stream steEam = ((Stream)gchSteam.Target);
            steEam.Close();

            IntPtr filePointer = (*(IntPtr*)((byte*)FileHandler + 7 * sizeof(IntPtr)));
            GCHandle fileHandle = (GCHandle)filePointer;
            fileHandle.Target = null;
        }

        // Slot 8 is cleared on every path, so later GetSize and IsFlush calls see no stream.
        IntPtr consolePointer = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
        GCHandle gchConsole = (GCHandle)consolePointer;
        gchConsole.Target = null;
    }

    internal static unsafe UInt32 GetSize(CFS_FileHandler* FileHandler)
    {
        IntPtr consolePointer = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
        GCHandle gchsConsole = (GCHandle)consolePointer;
        if (null != gchsConsole.Target)
        {
            IntPtr steamPointer = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
            GCHandle gchSteam = (GCHandle)steamPointer;
            FileStream steEam = ((FileStream)gchSteam.Target);
            // Returns 0 when there is no stream or it cannot seek. Under the default unchecked
            // context the cast keeps only the low 32 bits, so a 5 GiB file reports 1 GiB.
            if (true == steEam.CanSeek)
            {
                IntPtr steamPointerp = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
                GCHandle gchSteamp = (GCHandle)steamPointerp;
                return (UInt32)(((FileStream)gchSteamp.Target).Length);
            }
        }

        return 0;
    }

    internal static unsafe Int32 IsFlush(CFS_FileHandler* FileHandler)
    {
        IntPtr consolePointer = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
        GCHandle gchsConsole = (GCHandle)consolePointer;
        // With no stream attached the callback returns -8 and nothing is flushed; otherwise it
        // flushes and returns 0.
        if (null == gchsConsole.Target)
        {
            return -8;
        }

        IntPtr steamPointer = (*(IntPtr*)((byte*)FileHandler + 8 * sizeof(IntPtr)));
        GCHandle gchSteam = (GCHandle)steamPointer;
        FileStream steEam = ((FileStream)gchSteam.Target);
        steEam.Flush();
        return 0;
    }

    internal static void Util_SetErrorCodeFromGSDK(int gsdkRet)
    {
        // Codes -22, -4, 1 and 3 collapse to Error and 2 becomes Success. Every other value,
        // including 0, is cast straight to ErrorCode, so the two enums must share those numbers.
        switch (gsdkRet)
        {
            case -22:
            case -4:
            case 1:
            case 3:
                gRet = Evviria.ErrorCode.Error;
                break;
            case 2:
                gRet = Evviria.ErrorCode.Success;
                break;
            default:
                gRet = (Evviria.ErrorCode)gsdkRet;
                break;
        }
    }

    internal static unsafe int gPause_NeedPauseNow(void* clientData)
    {
        // A null clientData means no pause object was supplied, and 0 tells the engine to keep
        // going.
        if (null == clientData)
        {
            return 0;
        }
        return CFSPause_NeedPauseNow((CFSPause*)clientData);
    }

    internal static unsafe int CFSPause_NeedPauseNow(CFSPause* pPause)
    {
        // Slot 2 of the pause struct (pointer-sized slots) holds a GCHandle to the managed Pause object.
        IntPtr pausePointer = (*(IntPtr*)((byte*)pPause + 2 * sizeof(IntPtr)));
        GCHandle gchPause = (GCHandle)pausePointer;
        Evviria.Pause pause = (Evviria.Pause)gchPause.Target;
        // A Pause with no delegate never asks for a pause; otherwise the delegate's bool becomes 1
        // or 0 for the native side.
        if (null != pause.NeedPauseNowFunc)
        {
            return pause.NeedPauseNowFunc.Invoke(pause.ClientData) ? 1 : 0;
        }
        return 0;
    }

    internal static unsafe void Util_String2BSTR(string str, _FSCRT_BSTR* bstr)
    {
        if (null == bstr)
        {
            // Only a null target is rejected; the string itself is converted without a null check.
            gRet = Evviria.ErrorCode.Param;
            return;
        }

        int ret;
        IntPtr pBSTR = Marshal.StringToBSTR(str);
        char* pStr = (char*)pBSTR;

        // The length passed is the count of UTF-16 code units. The BSTR is freed right after the
        // call, so the converter must have copied the text into the target by then.
        ret = FSCRT_UTF8_FromUTF16LE(bstr, (ushort*)pStr, (uint)str.Length);
        Marshal.FreeBSTR(pBSTR);

        Util_SetErrorCodeFromGSDK(ret);
    }

    internal static unsafe Evviria.PDF.GotoAction transformGotoAction2UWP(_FSPDF_ACTIONDATA_GOTO* actionData)
    {
        return new Evviria.PDF.GotoAction(transformDestination2UWP(*(_FSPDF_DESTDATA*)actionData));
    }

    internal static unsafe Evviria.PDF.ImportDataAction transformImportDataAction2UWP(_FSPDF_ACTIONDATA_IMPORTDATA* actionData)
    {
        Evviria.PDF.Attachment attachment = new Evviria.PDF.Attachment();
        // The first 32-bit field of the import-data block is taken as the attachment's native
        // pointer.
        attachment.pointer = *(int*)actionData;
        return new Evviria.PDF.ImportDataAction(attachment);
    }

    internal static unsafe Evviria.PDF.JavascriptAction transformJavascriptAction2UWP(_FSPDF_ACTIONDATA_JAVASCRIPT* actionData)
    {
        return new Evviria.PDF.JavascriptAction(Util_BSTR2String(*(_FSCRT_BSTR*)actionData));
    }

    internal static unsafe Evviria.PDF.LaunchAction transformLaunchAction2UWP(_FSPDF_ACTIONDATA_LAUNCH* actionData)
    {
        byte* data = (byte*)actionData;
        // The launch block starts with an int attachment pointer at offset 0, then four 8-byte
        // BSTRs at offsets 4, 12, 20 and 28, then an int flag at 36.
        string firstText = Util_BSTR2String(*(_FSCRT_BSTR*)(data + 4));
        string secondText = Util_BSTR2String(*(_FSCRT_BSTR*)(data + 12));
        string thirdText = Util_BSTR2String(*(_FSCRT_BSTR*)(data + 20));
        string fourthText = Util_BSTR2String(*(_FSCRT_BSTR*)(data + 28));
        Evviria.PDF.Attachment attachment = new Evviria.PDF.Attachment();
        attachment.pointer = *(int*)data;
        bool flag = 0 != *(int*)(data + 36);
        return new Evviria.PDF.LaunchAction(attachment, firstText, secondText, thirdText, fourthText, flag);
    }

    /// <summary>
    /// This overload shares the launch method's name but takes the named-action struct, so overload
    /// resolution on the pointer type selects it in case 8.
    /// </summary>
    internal static unsafe Evviria.PDF.NamedAction transformLaunchAction2UWP(_FSPDF_ACTIONDATA_NAMED* actionData)
    {
        return new Evviria.PDF.NamedAction(Util_BSTR2String(*(_FSCRT_BSTR*)actionData));
    }

    internal static unsafe Evviria.PDF.RemoteGotoAction transformRemoteAction2UWP(_FSPDF_ACTIONDATA_REMOTEGOTO* actionData)
    {
        byte* data = (byte*)actionData;
        // The remote-goto block holds two 8-byte BSTRs at offsets 0 and 8, followed by the
        // destination data at 16.
        string firstText = Util_BSTR2String(*(_FSCRT_BSTR*)data);
        string secondText = Util_BSTR2String(*(_FSCRT_BSTR*)(data + 8));
        Evviria.PDF.Destination destination = transformDestination2UWP(*(_FSPDF_DESTDATA*)(data + 16));
        return new Evviria.PDF.RemoteGotoAction(firstText, secondText, destination);
    }

    internal static unsafe Evviria.PDF.URIAction transformUriAction2UWP(_FSPDF_ACTIONDATA_URI* actionData)
    {
        string uri = Util_BSTR2String(*(_FSCRT_BSTR*)actionData);
        // The URI block holds the BSTR at offset 0 and an int flag at 8; any nonzero value becomes
        // true.
        bool flag = 0 != *(int*)((byte*)actionData + 8);
        return new Evviria.PDF.URIAction(uri, flag);
    }

    internal static unsafe Evviria.PDF.Action transformToPlatformAction(_FSPDF_ACTIONDATA* data)
    {
        if (null == data)
        {
            return null;
        }

        Evviria.PDF.Action action = new Evviria.PDF.Action();
        // Offset 0 holds the action type and offset 4 holds a 32-bit value read as the pointer to
        // the type-specific block.
        void* actionData = (void*)(*(int*)((byte*)data + 4));
        // Type values outside 0 to 12 match no case and return an Action whose Type and actionData
        // keep their defaults.
        switch (*(int*)data)
        {
            case 0:
            case 12:
                action.Type = Evviria.PDF.ActionType.Unsupported;
                action.actionData = null;
                break;
            case 1:
                action.actionData = transformGotoAction2UWP((_FSPDF_ACTIONDATA_GOTO*)actionData);
                action.Type = Evviria.PDF.ActionType.Goto;
                break;
            case 2:
                action.actionData = transformRemoteAction2UWP((_FSPDF_ACTIONDATA_REMOTEGOTO*)actionData);
                action.Type = Evviria.PDF.ActionType.RemoteGoto;
                break;
            case 3:
                action.actionData = transformEmbeddedAction2UWP((_FSPDF_ACTIONDATA_EMBEDDEDGOTO*)actionData);
                action.Type = Evviria.PDF.ActionType.EmbeddedGoto;
                break;
            case 4:
                action.actionData = transformUriAction2UWP((_FSPDF_ACTIONDATA_URI*)actionData);
                action.Type = Evviria.PDF.ActionType.Uri;
                break;
            case 5:
                action.actionData = transformLaunchAction2UWP((_FSPDF_ACTIONDATA_LAUNCH*)actionData);
                action.Type = Evviria.PDF.ActionType.Launch;
                break;
            case 6:
                action.actionData = transformJavascriptAction2UWP((_FSPDF_ACTIONDATA_JAVASCRIPT*)actionData);
                action.Type = Evviria.PDF.ActionType.Javascript;
                break;
            case 7:
                action.actionData = transformHideAction2UWP((_FSPDF_ACTIONDATA_HIDE*)actionData);
                action.Type = Evviria.PDF.ActionType.Hide;
                break;
            case 8:
                action.actionData = transformLaunchAction2UWP((_FSPDF_ACTIONDATA_NAMED*)actionData);
                action.Type = Evviria.PDF.ActionType.Named;
                break;
            case 9:
                action.actionData = transformSubmitFormAction2UWP((_FSPDF_ACTIONDATA_SUBMITFORM*)actionData);
                action.Type = Evviria.PDF.ActionType.SubmitForm;
                break;
            case 10:
                action.actionData = transformResetFormAction2UWP((_FSPDF_ACTIONDATA_RESETFORM*)actionData);
                action.Type = Evviria.PDF.ActionType.ResetForm;
                break;
            case 11:
                action.actionData = transformImportDataAction2UWP((_FSPDF_ACTIONDATA_IMPORTDATA*)actionData);
                action.Type = Evviria.PDF.ActionType.ImportData;
                break;
        }
        return action;
    }

    internal static unsafe int transformDestination2GSDK(Evviria.PDF.Destination destination, _FSPDF_DESTDATA* gsdkDest)
    {
        // Defaults are written before the null check, so even a -9 return leaves page -1, mode 0
        // and four zero zoom values in the native struct.
        byte* dest = (byte*)gsdkDest;
        *(int*)dest = -1;
        *(int*)(dest + 4) = 0;
        float* zoomParams = (float*)(dest + 8);
        for (int i = 0; i < 4; i++)
        {
            zoomParams[i] = 0f;
        }

        if (null == destination)
        {
            return -9;
        }

        *(int*)dest = destination.PageIndex;
        *(int*)(dest + 4) = (int)destination.ZoomMode;
        if (null != destination.Params)
        {
            int count = destination.Params.Count;
            // At most four parameters are copied; with five, the first four are written and the
            // fifth is dropped. With fewer, the remaining slots stay 0.
            if (count > 4)
            {
                count = 4;
            }
            for (int i = 0; i < count; i++)
            {
                zoomParams[i] = destination.Params[i];
            }
        }
        return 0;
    }

    internal static int Util_CheckValid_PixelSource(Evviria.PixelSource pixelSource, uint iCheckType)
    {
        if (null == pixelSource)
        {
            return -9;
        }

        // iCheckType is a bit mask: 1 checks the sizes, 2 the format and 4 the buffer. For example
        // 7 runs all three checks, and 0 only rejects a null source.
        if (0u != (iCheckType & 1u))
        {
            if (pixelSource.Width < 0 || pixelSource.Height < 0)
            {
                return -9;
            }
        }

        if (0u != (iCheckType & 2u))
        {
            PixelFormat format = pixelSource.Format;
            if (PixelFormat.Format32bppArgb != format
                && PixelFormat.Format16bppRgb565 != format
                && PixelFormat.Format1bppIndexed != format
                && PixelFormat.Format24bppRgb != format
                && PixelFormat.Format32bppRgb != format)
            {
                // A format outside the five accepted ones returns -16, unlike the -9 used for the
                // other failures.
                return -16;
            }
        }

        if (0u != (iCheckType & 4u) && null == pixelSource.PixelBuffer)
        {
            return -9;
        }
        return 0;
    }

    internal static int Util_TransformMacros2GSDK_BitmapFormat(PixelFormat bmpFormat)
    {
        // Covers the same five formats that Util_CheckValid_PixelSource accepts; any other format
        // maps to 0.
        switch (bmpFormat)
        {
            case PixelFormat.Format32bppRgb:
                return 6;
            case PixelFormat.Format16bppRgb565:
                return 8;
            case PixelFormat.Format24bppRgb:
                return 5;
            case PixelFormat.Format1bppIndexed:
                return 10;
            case PixelFormat.Format32bppArgb:
                return 7;
        }
        return 0;
    }

    internal static int Util_CheckValid_PathPoint(Evviria.PathPoint pathPoint)
    {
        if (null == pathPoint)
        {
            return 0;
        }

        // Only point types 2 to 6 are accepted, and a null point also returns 0.
        if (2u != pathPoint.Type && 6u != pathPoint.Type && 4u != pathPoint.Type
            && 3u != pathPoint.Type && 5u != pathPoint.Type)
        {
            return 0;
        }

        // For types 2 to 6 the first group of tests is always false, so at least one point is
        // required. The next test then asks types 4 and 5 for three points: type 4 with two points
        // returns 0, and type 3 with one point returns 1.
        if (((0u == (pathPoint.Type & 2u) || 6u == pathPoint.Type) && 0u == (pathPoint.Type & 6u))
            || pathPoint.Points.Count >= 1)
        {
            if (0u == (pathPoint.Type & 4u) || 6u == pathPoint.Type || pathPoint.Points.Count >= 3)
            {
                return 1;
            }
        }
        return 0;
    }

    internal static int Util_CheckValid_Destination(Evviria.PDF.Destination destination)
    {
        // The zoom mode must lie between 1 and 8 and the page index must not be negative.
        if (null == destination || (int)destination.ZoomMode < 1 || (int)destination.ZoomMode > 8
            || destination.PageIndex < 0)
        {
            return 0;
        }

        // Any mode other than FitPage and FitContent needs a non-null parameter list.
        if (Evviria.PDF.ZoomMode.FitPage != destination.ZoomMode
            && Evviria.PDF.ZoomMode.FitContent != destination.ZoomMode
            && null == destination.Params)
        {
            return 0;
        }

        int paramCount = 0;
        // Modes 2 and 6 are valid with no parameter count check. Mode 1 needs 3 parameters, mode 5
        // needs 4, and modes 3, 4, 7 and 8 need 1; for example mode 5 with three parameters
        // returns 0.
        switch ((int)destination.ZoomMode)
        {
            case 1:
                paramCount = 3;
                break;
            case 2:
            case 6:
                return 1;
            case 3:
            case 4:
            case 7:
            case 8:
                paramCount = 1;
                break;
            case 5:
                paramCount = 4;
                break;
        }
        return destination.Params.Count < paramCount ? 0 : 1;
    }

    internal static unsafe void ReleasePath(CFSPDFPath* path)
    {
        if (null != path)
        {
            // The struct is destructed before its memory is released, and a null path is ignored.
            CFSPDFPath_Destruct(path);
            delete((void*)path);
        }
    }

    internal static unsafe void CFSPDFPath_Clear(CFSPDFPath* path)
    {
        // The first pointer-sized slot of the path struct is a GCHandle to the managed List of
        // points that backs every path call below.
        GCHandle gchPoints = (GCHandle)(*(IntPtr*)path);
        ((List<Evviria.PathPoint>)gchPoints.Target).Clear();
    }

    internal static unsafe int CFSPDFPath_CountPoints(CFSPDFPath* path, int* iCount)
    {
        if (null == iCount)
        {
            // A null output pointer returns -1; otherwise the count is zeroed first and then set
            // from the list.
            return -1;
        }

        *iCount = 0;
        GCHandle gchPoints = (GCHandle)(*(IntPtr*)path);
        List<Evviria.PathPoint> points = (List<Evviria.PathPoint>)gchPoints.Target;
        *iCount = points.Count;
        return 0;
    }

    internal static unsafe Evviria.PathPoint CFSPDFPath_GetPoint(CFSPDFPath* path, int index, int* errRet)
    {
        if (null == errRet)
        {
            return null;
        }

        *errRet = -1;
        GCHandle gchPoints = (GCHandle)(*(IntPtr*)path);
        int count = ((List<Evviria.PathPoint>)gchPoints.Target).Count;
        // A valid index returns the element with code 0; otherwise the code is -14 and the result
        // is null.
        if (index >= 0 && index < count)
        {
            *errRet = 0;
            GCHandle gchList = (GCHandle)(*(IntPtr*)path);
            // ToArray copies the whole list on each call just to read one element.
            return ((List<Evviria.PathPoint>)gchList.Target).ToArray()[index];
        }

        *errRet = -14;
        return null;
    }

    internal static unsafe int CFSPDFPath_AddPoint(CFSPDFPath* path, Evviria.PathPoint newPathPoint)
    {
        // Points rejected by Util_CheckValid_PathPoint return -9 and leave the list unchanged.
        if (0 == Util_CheckValid_PathPoint(newPathPoint))
        {
            return -9;
        }

        // A new PathPoint is built from the type and the points before it is added, so the list
        // does not hold the caller's object.
        Evviria.PathPoint pathPoint = new Evviria.PathPoint(newPathPoint.Type, newPathPoint.Points);
        GCHandle gchPoints = (GCHandle)(*(IntPtr*)path);
        ((List<Evviria.PathPoint>)gchPoints.Target).Add(pathPoint);
        return 0;
    }

    internal static unsafe int CFSPDFPath_RemovePoint(CFSPDFPath* path, int index)
    {
        GCHandle gchPoints = (GCHandle)(*(IntPtr*)path);
        int count = ((List<Evviria.PathPoint>)gchPoints.Target).Count;
        // An index outside the list returns -14 and leaves it unchanged; a valid index removes
        // that point and shifts the later ones down.
        if (index >= 0 && index < count)
        {
            GCHandle gchList = (GCHandle)(*(IntPtr*)path);
            ((List<Evviria.PathPoint>)gchList.Target).RemoveAt(index);
            return 0;
        }
        return -14;
    }
}
