using System;
using System.Runtime.InteropServices;
namespace Evviria;

internal static partial class NativeMethods
{
    /// <summary>
    /// Each static here is a managed static, so every app domain in the process gets its own copy,
    /// unlike a native global, which all domains share. FixedAddressValueType keeps the copy at one
    /// address for the domain's lifetime, so native code can hold a pointer to it. Without the
    /// attribute the storage can move and such pointers go stale.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int domainInitialized;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress.State uninitializedState;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool isDefaultDomain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress.State vtablesState;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int domainInitCount;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress.State nativeState;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress.State perAppDomainState;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* atExitLock;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int atExitRefCount;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static std._Fac_tidy_reg_t facetTidyRegistration;

    /// <summary>
    /// Reverses EncodePointer using a per-process secret, so it only restores values encoded in
    /// this same process. Calling an encoded value without decoding it first jumps to an arbitrary
    /// address. The ReliabilityContract states that the call succeeds and corrupts no state, which
    /// allows it inside a constrained execution region.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi, ExactSpelling = false, EntryPoint = "DecodePointer", SetLastError = false)]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical()]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern unsafe void* DecodePointer(void* Ptr);

    /// <summary>
    /// Returns the encoded form of a null pointer, which is in general not zero. An empty encoded
    /// slot has to be compared against this value. A plain null test on encoded data never matches
    /// an empty slot.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "_encoded_null", SetLastError = false)]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical()]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern unsafe void* _encoded_null();

    /// <summary>
    /// Winapi resolves to StdCall for this kernel32 export. SetLastError is off because the result
    /// carries no failure to record. Encode each value exactly once: encoding twice and decoding
    /// once leaves it still encoded.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi, ExactSpelling = false, EntryPoint = "EncodePointer", SetLastError = false)]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical()]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public static extern unsafe void* EncodePointer(void* Ptr);
#endif

    /// <summary>
    /// The native allocator takes a 32-bit size, so a size computed in 64 bits must be
    /// range-checked first. For example, 70,000 × 70,000 is 4,900,000,000 bytes. An unchecked cast
    /// wraps that to 605,032,704 and yields a far smaller block than intended. Return blocks from
    /// this call through delete, not through FSCRT_Memory_Free or a Marshal free call.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void* @new(uint p0);
#endif

    /// <summary>
    /// Unmanaged marks the body as native code in this image. PreserveSig passes the engine's int
    /// status back unchanged, so a failure raises no exception. Every caller must test the status
    /// before trusting an out parameter. SuppressUnmanagedCodeSecurity drops the per-call stack
    /// walk, leaving only the check made when the caller is compiled.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_IsGrouped(_FSCRT_ANNOT* p0, int* p1);

    /// <summary>
    /// Returns the whole flag mask. To change one bit, read it here, alter that bit and write the
    /// result back with FSPDF_Annot_SetFlags.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetFlags(_FSCRT_ANNOT* p0, uint* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetLeaderLineExtension(_FSCRT_ANNOT* p0, float p1);

    /// <summary>
    /// The two selector ints play the same role as in GetAction, InsertAction and RemoveAction. The
    /// action data is passed by address and is prepared with FSPDF_ActionData_Init first.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetAction(_FSCRT_ANNOT* p0, int p1, int p2, _FSPDF_ACTIONDATA* p3);

    /// <summary>
    /// The int chooses which colour to read. The result is a packed uint, so channel order follows
    /// the engine's convention and cannot be assumed from GDI or WPF.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetColor(_FSCRT_ANNOT* p0, int p1, uint* p2);

    /// <summary>
    /// Unlike FSPDF_Annot_SetQuadPoints, the count travels by pointer here, so the engine can
    /// report a number back. The array at p1 must be native or pinned for the whole call.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetQuadPoints(_FSCRT_ANNOT* p0, _FSCRT_QUADPOINTSF* p1, int* p2);

    /// <summary>
    /// Takes a path handle the caller made with FSCRT_PathData_Create. The caller still holds that
    /// handle after the call.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetInkList(_FSCRT_ANNOT* p0, _FSCRT_PATHDATA* p1);

    /// <summary>
    /// Fills an array of annotation handles and a count. The array memory must be native or pinned
    /// and large enough for the number of elements the caller allows.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetGroupElements(_FSCRT_ANNOT* p0, _FSCRT_ANNOT** p1, int* p2);

    /// <summary>
    /// Leaves the handle dangling. Null the variable afterwards so FSCRT_PathData_Clear or a second
    /// release cannot reach freed memory.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_Release(_FSCRT_PATHDATA* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetAlignment(_FSCRT_ANNOT* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetGroupHeader(_FSCRT_ANNOT* p0, _FSCRT_ANNOT** p1);

    /// <summary>
    /// The new annotation arrives through p5. The two string structs are inputs the caller built;
    /// they stay the caller's to clear afterwards.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_Add(_FSCRT_PAGE* p0, _FSCRT_RECTF* p1, _FSCRT_BSTR* p2, _FSCRT_BSTR* p3, int p4, _FSCRT_ANNOT** p5);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetLineEndingStyles(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1, _FSCRT_BSTR* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetModifiedDateTime(_FSCRT_ANNOT* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_AddState(_FSCRT_ANNOT* p0, int p1, int p2, _FSCRT_ANNOT** p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetLeaderLineLength(_FSCRT_ANNOT* p0, float* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_InsertReply(_FSCRT_ANNOT* p0, int p1, _FSCRT_ANNOT** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_Move(_FSCRT_ANNOT* p0, _FSCRT_RECTF* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetStateAnnot(_FSCRT_ANNOT* p0, int p1, int p2, _FSCRT_ANNOT** p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetLeaderLineExtension(_FSCRT_ANNOT* p0, float* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_RemoveAllStates(_FSCRT_ANNOT* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetAlignment(_FSCRT_ANNOT* p0, int p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetHighlightingMode(_FSCRT_ANNOT* p0, int p1);

