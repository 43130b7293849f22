/*
 * Declares the integer codes used across the PDF classes for actions, bookmarks, appearances, page
 * loading, rendering, saving, searching, signatures, form submission, text parsing and zoom. Some
 * enums are codes where exactly one value is chosen. Others are single-bit masks to be OR-ed into
 * uint parameters such as LoadPage's loadFlag and RenderPage's renderFlags.
 */
using System;

namespace Evviria.PDF
{
    /// <summary>
    /// Action types.
    /// </summary>
    public enum ActionType : int
    {
        /// <summary>
        /// Codes 0 to 11, one per action. Unsupported is 0 and so is the default value of the type.
        /// </summary>
        SubmitForm = 9,
        ImportData = 11,
        ResetForm = 10,
        Named = 8,
        Hide = 7,
        Javascript = 6,
        Launch = 5,
        Uri = 4,
        EmbeddedGoto = 3,
        RemoteGoto = 2,
        Goto = 1,
        Unsupported = 0,
    }

    /// <summary>
    /// Bookmark status.
    /// </summary>
    public enum BookmarkStatus : int
    {
        /// <summary>
        /// BOLD, ITALIC and EXPANDED are separate bits over NORMAL (0), so BOLD | ITALIC gives 3.
        /// </summary>
        EXPANDED = 4,
        ITALIC = 2,
        BOLD = 1,
        NORMAL = 0,
    }

    /// <summary>
    /// Default appearance flags.
    /// </summary>
    public enum DefaultAppearanceFlags : int
    {
        Font = 1,
        TextMatrix = 4,
        TextColor = 2,
    }

    /// <summary>
    /// Page loading flags.
    /// </summary>
    public enum PageLoadFlags : int
    {
        /// <summary>
        /// Document.LoadPage tests the Annot bit with a mask, so Annot | TextOnly = 3 still counts
        /// as requesting annotations. Normal is 0 and sets no bit.
        /// </summary>
        Annot = 2,
        TextOnly = 1,
        Normal = 0,
    }

    /// <summary>
    /// Rendering flags.
    /// </summary>
    public enum RenderFlags : int
    {
        /// <summary>
        /// Single bits from 1 up to 32768, combined into RenderPage's uint. For example, Annot |
        /// UseAntiAlias is 64 | 4 = 68.
        /// </summary>
        QuickDraw = 32768,
        OCGExport = 16384,
        OCGDesign = 8192,
        OCGPrint = 4096,
        NoSignature = 2048,
        LimitedImageCache = 1024,
        NotTransformIcon = 512,
        NoWidget = 256,
        DropObjects = 128,
        Annot = 64,
        TextGamma = 32,
        NoNativeText = 16,
        GrayScale = 8,
        UseAntiAlias = 4,
        BGRStripe = 2,
        LCDText = 1,
    }

    /// <summary>
    /// Saving flags.
    /// </summary>
    public enum SaveFlags : int
    {
        ObjectStream = 8,
        RemoveSecurity = 4,
        Incremental = 1,
    }

    /// <summary>
    /// Search flags.
    /// </summary>
    public enum SearchFlag : int
    {
        Consecutive = 4,
        MatchWholeWord = 2,
        MatchCase = 1,
    }

    /// <summary>
    /// Signature appearance flags.
    /// </summary>
    public enum SigAppearanceFlags : int
    {
        /// <summary>
        /// Nine distinct bits from 1 to 256, declared out of numeric order. For example, Label |
        /// Signer is 2 | 64 = 66.
        /// </summary>
        Bitmap = 128,
        Location = 32,
        Reason = 4,
        Signer = 64,
        DistinguishName = 16,
        CreationTime = 8,
        EvviriaFlag = 1,
        Text = 256,
        Label = 2,
    }

    /// <summary>
    /// Signature states.
    /// </summary>
    public enum SigState : int
    {
        /// <summary>
        /// Plain codes rather than bits. Unknown is 0 and so is the default value.
        /// </summary>
        Unknown = 0,
        Invalid = 3,
        Valid = 2,
        Unsigned = 1,
    }

    /// <summary>
    /// Submit form flags.
    /// </summary>
    public enum SubmitFormFlags : int
    {
        /// <summary>
        /// Bit masks from 1 to 8192, OR-ed together. For example, XFDF | IncludeAnnotations is 32 |
        /// 128 = 160.
        /// </summary>
        EmbedForm = 8192,
        ExclFKey = 2048,
        ExclnonuserAnnots = 1024,
        CanonicalFormat = 512,
        SubmitPDF = 256,
        IncludeAnnotations = 128,
        IncludeAppendSaves = 64,
        XFDF = 32,
        SubmitCoordinates = 16,
        GetMethod = 8,
        ExportFormat = 4,
        IncludeNoValueFields = 2,
        Include = 1,
    }

    /// <summary>
    /// Text parsing options.
    /// </summary>
    public enum TextParseOption : int
    {
        OutputHyphen = 2,
        StreamOrder = 1,
    }

    /// <summary>
    /// Zoom modes.
    /// </summary>
    public enum ZoomMode : int
    {
        /// <summary>
        /// Codes 1 to 8 with no zero member, so a default ZoomMode value matches no named member.
        /// </summary>
        FitContentHeight = 8,
        FitContentWidth = 7,
        FitContent = 6,
        FitRect = 5,
        FitHeight = 4,
        FitWidth = 3,
        FitPage = 2,
        Factor = 1,
    }
}
