// Wrapper glue that the first commit's lines call but that was not in it: the last-error slot,
// string and BSTR helpers, the path thunks, the icon-provider constructor and callback pointers,
// allocation, the action converters and the bodies of Document.LoadPage/CreateAttachment,
// Page.RenderPage, Signature.Verify/Sign and File.Create.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Evviria
{
    static partial class NativeMethods
    {
        /// <summary>The stand-in engine library (libEvviriaNative.so beside Evviria.dll).</summary>
        internal const string EvviriaNativeLibrary = "EvviriaNative";

        /// <summary>The code of the last wrapper call, read by Library.GetLastError.</summary>
        internal static ErrorCode gRet;

        /// <summary>Key under which the PDF module keeps its library private data.</summary>
        internal const int FSCRT_FSPDF_LibraryModule = 1;

        /// <summary>
        /// Stores data in the engine's library under key (the PDF module uses
        /// FSCRT_FSPDF_LibraryModule); freeData travels as a pointer-sized value.
        /// </summary>
        [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe int FSCRT_Library_SetPrivateData(nint key, void* data, nint freeData);

        // Handles that the public classes keep in a long.
        internal static unsafe int FSCRT_Font_Release(long font) { return FSCRT_Font_Release((_FSCRT_FONT*)font); }
        /// <summary>
        /// Overload taking the long that public classes keep, cast back to a raw pointer for the
        /// engine.
        /// </summary>
        internal static unsafe void FSCRT_Memory_Free(long memory) { FSCRT_Memory_Free((void*)memory); }

        // operator new / delete of the wrapper.
        internal static unsafe void* @new(uint size) { return (void*)Marshal.AllocHGlobal((IntPtr)size); }
        internal static unsafe void delete(void* p) { if (null != p) Marshal.FreeHGlobal((IntPtr)p); }
        /// <summary>
        /// Forwards to delete, so the same null rule applies.
        /// </summary>
        internal static unsafe void _delete(void* p) { delete(p); }

        // ---- strings ----

        internal static unsafe void Tools_StringToBStr(string str, _FSCRT_BSTR* bstr)
        {
            // A null string is encoded as empty; the UTF-8 byte length, not the character count,
            // goes to the engine, so "é" passes 2 bytes and "ab" also 2.
            byte[] bytes = Encoding.UTF8.GetBytes(str ?? "");
            fixed (byte* p = bytes)
            {
                // The array is pinned only for the duration of this call; the engine's result code
                // becomes the last error.
                Util_SetErrorCodeFromGSDK(FSCRT_BStr_Set(bstr, (sbyte*)p, (uint)bytes.Length));
            }
        }

        internal static unsafe string Tools_BStrToString(_FSCRT_BSTR bstr)
        {
            // A null buffer or zero length gives "" without decoding; otherwise exactly len bytes
            // are decoded, so no terminating zero is needed.
            if (null == bstr.str || 0 == bstr.len)
            {
                return "";
            }
            return Encoding.UTF8.GetString((byte*)bstr.str, (int)bstr.len);
        }

        /// <summary>
        /// Forwards to Tools_BStrToString; the action converters read their BSTR fields through it.
        /// </summary>
        internal static string Util_BSTR2String(_FSCRT_BSTR bstr)
        {
            return Tools_BStrToString(bstr);
        }

        internal unsafe delegate int SignatureStringCall(_FSPDF_SIGNATURE* sig, _FSCRT_BSTR* str);
        internal unsafe delegate int AnnotStringCall(_FSCRT_ANNOT* annot, _FSCRT_BSTR* str);

        private static unsafe SignatureStringCall SignatureGetter(int key)
        {
            // Keys 7 to 14 pick the Filter, SubFilter, Signer, Location, Reason, ContactInfo,
            // DistinguishedName and Text getters; any other key yields null, which the caller
            // reports as -9.
            switch (key)
            {
                case 7: return FSPDF_Signature_GetFilter;
                case 8: return FSPDF_Signature_GetSubFilter;
                case 9: return FSPDF_Signature_GetSigner;
                case 10: return FSPDF_Signature_GetLocation;
                case 11: return FSPDF_Signature_GetReason;
                case 12: return FSPDF_Signature_GetContactInfo;
                case 13: return FSPDF_Signature_GetDistinguishedName;
                case 14: return FSPDF_Signature_GetText;
            }
            return null;
        }

        private static unsafe SignatureStringCall SignatureSetter(int key)
        {
            // Mirror of SignatureGetter with the matching setters under the same keys 7 to 14.
            switch (key)
            {
                case 7: return FSPDF_Signature_SetFilter;
                case 8: return FSPDF_Signature_SetSubFilter;
                case 9: return FSPDF_Signature_SetSigner;
                case 10: return FSPDF_Signature_SetLocation;
                case 11: return FSPDF_Signature_SetReason;
                case 12: return FSPDF_Signature_SetContactInfo;
                case 13: return FSPDF_Signature_SetDistinguishedName;
                case 14: return FSPDF_Signature_SetText;
            }
            return null;
        }

        /// <summary>Reads the signature string under the key (Signature.SigString); empty on error.</summary>
        internal static unsafe string Util_GetStringfromGSDK(long signature, int key)
        {
            // A zero handle sets the last error directly to InvaildHandle rather than going
            // through the engine-code mapping.
            if (0L == signature)
            {
                gRet = ErrorCode.InvaildHandle;
                return "";
            }
            SignatureStringCall getter = SignatureGetter(key);
            if (null == getter)
            {
                Util_SetErrorCodeFromGSDK(-9);
                return "";
            }
            _FSCRT_BSTR bstr;
            // Init before the call and Clear after it on every path from here on, so the engine's
            // buffer is released whether or not the getter failed.
            FSCRT_BStr_Init(&bstr);
            int ret = getter((_FSPDF_SIGNATURE*)signature, &bstr);
            Util_SetErrorCodeFromGSDK(ret);
            // Decoding happens before Clear, since Clear releases the buffer the string is read
            // from; a failed call gives "".
            string result = 0 == ret ? Tools_BStrToString(bstr) : "";
            FSCRT_BStr_Clear(&bstr);
            return result;
        }

        /// <summary>Writes the signature string under the key (Signature.SigString).</summary>
        internal static unsafe void Util_SetString2GSDK(long signature, int key, string value)
        {
            SignatureStringCall setter = SignatureSetter(key);
            // A null value or a key outside 7 to 14 reports -9 before any BSTR is made.
            if (null == value || null == setter)
            {
                Util_SetErrorCodeFromGSDK(-9);
                return;
            }
            _FSCRT_BSTR bstr;
            FSCRT_BStr_Init(&bstr);
            Util_String2BSTR(value, &bstr);
            // The setter runs only when the conversion left the last error at Success; otherwise
            // that error stays as the result, and the BSTR is still cleared.
            if (ErrorCode.Success == gRet)
            {
                Util_SetErrorCodeFromGSDK(setter((_FSPDF_SIGNATURE*)signature, &bstr));
            }
            FSCRT_BStr_Clear(&bstr);
        }

        internal static unsafe string Util_GetAnnotString(long annot, AnnotStringCall getter)
        {
            // Same init, call, decode, clear order as Util_GetStringfromGSDK, with the engine
            // getter passed in, for example FSPDF_Annot_GetContents.
            _FSCRT_BSTR bstr;
            FSCRT_BStr_Init(&bstr);
            int ret = getter((_FSCRT_ANNOT*)annot, &bstr);
            Util_SetErrorCodeFromGSDK(ret);
            string result = 0 == ret ? Tools_BStrToString(bstr) : "";
            FSCRT_BStr_Clear(&bstr);
            return result;
        }

        internal static unsafe void Util_SetAnnotString(long annot, string value, AnnotStringCall setter)
        {
            // Null reports -9; an empty string is still sent, as a zero-length BSTR.
            if (null == value)
            {
                Util_SetErrorCodeFromGSDK(-9);
                return;
            }
            _FSCRT_BSTR bstr;
            FSCRT_BStr_Init(&bstr);
            Tools_StringToBStr(value, &bstr);
            // The setter's code overwrites whatever Tools_StringToBStr recorded, so only the
            // engine call's result remains as the last error.
            Util_SetErrorCodeFromGSDK(setter((_FSCRT_ANNOT*)annot, &bstr));
            FSCRT_BStr_Clear(&bstr);
        }

        internal static DateTime Util_DateTimeFromGSDK(_FSCRT_DATETIMEZONE dt)
        {
            // Copies every field, time zone hour and minute included, so a round trip through
            // Util_DateTime2GSDK keeps all nine values.
            return new DateTime(dt.year, dt.month, dt.day, dt.hour, dt.minute, dt.second, dt.milliseconds, dt.tzHour, dt.tzMinute);
        }

        internal static _FSCRT_DATETIMEZONE Util_DateTime2GSDK(DateTime dt)
        {
            // Inverse of Util_DateTimeFromGSDK, used by SetModifiedTime before handing the struct
            // to the engine.
            return new _FSCRT_DATETIMEZONE
            {
                year = dt.Year, month = dt.Month, day = dt.Day, hour = dt.Hour, minute = dt.Minute,
                second = dt.Second, milliseconds = dt.Milliseconds, tzHour = dt.TzHour, tzMinute = dt.TzMinute,
            };
        }

        // ---- annotation types ----

        /// <summary>Maps an engine subtype name ("Text", "StrikeOut", "3D", ...) to AnnotType.</summary>
        internal static unsafe Evviria.PDF.Annotations.AnnotType Util_TransformFromGSDK_AnnotType(_FSCRT_BSTR* type)
        {
            // A null pointer gives Unknown; otherwise each AnnotType value is turned into its
            // engine name by Util_Transform2GSDK_AnnotType and compared with the decoded name, and
            // the first equal value wins, Unknown when none does.
            if (null == type)
            {
                return Evviria.PDF.Annotations.AnnotType.Unknown;
            }
            string name = Tools_BStrToString(*type);
            foreach (Evviria.PDF.Annotations.AnnotType t in Enum.GetValues(typeof(Evviria.PDF.Annotations.AnnotType)))
            {
                if (name == Util_Transform2GSDK_AnnotType(t))
                {
                    return t;
                }
            }
            return Evviria.PDF.Annotations.AnnotType.Unknown;
        }

        internal static unsafe Evviria.PDF.Annotations.AnnotType FSPDF_AnnotUtil_GetType(long annotPointer, int bNeedSetLastError)
        {
            _FSCRT_BSTR bstr;
            FSCRT_BStr_Init(&bstr);
            int ret = FSPDF_Annot_GetType((_FSCRT_ANNOT*)annotPointer, &bstr);
            // bNeedSetLastError chooses whether the engine code reaches the last error:
            // Annot.GetType passes 1, while Util_CreateMarkupAnnotObject and
            // Util_IsCalloutFreeText pass 0 so a type probe leaves the caller's error in place. A
            // failed call gives Unknown.
            if (0 != bNeedSetLastError)
            {
                Util_SetErrorCodeFromGSDK(ret);
            }
            Evviria.PDF.Annotations.AnnotType type = 0 == ret ? Util_TransformFromGSDK_AnnotType(&bstr) : Evviria.PDF.Annotations.AnnotType.Unknown;
            FSCRT_BStr_Clear(&bstr);
            return type;
        }

        /// <summary>1 for the markup types (PDF 1.7, 12.5.6.2); Popup counts only when asked.</summary>
        internal static int Util_IsMarkupAnnot(Evviria.PDF.Annotations.AnnotType type, int bJudgeSupportPopup)
        {
            // Sixteen subtypes return 1; Popup returns 1 only when bJudgeSupportPopup is nonzero,
            // and every other value, Unknown included, returns 0.
            switch (type)
            {
                case Evviria.PDF.Annotations.AnnotType.Note:
                case Evviria.PDF.Annotations.AnnotType.FreeText:
                case Evviria.PDF.Annotations.AnnotType.Line:
                case Evviria.PDF.Annotations.AnnotType.Square:
                case Evviria.PDF.Annotations.AnnotType.Circle:
                case Evviria.PDF.Annotations.AnnotType.Polygon:
                case Evviria.PDF.Annotations.AnnotType.PolyLine:
                case Evviria.PDF.Annotations.AnnotType.Highlight:
                case Evviria.PDF.Annotations.AnnotType.Underline:
                case Evviria.PDF.Annotations.AnnotType.Squiggly:
                case Evviria.PDF.Annotations.AnnotType.StrikeOut:
                case Evviria.PDF.Annotations.AnnotType.Stamp:
                case Evviria.PDF.Annotations.AnnotType.Caret:
                case Evviria.PDF.Annotations.AnnotType.Ink:
                case Evviria.PDF.Annotations.AnnotType.FileAttachment:
                case Evviria.PDF.Annotations.AnnotType.Sound:
                    return 1;
                case Evviria.PDF.Annotations.AnnotType.Popup:
                    return 0 != bJudgeSupportPopup ? 1 : 0;
            }
            return 0;
        }

        /// <summary>Builds the object of a markup annotation that has its own class (Note); null
        /// for the others, which Util_CreateAnnotObject then builds.</summary>
        internal static unsafe Evviria.PDF.Annotations.IAnnot Util_CreateMarkupAnnotObject(_FSCRT_ANNOT* annot)
        {
            // Only Note gets its own object here; the probe passes 0 so it does not touch the last
            // error, and any other subtype returns null for the caller to build.
            if (Evviria.PDF.Annotations.AnnotType.Note != FSPDF_AnnotUtil_GetType((long)annot, 0))
            {
                return null;
            }
            Evviria.PDF.Annotations.Note note = new Evviria.PDF.Annotations.Note();
            note.pointer = (long)annot;
            return note;
        }

        /// <summary>1 when the annotation is a FreeText with the "FreeTextCallout" intent.</summary>
        internal static unsafe int Util_IsCalloutFreeText(long annotPointer)
        {
            // A non-FreeText annotation gives 0 without reading its intent.
            if (Evviria.PDF.Annotations.AnnotType.FreeText != FSPDF_AnnotUtil_GetType(annotPointer, 0))
            {
                return 0;
            }
            _FSCRT_BSTR bstr;
            FSCRT_BStr_Init(&bstr);
            int ret = FSPDF_Annot_GetIntent((_FSCRT_ANNOT*)annotPointer, &bstr);
            // Needs both a zero engine code and an exact, case-sensitive match with
            // "FreeTextCallout"; a failed intent call gives 0.
            int result = (0 == ret && "FreeTextCallout" == Tools_BStrToString(bstr)) ? 1 : 0;
            FSCRT_BStr_Clear(&bstr);
            return result;
        }

        // ---- icon provider ----

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int IconProviderReleaseCallback(void* clientData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int IconProviderGetProviderIDCallback(void* clientData, _FSCRT_BSTR* str, uint* ver);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int IconProviderHasIconCallback(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, int* result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int IconProviderGetIconCallback(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, uint color, _FSCRT_PAGE** page);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int IconProviderSetShadingColorCallback(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, uint refColor, int shadingIndex, uint* c1, uint* c2);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int IconProviderGetDisplaySizeCallback(void* clientData, _FSCRT_BSTR* iconType, _FSCRT_BSTR* iconID, float* width, float* height);

        // The delegates stay referenced here for the process lifetime, so their pointers stay valid.
        private static readonly unsafe IconProviderReleaseCallback s_iconRelease = g_IconProviderRelease;
        private static readonly unsafe IconProviderGetProviderIDCallback s_iconGetProviderID = g_IconProviderGetProviderID;
        private static readonly unsafe IconProviderHasIconCallback s_iconHasIcon = g_IconProviderHasIcon;
        /// <summary>
        /// CanChangeColor shares the HasIcon delegate type because its native signature is the
        /// same: clientData, icon type, icon ID and an int result pointer.
        /// </summary>
        private static readonly unsafe IconProviderHasIconCallback s_iconCanChangeColor = g_IconProviderCanChangeColor;
        private static readonly unsafe IconProviderGetIconCallback s_iconGetIcon = g_IconProviderGetIcon;
        private static readonly unsafe IconProviderSetShadingColorCallback s_iconSetShadingColor = g_IconProviderSetShadingColor;
        private static readonly unsafe IconProviderGetDisplaySizeCallback s_iconGetDisplaySize = g_IconProviderGetDisplaySize;

        /// <summary>
        /// These read the s_ fields above; static initializers run in textual order within a file,
        /// so moving these lines before those fields would pass null to
        /// GetFunctionPointerForDelegate, which throws.
        /// </summary>
        internal static readonly IntPtr pfnIconProviderRelease = Marshal.GetFunctionPointerForDelegate(s_iconRelease);
        internal static readonly IntPtr pfnIconProviderGetProviderID = Marshal.GetFunctionPointerForDelegate(s_iconGetProviderID);
        internal static readonly IntPtr pfnIconProviderHasIcon = Marshal.GetFunctionPointerForDelegate(s_iconHasIcon);
        internal static readonly IntPtr pfnIconProviderCanChangeColor = Marshal.GetFunctionPointerForDelegate(s_iconCanChangeColor);
        internal static readonly IntPtr pfnIconProviderGetIcon = Marshal.GetFunctionPointerForDelegate(s_iconGetIcon);
        internal static readonly IntPtr pfnIconProviderSetShadingColor = Marshal.GetFunctionPointerForDelegate(s_iconSetShadingColor);
        internal static readonly IntPtr pfnIconProviderGetDisplaySize = Marshal.GetFunctionPointerForDelegate(s_iconGetDisplaySize);

        /// <summary>Constructs the provider block: zeroed table, its size, and the GCHandle slot.</summary>
        internal static unsafe CFSPDFIconProvider* GetPointerPointer(CFSPDFIconProvider* memory)
        {
            // Ten pointer-sized slots are zeroed: the nine-slot table (size, clientData, seven
            // callbacks) plus the GCHandle slot after it, so unset callbacks read as null. Slot 0
            // then gets the table size, 9 * 8 = 72 bytes on 64-bit or 36 on 32-bit, before
            // FS_InitIconProvider runs.
            byte* p = (byte*)memory;
            for (int i = 0; i < 10 * sizeof(IntPtr); i++)
            {
                p[i] = 0;
            }
            *(IntPtr*)p = (IntPtr)sizeof(_FSPDF_ICONPROVIDER);
            return FS_InitIconProvider(memory);
        }

        internal static unsafe void SetCommonIconProvider(CFSPDFIconProvider* iconProvider, Evviria.PDF.Annotations.AnnotIconProvider iconProviderObj)
        {
            // A null block is ignored; otherwise the managed provider is handed to
            // SetCFSPDFIconProvider.
            if (null != iconProvider)
            {
                SetCFSPDFIconProvider(iconProvider, iconProviderObj);
            }
        }

        // ---- path (a block whose slot 0 holds a GCHandle of a List<PathPoint>) ----

        /// <summary>Constructs a path block in the given memory.</summary>
        internal static unsafe CFSPDFPath* vy(CFSPDFPath* memory)
        {
            *(IntPtr*)memory = GCHandle.ToIntPtr(GCHandle.Alloc(new List<PathPoint>()));
            // Slot 0 now holds a GCHandle of a fresh, empty List<PathPoint>; that handle keeps the
            // list alive until CFSPDFPath_Destruct frees it.
            return memory;
        }

        internal static unsafe void CFSPDFPath_Destruct(CFSPDFPath* path)
        {
            // Frees the handle and zeroes slot 0 so the block no longer names a freed handle; the
            // list is then left to the garbage collector.
            GCHandle.FromIntPtr(*(IntPtr*)path).Free();
            *(IntPtr*)path = IntPtr.Zero;
        }

        /// <summary>
        /// These four take the long a public path object keeps and forward it, cast back to the
        /// block, to release, clear, add a point, and remove the point at an index.
        /// </summary>
        internal static unsafe void wb(long path) { ReleasePath((CFSPDFPath*)path); }
        internal static unsafe void wd(long path) { CFSPDFPath_Clear((CFSPDFPath*)path); }
        internal static unsafe int wg(long path, PathPoint point) { return CFSPDFPath_AddPoint((CFSPDFPath*)path, point); }
        internal static unsafe int wh(long path, int index) { return CFSPDFPath_RemovePoint((CFSPDFPath*)path, index); }

        // ---- file handler (CFS_FileHandler: the engine's table, then slots 7 and 8) ----

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int FileReleaseCallback(void* clientData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate uint FileGetSizeCallback(void* clientData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int FileBlockCallback(void* clientData, uint offset, void* buffer, uint size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate int FileFlushCallback(void* clientData);

        /// <summary>
        /// Each lambda receives clientData, which CreateFileHandler sets to the block itself, and
        /// casts it back to CFS_FileHandler; Release always reports 0.
        /// </summary>
        private static readonly unsafe FileReleaseCallback s_fileRelease = p => { ComRelease((CFS_FileHandler*)p); return 0; };
        private static readonly unsafe FileGetSizeCallback s_fileGetSize = p => GetSize((CFS_FileHandler*)p);
        /// <summary>
        /// Read and write share FileBlock and differ only in the final flag.
        /// </summary>
        private static readonly unsafe FileBlockCallback s_fileRead = (p, offset, buffer, size) => FileBlock((CFS_FileHandler*)p, offset, buffer, size, false);
        private static readonly unsafe FileBlockCallback s_fileWrite = (p, offset, buffer, size) => FileBlock((CFS_FileHandler*)p, offset, buffer, size, true);
        private static readonly unsafe FileFlushCallback s_fileFlush = p => IsFlush((CFS_FileHandler*)p);

        private static unsafe int FileBlock(CFS_FileHandler* handler, uint offset, void* buffer, uint size, bool write)
        {
            // Slot 8, at byte offset 8 * sizeof(IntPtr) (64 on 64-bit), holds the GCHandle of the
            // stream; a handle whose target is still null gives -8.
            Stream stream = (Stream)((GCHandle)(*(IntPtr*)((byte*)handler + 8 * sizeof(IntPtr)))).Target;
            if (null == stream)
            {
                return -8;
            }
            // One managed buffer of the requested size serves either direction; the stream is
            // positioned at the absolute offset first.
            byte[] bytes = new byte[size];
            stream.Seek(offset, SeekOrigin.Begin);
            if (write)
            {
                // A write copies size bytes from the native buffer into the array, hands them to
                // the stream in one call and reports 0.
                Marshal.Copy((IntPtr)buffer, bytes, 0, (int)size);
                stream.Write(bytes, 0, (int)size);
                return 0;
            }
            int read = 0;
            // Stream.Read may return fewer bytes than asked, so this loops until size bytes are
            // in; a read of 0 or less first, as at end of stream, gives -8 and leaves the native
            // buffer untouched. Reading 100 bytes as 60 then 40 takes two passes.
            while (read < size)
            {
                int n = stream.Read(bytes, read, (int)size - read);
                if (n <= 0)
                {
                    return -8;
                }
                read += n;
            }
            Marshal.Copy(bytes, 0, (IntPtr)buffer, (int)size);
            return 0;
        }

        /// <summary>Allocates a file handler block with both GCHandles; slot 1 (clientData) points at
        /// the block itself.</summary>
        internal static unsafe CFS_FileHandler* CreateFileHandler()
        {
            // Nine slots: 72 bytes on 64-bit, 36 on 32-bit. AllocHGlobal memory is not zeroed, so
            // every slot is written below.
            CFS_FileHandler* handler = (CFS_FileHandler*)@new((uint)(9 * sizeof(IntPtr)));
            IntPtr* slots = (IntPtr*)handler;
            // Slot 0 is the size of the engine's seven-slot table, 56 bytes on 64-bit; the two
            // GCHandle slots after it fall outside that size.
            slots[0] = (IntPtr)sizeof(_FSCRT_FILEHANDLER);
            // Each callback casts this clientData back to the block to reach slots 7 and 8.
            slots[1] = (IntPtr)handler;
            slots[2] = Marshal.GetFunctionPointerForDelegate(s_fileRelease);
            slots[3] = Marshal.GetFunctionPointerForDelegate(s_fileGetSize);
            slots[4] = Marshal.GetFunctionPointerForDelegate(s_fileRead);
            slots[5] = Marshal.GetFunctionPointerForDelegate(s_fileWrite);
            slots[6] = Marshal.GetFunctionPointerForDelegate(s_fileFlush);
            // Both handles start with a null target (slot 7 for the FileInfo, slot 8 for the
            // stream); FileBlock returns -8 until slot 8's target is a Stream.
            slots[7] = (IntPtr)GCHandle.Alloc(null);
            slots[8] = (IntPtr)GCHandle.Alloc(null);
            return handler;
        }

        /// <summary>Destructs a file handler block: frees its two GCHandles.</summary>
        internal static unsafe void va(CFS_FileHandler* handler)
        {
            // Frees both handles and zeroes their slots; only the handles are released here, the
            // block's own memory stays allocated.
            IntPtr* slots = (IntPtr*)handler;
            ((GCHandle)slots[7]).Free();
            ((GCHandle)slots[8]).Free();
            slots[7] = IntPtr.Zero;
            slots[8] = IntPtr.Zero;
        }

        // ---- actions (Util_* converters of the engine's action data) ----

        internal static unsafe Evviria.PDF.Destination transformDestination2UWP(_FSPDF_DESTDATA dest)
        {
            // Copies all four zoom factors whatever the zoom mode, and casts zoomMode to ZoomMode
            // by its integer value.
            List<float> zoomParams = new List<float>(4);
            for (int i = 0; i < 4; i++)
            {
                zoomParams.Add(dest.zoomFactors[i]);
            }
            return new Evviria.PDF.Destination(dest.pageIndex, (Evviria.PDF.ZoomMode)dest.zoomMode, zoomParams);
        }

        /// <summary>Embedded goto: attachment pointer, destination data, destination name, new-window
        /// flag (the engine's target chain is not read).</summary>
        internal static unsafe Evviria.PDF.EmbeddedGotoAction transformEmbeddedAction2UWP(_FSPDF_ACTIONDATA_EMBEDDEDGOTO* actionData)
        {
            // The block is walked by offset: attachment pointer, then the 24-byte destination,
            // then a BSTR, then an int new-window flag; on 64-bit these sit at bytes 0, 8, 32 and
            // 48.
            byte* data = (byte*)actionData;
            Evviria.PDF.Attachment attachment = new Evviria.PDF.Attachment();
            // The Attachment only wraps the pointer the engine gave; a zero pointer still yields
            // an object.
            attachment.pointer = (long)*(IntPtr*)data;
            data += sizeof(IntPtr);
            Evviria.PDF.Destination dest = transformDestination2UWP(*(_FSPDF_DESTDATA*)data);
            data += sizeof(_FSPDF_DESTDATA);
            string destName = Util_BSTR2String(*(_FSCRT_BSTR*)data);
            data += sizeof(_FSCRT_BSTR);
            // The first argument is passed as null, and any nonzero flag means true.
            return new Evviria.PDF.EmbeddedGotoAction(null, attachment, dest, destName, 0 != *(int*)data);
        }

        /// <summary>Hide: field-name count, BSTR array pointer, hide flag.</summary>
        internal static unsafe Evviria.PDF.HideAction transformHideAction2UWP(_FSPDF_ACTIONDATA_HIDE* actionData)
        {
            byte* data = (byte*)actionData;
            // The count is an int in the first slot, the BSTR array pointer is in the second and
            // the flag in the third, byte offsets 0, 8 and 16 on 64-bit; a count of 0 gives an
            // empty list without reading the array.
            int count = *(int*)data;
            _FSCRT_BSTR* names = *(_FSCRT_BSTR**)(data + sizeof(IntPtr));
            List<string> fields = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                fields.Add(Util_BSTR2String(names[i]));
            }
            return new Evviria.PDF.HideAction(fields, 0 != *(int*)(data + 2 * sizeof(IntPtr)));
        }

        /// <summary>Reset form: field-name count, BSTR array pointer, flags.</summary>
        internal static unsafe Evviria.PDF.ResetFormAction transformResetFormAction2UWP(_FSPDF_ACTIONDATA_RESETFORM* actionData)
        {
            byte* data = (byte*)actionData;
            // Same layout as the hide block, but the third slot is passed on as raw int flags.
            int count = *(int*)data;
            _FSCRT_BSTR* names = *(_FSCRT_BSTR**)(data + sizeof(IntPtr));
            List<string> fields = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                fields.Add(Util_BSTR2String(names[i]));
            }
            return new Evviria.PDF.ResetFormAction(fields, *(int*)(data + 2 * sizeof(IntPtr)));
        }

        /// <summary>Submit form: attachment pointer, field-name count, BSTR array pointer, flags.</summary>
        internal static unsafe Evviria.PDF.SubmitFormAction transformSubmitFormAction2UWP(_FSPDF_ACTIONDATA_SUBMITFORM* actionData)
        {
            // The attachment pointer comes first here, so count, array pointer and flags move one
            // slot later, to bytes 8, 16 and 24 on 64-bit; the flags are cast to SubmitFormFlags
            // by value.
            byte* data = (byte*)actionData;
            Evviria.PDF.Attachment attachment = new Evviria.PDF.Attachment();
            attachment.pointer = (long)*(IntPtr*)data;
            int count = *(int*)(data + sizeof(IntPtr));
            _FSCRT_BSTR* names = *(_FSCRT_BSTR**)(data + 2 * sizeof(IntPtr));
            List<string> fields = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                fields.Add(Util_BSTR2String(names[i]));
            }
            return new Evviria.PDF.SubmitFormAction(attachment, fields, (Evviria.PDF.SubmitFormFlags)(*(int*)(data + 3 * sizeof(IntPtr))));
        }
    }
}
