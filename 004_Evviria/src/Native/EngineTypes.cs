// Struct types of the PDF engine's C interface, as the wrapper's extern declarations name them.
// Handles are opaque: only pointers to them are passed, so they are empty structs and every handle
// is pointer-sized on 32- and 64-bit alike. The data structs are laid out as the stand-in engine
// (stubs/EvviriaNative/evviria_native.c) reads and writes them; pointers and callbacks take
// pointer-sized slots.
using System;
using System.Runtime.InteropServices;

namespace Evviria
{
    // Opaque handles.
    internal struct _FSCRT_ANNOT { }
    internal struct _FSCRT_PAGE { }
    internal struct _FSCRT_DOCUMENT { }
    internal struct _FSCRT_FILE { }
    internal struct _FSCRT_FONT { }
    internal struct _FSCRT_BITMAP { }
    internal struct _FSCRT_RENDERER { }
    internal struct _FSCRT_PROGRESS { }
    internal struct _FSCRT_PATHDATA { }
    internal struct _FSPDF_SIGNATURE { }
    internal struct _FSPDF_ATTACHMENT { }
    internal struct _FSPDF_ATTACHMENTS { }
    internal struct _FSPDF_TEXTPAGE { }
    internal struct _FSPDF_TEXTSEARCH { }
    internal struct _FSPDF_TEXTSELECTION { }
    internal struct _FSPDF_TEXTLINK { }
    internal struct _FSPDF_BOOKMARK { }
    internal struct _FSPDF_RENDERCONTEXT { }

    /// <summary>UTF-8 string owned by the engine: release it with FSCRT_BStr_Clear.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct _FSCRT_BSTR
    {
        public sbyte* str;
        public uint len;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_RECTF
    {
        public float left, top, right, bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_RECT
    {
        public int left, top, right, bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_MATRIX
    {
        public float a, b, c, d, e, f;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_QUADPOINTSF
    {
        public float x1, y1, x2, y2, x3, y3, x4, y4;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_DATETIMEZONE
    {
        public ushort year, month, day, hour, minute, second, milliseconds;
        public short tzHour;
        public ushort tzMinute;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_FILESIZE
    {
        public uint loSize;
        public int hiSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_BITMAPINFO
    {
        public int width, height, format, stride;
    }

    /// <summary>Callback table of a file: size, clientData, Release, GetSize, ReadBlock,
    /// WriteBlock and Flush, one pointer-sized slot each.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_FILEHANDLER
    {
        public IntPtr lStructSize, clientData, Release, GetSize, ReadBlock, WriteBlock, Flush;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSCRT_PAUSEHANDLER
    {
        public IntPtr lStructSize, clientData, NeedPauseNow;
    }

    /// <summary>Icon provider table: size, clientData, then seven callbacks.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSPDF_ICONPROVIDER
    {
        public IntPtr lStructSize, clientData, Release, GetProviderID, HasIcon, CanChangeColor,
            GetIcon, SetShadingColor, GetDisplaySize;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct _FSPDF_DESTDATA
    {
        public int pageIndex;
        public int zoomMode;
        public fixed float zoomFactors[4];
    }

    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct _FSPDF_ACTIONDATA
    {
        public int actionType;
        public void* actionData;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct _FSPDF_ANNOTBORDER
    {
        public float width;
        public int style;
        public float intensity;
        public float dashPhase;
        public int dashCount;
    }

    internal struct _FSPDF_DEFAULTAPPEARANCE { }
    internal struct _FSPDF_BOOKMARKDATA_ { }
    internal struct _FSPDF_SIGNATUREHANDLER { }
    internal struct _TEXTPAGE_CHARINFO_ { }
    internal struct _FSPDF_ACTIONDATA_GOTO { }
    internal struct _FSPDF_ACTIONDATA_REMOTEGOTO { }
    internal struct _FSPDF_ACTIONDATA_EMBEDDEDGOTO { }
    internal struct _FSPDF_ACTIONDATA_URI { }
    internal struct _FSPDF_ACTIONDATA_LAUNCH { }
    internal struct _FSPDF_ACTIONDATA_JAVASCRIPT { }
    internal struct _FSPDF_ACTIONDATA_HIDE { }
    internal struct _FSPDF_ACTIONDATA_NAMED { }
    internal struct _FSPDF_ACTIONDATA_SUBMITFORM { }
    internal struct _FSPDF_ACTIONDATA_RESETFORM { }
    internal struct _FSPDF_ACTIONDATA_IMPORTDATA { }

    // Wrapper-side blocks (C++ classes of the wrapper in the original), pointer-sized slots.
    /// <summary>The engine's file handler followed by slot 7 (GCHandle of the FileInfo) and slot 8
    /// (GCHandle of the stream).</summary>
    internal struct CFS_FileHandler { }
    /// <summary>Slot 0 holds the GCHandle of the managed List of PathPoint.</summary>
    internal struct CFSPDFPath { }
    /// <summary>The engine's icon provider table followed by the GCHandle of the managed provider.</summary>
    internal struct CFSPDFIconProvider { }
    /// <summary>A BSTR that the wrapper initialises and clears itself.</summary>
    internal struct CFSBstr { }
    /// <summary>The engine's pause handler followed by the GCHandle of the managed Pause.</summary>
    internal struct CFSPause { }
}
