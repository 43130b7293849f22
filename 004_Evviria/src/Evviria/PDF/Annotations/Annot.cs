// Annotation classes and icon-provider types that the wrapper's lines name
// (Util_CreateAnnotObject, the IMarkup signatures, FSPDF_AnnotUtil_SetIconProvider and the icon
// provider callbacks in Evviria/NativeMethods.cs).
using System;
using System.Runtime.InteropServices;

namespace Evviria.PDF.Annotations
{
    /// <summary>
    /// An annotation that is not a markup: the engine handle plus the IAnnot calls on it.
    /// </summary>
    public class Annot : IAnnot
    {
        /// <summary>
        /// Engine annotation handle kept as a long; it stays 0 until a builder such as
        /// Util_CreateMarkupAnnotObject sets it through pointer, and every method casts it back to
        /// an _FSCRT_ANNOT pointer for its engine call.
        /// </summary>
        private long m_pAnnot;

        public long pointer
        {
            get { return m_pAnnot; }
            set { m_pAnnot = value; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsMarkup()
        {
            // Passes 0 as the popup flag, so a Popup annotation reports false here while the
            // sixteen markup subtypes report true; the type comes from GetType below, which also
            // records the last error.
            return 0 != NativeMethods.Util_IsMarkupAnnot(GetType(), 0);
        }

        /// <summary>
        /// Hides System.Object.GetType with new, so a reference typed as object still gets the
        /// runtime Type; passing 1 records the engine's code as the last error, and a failed lookup
        /// yields AnnotType.Unknown.
        /// </summary>
        public new AnnotType GetType()
        {
            return NativeMethods.FSPDF_AnnotUtil_GetType(m_pAnnot, 1);
        }

        public unsafe string GetContents()
        {
            return NativeMethods.Util_GetAnnotString(m_pAnnot, NativeMethods.FSPDF_Annot_GetContents);
        }

        public unsafe void SetContents(string content)
        {
            NativeMethods.Util_SetAnnotString(m_pAnnot, content, NativeMethods.FSPDF_Annot_SetContents);
        }

        public unsafe DateTime GetModifiedTime()
        {
            _FSCRT_DATETIMEZONE dt = default(_FSCRT_DATETIMEZONE);
            // The engine's code becomes the last error whether or not it is zero; on a nonzero
            // code the method returns null instead of a converted time.
            int ret = NativeMethods.FSPDF_Annot_GetModifiedDateTime((_FSCRT_ANNOT*)m_pAnnot, &dt);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            return 0 == ret ? NativeMethods.Util_DateTimeFromGSDK(dt) : null;
        }

        public unsafe void SetModifiedTime(DateTime modifiedTime)
        {
            // A null time is reported as code -9 through the last-error slot without reaching the
            // engine, the same rule Move and SetBorderInfo follow for their null arguments.
            if (null == modifiedTime)
            {
                NativeMethods.Util_SetErrorCodeFromGSDK(-9);
                return;
            }
            _FSCRT_DATETIMEZONE dt = NativeMethods.Util_DateTime2GSDK(modifiedTime);
            NativeMethods.Util_SetErrorCodeFromGSDK(NativeMethods.FSPDF_Annot_SetModifiedDateTime((_FSCRT_ANNOT*)m_pAnnot, &dt));
        }

        public unsafe uint GetFlags()
        {
            // flags starts at 0 and is returned even when the engine call fails, so a zero result
            // is told apart from an error only by reading the last error.
            uint flags = 0;
            NativeMethods.Util_SetErrorCodeFromGSDK(NativeMethods.FSPDF_Annot_GetFlags((_FSCRT_ANNOT*)m_pAnnot, &flags));
            return flags;
        }

        public void SetFlags(uint flags)
        {
            NativeMethods.FSPDF_AnnotUtil_SetFlags(m_pAnnot, flags);
        }

        public unsafe string GetName()
        {
            return NativeMethods.Util_GetAnnotString(m_pAnnot, NativeMethods.FSPDF_Annot_GetName);
        }

        public unsafe void SetName(string name)
        {
            NativeMethods.Util_SetAnnotString(m_pAnnot, name, NativeMethods.FSPDF_Annot_SetName);
        }

        public unsafe RectF GetRect()
        {
            _FSCRT_RECTF rect = default(_FSCRT_RECTF);
            int ret = NativeMethods.FSPDF_Annot_GetRect((_FSCRT_ANNOT*)m_pAnnot, &rect);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            // Fields are copied in the engine's order left, top, right, bottom; a nonzero code
            // gives null rather than an empty rectangle.
            return 0 == ret ? new RectF(rect.left, rect.top, rect.right, rect.bottom) : null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Move(RectF rect)
        {
            if (null == rect)
            {
                NativeMethods.Util_SetErrorCodeFromGSDK(-9);
                return false;
            }
            _FSCRT_RECTF r = new _FSCRT_RECTF { left = rect.Left, top = rect.Top, right = rect.Right, bottom = rect.Bottom };
            int ret = NativeMethods.FSPDF_Annot_Move((_FSCRT_ANNOT*)m_pAnnot, &r);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            // True only when the engine returns 0; that code is also kept as the last error.
            return 0 == ret;
        }

        public unsafe BorderInfo GetBorderInfo()
        {
            _FSPDF_ANNOTBORDER border = default(_FSPDF_ANNOTBORDER);
            int ret = NativeMethods.FSPDF_Annot_GetBorder((_FSCRT_ANNOT*)m_pAnnot, &border);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            // Only width and style are read back; intensity, dash phase and dash count in the
            // engine struct are dropped, and style is cast to BorderStyle by its integer value.
            return 0 == ret ? new BorderInfo { Width = border.width, Style = (BorderStyle)border.style } : null;
        }

        public unsafe void SetBorderInfo(BorderInfo border)
        {
            if (null == border)
            {
                NativeMethods.Util_SetErrorCodeFromGSDK(-9);
                return;
            }
            // The object initializer leaves intensity, dashPhase and dashCount at 0, so a border
            // of Width 2 is sent as width 2, its style number, and zeros for the other three
            // fields.
            _FSPDF_ANNOTBORDER b = new _FSPDF_ANNOTBORDER { width = border.Width, style = (int)border.Style };
            NativeMethods.Util_SetErrorCodeFromGSDK(NativeMethods.FSPDF_Annot_SetBorder((_FSCRT_ANNOT*)m_pAnnot, &b));
        }
    }

    /// <summary>A note (the engine's "Text") annotation.</summary>
    public sealed class Note : Annot { }

    /// <summary>A popup annotation.</summary>
    public sealed class Popup : Annot { }

    /// <summary>A link annotation.</summary>
    public sealed class Link : Annot { }

    /// <summary>Border of an annotation.</summary>
    public sealed class BorderInfo
    {
        public float Width { get; set; }
        public BorderStyle Style { get; set; }
    }

    /// <summary>The two shading colours an icon provider returns for a reference colour.</summary>
    public sealed class ShadingColor
    {
        public uint FirstColor { get; set; }
        public uint SecondColor { get; set; }
    }

    /// <summary>Identity of an icon provider.</summary>
    public sealed class IconProviderInfo
    {
        public string IDName { get; set; }
        public uint Version { get; set; }
    }

    /// <summary>
    /// Managed icon provider handed to Library.SetAnnotIconProvider: every callback must be set.
    /// </summary>
    public sealed class AnnotIconProvider
    {
        public object ClientData { get; set; }
        public ReleaseDelegate ReleaseFunc { get; set; }
        public GetIconProviderInfoDelegate GetInfoFunc { get; set; }
        public HasIconDelegate HasIconFunc { get; set; }
        public CanChangeColorDelegate CanChangeColorFunc { get; set; }
        public GetIconDelegate GetIconFunc { get; set; }
        public SetShadingColorDelegate SetShadingColorFunc { get; set; }
        public GetDisplaySizeDelegate GetDisplaySizeFunc { get; set; }
    }
}