    /// <summary>
    /// Uses the FSCRT_ prefix, unlike the FSPDF_Annot_ calls around it, so a search for
    /// FSPDF_Annot_ misses it.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Annot_GetPage(_FSCRT_ANNOT* p0, _FSCRT_PAGE** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetReply(_FSCRT_ANNOT* p0, int p1, _FSCRT_ANNOT** p2);

    /// <summary>
    /// Releases what an action data struct holds. Call it once per filled struct before that struct
    /// is reused or goes out of scope.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_ActionData_Clear(_FSPDF_ACTIONDATA* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetAction(_FSCRT_ANNOT* p0, int p1, int p2, _FSPDF_ACTIONDATA* p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Memory_Alloc(uint p0, void** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetIndex(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1, int* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetLeaderLineOffset(_FSCRT_ANNOT* p0, float p1);

    /// <summary>
    /// Call once per initialised string after its value is no longer needed, including on error
    /// paths.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_BStr_Clear(_FSCRT_BSTR* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetDefaultAppearance(_FSCRT_ANNOT* p0, _FSPDF_DEFAULTAPPEARANCE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetPopup(_FSCRT_ANNOT* p0, _FSCRT_ANNOT** p1);

#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void delete(void* p0);
#endif

    /// <summary>
    /// Takes only the annotation, so every reply handle obtained earlier for it is affected at
    /// once.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_RemoveAllReplies(_FSCRT_ANNOT* p0);

    /// <summary>
    /// Takes the same handle as FSCRT_PathData_Release and must not be called on a handle that has
    /// already been released.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_Clear(_FSCRT_PATHDATA* p0);

    /// <summary>
    /// Removes all actions for the selector p1. Counts read earlier with FSPDF_Annot_CountActions
    /// for that selector are no longer current.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_RemoveAllActions(_FSCRT_ANNOT* p0, int p1);

    /// <summary>
    /// Counts entries for the selector p1. Use the same selector with FSPDF_Annot_GetStateAnnot so
    /// the index falls in this count's range.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_CountStateAnnots(_FSCRT_ANNOT* p0, int p1, int* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetLeaderLineOffset(_FSCRT_ANNOT* p0, float* p1);

    /// <summary>
    /// Takes no annotation or document, so it acts on engine-wide state. If the provider struct
    /// holds callbacks into managed code, their delegates must stay alive and the struct must stay
    /// put as long as it is registered.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetIconProvider(_FSPDF_ICONPROVIDER* p0);

    /// <summary>
    /// Writes the colour selected by p1 as one packed uint, in the same layout FSPDF_Annot_GetColor
    /// returns.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetColor(_FSCRT_ANNOT* p0, int p1, uint p2);

    /// <summary>
    /// The count is passed by value here, while the getter takes it by pointer.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetQuadPoints(_FSCRT_ANNOT* p0, _FSCRT_QUADPOINTSF* p1, int p2);

    /// <summary>
    /// Four floats in, read back by FSPDF_Annot_GetLinePosition through four pointers in the same
    /// order.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetLinePosition(_FSCRT_ANNOT* p0, float p1, float p2, float p3, float p4);

    /// <summary>
    /// Set up a string struct here before any call fills it. Clearing one that was never
    /// initialised reads undefined fields.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_BStr_Init(_FSCRT_BSTR* p0);

    /// <summary>
    /// Prepares an action data struct before any engine call fills it. Clearing a struct that was
    /// never initialised reads uninitialised fields.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_ActionData_Init(_FSPDF_ACTIONDATA* p0);

    /// <summary>
    /// The new handle arrives through p0. Pass the address of a local or pinned variable, never of
    /// a movable managed field.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_Create(_FSCRT_PATHDATA** p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetLinePosition(_FSCRT_ANNOT* p0, float* p1, float* p2, float* p3, float* p4);

    /// <summary>
    /// p1 must be native or pinned memory, and p2 says how many floats it holds.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetVertices(_FSCRT_ANNOT* p0, float* p1, int p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_CheckAnnotFeature(_FSCRT_BSTR* p0, int p1);

    /// <summary>
    /// Six floats, three x and y pairs, read back through the six pointers of
    /// FSPDF_Annot_GetCalloutLinePoints in the same order.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetCalloutLinePoints(_FSCRT_ANNOT* p0, float p1, float p2, float p3, float p4, float p5, float p6);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetCreationDateTime(_FSCRT_ANNOT* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetOpenStatus(_FSCRT_ANNOT* p0, int p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_InsertAction(_FSCRT_ANNOT* p0, int p1, int p2, _FSPDF_ACTIONDATA* p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetAttachment(_FSCRT_ANNOT* p0, _FSPDF_ATTACHMENT** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetBorder(_FSCRT_ANNOT* p0, _FSPDF_ANNOTBORDER* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetLineEndingStyles(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1, _FSCRT_BSTR* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetRect(_FSCRT_ANNOT* p0, _FSCRT_RECTF* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetCreationDateTime(_FSCRT_ANNOT* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetOpacity(_FSCRT_ANNOT* p0, float* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetAttachment(_FSCRT_ANNOT* p0, _FSPDF_ATTACHMENT* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetBorder(_FSCRT_ANNOT* p0, _FSPDF_ANNOTBORDER* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetOpenStatus(_FSCRT_ANNOT* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_ResetAppearance(_FSCRT_ANNOT* p0);

