// Example of the Evviria wrapper: makes each public call a caller can make and prints what comes
// back. The wrapper opens no documents itself, so the handles it works on are made here through the
// engine's own C interface (the stand-in libEvviriaNative.so beside Evviria.dll).
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Evviria;
using Evviria.PDF;
using Evviria.PDF.Annotations;

/// <summary>
/// Calls the engine's C entry points directly to make the handles the wrapper classes are then
/// given; each entry point returns an int status, which Open takes as success when it is 0.
/// </summary>
internal static class Engine
{
    /// <summary>
    /// Laid out in declaration order so it matches the engine's pointer-plus-length string; it is
    /// passed by ref so the engine can fill and clear it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BStr { public IntPtr str; public uint len; }

    [DllImport("EvviriaNative")] internal static extern int FSCRT_BStr_Set(ref BStr s, byte[] str, uint len);
    [DllImport("EvviriaNative")] internal static extern int FSCRT_BStr_Clear(ref BStr s);
    [DllImport("EvviriaNative")] internal static extern int FSCRT_File_CreateFromFileName(ref BStr path, uint mode, out IntPtr file);
    [DllImport("EvviriaNative")] internal static extern int FSCRT_File_Release(IntPtr file);
    [DllImport("EvviriaNative")] internal static extern int FSPDF_Doc_StartLoadWithFlag(IntPtr file, IntPtr password, uint flag, out IntPtr doc, out IntPtr progress);
    [DllImport("EvviriaNative")] internal static extern int FSPDF_Doc_GetSignature(IntPtr doc, int index, out IntPtr sig);
    [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_LoadWithOption(IntPtr page, int option, out IntPtr text);
    [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_StartSearch(IntPtr text, ref BStr pattern, uint flags, int start, out IntPtr search);
    [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_ExtractLinks(IntPtr text, out IntPtr link);
    [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_SelectByRange(IntPtr text, int start, int count, out IntPtr selection);
    [DllImport("EvviriaNative")] internal static extern int FSCRT_Font_CreateStandard(int id, out IntPtr font);

    /// <summary>
    /// Copies the text as UTF-8 into the engine string; the result is paired with FSCRT_BStr_Clear
    /// once the call using it returns, as in Open and Main.
    /// </summary>
    internal static BStr Str(string s)
    {
        BStr b = new BStr();
        byte[] bytes = Encoding.UTF8.GetBytes(s);
        FSCRT_BStr_Set(ref b, bytes, (uint)bytes.Length);
        return b;
    }

    /// <summary>Opens a PDF file with the engine and returns its document handle (0 on error).</summary>
    internal static long Open(string path)
    {
        BStr p = Str(path);
        int ret = FSCRT_File_CreateFromFileName(ref p, 1, out IntPtr file);
        FSCRT_BStr_Clear(ref p);
        if (0 != ret)
        {
            return 0;
        }
        ret = FSPDF_Doc_StartLoadWithFlag(file, IntPtr.Zero, 0, out IntPtr doc, out IntPtr progress);
        // The file handle is released as soon as loading has started, and the progress handle is
        // not used.
        FSCRT_File_Release(file);
        // 0 stands for failure of either step, which Main checks before using the document.
        return 0 == ret ? (long)doc : 0;
    }

    /// <summary>A one-page PDF (200 x 100 points) with "Hello Evviria" and one signature field.</summary>
    internal static string WriteSample(string path)
    {
        string content = "BT /F1 24 Tf 20 40 Td (Hello Evviria) Tj ET";
        // Object numbers are array positions plus one, so references such as "2 0 R" and "5 0 R"
        // depend on this order.
        string[] objects =
        {
            "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [5 0 R] /SigFlags 3 >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Resources << /Font << /F1 4 0 R >> >> /Contents 6 0 R /Annots [5 0 R] >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            "<< /Type /Annot /Subtype /Widget /FT /Sig /T (Signature1) /Rect [0 0 0 0] /P 3 0 R /V 7 0 R >>",
            "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
            "<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter /adbe.pkcs7.detached /Reason (Approved) /ByteRange [0 0 0 0] /Contents <00> >>",
        };
        StringBuilder pdf = new StringBuilder("%PDF-1.7\n");
        List<int> offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            // The text is plain ASCII, so the builder length equals the byte offset the
            // cross-reference table needs for each object.
            offsets.Add(pdf.Length);
            pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
        }
        int xref = pdf.Length;
        // One more entry than objects, since entry 0 is the free head of the table; each entry is
        // 20 bytes, e.g. "0000000009 00000 n \n" for the first object, which starts after the 9
        // characters of "%PDF-1.7\n".
        pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
        foreach (int offset in offsets)
        {
            pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
        }
        // startxref gives the offset where "xref" begins, taken before the table was appended.
        pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        System.IO.File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        return path;
    }
}

internal static class Program
{
    private static void Show(string call, object result = null)
    {
        // Reads the library's last error after every call, so each printed line shows the error
        // state that call left.
        Console.WriteLine("{0,-44} {1,-22} last error: {2}", call, result ?? "", Library.GetLastError());
    }

    private static int Main(string[] args)
    {
        string dir = Path.Combine(Path.GetTempPath(), "evviria-example");
        Directory.CreateDirectory(dir);
        // A path on the command line replaces the generated sample.
        string pdfPath = args.Length > 0 ? args[0] : Engine.WriteSample(Path.Combine(dir, "sample.pdf"));

        Library.LoadSystemFonts();
        Show("Library.LoadSystemFonts()");

        Document document = new Document();
        // The wrapper is handed the engine's document handle directly.
        document.pointer = Engine.Open(pdfPath);
        Console.WriteLine("opened {0}: handle {1}", pdfPath, 0 != document.pointer ? "set" : "none");
        if (0 == document.pointer)
        {
            return 1;
        }

        Page page = document.LoadPage(0, (uint)PageLoadFlags.Annot, new Pause());
        Show("Document.LoadPage(0, Annot)", null != page ? "page" : "null");
        // Page 9 is past the single page of the generated sample, and a null pause is passed.
        Show("Document.LoadPage(9, Normal)", null != document.LoadPage(9, 0, null) ? "page" : "null");

        // 2 pixels per point, y flipped: page space (0..200, 0..100) to a 400 x 200 bitmap.
        PixelSource pixels = new PixelSource { Format = PixelFormat.Format32bppArgb, Width = 400, Height = 200 };
        // Maps (x, y) to (2x, 200 - 2y): the page's top-left (0, 100) lands on pixel (0, 0) and
        // its bottom-right (200, 0) on (400, 200).
        bool rendered = page.RenderPage(pixels, new Evviria.Matrix(2, 0, 0, -2, 0, 200), (uint)RenderFlags.Annot, null);
        int dark = 0;
        // Steps one 4-byte pixel at a time and tests its first byte; the null test covers a render
        // that left no buffer.
        for (int i = 0; null != pixels.PixelBuffer && i < pixels.PixelBuffer.Length; i += 4)
        {
            dark += pixels.PixelBuffer[i] < 128 ? 1 : 0;
        }
        Show("Page.RenderPage(400x200 ARGB)", rendered + ", " + dark + " dark px");
        // The same pixel source is reused with a 16-bit grayscale format, an identity matrix and
        // no flags.
        pixels.Format = PixelFormat.Format16bppGrayScale;
        Show("Page.RenderPage(16bpp gray)", page.RenderPage(pixels, new Evviria.Matrix(1, 0, 0, 1, 0, 0), 0, null));
        Show("Page.RenderPage(null, ...)", page.RenderPage(null, null, 0, null));

        string attachmentPath = Path.Combine(dir, "note.txt");
        System.IO.File.WriteAllText(attachmentPath, "attached by the Evviria example");
        Attachment attachment = document.CreateAttachment(new FileInfo(attachmentPath), 0, true);
        Show("Document.CreateAttachment(note.txt)", null != attachment ? "attachment" : "null");

        // Text, link, search and selection handles are made through the engine because the wrapper
        // is only used here to release them.
        Engine.FSPDF_TextPage_LoadWithOption((IntPtr)page.pointer, 0, out IntPtr text);
        Engine.FSPDF_TextPage_ExtractLinks(text, out IntPtr links);
        Engine.BStr pattern = Engine.Str("Hello");
        Engine.FSPDF_TextPage_StartSearch(text, ref pattern, 0, 0, out IntPtr search);
        Engine.FSCRT_BStr_Clear(ref pattern);
        // Selects characters 0 to 4, the length of "Hello".
        Engine.FSPDF_TextPage_SelectByRange(text, 0, 5, out IntPtr selection);
        TextSearch textSearch = new TextSearch { pointer = (long)search };
        // The search and selection are released before the text page they were made from.
        Show("TextSearch.Release()", textSearch.Release());
        TextSelection textSelection = new TextSelection { pointer = (long)selection };
        Show("TextSelection.Release()", textSelection.Release());
        // The text page object is given the link handle as well as its own.
        TextPage textPage = new TextPage { pointer = (long)text, linkPointer = (long)links };
        Show("TextPage.Release()", textPage.Release());

        // Index 0 is the sample's only signature field.
        Engine.FSPDF_Doc_GetSignature((IntPtr)document.pointer, 0, out IntPtr sig);
        Signature signature = new Signature { pointer = (long)sig };
        Show("Signature.GetReason()", signature.GetReason());
        Show("Signature.GetPreferredSubFilter()", signature.GetPreferredSubFilter());
        Show("Signature.GetSigner()", "\"" + signature.GetSigner() + "\"");
        signature.SetReason("Checked");
        Show("Signature.SetReason(\"Checked\")");
        signature.SetAnnotFlags((uint)Flags.Print);
        Show("Signature.SetAnnotFlags(Print)");
        Show("Signature.Verify(null)", signature.Verify(null));
        // The using block closes the output file after Sign returns.
        using (FileStream signed = new FileStream(Path.Combine(dir, "signed.pdf"), System.IO.FileMode.Create))
        {
            Show("Signature.Sign(stream, null)", signature.Sign(signed, null));
        }

        // A standard font handle made by the engine, wrapped only to show Release.
        Engine.FSCRT_Font_CreateStandard((int)StandardFontID.Helvetica, out IntPtr helvetica);
        Font font = new Font { pointer = (long)helvetica };
        Show("Font.Release()", font.Release());

        PDFPath path = PDFPath.Create();
        Show("PDFPath.Create()", null != path ? "path" : "null");
        Show("PDFPath.AddPathPoint(MoveTo)", path.AddPathPoint(new PathPoint((uint)PathPointType.MoveTo, new List<Evviria.PointF> { new Evviria.PointF(0, 0) })));
        Show("PDFPath.AddPathPoint(LineTo)", path.AddPathPoint(new PathPoint((uint)PathPointType.LineTo, new List<Evviria.PointF> { new Evviria.PointF(10, 10) })));
        // The point type is given as the raw number 1, with no coordinates.
        Show("PDFPath.AddPathPoint(type 1)", path.AddPathPoint(new PathPoint(1u, new List<Evviria.PointF>())));
        // Index 5 lies past the at most three points added above.
        Show("PDFPath.RemovePathPoint(5)", path.RemovePathPoint(5));
        Show("PDFPath.RemovePathPoint(1)", path.RemovePathPoint(1));
        path.Clear();
        Show("PDFPath.Clear()");
        Show("PDFPath.Release()", path.Release());

        // Captured by the callbacks: providerAsked counts GetInfoFunc runs, and providerReleased
        // counts ReleaseFunc runs, read after Library.Unload.
        int providerAsked = 0, providerReleased = 0;
        AnnotIconProvider provider = new AnnotIconProvider
        {
            ReleaseFunc = data => { providerReleased++; return true; },
            GetInfoFunc = data => { providerAsked++; return new IconProviderInfo { IDName = "ExampleIcons", Version = 1 }; },
            HasIconFunc = (data, type, name) => false,
            CanChangeColorFunc = (data, type, name) => false,
            GetIconFunc = (data, type, name, color) => null,
            SetShadingColorFunc = (data, type, name, color, index) => null,
            GetDisplaySizeFunc = (data, type, name) => new System.Windows.Size(16, 16),
        };
        Library.SetAnnotIconProvider(provider);
        // Printed right after registration, so the count shows how often the library asked for
        // provider info while registering.
        Show("Library.SetAnnotIconProvider(provider)", "asked " + providerAsked + "x");

        // Closed twice to show what a repeated close reports; the page goes before the document,
        // and the library is unloaded last.
        page.Close();
        Show("Page.Close()");
        page.Close();
        Show("Page.Close() again");
        document.Close();
        Show("Document.Close()");
        Library.Unload();
        Show("Library.Unload()", "provider released " + providerReleased + "x");
        return 0;
    }
}
