/*
 * Wraps a native PDF library for managed callers through three kinds of types: mutable value
 * holders (rectangle, point, six-value matrix, pixel buffer, date with time zone), callback
 * holders that pair delegates with client data, and handle wrappers that keep a native pointer as
 * a long, where 0 means no handle. Static Library calls shut down the native module and load
 * fonts. Library.GetLastError reads NativeMethods.gRet, which the handle wrappers set to
 * ErrorCode.InvaildHandle when their handle is 0; otherwise they pass a result code to
 * Util_SetErrorCodeFromGSDK. A caller checks a method's bool or null result first, then asks
 * GetLastError for the code. The nested PDF namespace holds plain data classes that describe
 * document actions.
 */
using System.Runtime.InteropServices;

namespace Evviria
{

/// <summary>
/// Mutable rectangle given by four edges. Nothing orders the edges, so Left may exceed Right or Top
/// may exceed Bottom; any such rule is left to whoever reads the values.
/// </summary>
public sealed class RectF
{
    private float m_left;
    private float m_top;
    private float m_right;
    private float m_bottom;

    public RectF(float left, float top, float right, float bottom)
    {
		this.m_left = left;
        this.m_top = top;
        this.m_right = right;
        this.m_bottom = bottom;
    }

    /// <summary>
    /// Gives the degenerate rectangle with all four edges at 0, so its width and height are both 0.
    /// </summary>
    public RectF()
    {
		this.m_left = 0f;
        this.m_top = 0f;
        this.m_right = 0f;
        this.m_bottom = 0f;
    }
	
    public float Left
    {
        get
        {
			return this.m_left;
        }
        set
        {
			this.m_left = value;
        }
    }

    public float Top
    {
        get
        {
			return this.m_top;
        }
        set
        {
			this.m_top = value;
        }
    }

    public float Right
    {
        get
        {
			return this.m_right;
        }
        set
        {
			this.m_right = value;
        }
    }

    public float Bottom
    {
        get
        {
			return this.m_bottom;
        }
        set
        {
			this.m_bottom = value;
        }
    }
}

/// <summary>
/// Mutable point. It is a class, not a struct, so two holders of the same instance see each other's
/// changes; PathPoint therefore builds fresh instances instead of keeping the caller's.
/// </summary>
public sealed class PointF
{
    private float m_x;
    private float m_y;

    public PointF(float x, float y)
    {
		this.m_x = x;
        this.m_y = y;
    }

    public PointF()
    {
		this.m_x = 0f;
        this.m_y = 0f;
    }

    public float X
    {
        get
        {
			return this.m_x;
        }
        set
        {
			this.m_x = value;
        }
    }

    public float Y
    {
        get
        {
			return this.m_y;
        }
        set
        {
			this.m_y = value;
        }
    }
}

/// <summary>
/// Holds six floats A to F as plain fields with no behaviour; nothing here multiplies, inverts or
/// checks them.
/// </summary>
public sealed class Matrix
{
    private float m_a;
    private float m_b;
    private float m_c;
    private float m_d;
    private float m_e;
    private float m_f;

    public Matrix(float a, float b, float c, float d, float e, float f)
    {
		this.m_a = a;
        this.m_b = b;
        this.m_c = c;
        this.m_d = d;
        this.m_e = e;
        this.m_f = f;
    }

    /// <summary>
    /// Sets A and D to 1 and B, C, E and F to 0. The full constructor must be used for any other
    /// starting values.
    /// </summary>
    public Matrix()
    {
		this.m_a = 1f;
        this.m_b = 0f;
        this.m_c = 0f;
        this.m_d = 1f;
        this.m_e = 0f;
        this.m_f = 0f;
    }

    public float A
    {
        get
        {
			return this.m_a;
        }
        set
        {
			this.m_a = value;
        }
    }

    public float B
    {
        get
        {
			return this.m_b;
        }
        set
        {
			this.m_b = value;
        }
    }

    public float C
    {
        get
        {
			return this.m_c;
        }
        set
        {
			this.m_c = value;
        }
    }

    public float D
    {
        get
        {
			return this.m_d;
        }
        set
        {
			this.m_d = value;
        }
    }

    public float E
    {
        get
        {
			return this.m_e;
        }
        set
        {
			this.m_e = value;
        }
    }