    /// <summary>
    /// Two int outs, matching the two ints FSPDF_Annot_SetState takes, in the same order.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetState(_FSCRT_ANNOT* p0, int* p1, int* p2);

    /// <summary>
    /// Mirrors SetVertices, but the count comes by pointer so the engine can report it.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetVertices(_FSCRT_ANNOT* p0, float* p1, int* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetState(_FSCRT_ANNOT* p0, int p1, int p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetModifiedDateTime(_FSCRT_ANNOT* p0, _FSCRT_DATETIMEZONE* p1);

    /// <summary>
    /// Both outs are written. Passing the same address twice leaves only one value.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_GetSize(_FSCRT_PAGE* p0, float* p1, float* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetCalloutLinePoints(_FSCRT_ANNOT* p0, float* p1, float* p2, float* p3, float* p4, float* p5, float* p6);

    /// <summary>
    /// Compares at most p2 bytes and stops early at a NUL. strncmp("abc", "abd", 2) is 0, while a
    /// count of 3 gives a negative result. Only the sign of the result is meaningful.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int strncmp(sbyte* p0, sbyte* p1, uint p2);
#endif

    /// <summary>
    /// If replies are kept by position, removing one shifts the later ones down: removing index 0
    /// of three leaves the former 1 and 2 at 0 and 1. When removing several, go from the highest
    /// index down.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_RemoveReply(_FSCRT_ANNOT* p0, int p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetIntent(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_RemoveAction(_FSCRT_ANNOT* p0, int p1, int p2);

    /// <summary>
    /// Its first int matches the first selector of GetAction and RemoveAction, so indexes taken
    /// from this count are valid only for that selector.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_CountActions(_FSCRT_ANNOT* p0, int p1, int* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetOpacity(_FSCRT_ANNOT* p0, float p1);

    /// <summary>
    /// Hands back a path handle through the double pointer, which is the type
    /// FSCRT_PathData_Release takes.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetInkList(_FSCRT_ANNOT* p0, _FSCRT_PATHDATA** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetDefaultAppearance(_FSCRT_ANNOT* p0, _FSPDF_DEFAULTAPPEARANCE* p1);

    /// <summary>
    /// Returns void, so a bad pointer cannot be reported back. Free each FSCRT_Memory_Alloc block
    /// exactly once, and null the variable afterwards so a second free cannot reach the same
    /// address.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void FSCRT_Memory_Free(void* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetType(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_CountReplies(_FSCRT_ANNOT* p0, int* p1);

    /// <summary>
    /// If this stores the whole mask, writing a single bit clears the rest. With 0x4 already set,
    /// adding 0x2 means writing 0x6, while writing 0x2 alone drops 0x4.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetFlags(_FSCRT_ANNOT* p0, uint p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetStampWithBitmap(_FSCRT_ANNOT* p0, _FSCRT_BITMAP* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_Ungroup(_FSCRT_ANNOT* p0);

    /// <summary>
    /// After a successful removal, null the caller's handle so it is not passed to another
    /// annotation call.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_Remove(_FSCRT_ANNOT* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetHighlightingMode(_FSCRT_ANNOT* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetPopup(_FSCRT_ANNOT* p0, _FSCRT_ANNOT* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetLeaderLineLength(_FSCRT_ANNOT* p0, float p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_GetCreationDateTime(_FSPDF_ATTACHMENT* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_GetDescription(_FSPDF_ATTACHMENT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_SetDescription(_FSPDF_ATTACHMENT* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Returns a file handle through p2, of the type FSCRT_File_Release takes. Release it once
    /// reading is done.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_GetData(_FSPDF_ATTACHMENT* p0, int p1, _FSCRT_FILE** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_File_Release(_FSCRT_FILE* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_GetSize(_FSPDF_ATTACHMENT* p0, _FSCRT_FILESIZE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_GetFileName(_FSPDF_ATTACHMENT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_SetFileName(_FSPDF_ATTACHMENT* p0, _FSCRT_BSTR* p1, int p2);

    /// <summary>
    /// The buffer p1 must hold at least as many bytes as the size requested. Sizes go by pointer
    /// because _FSCRT_FILESIZE is a struct.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_File_Read(_FSCRT_FILE* p0, void* p1, _FSCRT_FILESIZE* p2, _FSCRT_FILESIZE* p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_GetModifiedDateTime(_FSPDF_ATTACHMENT* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkData_Clear(_FSPDF_BOOKMARKDATA_* p0);

    /// <summary>
    /// A bookmark tree is walked by first child and then next siblings. A deeply nested or looping
    /// outline in a damaged file can exhaust the stack when recursed; an explicit stack plus a set
    /// of visited handles avoids both.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_GetFirstChild(_FSPDF_BOOKMARK* p0, _FSPDF_BOOKMARK** p1);

