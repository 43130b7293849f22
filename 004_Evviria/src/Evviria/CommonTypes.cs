using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Evviria
{
    /// <summary>
    /// Continue calculating the digest.
    /// </summary>
    public delegate int ContinueCalcDigestDelegate(object clientData, object context, Pause pause);

    /// <summary>
    /// Error codes of the SDK.
    /// </summary>
    public enum ErrorCode : int
    {
        /// <summary>
        /// Failures are negative and Success is 0. InvaildHandle is the one positive code and is
        /// set directly in wrapper code.
        /// </summary>
        Error = -1,
        Handler = -11,
        File = -8,
        /// <summary>
        /// The name is spelled InvaildHandle, and wrapper code refers to it by that spelling.
        /// </summary>
        InvaildHandle = 9999,
        ExpiredLicense = -24,
        UnknownHandler = -23,
        DataNotReady = -21,
        Conflict = -20,
        BufferOverflow = -19,
        UnknownState = -18,
        NotParsed = -17,
        Unsupported = -16,
        InvalidType = -15,
        NotFound = -14,
        InvalidCertificate = -13,
        UnknownSecurityHandler = -12,
        InvalidLicense = -10,
        Param = -9,
        OutOfMemory = -5,
        InvalidModule = -3,
        InvalidLibrary = -2,
        Success = 0,
        Format = -7,
        Password = -6,
    }

    internal enum FileMode : int
    {
        /// <summary>
        /// The values are not in declaration order: Write is 0 and ReadOnly is 1.
        /// </summary>
        ReadOnly = 1,
        Write = 0,
        Truncate = 2,
    }

    /// <summary>
    /// Finish calculating the digest.
    /// </summary>
    public delegate byte[] FinishCalcDigestDelegate(object clientData, object context);

    /// <summary>
    /// Font charsets.
    /// </summary>
    public enum FontCharset : int
    {
        Baltic = 186,
        Arabic = 178,
        Hebrew = 177,
        Turkish = 162,
        Greek = 161,
        Russian = 204,
        EastEurope = 238,
        Thai = 222,
        ChineseBig5 = 136,
        GB2312 = 134,
        Hangeul = 129,
        Shift_JIS = 128,
        Symbol = 2,
        ANSI = 0,
        Default = 1,
    }

    /// <summary>
    /// Font styles.
    /// </summary>
    public enum FontStyles : int
    {
        /// <summary>
        /// These are bit flags and can be combined; for example, Bold|Italic is 262208.
        /// </summary>
        Bold = 262144,
        SmallCap = 131072,
        AllCap = 65536,
        Italic = 64,
        NonSymbolic = 32,
        Script = 8,
        Symbolic = 4,
        Serif = 2,
        FixedPitch = 1,
    }

    /// <summary>
    /// Check whether the current progress needs to pause now.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool NeedPauseNowDelegate(object clientData);

    /// <summary>
    /// Page box types.
    /// </summary>
    public enum PageBoxType : int
    {
        BleedBox = 4,
        ArtBox = 3,
        TrimBox = 2,
        CropBox = 1,
        MediaBox = 0,
    }

    /// <summary>
    /// Path point types.
    /// </summary>
    public enum PathPointType : int
    {
        /// <summary>
        /// Point kinds are even values and CloseFigure is bit 1, so MoveTo is 6, LineTo|CloseFigure
        /// is 3, and BezierTo|CloseFigure is 5.
        /// </summary>
        MoveTo = 6,
        BezierTo = 4,
        LineTo = 2,
        CloseFigure = 1,
    }

    /// <summary>
    /// Sign a digest.
    /// </summary>
    public delegate byte[] SignDelegate(object clientData, object context, Evviria.PDF.Signature sig, byte[] digest);

    /// <summary>
    /// Standard font identifiers.
    /// </summary>
    public enum StandardFontID : int
    {
        /// <summary>
        /// These ids run 0 through 13 and are passed to native code as they are, so they must not
        /// be renumbered.
        /// </summary>
        ZapfDingbats = 13,
        Symbol = 12,
        TimesI = 11,
        TimesBI = 10,
        TimesB = 9,
        Times = 8,
        HelveticaI = 7,
        HelveticaBI = 6,
        HelveticaB = 5,
        Helvetica = 4,
        CourierI = 3,
        CourierBI = 2,
        CourierB = 1,
        Courier = 0,
    }

    /// <summary>
    /// Start calculating the digest.
    /// </summary>
    public delegate object StartCalcDigestDelegate(object clientData, Evviria.PDF.Signature sig, byte[] fileBuffer, List<uint> byteRangeArray);

    /// <summary>
    /// Verify a signature.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool VerifyDelegate(object clientData, object context, Evviria.PDF.Signature sig, byte[] digest, byte[] signedData);
}