    public float F
    {
        get
        {
			return this.m_f;
        }
        set
        {
			this.m_f = value;
        }
    }
}

/// <summary>
/// Describes a raw image as a byte buffer plus width, height and System.Drawing pixel format. The
/// four properties are independent: setting one neither checks nor adjusts the others, so a caller
/// must keep the buffer length consistent with Width, Height and Format.
/// </summary>
public sealed class PixelSource
{
    private System.Drawing.Imaging.PixelFormat m_format;
    /// <summary>
    /// Arrays are reference types, so the setter keeps the caller's array itself and later writes
    /// to that array show through PixelBuffer.
    /// </summary>
    private byte[] m_pixelBuffer;
    private int m_width;
    private int m_height;

    public PixelSource()
    {
    }

    public System.Drawing.Imaging.PixelFormat Format
    {
        get
        {
			return this.m_format;
        }
        set
        {
			this.m_format = value;
        }
    }

    public byte[] PixelBuffer
    {
        get
        {
			return this.m_pixelBuffer;
        }
        set
        {
			this.m_pixelBuffer = value;
        }
    }

    public int Width
    {
        get
        {
			return this.m_width;
        }
        set
        {
			this.m_width = value;
        }
    }

    public int Height
    {
        get
        {
			return this.m_height;
        }
        set
        {
			this.m_height = value;
        }
    }
}

/// <summary>
/// Inside namespace Evviria, an unqualified DateTime resolves to this class rather than
/// System.DateTime. No field is range-checked. TzHour is signed so an offset can be negative, while
/// TzMinute is unsigned.
/// </summary>
public sealed class DateTime
{
    private ushort m_year;
    private ushort m_month;
    private ushort m_day;
    private ushort m_hour;
    private ushort m_minute;
    private ushort m_second;
    private ushort m_milliseconds;
    private short m_tzHour;
    private ushort m_tzMinute;

    /// <summary>
    /// Argument order runs from year down to milliseconds, then the two offset parts. Each value is
    /// stored exactly as given; for example a month of 13 is kept as 13.
    /// </summary>
    public DateTime(ushort year, ushort month, ushort day, ushort hour, ushort minute, ushort second, ushort milliseconds, short tzHour, ushort tzMinute)
    {
		this.m_year = year;
        this.m_month = month;
        this.m_day = day;
        this.m_hour = hour;
        this.m_minute = minute;
        this.m_second = second;
        this.m_milliseconds = milliseconds;
        this.m_tzHour = tzHour;
        this.m_tzMinute = tzMinute;
    }

    public ushort Year
    {
        get
        {
			return this.m_year;
        }
        set
        {
			this.m_year = value;
        }
    }

    public ushort Month
    {
        get
        {
			return this.m_month;
        }
        set
        {
			this.m_month = value;
        }
    }

    public ushort Day
    {
        get
        {
			return this.m_day;
        }
        set
        {
			this.m_day = value;
        }
    }

    public ushort Hour
    {
        get
        {
			return this.m_hour;
        }
        set
        {
			this.m_hour = value;
        }
    }

    public ushort Minute
    {
        get
        {
			return this.m_minute;
        }
        set
        {
			this.m_minute = value;
        }
    }

    public ushort Second
    {
        get
        {
			return this.m_second;
        }
        set
        {
			this.m_second = value;
        }
    }

    public ushort Milliseconds
    {
        get
        {
			return this.m_milliseconds;
        }
        set
        {
			this.m_milliseconds = value;
        }
    }

    public short TzHour
    {
        get
        {
			return this.m_tzHour;
        }
        set
        {
			this.m_tzHour = value;
        }
    }

    public ushort TzMinute
    {
        get
        {
			return this.m_tzMinute;
        }
        set
        {
			this.m_tzMinute = value;
        }
    }
}

/// <summary>
/// Pairs a pause-check delegate with an opaque client object. Both start as null, so a caller must
/// set NeedPauseNowFunc before passing a Pause to anything that invokes it.
/// </summary>
public sealed class Pause
{
    private object m_clientData;
    private NeedPauseNowDelegate m_needPauseNowFunc;

    public Pause()
    {
        this.m_clientData = null;
        this.m_needPauseNowFunc = null;
    }

    public object ClientData
    {
        get
        {
            return this.m_clientData;
        }
        set
        {
            this.m_clientData = value;
        }
    }