    /// <summary>
    /// Fills a bookmark data struct. Clear it with FSPDF_BookmarkData_Clear before reuse.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_GetData(_FSPDF_BOOKMARK* p0, _FSPDF_BOOKMARKDATA_* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_GetDest(_FSPDF_BOOKMARK* p0, _FSPDF_DESTDATA* p1);

    /// <summary>
    /// Paired with GetFirstChild for the tree walk. A sibling chain that loops back would repeat
    /// forever without a visited check.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_GetNextSibling(_FSPDF_BOOKMARK* p0, _FSPDF_BOOKMARK** p1);

    /// <summary>
    /// The int picks one of the actions that FSPDF_BookmarkEX_CountActions reports for this
    /// bookmark.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_GetAction(_FSPDF_BOOKMARK* p0, int p1, _FSPDF_ACTIONDATA* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_CountActions(_FSPDF_BOOKMARK* p0, int* p1);

    /// <summary>
    /// Like FSPDF_ActionData_Clear, but takes a uint option mask. The mask is the engine's, not a
    /// count.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_ActionData_ClearWithOption(_FSPDF_ACTIONDATA* p0, uint p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachments_RemoveAttachment(_FSPDF_ATTACHMENTS* p0, _FSPDF_ATTACHMENT* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_SetCreationDateTime(_FSPDF_ATTACHMENT* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_GetSignature(_FSCRT_DOCUMENT* p0, int p1, _FSPDF_SIGNATURE** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_Find(_FSPDF_BOOKMARK* p0, _FSCRT_BSTR* p1, uint p2, _FSPDF_BOOKMARK** p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachments_Release(_FSPDF_ATTACHMENTS* p0);

    /// <summary>
    /// Hands back a _FSCRT_PROGRESS handle, the type FSCRT_Progress_Continue and
    /// FSCRT_Progress_Release take.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_StartParse(_FSCRT_PAGE* p0, uint p1, _FSCRT_PROGRESS** p2);

    /// <summary>
    /// Unlike the other release calls it also takes the document handle, so it has to run while
    /// that handle is still open, before FSPDF_Doc_Close.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_Release(_FSCRT_DOCUMENT* p0, _FSPDF_ATTACHMENT* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_SetModifiedDateTime(_FSPDF_ATTACHMENT* p0, _FSCRT_DATETIMEZONE* p1);

    /// <summary>
    /// Also produces a _FSCRT_PROGRESS handle. The output file p1 must stay open until that
    /// progress has finished and been released.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_StartSaveToFile(_FSCRT_DOCUMENT* p0, _FSCRT_FILE* p1, int p2, _FSCRT_PROGRESS** p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_File_CreateFromFileName(_FSCRT_BSTR* p0, uint p1, _FSCRT_FILE** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_SetFile(_FSPDF_ATTACHMENT* p0, _FSCRT_FILE* p1);

    /// <summary>
    /// After release the progress handle is dangling. Null the variable so a later Continue cannot
    /// touch freed memory.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Progress_Release(_FSCRT_PROGRESS* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachment_Create(_FSCRT_DOCUMENT* p0, _FSPDF_ATTACHMENT** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_BookmarkEX_GetRoot(_FSCRT_DOCUMENT* p0, _FSPDF_BOOKMARK** p1);

    /// <summary>
    /// Named FSPDF_Document_, while the other document calls use FSPDF_Doc_. A search on one prefix
    /// misses the other.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Document_GetPageInfo(_FSCRT_DOCUMENT* p0, int p1, float* p2, float* p3, int* p4);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_Add(_FSCRT_PAGE* p0, _FSCRT_RECTF* p1, _FSPDF_SIGNATURE** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_GetPage(_FSCRT_DOCUMENT* p0, int p1, _FSCRT_PAGE** p2);

    /// <summary>
    /// If the pause handler calls back into managed code, its delegate must stay referenced until
    /// this call returns.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Progress_Continue(_FSCRT_PROGRESS* p0, _FSCRT_PAUSEHANDLER* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_LoadAnnots(_FSCRT_PAGE* p0);

    /// <summary>
    /// Uses the FSCRT_ prefix like FSCRT_Annot_GetPage, not FSPDF_Page_.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Page_GetDocument(_FSCRT_PAGE* p0, _FSCRT_DOCUMENT** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetDoc(_FSPDF_SIGNATURE* p0, _FSCRT_DOCUMENT** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_LoadAttachments(_FSCRT_DOCUMENT* p0, _FSPDF_ATTACHMENTS** p1);

    /// <summary>
    /// Read the count again after InsertAttachment or RemoveAttachment; the earlier count no longer
    /// matches.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachments_GetAttachment(_FSPDF_ATTACHMENTS* p0, int p1, _FSPDF_ATTACHMENT** p2);

    /// <summary>
    /// Null the signature handle afterwards so it is not used again.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_Remove(_FSPDF_SIGNATURE* p0);

    /// <summary>
    /// Handles obtained through this document, such as pages, attachments and signatures, refer to
    /// it. Release them before closing.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_Close(_FSCRT_DOCUMENT* p0);

    /// <summary>
    /// The handler struct can be called through the returned file. It must stay at a fixed address
    /// until FSCRT_File_Release.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_File_Create(_FSCRT_FILEHANDLER* p0, _FSCRT_FILE** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_CountSignatures(_FSCRT_DOCUMENT* p0, int* p1);

