/*
 * Bridges the managed annotation API and the native PDF library. It converts annotation states,
 * types, type filters and line-ending names between managed enums or strings and the native
 * integers and BSTRs, and it wraps native annotation handles in managed objects. It also runs a
 * native icon-provider block, a row of pointer-sized slots: slot 1 holds the block's own address,
 * slots 2 to 8 hold callback pointers, and slot 9 holds a GCHandle to the managed
 * AnnotIconProvider that the callbacks forward to. The block must go through FS_InitIconProvider,
 * then SetCFSPDFIconProvider, before any callback, and is ended by one of the free routines. The
 * FSPDF_AnnotUtil_* setters share one order: feature check, zero-handle check, argument checks,
 * native call, then recording the result in the shared error state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Evviria
{
    static partial class NativeMethods
    {
        /// <summary>
        /// Prepares a native BSTR from a managed string and returns the same pointer, so the call
        /// can sit inside an argument list. Init always runs first, so a null str still leaves the
        /// BSTR initialized rather than holding leftover memory. Pair each use with FreeBStr.
        /// </summary>
        unsafe internal static CFSBstr* ClearBStr(CFSBstr* a, string str)
        {
            // Initializing before the copy matters because Tools_StringToBStr writes into this
            // structure, and an uninitialized one may hold garbage fields.
            NativeMethods.FSCRT_BStr_Init((_FSCRT_BSTR*)a);
            if (null != str)
            {
                NativeMethods.Tools_StringToBStr(str, (_FSCRT_BSTR*)a);
            }
            return a;
        }
        /// <summary>
        /// Releases what ClearBStr put into the BSTR. The CFSBstr pointer is reinterpreted as the
        /// native _FSCRT_BSTR, so the two types must keep the same layout.
        /// </summary>
        unsafe internal static void FreeBStr(CFSBstr* a)
        {
            NativeMethods.FSCRT_BStr_Clear((_FSCRT_BSTR*)a);
        }


        /// <summary>
        /// Maps a state-model macro to the native model number. A stateType of 1 gives 0. A
        /// stateType of 2 negates the starting -1 and gives 1. Any other value stays -1.
        /// </summary>
        static internal int Util_TransformMacros2GSDK_StateModel(int stateType)
        {
            int iStateModelType = -1;

            if (1 == stateType)
            {
                iStateModelType = 0;
            }
            else if (2 == stateType)
            {
                iStateModelType = -iStateModelType;
            }

            return iStateModelType;
        }
        /// <summary>
        /// Picks the native state model for a managed state. Marked and Unmarked belong to model 0.
        /// Accepted, Rejected, Cancelled, Completed and None belong to model 1. Any state outside
        /// these cases returns -1.
        /// </summary>
        static internal int Util_GetStateModelByState(Evviria.PDF.Annotations.State state)
        {
            int iStateModelType = -1;

            switch (state)
            {
                case Evviria.PDF.Annotations.State.Marked:
                case Evviria.PDF.Annotations.State.Unmarked:
                    iStateModelType = 0;
                    break;

                case Evviria.PDF.Annotations.State.Accepted:
                case Evviria.PDF.Annotations.State.Rejected:
                case Evviria.PDF.Annotations.State.Cancelled:
                case Evviria.PDF.Annotations.State.Completed:
                case Evviria.PDF.Annotations.State.None:
                    iStateModelType = 1;
                    break;
            }
            return iStateModelType;
        }
        /// <summary>
        /// Gives the native value of a state within its model. The values restart in each model, so
        /// Marked and Accepted are both 0. A value is only meaningful together with the model from
        /// Util_GetStateModelByState.
        /// </summary>
        static internal int Util_TransformMacros2GSDK_State(Evviria.PDF.Annotations.State state)
        {
            int iState = -1;
            switch (state)
            {
                case Evviria.PDF.Annotations.State.Marked:
                    iState = 0;
                    break;
                case Evviria.PDF.Annotations.State.Unmarked:
                    iState = 1;
                    break;

                case Evviria.PDF.Annotations.State.Accepted:
                    iState = 0;
                    break;
                case Evviria.PDF.Annotations.State.Rejected:
                    iState = 1;
                    break;

                case Evviria.PDF.Annotations.State.Cancelled:
                    iState = 2;
                    break;

                case Evviria.PDF.Annotations.State.Completed:
                    iState = 3;
                    break;

                case Evviria.PDF.Annotations.State.None:
                    iState = 4;
                    break;

                // Any state not listed above falls here and returns -1, which matches the -1 that
                // Util_GetStateModelByState returns for such a state.
                default:
                    iState = -1;
                    break;
            }
            return iState;
        }
        /// <summary>
        /// Reverses the two maps above: a (model, value) pair becomes a managed state. For example,
        /// Cancelled goes out as model 1, value 2, and comes back here as Cancelled. The same value
        /// 0 means Marked under model 0 and Accepted under model 1.
        /// </summary>
        static internal Evviria.PDF.Annotations.State Util_TransformMacrosFromGSDK_State(int iStateModel, int iStateValue)
        {
            // An unknown model, or a value outside the cases below, leaves this default of enum
            // value 0 as the result.
            Evviria.PDF.Annotations.State state = (Evviria.PDF.Annotations.State)0;

            if (0 == iStateModel)
            {
                switch (iStateValue)
                {
                    case 0:
                        state = Evviria.PDF.Annotations.State.Marked;
                        break;

                    case 1:
                        state = Evviria.PDF.Annotations.State.Unmarked;
                        break;
                }
            }
            else if (1 == iStateModel)
            {
                switch (iStateValue)
                {
                    case 0:
                        state = Evviria.PDF.Annotations.State.Accepted;
                        break;

                    case 1:
                        state = Evviria.PDF.Annotations.State.Rejected;
                        break;

                    case 2:
                        state = Evviria.PDF.Annotations.State.Cancelled;
                        break;

                    case 3:
                        state = Evviria.PDF.Annotations.State.Completed;
                        break;

                    case 4:
                        state = Evviria.PDF.Annotations.State.None;
                        break;
                }
            }

            return state;
        }

        /// <summary>
        /// Wraps a native annotation handle in the matching managed class. A null handle returns
        /// null. Markup types are handled by Util_CreateMarkupAnnotObject first. If that yields
        /// null, the type is read natively and the handle becomes a Popup, a Link, or a generic
        /// Annot.
        /// </summary>
        unsafe internal static Evviria.PDF.Annotations.IAnnot Util_CreateAnnotObject(_FSCRT_ANNOT* annot)
        {
            if (0 == (long)annot)
            {
                return (Evviria.PDF.Annotations.IAnnot)null;
            }

            Evviria.PDF.Annotations.IAnnot IAnnot = Util_CreateMarkupAnnotObject(annot);

            if (null == IAnnot)
            {
                long annotPoint = (long)annot;
                // The second argument 1 is the bNeedSetLastError flag that Util_IsMarkupAnnot also
                // forwards to this call.
                Evviria.PDF.Annotations.AnnotType annotType = NativeMethods.FSPDF_AnnotUtil_GetType(annotPoint, 1);

                switch (annotType)
                {
                    case Evviria.PDF.Annotations.AnnotType.Popup:
                        IAnnot = new Evviria.PDF.Annotations.Popup();
                        break;

                    case Evviria.PDF.Annotations.AnnotType.Link:
                        IAnnot = new Evviria.PDF.Annotations.Link();
                        break;

                    // Every non-markup type other than Popup and Link, including unknown ones,
                    // gets the generic Annot wrapper. The result is therefore never null for a
                    // non-null handle.
                    default:
                        IAnnot = new Evviria.PDF.Annotations.Annot();
                        break;
                }

                // The managed object keeps the raw handle as a long. Later calls such as the
                // FSPDF_AnnotUtil_* setters take it back as annotPointer.
                IAnnot.pointer = annotPoint;
            }

            return IAnnot;
        }
        /// <summary>
        /// Gives the native type name for a managed annotation type. Several names differ from the
        /// enum names: Note becomes "Text", Strikeout becomes "StrikeOut", Polyline becomes
        /// "PolyLine" and ThreeD becomes "3D". Any type without a case below, such as Unknown,
        /// returns null.
        /// </summary>
        static internal string Util_Transform2GSDK_AnnotType(Evviria.PDF.Annotations.AnnotType annotType)
        {
            string gsdkAnnotType = (string)null;

            switch (annotType)
            {
                case Evviria.PDF.Annotations.AnnotType.Note:
                    gsdkAnnotType = "Text";
                    break;

                case Evviria.PDF.Annotations.AnnotType.FreeText:
                    gsdkAnnotType = "FreeText";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Line:
                    gsdkAnnotType = "Line";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Square:
                    gsdkAnnotType = "Square";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Circle:
                    gsdkAnnotType = "Circle";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Highlight:
                    gsdkAnnotType = "Highlight";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Underline:
                    gsdkAnnotType = "Underline";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Strikeout:
                    gsdkAnnotType = "StrikeOut";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Stamp:
                    gsdkAnnotType = "Stamp";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Ink:
                    gsdkAnnotType = "Ink";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Popup:
                    gsdkAnnotType = "Popup";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Link:
                    gsdkAnnotType = "Link";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Polygon:
                    gsdkAnnotType = "Polygon";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Polyline:
                    gsdkAnnotType = "PolyLine";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Squiggly:
                    gsdkAnnotType = "Squiggly";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Caret:
                    gsdkAnnotType = "Caret";
                    break;

                case Evviria.PDF.Annotations.AnnotType.FileAttachment:
                    gsdkAnnotType = "FileAttachment";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Widget:
                    gsdkAnnotType = "Widget";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Watermark:
                    gsdkAnnotType = "Watermark";
                    break;

                case Evviria.PDF.Annotations.AnnotType.PSInk:
                    gsdkAnnotType = "PSInk";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Sound:
                    gsdkAnnotType = "Sound";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Movie:
                    gsdkAnnotType = "Movie";
                    break;

                case Evviria.PDF.Annotations.AnnotType.Screen:
                    gsdkAnnotType = "Screen";
                    break;

                case Evviria.PDF.Annotations.AnnotType.PrinterMark:
                    gsdkAnnotType = "PrinterMark";
                    break;

                case Evviria.PDF.Annotations.AnnotType.TrapNet:
                    gsdkAnnotType = "TrapNet";
                    break;
                case Evviria.PDF.Annotations.AnnotType.ThreeD:
                    gsdkAnnotType = "3D";
                    break;
            }

            return gsdkAnnotType;
        }
        /// <summary>
        /// Builds a comma-separated native type filter from a list of managed types. It returns -1
        /// only for a null output pointer. Otherwise it returns 0, and the BSTR is initialized
        /// before any other work, so the caller can clear it on every path.
        /// </summary>
        unsafe static internal int Util_Transform2GSDK_AnnotFilter(System.Collections.Generic.List<Evviria.PDF.Annotations.AnnotType> typeFilter, _FSCRT_BSTR* bstrFilter)
        {
            if (0 == (long)bstrFilter)
            {
                return -1;
            }

            NativeMethods.FSCRT_BStr_Init(bstrFilter);
            // A null or empty list leaves the BSTR initialized but never filled.
            if ((null == typeFilter) || (typeFilter.Count < 1))
            {
                return 0;
            }

            string str = null;

            int i;
            int count = typeFilter.Count;
            for (i = 0; i < count; ++i)
            {
                // Popup and Unknown are skipped. For example, [Note, Popup, Line] gives "Text,
                // Line", and a list of only Popup entries leaves str null, so nothing is written.
                if (Evviria.PDF.Annotations.AnnotType.Popup != typeFilter[i]
                    && Evviria.PDF.Annotations.AnnotType.Unknown != typeFilter[i])
                {
                    string gsdkAnnotType = Util_Transform2GSDK_AnnotType(typeFilter[i]);
                    // The first accepted entry starts the string with no separator. Each later one
                    // is preceded by ", ".
                    if (null == str)
                    {
                        str = "";
                    }
                    else
                    {
                        str += ", ";
                    }
                    str += gsdkAnnotType;
                }
            }

            if (null != str)
            {
                NativeMethods.Tools_StringToBStr(str, bstrFilter);
            }

            return 0;
        }
        /// <summary>
        /// Returns 0 for a null handle without querying the native side. Otherwise it reads the
        /// annotation type, passing bNeedSetLastError through, and hands the type to the type-based
        /// overload along with bJudgeSupportPopup.
        /// </summary>
        unsafe static internal int Util_IsMarkupAnnot(_FSCRT_ANNOT* annot, int bJudgeSupportPopup, int bNeedSetLastError)
        {
            int iRet = 0;
            if (null != annot)
            {
                iRet = Util_IsMarkupAnnot(NativeMethods.FSPDF_AnnotUtil_GetType((long)annot, bNeedSetLastError), bJudgeSupportPopup);
            }

            return iRet;
        }
        /// <summary>
        /// Returns 1 when endingStyle is one of the ten style names below and 0 otherwise. The
        /// string operators compare by value and by case, so "none" or a null string returns 0.
        /// </summary>
        static internal int Util_CheckValid_LineEndingStyle(string endingStyle)
        {
            int bRet = 1;
            if ("None" != endingStyle
                && "Square" != endingStyle
                && "Circle" != endingStyle
                && "Diamond" != endingStyle
                && "OpenArrow" != endingStyle
                && "ClosedArrow" != endingStyle
                && "Butt" != endingStyle
                && "ROpenArrow" != endingStyle
                && "RClosedArrow" != endingStyle
                && "Slash" != endingStyle)
            {
                bRet = 0;
            }

            return bRet;
        }
        /// <summary>
        /// Native free callback for a provider block. A null pData is ignored. Otherwise the handle
        /// in slot 9 is released before the block itself is deleted.
        /// </summary>
        unsafe static internal void Util_Callback_IconProvider_Free(void* pData)
        {
            if (null == pData)
            {
                return;
            }

            CFSPDFIconProvider* pIconProvider = (CFSPDFIconProvider*)pData;
            // Slot 9 (pointer-sized slots) holds the GCHandle that ties this native block to its
            // managed provider. The handle is freed and the slot zeroed before the block is
            // deleted, so no later read finds a stale handle.
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)pData + 9 * IntPtr.Size));
            gch.Free();
            *(IntPtr*)((long)pData + 9 * IntPtr.Size) = IntPtr.Zero;
            _delete(pData);
        }
        /// <summary>
        /// Releases the GCHandle in slot 9 and deletes the block only when bit 0 of flags is set.
        /// For example, flags 0 releases only the handle, while flags 1 or 3 also delete the block.
        /// The pointer is returned either way, and after a delete it must not be dereferenced.
        /// </summary>
        unsafe internal static void* FS_IconProvider_Free(CFSPDFIconProvider* iconProvider, uint flags)
        {
            // Slot 9 sits at byte offset 9 * IntPtr.Size, which is 72 in a 64-bit process and 36
            // in a 32-bit one.
            IntPtr* user = (IntPtr*)((long)iconProvider + 9 * IntPtr.Size);
            GCHandle gch = (GCHandle)(*user);
            gch.Free();
            *user = IntPtr.Zero;

            if (0 != (flags & 1))
            {
                _delete(iconProvider);
            }
            return iconProvider;
        }
        /// <summary>
        /// Every provider block must pass through here before SetCFSPDFIconProvider or any
        /// callback. Those all cast the value in slot 9 back to a GCHandle and assume it is
        /// allocated.
        /// </summary>
        unsafe internal static CFSPDFIconProvider* FS_InitIconProvider(CFSPDFIconProvider* iconProvider)
        {
            *(IntPtr*)((long)iconProvider + 9 * IntPtr.Size) = (IntPtr)GCHandle.Alloc(null);
            // The same block pointer is returned so the call can be chained. Until
            // SetCFSPDFIconProvider sets a Target, the handle points at null, and every callback
            // returns -1.
            return iconProvider;
        }
        /// <summary>
        /// Frees only the handle in slot 9 and leaves the native block alive. Calling this twice
        /// on the same block would convert the zeroed slot into a handle a second time.
        /// </summary>
        unsafe internal static void FreeCFSPDFIconProvider(CFSPDFIconProvider* iconProvider)
        {
            // Does the same release as FS_IconProvider_Free with flags 0, but returns nothing.
            IntPtr* user = (IntPtr*)((long)iconProvider + 9 * IntPtr.Size);
            GCHandle gch = (GCHandle)(*user);
            gch.Free();
            *user = IntPtr.Zero;
        }
        /// <summary>
        /// Attaches the managed provider and fills the native function table. FS_InitIconProvider
        /// must have run first, because the Target is set on the handle already stored in slot
        /// 9.
        /// </summary>
        unsafe internal static void SetCFSPDFIconProvider(CFSPDFIconProvider* iconProvider, Evviria.PDF.Annotations.AnnotIconProvider iconProviderObj)
        {
            // The handle allocated by FS_InitIconProvider is reused. After this, slot 1 gets the
            // block's own address, which comes back to the g_IconProvider* entries as clientData.
            // Slots 2 to 8 get the Release, GetProviderID, HasIcon, CanChangeColor, GetIcon,
            // SetShadingColor and GetDisplaySize pointers, in that order.
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            // The handle from GCHandle.Alloc(null) is a normal handle, so setting its Target keeps
            // iconProviderObj reachable until the handle is freed. Calling this again swaps the
            // provider without allocating a new handle.
            gch.Target = iconProviderObj;

            *(IntPtr*)((long)iconProvider + 1 * IntPtr.Size) = (IntPtr)iconProvider;
            *(IntPtr*)((long)iconProvider + 2 * IntPtr.Size) = pfnIconProviderRelease;
            *(IntPtr*)((long)iconProvider + 3 * IntPtr.Size) = pfnIconProviderGetProviderID;
            *(IntPtr*)((long)iconProvider + 4 * IntPtr.Size) = pfnIconProviderHasIcon;
            *(IntPtr*)((long)iconProvider + 5 * IntPtr.Size) = pfnIconProviderCanChangeColor;
            *(IntPtr*)((long)iconProvider + 6 * IntPtr.Size) = pfnIconProviderGetIcon;
            *(IntPtr*)((long)iconProvider + 7 * IntPtr.Size) = pfnIconProviderSetShadingColor;
            *(IntPtr*)((long)iconProvider + 8 * IntPtr.Size) = pfnIconProviderGetDisplaySize;
        }
        /// <summary>
        /// Forwards the native release to the managed ReleaseFunc along with the provider's
        /// ClientData. It returns 0 when ReleaseFunc returns true. It returns -1 when ReleaseFunc
        /// returns false, when no provider is attached, or when ReleaseFunc is null.
        /// </summary>
        unsafe internal static int defaultDelegateRelease(CFSPDFIconProvider* iconProvider)
        {
            bool bTrue = true;
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if (null != gch.Target)
            {
                // Each read of slot 9 casts the same stored IntPtr, so the provider whose
                // ReleaseFunc is called and the one whose ClientData is passed are the same
                // object.
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if (null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).ReleaseFunc)
                {
                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    return bTrue == tmpProvider2.ReleaseFunc(tmpProvider1.ClientData) ? 0 : -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Forwards the provider-ID query. The delegate check comes before the pointer check, so
        /// with no GetInfoFunc even null outputs give -1 rather than -9.
        /// </summary>
        unsafe internal static int defaultDelegateGetInfo(CFSPDFIconProvider* iconProvider, _FSCRT_BSTR* str, uint* ver)
        {
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if (null != gch.Target)
            {
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if (null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).GetInfoFunc)
                {
                    // Both output pointers must be non-null before the managed delegate runs, so
                    // the delegate is never called for a request that could not be answered.
                    if ((0 == (long)str) || (0 == (long)ver))
                    {
                        return -9;
                    }

                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    Evviria.PDF.Annotations.IconProviderInfo tmpInfo = tmpProvider2.GetInfoFunc(tmpProvider1.ClientData);
                    // A null info or a null IDName gives -1 and leaves str and ver untouched.
                    if ((null == tmpInfo) || (null == tmpInfo.IDName))
                    {
                        return -1;
                    }

                    // Initializing str before writing the ID means the native caller gets a fresh
                    // BSTR, whatever str held before.
                    NativeMethods.FSCRT_BStr_Init(str);
                    NativeMethods.Tools_StringToBStr(tmpInfo.IDName, str);

                    *((int*)ver) = (int)tmpInfo.Version;

                    return 0;
                }
            }

            return -1;
        }
        /// <summary>
        /// Reports whether the managed provider has an icon for a type and icon ID. It returns -9
        /// for null pointers and -16 for a type other than Note, FileAttachment or Stamp. On
        /// success it writes 1 or 0 to hasIcon and returns 0.
        /// </summary>
        unsafe internal static int defaultDelegateHasIcon(CFSPDFIconProvider* iconProvider, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, int* hasIcon)
        {
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if (null != gch.Target)
            {
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if (null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).HasIconFunc)
                {
                    if ((0 == (long)iconType) || (0 == (long)iconID) || (0 == (long)hasIcon))
                    {
                        return -9;
                    }

                    // The native type string is turned back into a managed enum by
                    // Util_TransformFromGSDK_AnnotType, so "Text" arrives here as Note.
                    Evviria.PDF.Annotations.AnnotType annotType = Util_TransformFromGSDK_AnnotType(iconType);
                    if ((Evviria.PDF.Annotations.AnnotType.Note != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.FileAttachment != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.Stamp != annotType))
                    {
                        return -16;
                    }
                    // The ID is read only after the type check, so a rejected call never converts
                    // the ID string.
                    string strID = Tools_BStrToString(*iconID);

                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    *hasIcon = (true == tmpProvider2.HasIconFunc(tmpProvider1.ClientData, annotType, strID)) ? 1 : 0;

                    return 0;
                }
            }

            return -1;
        }
        /// <summary>
        /// Same checks and flow as defaultDelegateHasIcon, but the answer comes from
        /// CanChangeColorFunc and is written to canChange as 1 or 0.
        /// </summary>
        unsafe internal static int defaultDelegateCanChangeColor(CFSPDFIconProvider* iconProvider, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, int* canChange)
        {
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if (null != gch.Target)
            {
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if (null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).CanChangeColorFunc)
                {
                    if ((0 == (long)iconType) || (0 == (long)iconID) || (0 == (long)canChange))
                    {
                        return -9;
                    }

                    Evviria.PDF.Annotations.AnnotType annotType = Util_TransformFromGSDK_AnnotType(iconType);
                    if ((Evviria.PDF.Annotations.AnnotType.Note != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.FileAttachment != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.Stamp != annotType))
                    {
                        return -16;
                    }
                    string strID = Tools_BStrToString(*iconID);

                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    *canChange = (true == tmpProvider2.CanChangeColorFunc(tmpProvider1.ClientData, annotType, strID)) ? 1 : 0;

                    return 0;
                }
            }

            return -1;
        }
        /// <summary>
        /// Asks the managed provider for an icon page and passes the requested color through
        /// unchanged. It returns -1 when the provider gives no page or a page with a zero native
        /// pointer. Otherwise it stores that native pointer in *page.
        /// </summary>
        unsafe internal static int defaultDelegateGetIcon(CFSPDFIconProvider* iconProvider, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, uint color, _FSCRT_PAGE** page)
        {
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if (null != gch.Target)
            {
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if (null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).GetIconFunc)
                {
                    if ((0 == (long)iconType) || (0 == (long)iconID) || (0 == (long)page))
                    {
                        return -9;
                    }

                    Evviria.PDF.Annotations.AnnotType annotType = Util_TransformFromGSDK_AnnotType(iconType);
                    if ((Evviria.PDF.Annotations.AnnotType.Note != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.FileAttachment != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.Stamp != annotType))
                    {
                        return -16;
                    }
                    string strID = Tools_BStrToString(*iconID);

                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    Evviria.PDF.Page tmpPage = tmpProvider2.GetIconFunc(tmpProvider1.ClientData, annotType, strID, color);
                    if ((null == tmpPage) || (0 == tmpPage.pointer))
                    {
                        return -1;
                    }

                    *page = (_FSCRT_PAGE*)tmpPage.pointer;

                    return 0;
                }
            }

            return -1;
        }
        /// <summary>
        /// Forwards a shading request with refColor and shadingIndex unchanged. It returns -1 when
        /// the provider returns null. Otherwise it writes FirstColor to c1 and SecondColor to c2
        /// and returns 0.
        /// </summary>
        unsafe internal static int defaultDelegateSetShadingColor(CFSPDFIconProvider* iconProvider, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, uint refColor, int shadingIndex, uint* c1, uint* c2)
        {
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if (null != gch.Target)
            {
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if (null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).SetShadingColorFunc)
                {
                    if ((0 == (long)iconType) || (0 == (long)iconID) || (0 == (long)c1) || (0 == (long)c2))
                    {
                        return -9;
                    }

                    Evviria.PDF.Annotations.AnnotType annotType = Util_TransformFromGSDK_AnnotType(iconType);
                    if ((Evviria.PDF.Annotations.AnnotType.Note != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.FileAttachment != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.Stamp != annotType))
                    {
                        return -16;
                    }
                    string strID = Tools_BStrToString(*iconID);

                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    Evviria.PDF.Annotations.ShadingColor tmpShadingColor = tmpProvider2.SetShadingColorFunc(tmpProvider1.ClientData, annotType, strID, refColor, shadingIndex);
                    if (null == tmpShadingColor)
                    {
                        return -1;
                    }

                    *((int*)c1) = (int)tmpShadingColor.FirstColor;
                    *((int*)c2) = (int)tmpShadingColor.SecondColor;

                    return 0;
                }
            }

            return -1;
        }
        /// <summary>
        /// Forwards a display-size query. It returns 0 only when both dimensions are positive, and
        /// then narrows them from double to float.
        /// </summary>
        unsafe internal static int defaultDelegateGetDisplaySize(CFSPDFIconProvider* iconProvider, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, float* width, float* height)
        {
            GCHandle gch = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
            if(null != gch.Target)
            {
                GCHandle tmpGCH = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                if(null != ((Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH.Target).GetDisplaySizeFunc)
                {
                    if((0 == (long)iconType) || (0 == (long)iconID) || (0 == (long)width) || (0 == (long)height))
                    {
                        return -9;
                    }

                    Evviria.PDF.Annotations.AnnotType annotType = Util_TransformFromGSDK_AnnotType(iconType);
                    if((Evviria.PDF.Annotations.AnnotType.Note != annotType) && (Evviria.PDF.Annotations.AnnotType.FileAttachment != annotType)
                        && (Evviria.PDF.Annotations.AnnotType.Stamp != annotType))
                    {
                        return -16;
                    }
                    string strID = Tools_BStrToString(*iconID);

                    GCHandle tmpGCH1 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider1 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH1.Target;
                    GCHandle tmpGCH2 = (GCHandle)(*(IntPtr*)((long)iconProvider + 9 * IntPtr.Size));
                    Evviria.PDF.Annotations.AnnotIconProvider tmpProvider2 = (Evviria.PDF.Annotations.AnnotIconProvider)tmpGCH2.Target;
                    System.Windows.Size tmpSize = tmpProvider2.GetDisplaySizeFunc(tmpProvider1.ClientData, annotType, strID);
                    // Written as a negated conjunction, so a zero, a negative, or a NaN in either
                    // dimension fails. For example, a size of 0 by 16 returns -1 and leaves width
                    // and height unwritten.
                    if(!((tmpSize.Width > 0) && (tmpSize.Height > 0)))
                    {
                        return -1;
                    }

                    *width = (float)tmpSize.Width;
                    *height = (float)tmpSize.Height;

                    return 0;
                }
            }

            return -1;
        }


        /// <summary>
        /// The g_IconProvider* entry points receive the clientData stored in slot 1. A null
        /// clientData is answered with -1 before any offset is read from it.
        /// </summary>
        unsafe internal static int g_IconProviderRelease(void* clientData)
        {
            // Rejects a null clientData before it is treated as a provider block and read at slot
            // offsets.
            if(0 == (long)clientData)
            {
                return -1;
            }

            // clientData is the block address that SetCFSPDFIconProvider stored in slot 1, so
            // casting it back gives the provider block.
            return defaultDelegateRelease((CFSPDFIconProvider*)clientData);
        }
        unsafe internal static int g_IconProviderGetProviderID(void* clientData, _FSCRT_BSTR* str, uint* ver)
        {
            if(0 == (long)clientData)
            {
                return -1;
            }

            // Casts the clientData to the provider block and hands the output pointers to
            // defaultDelegateGetInfo, which does all further checks.
            return defaultDelegateGetInfo((CFSPDFIconProvider*)clientData, (_FSCRT_BSTR*)str, (uint*)ver);
        }
        unsafe internal static int g_IconProviderHasIcon(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, int* hasIcon)
        {
            if(0 == (long)clientData)
            {
                return -1;
            }

            // Each of the remaining entries follows this shape: null check, then cast and delegate
            // to the matching defaultDelegate method, whose return code passes through unchanged.
            return defaultDelegateHasIcon((CFSPDFIconProvider*)clientData, (_FSCRT_BSTR*)iconType, (_FSCRT_BSTR*)iconID, hasIcon);
        }
        unsafe internal static int g_IconProviderCanChangeColor(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, int* canChange)
        {
            if(0 == (long)clientData)
            {
                return -1;
            }

            // Casts the clientData and hands over to defaultDelegateCanChangeColor, whose code
            // passes through unchanged.
            return defaultDelegateCanChangeColor((CFSPDFIconProvider*)clientData, (_FSCRT_BSTR*)iconType, (_FSCRT_BSTR*)iconID, canChange);
        }
        unsafe internal static int g_IconProviderGetIcon(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, uint color, _FSCRT_PAGE** page)
        {
            if (0 == (long)clientData)
            {
                return -1;
            }

            // The page out-pointer is passed straight through, so defaultDelegateGetIcon writes
            // directly into the native caller's variable.
            return defaultDelegateGetIcon((CFSPDFIconProvider*)clientData, (_FSCRT_BSTR*)iconType, (_FSCRT_BSTR*)iconID, color, (_FSCRT_PAGE**)page);
        }
        unsafe internal static int g_IconProviderSetShadingColor(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, uint refColor, int shadingIndex, uint* c1, uint* c2)
        {
            if (0 == (long)clientData)
            {
                return -1;
            }

            // Both color outputs are forwarded. The reference color and shading index are passed
            // as received.
            return defaultDelegateSetShadingColor((CFSPDFIconProvider*)clientData, (_FSCRT_BSTR*)iconType, (_FSCRT_BSTR*)iconID, refColor, shadingIndex, (uint*)c1, (uint*)c2);
        }
        unsafe internal static int g_IconProviderGetDisplaySize(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, float* width, float* height)
        {
            if (0 == (long)clientData)
            {
                return -1;
            }

            // Width and height point into the native caller's memory and are written only when the
            // provider returns a positive size.
            return defaultDelegateGetDisplaySize((CFSPDFIconProvider*)clientData, (_FSCRT_BSTR*)iconType, (_FSCRT_BSTR*)iconID, width, height);
        }


        /// <summary>
        /// Sets an annotation's flags. The feature check comes first, so when the feature is
        /// unavailable its error is recorded even for a zero handle. A zero handle sets gRet to
        /// InvaildHandle directly. Otherwise the native result code is recorded.
        /// </summary>
        unsafe static internal void FSPDF_AnnotUtil_SetFlags(long annotPointer, uint flags)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }

            rc = FSPDF_Annot_SetFlags((_FSCRT_ANNOT*)annotPointer, flags);
            Util_SetErrorCodeFromGSDK(rc);
        }
        /// <summary>
        /// Same order of checks as FSPDF_AnnotUtil_SetFlags. The opacity value is passed to the
        /// native call without a range check here.
        /// </summary>
        unsafe static internal void FSPDF_AnnotUtil_SetOpacity(long annotPointer, float opacity)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }

            rc = FSPDF_Annot_SetOpacity((_FSCRT_ANNOT*)annotPointer, opacity);
            Util_SetErrorCodeFromGSDK(rc);
        }
        /// <summary>
        /// The return value is marshalled as a single byte. It is true only when the native call
        /// returns 0. Every early exit records an error and returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe static internal bool FSPDF_AnnotUtil_RemoveAllStates(long annotPointer)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if (0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return false;
            }
            if (0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return false;
            }

            rc = FSPDF_Annot_RemoveAllStates((_FSCRT_ANNOT*)annotPointer);
            Util_SetErrorCodeFromGSDK(rc);

            return (0 == rc) ? true : false;
        }
        /// <summary>
        /// The reply index is not range-checked here and is passed unchanged to the native removal.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe static internal bool FSPDF_AnnotUtil_RemoveReply(long annotPointer, int index)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if (0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return false;
            }
            if (0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return false;
            }

            rc = FSPDF_Annot_RemoveReply((_FSCRT_ANNOT*)annotPointer, index);
            Util_SetErrorCodeFromGSDK(rc);

            return (0 == rc) ? true : false;
        }
        /// <summary>
        /// Same checks as FSPDF_AnnotUtil_RemoveAllStates, applied to replies. Success means the
        /// native code was 0.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe static internal bool FSPDF_AnnotUtil_RemoveAllReplies(long annotPointer)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if (0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return false;
            }
            if (0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return false;
            }

            rc = FSPDF_Annot_RemoveAllReplies((_FSCRT_ANNOT*)annotPointer);
            Util_SetErrorCodeFromGSDK(rc);

            return (0 == rc) ? true : false;
        }
        /// <summary>
        /// Follows the shared check order, and then the native ungroup result decides the boolean
        /// returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe static internal bool FSPDF_AnnotUtil_Ungroup(long annotPointer)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if (0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return false;
            }
            if (0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return false;
            }

            rc = FSPDF_Annot_Ungroup((_FSCRT_ANNOT*)annotPointer);
            Util_SetErrorCodeFromGSDK(rc);

            return (0 == rc) ? true : false;
        }
        /// <summary>
        /// The managed bool becomes 1 for a fill color and 0 otherwise before the native call.
        /// </summary>
        unsafe static internal void FSPDF_AnnotUtil_SetColor(long annotPointer, [MarshalAs(UnmanagedType.U1)]bool bFill, uint color)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }

            rc = FSPDF_Annot_SetColor((_FSCRT_ANNOT*)annotPointer, (true == bFill) ? 1 : 0, color);
            Util_SetErrorCodeFromGSDK(rc);
        }
        unsafe static internal void FSPDF_AnnotUtil_SetAlignment(long annotPointer, int alignment)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }

            // Only 0, 1 and 2 are accepted. For example, an alignment of 3 or -1 records -9 and
            // returns without calling the native setter.
            if((0 > alignment) || (2 < alignment))
            {
                Util_SetErrorCodeFromGSDK(-9);
                return;
            }

            rc = FSPDF_Annot_SetAlignment((_FSCRT_ANNOT*)annotPointer, alignment);
            Util_SetErrorCodeFromGSDK(rc);
        }
        /// <summary>
        /// Sets the callout line points of a FreeText annotation. A handle that is not a callout
        /// FreeText records -16. A null point1 or point2 records -9.
        /// </summary>
        unsafe static internal void FSPDF_AnnotUtil_SetCalloutLinePoints(long annotPointer, Evviria.PointF point1, Evviria.PointF point2, Evviria.PointF point3)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }
            // This check comes before the point checks, so a non-callout annotation gives -16 even
            // when the points are null.
            if(0 == Util_IsCalloutFreeText(annotPointer))
            {
                Util_SetErrorCodeFromGSDK(-16);
                return;
            }
            if((null == point1) || (null == point2))
            {
                Util_SetErrorCodeFromGSDK(-9);
                return;
            }

            // point3 is optional. Without it the knee point takes point2's coordinates, so points
            // (0,0), (10,10) and null send (0,0), (10,10), (10,10).
            float kneePointx = ((null != point3) ? point3.X : point2.X);
            float kneePointy = ((null != point3) ? point3.Y : point2.Y);
            rc = FSPDF_Annot_SetCalloutLinePoints((_FSCRT_ANNOT*)annotPointer, point1.X, point1.Y, point2.X, point2.Y, kneePointx, kneePointy);
            Util_SetErrorCodeFromGSDK(rc);
        }
        unsafe static internal void FSPDF_AnnotUtil_SetLinePosition(long annotPointer, Evviria.PointF startPoint, Evviria.PointF endPoint)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }
            // Both end points are required. A null for either records -9, and the native call is
            // skipped.
            if((null == startPoint) || (null == endPoint))
            {
                Util_SetErrorCodeFromGSDK(-9);
                return;
            }

            rc = FSPDF_Annot_SetLinePosition((_FSCRT_ANNOT*)annotPointer, startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
            Util_SetErrorCodeFromGSDK(rc);
        }
        /// <summary>
        /// The open status is passed as 1 for true and 0 for false, after the same feature and
        /// handle checks as the other setters.
        /// </summary>
        unsafe static internal void FSPDF_AnnotUtil_SetOpenStatus(long annotPointer, [MarshalAs(UnmanagedType.U1)]bool status)
        {
            int rc = FSCRT_CheckAnnotFeature(null, 2);
            if(0 != rc)
            {
                Util_SetErrorCodeFromGSDK(rc);
                return;
            }
            if(0 == annotPointer)
            {
                gRet = ErrorCode.InvaildHandle;
                return;
            }

            rc = FSPDF_Annot_SetOpenStatus((_FSCRT_ANNOT*)annotPointer, (true == status) ? 1 : 0);
            Util_SetErrorCodeFromGSDK(rc);
        }
    }
}