    public NeedPauseNowDelegate NeedPauseNowFunc
    {
        get
        {
            return this.m_needPauseNowFunc;
        }
        set
        {
            this.m_needPauseNowFunc = value;
        }
    }
}

/// <summary>
/// Bundles five delegates and one client object. Every field starts as null and nothing here checks
/// that any of them has been set; callers must assign the delegates that the consumer of this
/// handler needs.
/// </summary>
public sealed class SignatureHandler
{
    /// <summary>
    /// Typed as object and never read by this class, so any value, including null, is accepted and
    /// simply carried alongside the delegates.
    /// </summary>
    private object m_clientData;
    private StartCalcDigestDelegate m_startCalcDigestFunc;
    private ContinueCalcDigestDelegate m_continueCalcDigestFunc;
    private FinishCalcDigestDelegate m_finishCalcDigestFunc;
    private SignDelegate m_signFunc;
    private VerifyDelegate m_verifyFunc;

    public SignatureHandler()
    {
        this.m_clientData = null;
        this.m_startCalcDigestFunc = null;
        this.m_continueCalcDigestFunc = null;
        this.m_finishCalcDigestFunc = null;
        this.m_signFunc = null;
        this.m_verifyFunc = null;
    }

    public object ClientData
    {
        get
        {
            return this.m_clientData;
        }
        set
        {
            this.m_clientData = value;
        }
    }

    public StartCalcDigestDelegate StartCalcDigestFunc
    {
        get
        {
            return this.m_startCalcDigestFunc;
        }
        set
        {
            this.m_startCalcDigestFunc = value;
        }
    }

    public ContinueCalcDigestDelegate ContinueCalcDigestFunc
    {
        get
        {
            return this.m_continueCalcDigestFunc;
        }
        set
        {
            this.m_continueCalcDigestFunc = value;
        }
    }

    public FinishCalcDigestDelegate FinishCalcDigestFunc
    {
        get
        {
            return this.m_finishCalcDigestFunc;
        }
        set
        {
            this.m_finishCalcDigestFunc = value;
        }
    }

    public SignDelegate SignFunc
    {
        get
        {
            return this.m_signFunc;
        }
        set
        {
            this.m_signFunc = value;
        }
    }

    public VerifyDelegate VerifyFunc
    {
        get
        {
            return this.m_verifyFunc;
        }
        set
        {
            this.m_verifyFunc = value;
        }
    }
}

/// <summary>
/// Static entry points over module-wide native state. No Library instance holds any data.
/// </summary>
public sealed class Library
{
    /// <summary>
    /// Returns whatever NativeMethods.gRet holds now. That value is overwritten by the next call
    /// that records a result, so read it straight after the call of interest.
    /// </summary>
    public static ErrorCode GetLastError()
    {
        return NativeMethods.gRet;
    }

    /// <summary>
    /// Finalizes the PDF module first and records that result. The library manager is destroyed
    /// only when finalization returned 0. On a nonzero result the manager is left in place and
    /// GetLastError reports the failure.
    /// </summary>
    public static void Unload()
    {
        int ret = NativeMethods.FSCRT_PDFModule_Finalize();
        NativeMethods.Util_SetErrorCodeFromGSDK(ret);
        if (0 == ret)
        {
            NativeMethods.FSCRT_Library_DestroyMgr();
        }
    }

    /// <summary>
    /// Passes the native return value straight to Util_SetErrorCodeFromGSDK; nothing is returned to
    /// the caller, so success can only be checked through GetLastError.
    /// </summary>
    public static void LoadSystemFonts()
    {
        NativeMethods.Util_SetErrorCodeFromGSDK(NativeMethods.FSCRT_Library_LoadSystemFonts());
    }

    /// <summary>
    /// Unlike the other Library methods, this one records no result code, so GetLastError still
    /// reports whatever the previous call left.
    /// </summary>
    public static void SetAnnotIconProvider(Evviria.PDF.Annotations.AnnotIconProvider iconProvider)
    {
        NativeMethods.FSPDF_AnnotUtil_SetIconProvider(iconProvider);
    }
}

/// <summary>
/// One path element: a numeric type plus its own list of points.
/// </summary>
public sealed class PathPoint
{
    private uint m_type;
    private System.Collections.Generic.List<PointF> m_points;