    /// <summary>
    /// Also returns a progress handle, through p4, next to the document handle in p3. The file p0
    /// is what the load reads from.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_StartLoadWithFlag(_FSCRT_FILE* p0, _FSCRT_BSTR* p1, uint p2, _FSCRT_DOCUMENT** p3, _FSCRT_PROGRESS** p4);

    /// <summary>
    /// If the index is positional, inserting shifts every later attachment up by one, so indexes
    /// cached before the insert are off by one.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachments_InsertAttachment(_FSPDF_ATTACHMENTS* p0, int p1, _FSPDF_ATTACHMENT* p2);

    /// <summary>
    /// Spelled CountAttachment, singular, unlike most count calls here.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Attachments_CountAttachment(_FSPDF_ATTACHMENTS* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Doc_CountPages(_FSCRT_DOCUMENT* p0, int* p1);

    /// <summary>
    /// Takes a uint length; this is a size, not a flag mask.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetDefaultContentsLength(_FSPDF_SIGNATURE* p0, uint p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_InitValue(_FSPDF_SIGNATURE* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetAtPos(_FSCRT_PAGE* p0, _FSCRT_BSTR* p1, float p2, float p3, float p4, _FSCRT_ANNOT** p5);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Renderer_Release(_FSCRT_RENDERER* p0);

    /// <summary>
    /// Returns the address of one row, so there is no need to compute row offsets from the stride
    /// by hand.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_GetLineBuffer(_FSCRT_BITMAP* p0, int p1, void** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_Release(_FSCRT_BITMAP* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetAtPos(_FSCRT_PAGE* p0, float p1, float p2, float p3, _FSPDF_SIGNATURE** p4);

    /// <summary>
    /// Flag setters such as this one and FSPDF_RenderContext_SetFlags take a whole uint mask.
    /// Combine bits with | before the call.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Renderer_SetFlags(_FSCRT_RENDERER* p0, uint p1);

    /// <summary>
    /// Takes the integer _FSCRT_RECT, not _FSCRT_RECTF. Float coordinates have to be converted
    /// first, and truncating 10.7 to 10 shifts the edge by most of a pixel.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_FillRect(_FSCRT_BITMAP* p0, uint p1, _FSCRT_RECT* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_GetBitmapInfo(_FSCRT_BITMAP* p0, _FSCRT_BITMAPINFO* p1, uint* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_RenderContext_Create(_FSPDF_RENDERCONTEXT** p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_RenderContext_Release(_FSPDF_RENDERCONTEXT* p0);

    /// <summary>
    /// Produces a progress handle as well. The renderer and page passed in must stay valid until
    /// that progress is released.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_RenderContext_StartPage(_FSPDF_RENDERCONTEXT* p0, _FSCRT_RENDERER* p1, _FSCRT_PAGE* p2, int p3, _FSCRT_PROGRESS** p4);

    /// <summary>
    /// Counts annotations under the string filter p1. Pass the same string to FSPDF_Annot_Get so
    /// the index lines up with this count.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetCount(_FSCRT_PAGE* p0, _FSCRT_BSTR* p1, int* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_RenderContext_SetFlags(_FSPDF_RENDERCONTEXT* p0, uint p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_UnloadAnnots(_FSCRT_PAGE* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_GetRotation(_FSCRT_PAGE* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_Clear(_FSCRT_PAGE* p0);

    /// <summary>
    /// The renderer is made from a bitmap, so release the renderer before the bitmap it draws on.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Renderer_CreateOnBitmap(_FSCRT_BITMAP* p0, _FSCRT_RENDERER** p1);

    /// <summary>
    /// Indexes only line up with FSPDF_Annot_GetCount when both calls get the same filter string.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_Get(_FSCRT_PAGE* p0, _FSCRT_BSTR* p1, int p2, _FSCRT_ANNOT** p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_ExtractLinks(_FSPDF_TEXTPAGE* p0, _FSPDF_TEXTLINK** p1);

    /// <summary>
    /// If the engine keeps the buffer pointer p3, that memory must stay valid and unmoved for the
    /// bitmap's whole life. A managed array pinned with fixed is released when the block exits,
    /// well before that.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_Create(int p0, int p1, int p2, void* p3, int p4, _FSCRT_BITMAP** p5);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_GetBox(_FSCRT_PAGE* p0, int p1, _FSCRT_RECTF* p2);

    /// <summary>
    /// Address rows by this stride, not by width times pixel size. For example, 101 pixels at 3
    /// bytes is 303 bytes; if rows are padded to 4 bytes the stride is 304, and stepping by 303
    /// drifts one byte per row.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_GetLineStride(_FSCRT_BITMAP* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_RenderContext_SetMatrix(_FSPDF_RENDERCONTEXT* p0, _FSCRT_MATRIX* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Bitmap_GetSize(_FSCRT_BITMAP* p0, int* p1, int* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_GetIndex(_FSCRT_PAGE* p0, int* p1);

    /// <summary>
    /// Takes five ints and fills a matrix, unlike the float-based calls around it.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Page_GetMatrix(_FSCRT_PAGE* p0, int p1, int p2, int p3, int p4, int p5, _FSCRT_MATRIX* p6);

    /// <summary>
    /// Takes an array of annotation handles rather than a single handle. With fixed, pinning ends
    /// when the block exits, so the call must sit inside that block.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetGroup(_FSCRT_ANNOT** p0, int p1, int p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_LoadWithOption(_FSCRT_PAGE* p0, int p1, _FSPDF_TEXTPAGE** p2);

