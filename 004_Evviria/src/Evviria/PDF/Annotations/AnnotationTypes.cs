/*
 * Declares the shared types of the annotation layer: integer-backed enums for annotation kinds,
 * flags, border styles, action triggers, highlighting and review states, the interfaces IAnnot,
 * IMarkup and ITextMarkup that extend one another, and callback delegates for icon handling. Every
 * enum member has an explicit value, so reordering members changes nothing, but renumbering
 * changes the meaning of every stored or passed value. Each icon delegate takes a clientData
 * object first, so one caller-side state object can be handed to all of them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace Evviria.PDF.Annotations
{
    /// <summary>
    /// Action triggers.
    /// </summary>
    public enum ActionTrigger : int
    {
        /// <summary>
        /// Plain codes 0 to 9, one per trigger rather than bits. GetFocus (4) is declared last, but
        /// its value fills the gap between MouseButtonUp (3) and LoseFocus (5).
        /// </summary>
        PageInvisible = 9,
        PageVisible = 8,
        PageClose = 7,
        PageOpen = 6,
        LoseFocus = 5,
        MouseButtonUp = 3,
        MouseButonDown = 2,
        CursorExist = 1,
        CursorEnter = 0,
        GetFocus = 4,
    }

    /// <summary>
    /// Annotation types.
    /// </summary>
    public enum AnnotType : int
    {
        /// <summary>
        /// Distinct codes 0 to 26. Unknown is 0, so it is also the default value of an
        /// uninitialized AnnotType. Polygon (13) is declared last, but its value lies between Link
        /// (12) and PolyLine (14).
        /// </summary>
        Unknown = 0,
        ThreeDimensional = 26,
        TrapNet = 25,
        PrinterMark = 24,
        Screen = 23,
        Movie = 22,
        Sound = 21,
        PSInk = 20,
        Watermark = 19,
        Widget = 18,
        FileAttachment = 17,
        Caret = 16,
        Squiggly = 15,
        PolyLine = 14,
        Link = 12,
        Popup = 11,
        Ink = 10,
        Stamp = 9,
        StrikeOut = 8,
        Underline = 7,
        Highlight = 6,
        Circle = 5,
        Square = 4,
        Line = 3,
        FreeText = 2,
        Note = 1,
        Polygon = 13,
        /// <summary>
        /// The wrapper's own spellings of StrikeOut, PolyLine and ThreeDimensional.
        /// </summary>
        Strikeout = StrikeOut,
        /// <summary>
        /// These aliases equal existing members, so a switch cannot have separate cases for
        /// Polyline and PolyLine, and ToString on such a value may print either spelling.
        /// </summary>
        Polyline = PolyLine,
        ThreeD = ThreeDimensional,
    }

    /// <summary>
    /// Border styles.
    /// </summary>
    public enum BorderStyle : int
    {
        /// <summary>
        /// Sequential codes 0 to 5. Solid is 0, so it is the default value of the type.
        /// </summary>
        Cloudy = 5,
        Inset = 4,
        Beveled = 3,
        UnderLine = 2,
        Dashed = 1,
        Solid = 0,
    }

    /// <summary>
    /// Check whether the icon color can be changed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool CanChangeColorDelegate(object clientData, AnnotType annotType, string iconName);

    /// <summary>
    /// Annotation flags.
    /// </summary>
    public enum Flags : int
    {
        /// <summary>
        /// Each member is a distinct power of two, so flags are OR-ed into the uint taken by
        /// IAnnot.SetFlags. For example, Print | ReadOnly is 4 | 64 = 68, and (flags &amp;
        /// (uint)Flags.Hidden) != 0 tests one bit. Without a [Flags] attribute, ToString on a
        /// combined value prints the bare number.
        /// </summary>
        Print = 4,
        LockedContents = 512,
        ToggleNoView = 256,
        Locked = 128,
        ReadOnly = 64,
        NoView = 32,
        NoRotate = 16,
        NoZoom = 8,
        Hidden = 2,
        Invisible = 1,
    }

    /// <summary>
    /// Get the display size of an icon.
    /// </summary>
    public delegate Size GetDisplaySizeDelegate(object clientData, AnnotType annotType, string iconName);

    /// <summary>
    /// Get an icon as a page.
    /// </summary>
    public delegate Page GetIconDelegate(object clientData, AnnotType annotType, string iconName, uint color);

    /// <summary>
    /// Get the icon provider information.
    /// </summary>
    public delegate IconProviderInfo GetIconProviderInfoDelegate(object clientData);

    /// <summary>
    /// Check whether an icon exists.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool HasIconDelegate(object clientData, AnnotType annotType, string iconName);

    /// <summary>
    /// Highlighting modes.
    /// </summary>
    public enum HighlightingMode : int
    {
        /// <summary>
        /// Plain codes 0 to 4, not bits, so modes are compared for equality rather than masked.
        /// Push (3) is declared last but sits between Outline (2) and Toggle (4).
        /// </summary>
        Toggle = 4,
        Outline = 2,
        Invert = 1,
        None = 0,
        Push = 3,
    }

    /// <summary>
    /// A generic annotation.
    /// </summary>
    public interface IAnnot
    {
        /// <summary>
        /// MarshalAs(U1) marshals this bool as a single byte in interop, and the same attribute
        /// recurs on the other bool members below.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsMarkup();
        /// <summary>
        /// Called through an IAnnot reference, this returns the annotation kind. It is a separate
        /// member from object.GetType, which still yields the CLR type.
        /// </summary>
        AnnotType GetType();
        string GetContents();
        void SetContents(string content);
        DateTime GetModifiedTime();
        void SetModifiedTime(DateTime modifiedTime);
        /// <summary>
        /// Flags travel as a raw uint made from Flags bits, so callers cast the enum. For example,
        /// SetFlags((uint)(Flags.Print | Flags.Locked)) passes 4 | 128 = 132.
        /// </summary>
        uint GetFlags();
        void SetFlags(uint flags);
        string GetName();
        void SetName(string name);
        RectF GetRect();
        [return: MarshalAs(UnmanagedType.U1)]
        bool Move(RectF rect);
        BorderInfo GetBorderInfo();
        void SetBorderInfo(BorderInfo border);
        /// <summary>
        /// Holds the unmanaged handle. Page, Document and Signature treat a 0 handle as no object
        /// and report InvaildHandle.
        /// </summary>
        long pointer
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A markup annotation.
    /// </summary>
    public interface IMarkup : IAnnot
    {
        string GetTitle();
        void SetTitle(string title);
        string GetSubject();
        void SetSubject(string subject);
        float GetOpacity();
        void SetOpacity(float opacity);
        string GetIntent();
        void SetIntent(string intent);
        DateTime GetCreationTime();
        void SetCreationTime(DateTime creationTime);
        Popup GetPopup();
        /// <summary>
        /// State queries take the state model as a plain int, while AddState takes a State value.
        /// Both states and replies come back as Note objects.
        /// </summary>
        int CountStates(int stateModel);
        Note GetState(int stateModel, int index);
        Note AddState(State state);
        [return: MarshalAs(UnmanagedType.U1)]
        bool RemoveAllStates();
        int CountReplies();
        Note GetReply(int index);
        Note AddReply();
        [return: MarshalAs(UnmanagedType.U1)]
        bool RemoveReply(int index);
        [return: MarshalAs(UnmanagedType.U1)]
        bool RemoveAllReplies();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsGrouped();
        IMarkup GetGroupHeader();
        List<IMarkup> GetGroupElements();
        [return: MarshalAs(UnmanagedType.U1)]
        bool Ungroup();
    }

    /// <summary>
    /// A text markup annotation.
    /// </summary>
    public interface ITextMarkup : IMarkup
    {
        /// <summary>
        /// In PDF, quad points describe quadrilaterals of four points each, so the list length is
        /// normally a multiple of four.
        /// </summary>
        List<PointF> GetQuadPoints();
        void SetQuadPoints(List<PointF> quadPoints);
    }

    /// <summary>
    /// Release the client data.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool ReleaseDelegate(object clientData);

    /// <summary>
    /// Set the shading color of an icon.
    /// </summary>
    public delegate ShadingColor SetShadingColorDelegate(object clientData, AnnotType annotType, string iconName, uint refColor, int shadingIndex);

    /// <summary>
    /// Annotation states.
    /// </summary>
    public enum State : int
    {
        /// <summary>
        /// Codes 1 to 7 with no zero member, so a default-initialized State holds 0, which matches
        /// no named member.
        /// </summary>
        None = 7,
        Completed = 6,
        Cancelled = 5,
        Rejected = 4,
        Accepted = 3,
        Unmarked = 2,
        Marked = 1,
    }
}