    /// <summary>
    /// Copies the points instead of keeping the caller's list. A null list throws at points.Count
    /// before anything is stored. An empty list gives an empty list with capacity 0.
    /// </summary>
    public PathPoint(uint type, System.Collections.Generic.List<PointF> points)
    {
        this.m_type = type;
        int count = points.Count;
        this.m_points = new System.Collections.Generic.List<PointF>(count);
        int i = 0;
        if (i < count)
        {
            do
            {
                // Each point becomes a new PointF built from the source X and Y. Changing the
                // caller's points afterwards leaves this element unchanged. For example, points
                // (1,2) and (3,4) give two new objects with the same values.
                PointF pointF = new PointF((points[i]).X, (points[i]).Y);
                this.m_points.Add(pointF);
                i++;
            }
            while (i < count);
            return;
        }
    }

    public uint Type
    {
        get
        {
            return this.m_type;
        }
        set
        {
            this.m_type = value;
        }
    }

    public System.Collections.Generic.List<PointF> Points
    {
        get
        {
            return this.m_points;
        }
        // Unlike the constructor, the setter stores the given list itself without copying, so
        // later changes made through that list are shared.
        set
        {
            this.m_points = value;
        }
    }
}

/// <summary>
/// Wraps a native path handle created by Create and freed by Release. Every instance method first
/// checks for a 0 handle and, if it finds one, sets gRet to ErrorCode.InvaildHandle without calling
/// native code.
/// </summary>
public sealed class PDFPath
{
    /// <summary>
    /// 0 means the wrapper owns no native path, either because Create failed or because Release has
    /// already run.
    /// </summary>
    private long m_handle;