    /// <summary>
    /// The output file p1 must stay open until the returned progress is finished and released.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_StartSign(_FSPDF_SIGNATURE* p0, _FSCRT_FILE* p1, _FSCRT_PROGRESS** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetAppearanceFlags(_FSPDF_SIGNATURE* p0, uint* p1);

    /// <summary>
    /// Returns a progress handle, like StartSign but with no file argument.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_StartVerify(_FSPDF_SIGNATURE* p0, _FSCRT_PROGRESS** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetDateTime(_FSPDF_SIGNATURE* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetPageIndex(_FSPDF_SIGNATURE* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetSigner(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetLocation(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// p1 points to p2 consecutive string structs, all native or pinned for the call.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetCertChain(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1, int p2);

    /// <summary>
    /// Index within the range FSPDF_Signature_CountCerts reports.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetCert(_FSPDF_SIGNATURE* p0, int p1, _FSCRT_BSTR* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_CountCerts(_FSPDF_SIGNATURE* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetText(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetFlags(_FSPDF_SIGNATURE* p0, uint p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_ClearData(_FSPDF_SIGNATURE* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_HasValueDictionary(_FSPDF_SIGNATURE* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetReason(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetBitmap(_FSPDF_SIGNATURE* p0, _FSCRT_BITMAP* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetSubFilter(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetDistinguishedName(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetFilter(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Both arguments are raw pointers; p1 receives whatever the engine stores for p0.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Library_GetPrivateData(void* p0, void** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_IsSigned(_FSPDF_SIGNATURE* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetDateTime(_FSPDF_SIGNATURE* p0, _FSCRT_DATETIMEZONE* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_ResetAppearance(_FSPDF_SIGNATURE* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetState(_FSPDF_SIGNATURE* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetFlags(_FSPDF_SIGNATURE* p0, uint* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetContactInfo(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_SetAppearanceFlags(_FSPDF_SIGNATURE* p0, uint p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextLink_GetSelection(_FSPDF_TEXTLINK* p0, int p1, _FSPDF_TEXTSELECTION** p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_CountPieces(_FSPDF_TEXTSELECTION* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSearch_GetSelection(_FSPDF_TEXTSEARCH* p0, _FSPDF_TEXTSELECTION** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_GetBBox(_FSPDF_TEXTSELECTION* p0, _FSCRT_RECTF* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_CountChars(_FSPDF_TEXTPAGE* p0, int* p1);

    /// <summary>
    /// The int out reports the search result. Read it only after checking the returned status.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSearch_FindPrev(_FSPDF_TEXTSEARCH* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_GetPieceRect(_FSPDF_TEXTSELECTION* p0, int p1, _FSCRT_RECTF* p2);

    /// <summary>
    /// The two ints bound a character run on the page. Use FSPDF_TextPage_CountChars for the upper
    /// limit.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_GetChars(_FSPDF_TEXTPAGE* p0, int p1, int p2, _FSCRT_BSTR* p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_SelectByRange(_FSPDF_TEXTPAGE* p0, int p1, int p2, _FSPDF_TEXTSELECTION** p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextLink_Release(_FSPDF_TEXTLINK* p0);

    /// <summary>
    /// Takes the pattern string, a uint flag mask and an int. The returned search handle is freed
    /// with FSPDF_TextSearch_Release.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_StartSearch(_FSPDF_TEXTPAGE* p0, _FSCRT_BSTR* p1, uint p2, int p3, _FSPDF_TEXTSEARCH** p4);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_GetCharIndexAtPos(_FSPDF_TEXTPAGE* p0, float p1, float p2, float p3, int* p4);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSearch_Release(_FSPDF_TEXTSEARCH* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_GetCharInfo(_FSPDF_TEXTPAGE* p0, int p1, _TEXTPAGE_CHARINFO_* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_SelectByRectangle(_FSPDF_TEXTPAGE* p0, _FSCRT_RECTF* p1, _FSPDF_TEXTSELECTION** p2);

    /// <summary>
    /// Selections from SelectByRange, SelectByRectangle, a search or a link list all come back as
    /// this type and are freed here.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_Release(_FSPDF_TEXTSELECTION* p0);

    /// <summary>
    /// Reports a start and a count through two pointers. Read both only after a successful status.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_GetPieceCharRange(_FSPDF_TEXTSELECTION* p0, int p1, int* p2, int* p3);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_Release(_FSPDF_TEXTPAGE* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_GetChars(_FSPDF_TEXTSELECTION* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextLink_CountLinks(_FSPDF_TEXTLINK* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextLink_GetLink(_FSPDF_TEXTLINK* p0, int p1, _FSCRT_BSTR* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSelection_GetPieceRotation(_FSPDF_TEXTSELECTION* p0, int p1, int* p2);

    /// <summary>
    /// Same form as FindPrev; reading the same handle forwards and backwards moves one shared
    /// position.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextSearch_FindNext(_FSPDF_TEXTSEARCH* p0, int* p1);

    /// <summary>
    /// A 32-bit value can hold code points above U+FFFF, which one C# char cannot. U+1F600 needs
    /// the pair D83D DE00, so convert with char.ConvertFromUtf32 rather than a cast.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_TextPage_GetUnicode(_FSPDF_TEXTPAGE* p0, int p1, uint* p2);