    /// <summary>
    /// Returns a wrapper for a new native path, or null on failure. Either way a result code is
    /// recorded for GetLastError.
    /// </summary>
    public static unsafe PDFPath Create()
    {
        PDFPath pDFPath = new PDFPath();
        int ret = 0;
        // Requests a block the size of a pointer from NativeMethods.@new; the cast treats it as
        // the native path object that vy is then given.
        CFSPDFPath* memory = (CFSPDFPath*)NativeMethods.@new((uint)sizeof(System.IntPtr));
        CFSPDFPath* nativePath = null;
        bool constructed = false;
        // The constructed flag stays false only if the call to vy throws. In that case the finally
        // block returns the raw block through NativeMethods.delete before the exception leaves
        // this method.
        try
        {
            if (memory != null)
            {
                nativePath = NativeMethods.vy(memory);
            }
            constructed = true;
        }
        finally
        {
            // Runs only on the exception path. After a normal call, even one that produced a null
            // path, the block is not handed back here.
            if (!constructed)
            {
                NativeMethods.delete((void*)memory);
            }
        }
        pDFPath.m_handle = (long)nativePath;
        // Covers both a failed allocation (memory was null, so vy was never called) and a null
        // result from vy. Either way the code becomes -5.
        if (0L == pDFPath.m_handle)
        {
            ret = -5;
        }
        NativeMethods.Util_SetErrorCodeFromGSDK(ret);
        PDFPath result;
        // The wrapper built at the start is returned only when ret is 0. Otherwise it is dropped,
        // and its handle is 0 at that point.
        if (0 == ret)
        {
            result = pDFPath;
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Returns true once the handle has been passed to NativeMethods.wb and cleared. A second call
    /// finds 0, reports ErrorCode.InvaildHandle and returns false.
    /// </summary>
    public bool Release()
    {
        long handle = this.m_handle;
        bool result;
        if (0L == handle)
        {
            NativeMethods.gRet = ErrorCode.InvaildHandle;
            result = false;
        }
        else
        {
            NativeMethods.wb(handle);
            // Clearing the handle here turns later Clear, AddPathPoint and RemovePathPoint calls
            // into ErrorCode.InvaildHandle results instead of native calls.
            this.m_handle = 0L;
            NativeMethods.Util_SetErrorCodeFromGSDK(0);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Keeps the handle, so the same path can be filled again afterwards. The result code is always
    /// 0 when a handle exists.
    /// </summary>
    public void Clear()
    {
        long handle = this.m_handle;
        if (0L == handle)
        {
            NativeMethods.gRet = ErrorCode.InvaildHandle;
        }
        else
        {
            NativeMethods.wd(handle);
            NativeMethods.Util_SetErrorCodeFromGSDK(0);
        }
    }

    /// <summary>
    /// Passes the managed PathPoint object itself to wg and returns true only when wg returns 0.
    /// Any other value is recorded for GetLastError.
    /// </summary>
    public bool AddPathPoint(PathPoint pathPoint)
    {
        long handle = this.m_handle;
        bool result;
        if (0L == handle)
        {
            NativeMethods.gRet = ErrorCode.InvaildHandle;
            result = false;
        }
        else
        {
            int ret = NativeMethods.wg(handle, pathPoint);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            result = (0 == ret);
        }
        return result;
    }

    /// <summary>
    /// The index goes to wh unchanged and is not range-checked here, so out-of-range handling
    /// depends on the nonzero code wh returns.
    /// </summary>
    public bool RemovePathPoint(int index)
    {
        long handle = this.m_handle;
        bool result;
        if (0L == handle)
        {
            NativeMethods.gRet = ErrorCode.InvaildHandle;
            result = false;
        }
        else
        {
            int ret = NativeMethods.wh(handle, index);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            result = (0 == ret);
        }
        return result;
    }

    /// <summary>
    /// Exposes the raw handle. Setting it replaces the stored handle without passing the old one to
    /// wb, so the new value is what Release later acts on.
    /// </summary>
    public long pointer
    {
        get
        {
            return this.m_handle;
        }
        set
        {
            this.m_handle = value;
        }
    }
}

/// <summary>
/// Holds a native font handle. Instances have no constructor logic, so the handle stays 0 until
/// pointer is set.
/// </summary>
public sealed class Font
{
    private long m_handle;

    /// <summary>
    /// Returns true only when FSCRT_Font_Release returns 0. With a 0 handle it reports
    /// ErrorCode.InvaildHandle and makes no native call.
    /// </summary>
    public bool Release()
    {
        long handle = this.m_handle;
        bool result;
        if (0L == handle)
        {
            NativeMethods.gRet = ErrorCode.InvaildHandle;
            result = false;
        }
        else
        {
            int ret = NativeMethods.FSCRT_Font_Release(handle);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            result = (0 == ret);
        }
        return result;
    }

    public long pointer
    {
        get
        {
            return this.m_handle;
        }
        set
        {
            this.m_handle = value;
        }
    }
}

namespace PDF
{

    /// <summary>
    /// Pairs an action kind with an untyped payload. Nothing here ties the runtime type of
    /// actionData to Type.
    /// </summary>
    public sealed class Action
    {
        private ActionType m_type;
        private object m_actionData;

        /// <summary>
        /// Starts as ActionType.Unsupported, with actionData left at null.
        /// </summary>
        public Action()
        {
            this.m_type = ActionType.Unsupported;
        }

        public ActionType Type
        {
            get
            {
                return this.m_type;
            }
            set
            {
                this.m_type = value;
            }
        }

        /// <summary>
        /// Typed as object, so any payload, including null, is accepted without checking it against
        /// Type.
        /// </summary>
        public object actionData
        {
            get
            {
                return this.m_actionData;
            }
            set
            {
                this.m_actionData = value;
            }
        }
    }

    /// <summary>
    /// One node in a chain of targets linked through NextTarget, carrying an optional native memory
    /// handle. Release walks the whole chain.
    /// </summary>
    public sealed class EmbeddedGotoActionTarget
    {
        private string m_relationship;
        private string m_fileName;
        private string m_destName;
        private string m_annotName;
        private int m_pageIndex;
        private int m_annotIndex;
        private long m_handle;
        /// <summary>
        /// Private and, in this class, only ever set to null, both in the constructors and in
        /// Release.
        /// </summary>
        private EmbeddedGotoActionTarget NextTarget;

        public EmbeddedGotoActionTarget(string relationship, string filename, string destname, string annotname, int pageindex, int annotindex)
        {
            this.m_relationship = relationship;
            this.m_fileName = filename;
            this.m_destName = destname;
            this.m_annotName = annotname;
            this.m_pageIndex = pageindex;
            this.m_annotIndex = annotindex;
            this.m_handle = 0L;
            this.NextTarget = null;
        }

        /// <summary>
        /// Uses -1 for both indices and null for all four strings, the same values Release puts
        /// back.
        /// </summary>
        public EmbeddedGotoActionTarget()
        {
            this.m_relationship = null;
            this.m_fileName = null;
            this.m_destName = null;
            this.m_annotName = null;
            this.m_pageIndex = -1;
            this.m_annotIndex = -1;
            this.m_handle = 0L;
            this.NextTarget = null;
        }

        /// <summary>
        /// Always returns true and records 0. It releases the rest of the chain first, then frees
        /// this node's memory and resets its fields to the parameterless-constructor defaults.
        /// </summary>
        public bool Release()
        {
            EmbeddedGotoActionTarget nextTarget = this.NextTarget;
            if (nextTarget != null)
            {
                // Recursion goes one call deeper per linked node, so a chain of n targets nests n
                // calls.
                nextTarget.Release();
            }
            this.NextTarget = null;
            long handle = this.m_handle;
            if (0L != handle)
            {
                // Only a nonzero handle is freed. The handle is zeroed right after, so a second
                // Release on the same node does not free the same block again.
                NativeMethods.FSCRT_Memory_Free(handle);
            }
            this.m_handle = 0L;
            this.m_annotIndex = -1;
            this.m_annotName = null;
            this.m_destName = null;
            this.m_fileName = null;
            this.m_pageIndex = -1;
            this.m_relationship = null;
            NativeMethods.Util_SetErrorCodeFromGSDK(0);
            return true;
        }

        /// <summary>
        /// Records 0 before returning, so GetLastError reports success even when the result is
        /// null.
        /// </summary>
        public EmbeddedGotoActionTarget GetNext()
        {
            NativeMethods.Util_SetErrorCodeFromGSDK(0);
            return this.NextTarget;
        }

        public string Relationship
        {
            get
            {
                return this.m_relationship;
            }
            set
            {
                this.m_relationship = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.m_fileName;
            }
            set
            {
                this.m_fileName = value;
            }
        }

        public string DestName
        {
            get
            {
                return this.m_destName;
            }
            set
            {
                this.m_destName = value;
            }
        }

        public string AnnotName
        {
            get
            {
                return this.m_annotName;
            }
            set
            {
                this.m_annotName = value;
            }
        }

        public int PageIndex
        {
            get
            {
                return this.m_pageIndex;
            }
            set
            {
                this.m_pageIndex = value;
            }
        }

        public int AnnotIndex
        {
            get
            {
                return this.m_annotIndex;
            }
            set
            {
                this.m_annotIndex = value;
            }
        }

        public long pointer
        {
            get
            {
                return this.m_handle;
            }
            set
            {
                this.m_handle = value;
            }
        }
    }

    /// <summary>
    /// Carries only a native handle, which starts at 0 and is changed only through pointer.
    /// </summary>
    public sealed class Attachment
    {
        private long m_handle;

        public Attachment()
        {
        }

        public long pointer
        {
            get
            {
                return this.m_handle;
            }
            set
            {
                this.m_handle = value;
            }
        }
    }

    /// <summary>
    /// Page index, zoom mode and a list of numeric parameters. How many parameters each zoom mode
    /// needs is not checked here.
    /// </summary>
    public sealed class Destination
    {
        private int m_pageIndex;
        private ZoomMode m_zoomMode;
        private System.Collections.Generic.List<float> m_params;

        public Destination(int pageIndex, ZoomMode zoomMode, System.Collections.Generic.List<float> @params)
        {
            this.m_pageIndex = pageIndex;
            this.m_zoomMode = zoomMode;
            this.m_params = null;
            // A non-null list is copied into a new list, so later changes to the caller's list do
            // not reach this destination. Null stays null rather than becoming an empty list.
            if (null != @params)
            {
                this.m_params = new System.Collections.Generic.List<float>(@params);
            }
        }

        public int PageIndex
        {
            get
            {
                return this.m_pageIndex;
            }
            set
            {
                this.m_pageIndex = value;
            }
        }

        public ZoomMode ZoomMode
        {
            get
            {
                return this.m_zoomMode;
            }
            set
            {
                this.m_zoomMode = value;
            }
        }

        public System.Collections.Generic.List<float> Params
        {
            get
            {
                return this.m_params;
            }
            // The setter keeps the given list itself, unlike the constructor, which copies.
            set
            {
                this.m_params = value;
            }
        }
    }

    /// <summary>
    /// Stores its five parts as given. Target, attachment and destination are shared references,
    /// not copies.
    /// </summary>
    public sealed class EmbeddedGotoAction
    {
        private EmbeddedGotoActionTarget m_target;
        private Attachment m_attachment;
        private Destination m_destData;
        private string m_destName;
        private bool m_newWindow;

        public EmbeddedGotoAction(EmbeddedGotoActionTarget target, Attachment attachment, Destination destData, string destName, bool newWindow)
        {
            this.m_target = target;
            this.m_attachment = attachment;
            this.m_destData = destData;
            this.m_destName = destName;
            this.m_newWindow = newWindow;
        }

        public EmbeddedGotoActionTarget Target
        {
            get
            {
                return this.m_target;
            }
            set
            {
                this.m_target = value;
            }
        }

        public Attachment Attachment
        {
            get
            {
                return this.m_attachment;
            }
            set
            {
                this.m_attachment = value;
            }
        }

        public Destination DestData
        {
            get
            {
                return this.m_destData;
            }
            set
            {
                this.m_destData = value;
            }
        }

        public string DestName
        {
            get
            {
                return this.m_destName;
            }
            set
            {
                this.m_destName = value;
            }
        }

        public bool NewWindow
        {
            // MarshalAs(UnmanagedType.U1) describes the bool as a one-byte value whenever this
            // accessor is marshalled to native code.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_newWindow;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_newWindow = value;
            }
        }
    }

    /// <summary>
    /// Holds one Destination by reference; changes made to that object later show through this
    /// action.
    /// </summary>
    public sealed class GotoAction
    {
        private Destination m_destination;

        public GotoAction(Destination destination)
        {
			this.m_destination = destination;
        }

        public Destination destination
        {
            get
            {
				return this.m_destination;
            }
            set
            {
				this.m_destination = value;
            }
        }
    }

    /// <summary>
    /// Lists field names with one hide-or-show flag for all of them.
    /// </summary>
    public sealed class HideAction
    {
        private System.Collections.Generic.List<string> m_fields;
        private bool m_hide;

        public HideAction(System.Collections.Generic.List<string> fields, bool hide)
        {
            this.m_fields = null;
            // Copies a non-null list so that the caller's later edits do not reach this action. A
            // null argument leaves Fields null.
            if (null != fields)
            {
                this.m_fields = new System.Collections.Generic.List<string>(fields);
            }
            this.m_hide = hide;
        }

        public System.Collections.Generic.List<string> Fields
        {
            get
            {
                return this.m_fields;
            }
            // Stores the given list directly, without the copy the constructor makes.
            set
            {
                this.m_fields = value;
            }
        }

        public bool Hide
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_hide;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_hide = value;
            }
        }
    }

    /// <summary>
    /// Wraps one Attachment reference; null is accepted.
    /// </summary>
    public sealed class ImportDataAction
    {
        private Attachment m_attachment;

        public ImportDataAction(Attachment attachment)
        {
			this.m_attachment = attachment;
        }

        public Attachment Attachment
        {
            get
            {
				return this.m_attachment;
            }
            set
            {
				this.m_attachment = value;
            }
        }
    }

    /// <summary>
    /// Holds script text as given; nothing here parses or runs it.
    /// </summary>
    public sealed class JavascriptAction
    {
        private string m_javascript;

        public JavascriptAction(string javascript)
        {
            this.m_javascript = javascript;
        }

        public string Javascript
        {
            get
            {
                return this.m_javascript;
            }
            set
            {
                this.m_javascript = value;
            }
        }
    }

    /// <summary>
    /// Launch parameters as plain strings plus an attachment reference. None are checked or
    /// combined here.
    /// </summary>
    public sealed class LaunchAction
    {
        private Attachment m_attachment;
        private string m_fileName;
        private string m_defaultPath;
        private string m_operation;
        private string m_parameters;
        private bool m_newWindow;

        public LaunchAction(Attachment attachment, string fileName, string defaultPath, string operation, string parameters, bool newWindow)
        {
            this.m_attachment = attachment;
            this.m_fileName = fileName;
            this.m_defaultPath = defaultPath;
            this.m_operation = operation;
            this.m_parameters = parameters;
            this.m_newWindow = newWindow;
        }

        public Attachment Attachment
        {
            get
            {
                return this.m_attachment;
            }
            set
            {
                this.m_attachment = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.m_fileName;
            }
            set
            {
                this.m_fileName = value;
            }
        }

        public string DefaultPath
        {
            get
            {
                return this.m_defaultPath;
            }
            set
            {
                this.m_defaultPath = value;
            }
        }

        public string Operation
        {
            get
            {
                return this.m_operation;
            }
            set
            {
                this.m_operation = value;
            }
        }

        public string Parameters
        {
            get
            {
                return this.m_parameters;
            }
            set
            {
                this.m_parameters = value;
            }
        }

        public bool NewWindow
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Returned through the same one-byte bool marshalling used by the other NewWindow
                // property.
                return this.m_newWindow;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_newWindow = value;
            }
        }
    }

    /// <summary>
    /// Holds the action name string unchanged; no list of accepted names is enforced.
    /// </summary>
    public sealed class NamedAction
    {
        private string m_namedAction;

        public NamedAction(string namedAction)
        {
            this.m_namedAction = namedAction;
        }

        public string namedAction
        {
            get
            {
                return this.m_namedAction;
            }
            set
            {
                this.m_namedAction = value;
            }
        }
    }

    /// <summary>
    /// Names a file plus either a destination name or destination data. Nothing here requires one
    /// over the other, so both may be null.
    /// </summary>
    public sealed class RemoteGotoAction
    {
        private string m_fileName;
        private string m_destName;
        private Destination m_destData;

        public RemoteGotoAction(string fileName, string destName, Destination destData)
        {
            this.m_fileName = fileName;
            this.m_destName = destName;
            this.m_destData = destData;
        }

        public string FileName
        {
            get
            {
                return this.m_fileName;
            }
            set
            {
                this.m_fileName = value;
            }
        }

        public string DestName
        {
            get
            {
                return this.m_destName;
            }
            set
            {
                this.m_destName = value;
            }
        }

        public Destination DestData
        {
            get
            {
                return this.m_destData;
            }
            set
            {
                this.m_destData = value;
            }
        }
    }

    /// <summary>
    /// Unlike HideAction, stores the fields list by reference, so later edits to the caller's list
    /// show through Fields.
    /// </summary>
    public sealed class ResetFormAction
    {
        private System.Collections.Generic.List<string> m_fields;
        private int m_flags;