    /// <summary>
    /// Takes no handle, so it acts on process-wide engine state. Calls from different app domains
    /// reach the same state, unlike the per-domain statics above.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern int FSCRT_PDFModule_Initialize();

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Font_GetName(_FSCRT_FONT* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Also process-wide. Handles obtained from the engine belong to the state this ends.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern int FSCRT_PDFModule_Finalize();

    /// <summary>
    /// Engine-wide registration. A handler struct that calls back into managed code must outlive
    /// every signing or verifying run that can reach it, and its delegates need a reference the GC
    /// can see.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_RegisterHandler(_FSCRT_BSTR* p0, _FSCRT_BSTR* p1, _FSPDF_SIGNATUREHANDLER* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Font_Release(_FSCRT_FONT* p0);

    /// <summary>
    /// The new font arrives through p4 and goes back through FSCRT_Font_Release.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Font_Create(_FSCRT_BSTR* p0, uint p1, int p2, int p3, _FSCRT_FONT** p4);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Font_CreateStandard(int p0, _FSCRT_FONT** p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_License_UnlockLibrary(_FSCRT_BSTR* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Writes the license type through p0. Read it only after a successful status.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_License_GetType(int* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern int FSCRT_Library_LoadSystemFonts();

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern int FSCRT_Library_CreateDefaultMgr();

    /// <summary>
    /// There is no separate output, so the result comes back through p1 and p2. For a matrix that
    /// scales by 2 and shifts by (10, 20), the point (3, 4) becomes (16, 28).
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Matrix_TransformPointF(_FSCRT_MATRIX* p0, float* p1, float* p2);

    /// <summary>
    /// Returns void, so it cannot report failure.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void FSCRT_Library_DestroyMgr();

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Matrix_TransformRectF(_FSCRT_MATRIX* p0, _FSCRT_RECTF* p1);

    /// <summary>
    /// Writes the inverse of p0 into p1. A matrix whose determinant is zero, such as one scaling x
    /// by 0, has no inverse, so the status has to be checked before p1 is used.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_Matrix_GetReverse(_FSCRT_MATRIX* p0, _FSCRT_MATRIX* p1);

    /// <summary>
    /// Three outs per point: x, y and an int for the point's kind. Read them only after a
    /// successful status.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_GetPoint(_FSCRT_PATHDATA* p0, int p1, float* p2, float* p3, int* p4);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetFilter(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetTitle(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Gives the range of indexes for GetPoint and SetPoint, which changes after AddPointsCount.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_CountPoints(_FSCRT_PATHDATA* p0, int* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetSubFilter(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetContents(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetContactInfo(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// A UTF-16 unit can need more than one byte in UTF-8: é takes 2, most CJK characters take 3,
    /// and a surrogate pair takes 4. Size nothing after the unit count in p2.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_UTF8_FromUTF16LE(_FSCRT_BSTR* p0, ushort* p1, uint p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetIconName(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetSubject(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetSigner(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Both bounds are _FSCRT_FILESIZE structs passed by address.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_File_SetRange(_FSCRT_FILE* p0, _FSCRT_FILESIZE* p1, _FSCRT_FILESIZE* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetIconName(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Takes only the path handle; the figure closes back to its own start point.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_CloseFigure(_FSCRT_PATHDATA* p0);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetContents(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetTitle(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetName(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// The length counts bytes, not characters. For UTF-8 text, "naïve" is 5 characters but 6
    /// bytes, and passing 5 cuts off the last byte.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_BStr_Set(_FSCRT_BSTR* p0, sbyte* p1, uint p2);

    /// <summary>
    /// Returns 0, 1 or 2 for unknown, standard or daylight time, and 0xFFFFFFFF on failure. Bias is
    /// in minutes with UTC = local + Bias, so a zone two hours ahead of UTC has Bias −120.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe uint GetTimeZoneInformation(_TIME_ZONE_INFORMATION* p0);
#endif

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetSubject(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Adjusts how many points the path holds by p1, as the name's "Add" implies, so it changes the
    /// range of valid indexes for GetPoint and SetPoint.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_AddPointsCount(_FSCRT_PATHDATA* p0, int p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetLocation(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetReason(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Writes at an index within the path. That index is meant to lie within the count
    /// FSCRT_PathData_CountPoints reports.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_SetPoint(_FSCRT_PATHDATA* p0, int p1, float p2, float p3, int p4);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_LineTo(_FSCRT_PATHDATA* p0, float p1, float p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_SetIntent(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetDistinguishedName(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// A cubic Bézier segment needs two control points and an end point, which is why this takes
    /// six floats, three x and y pairs.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_CubicBezierTo(_FSCRT_PATHDATA* p0, float p1, float p2, float p3, float p4, float p5, float p6);

    /// <summary>
    /// Moves the pen to a new point and draws nothing. Using LineTo or CubicBezierTo before any
    /// MoveTo leaves the segment's start point undefined.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_PathData_MoveTo(_FSCRT_PATHDATA* p0, float p1, float p2);

    /// <summary>
    /// Reports the size in a _FSCRT_FILESIZE struct, not an int.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_File_GetSize(_FSCRT_FILE* p0, _FSCRT_FILESIZE* p1);

    /// <summary>
    /// The length travels by pointer, so the engine can report a count back through p2.
    /// </summary>
    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSCRT_UTF8_ToUTF16LE(_FSCRT_BSTR* p0, ushort* p1, uint* p2);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Annot_GetName(_FSCRT_ANNOT* p0, _FSCRT_BSTR* p1);

    [DllImport(EvviriaNativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int FSPDF_Signature_GetText(_FSPDF_SIGNATURE* p0, _FSCRT_BSTR* p1);

    /// <summary>
    /// Returns a pointer-sized value for the current fiber. Two fibers on one thread give different
    /// values, so it separates callers more finely than a thread id does.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void* _getFiberPtrId();
#endif

    /// <summary>
    /// Ends the process with a C runtime error for the given code and does not return. No cleanup
    /// written after a call to it ever runs.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void _amsg_exit(int p0);
#endif

    /// <summary>
    /// Sets up the stack-guard cookie. It has to run before any function protected by the cookie
    /// returns; otherwise the cookie changes underneath a live frame and the check fails.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void __security_init_cookie();
#endif

    /// <summary>
    /// The argument is in milliseconds: Sleep(1500) waits 1.5 seconds. Sleep(0) only gives up the
    /// rest of the time slice. uint.MaxValue is INFINITE and never returns.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void Sleep(uint p0);
#endif

    /// <summary>
    /// Runs the C runtime's exit-time cleanup, such as atexit handlers and stream flushing, without
    /// ending the process. Running it twice runs the handlers twice unless they guard themselves.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void _cexit();
#endif

    /// <summary>
    /// Gets the exception record through p0 and returns a filter verdict for it. p0 is only valid
    /// while the filter runs, so it must not be stored.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
#endif

    /// <summary>
    /// p0 must be a native facet that outlives its registration. A facet in memory freed earlier
    /// leaves the registration pointing at nothing.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void RegisterFacet(std.locale.facet* p0);
#endif

    /// <summary>
    /// Returns a facet pointer after the decrement. Each reference taken needs one decrement; an
    /// extra one drops a facet that is still in use.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe std.locale.facet* DecrementFacetReference(std.locale.facet* p0);
#endif

    /// <summary>
    /// Reports the byte size that __CxxRegisterExceptionObject needs for its storage. Ask at run
    /// time rather than hard-coding a number, because the size belongs to the runtime, not to this
    /// file.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern int __CxxQueryExceptionSize();
#endif

    /// <summary>
    /// Tells whether the exception now being handled is a rethrow of one already in flight.
    /// Treating a rethrow as a new exception would run its bookkeeping twice.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);
#endif

    /// <summary>
    /// StdCall, unlike the Cdecl helpers around it. On x86 a mismatch leaves the stack pointer
    /// wrong after the call. p1 describes the thrown type, so it must match the object at p0.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
#endif

    /// <summary>
    /// Pairs with __CxxRegisterExceptionObject and takes the same storage pointer. Every register
    /// needs exactly one unregister, including on paths that leave the handler early.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
#endif

    /// <summary>
    /// Decides whether a catch clause accepts the current exception. All four arguments are raw
    /// native pointers and an int, and a wrong pointer here crashes inside exception dispatch
    /// rather than reporting an error.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
#endif

    /// <summary>
    /// Each exception pointer produced or copied needs one matching destroy. Copies made with
    /// __ExceptionPtrCopy count separately from the original.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void DestroyExceptionPtr(void* p0);
#endif

    /// <summary>
    /// p1 must point to at least __CxxQueryExceptionSize() bytes. That storage has to stay in place
    /// until the matching __CxxUnregisterExceptionObject call, so it cannot be managed memory that
    /// the GC may move.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
#endif

    /// <summary>
    /// Copies correctly when the ranges overlap. Shifting 10 bytes forward by 2 inside one buffer
    /// needs this call, not memcpy.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);
#endif

    /// <summary>
    /// p0 is the destination and p1 the source. Each copy gets its own DestroyExceptionPtr later.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);
#endif

    /// <summary>
    /// p0 is a narrow NUL-terminated message. The text must live in native memory for the whole
    /// call.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void ThrowLengthError(sbyte* p0);
#endif

    /// <summary>
    /// Takes a raw int code; the values come from the native side.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void RaiseErrorCode(int p0);
#endif

    /// <summary>
    /// Like RaiseErrorCode, takes an int code from the native side.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void RaiseSecondaryErrorCode(int p0);
#endif

    /// <summary>
    /// Takes the same kind of narrow NUL-terminated message as ThrowLengthError.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void ThrowOutOfRange(sbyte* p0);
#endif

    /// <summary>
    /// ThisCall passes p0 as the object under construction, in ECX on x86. p0 must point to native
    /// storage of the full exception size. Here p1 is another exception to copy from.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe std.exception* ConstructException(std.exception* p0, std.exception* p1);
#endif

    /// <summary>
    /// Same ThisCall layout as the overload above, but p1 points to a pointer to a narrow
    /// NUL-terminated message rather than to another exception.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe std.exception* ConstructException(std.exception* p0, sbyte** p1);
#endif

    /// <summary>
    /// Call exactly once for each ConstructException, before the storage is freed. Skipping it
    /// leaks whatever the exception holds; calling it twice frees that twice.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void DestroyException(std.exception* p0);
#endif

#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern unsafe void* memcpy(void* p0, void* p1, uint p2);
#endif

    /// <summary>
    /// Calls the terminate handler; by default this aborts the process. It does not return.
    /// </summary>
#if EVVIRIA_CRT_SCAFFOLDING
    [System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, ExactSpelling = false, EntryPoint = "", SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    internal static extern void terminate();
#endif

}