        public ResetFormAction(System.Collections.Generic.List<string> fields, int flags)
        {
            // The flags are a raw int and are not checked against any known set of values.
            this.m_fields = fields;
            this.m_flags = flags;
        }

        public System.Collections.Generic.List<string> Fields
        {
            get
            {
                return this.m_fields;
            }
            set
            {
                this.m_fields = value;
            }
        }

        public int Flags
        {
            get
            {
                return this.m_flags;
            }
            set
            {
                this.m_flags = value;
            }
        }
    }

    /// <summary>
    /// Stores attachment, field list and flags as given. Like ResetFormAction, the field list is
    /// shared rather than copied.
    /// </summary>
    public sealed class SubmitFormAction
    {
        private Attachment m_attachment;
        private System.Collections.Generic.List<string> m_fields;
        private SubmitFormFlags m_flags;

        public SubmitFormAction(Attachment attachment, System.Collections.Generic.List<string> fields, SubmitFormFlags flags)
        {
            this.m_attachment = attachment;
            this.m_fields = fields;
            this.m_flags = flags;
        }

        public Attachment Attachment
        {
            get
            {
                return this.m_attachment;
            }
            set
            {
                this.m_attachment = value;
            }
        }

        public System.Collections.Generic.List<string> Fields
        {
            get
            {
                return this.m_fields;
            }
            set
            {
                this.m_fields = value;
            }
        }

        public SubmitFormFlags Flags
        {
            get
            {
                return this.m_flags;
            }
            set
            {
                this.m_flags = value;
            }
        }
    }

    /// <summary>
    /// Holds the URI text unchanged together with a one-byte-marshalled bool.
    /// </summary>
    public sealed class URIAction
    {
        private string m_url;
        private bool m_mapPosition;

        public URIAction(string url, bool mapPosition)
        {
            this.m_url = url;
            this.m_mapPosition = mapPosition;
        }

        public string Url
        {
            get
            {
                return this.m_url;
            }
            set
            {
                this.m_url = value;
            }
        }

        /// <summary>
        /// Same U1 marshalling as the other bool properties in this namespace.
        /// </summary>
        public bool MapPosition
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_mapPosition;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_mapPosition = value;
            }
        }
    }

}
}
