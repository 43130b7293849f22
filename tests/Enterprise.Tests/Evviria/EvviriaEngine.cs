// Test helper: makes the engine handles that the Evviria wrapper works on (it opens no documents
// itself) through the engine's C interface, i.e. the stand-in libEvviriaNative.so beside
// Evviria.dll, and writes a small sample PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Enterprise.Tests.Evviria
{
    /// <summary>
    /// Opens engine handles directly through the native C functions, so the tests can hand raw
    /// pointers to the Evviria wrapper classes.
    /// </summary>
    internal static class EvviriaEngine
    {
        /// <summary>
        /// Native byte-string layout: a pointer to the bytes and their length. Sequential layout
        /// keeps this field order when marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BStr { public IntPtr str; public uint len; }

        [DllImport("EvviriaNative")] private static extern int FSCRT_BStr_Set(ref BStr s, byte[] str, uint len);
        [DllImport("EvviriaNative")] internal static extern int FSCRT_BStr_Clear(ref BStr s);
        [DllImport("EvviriaNative")] private static extern int FSCRT_File_CreateFromFileName(ref BStr path, uint mode, out IntPtr file);
        [DllImport("EvviriaNative")] private static extern int FSCRT_File_Release(IntPtr file);
        [DllImport("EvviriaNative")] private static extern int FSPDF_Doc_StartLoadWithFlag(IntPtr file, IntPtr password, uint flag, out IntPtr doc, out IntPtr progress);
        [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_LoadWithOption(IntPtr page, int option, out IntPtr text);
        [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_StartSearch(IntPtr text, ref BStr pattern, uint flags, int start, out IntPtr search);
        [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_ExtractLinks(IntPtr text, out IntPtr link);
        [DllImport("EvviriaNative")] internal static extern int FSPDF_TextPage_SelectByRange(IntPtr text, int start, int count, out IntPtr selection);
        [DllImport("EvviriaNative")] internal static extern int FSCRT_Font_CreateStandard(int id, out IntPtr font);

        /// <summary>
        /// Copies the UTF-8 bytes of s into a native string. The result of the set call is not
        /// checked, and callers here clear the string with FSCRT_BStr_Clear after the call that
        /// needs it.
        /// </summary>
        internal static BStr Str(string s)
        {
            BStr b = new BStr();
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            FSCRT_BStr_Set(ref b, bytes, (uint)bytes.Length);
            return b;
        }

        /// <summary>Opens the sample PDF (written once) as a Document.</summary>
        internal static global::Evviria.PDF.Document OpenSample()
        {
            BStr path = Str(SamplePath.Value);
            // Each engine call goes through Assert, which turns any nonzero result into an
            // exception.
            Assert(FSCRT_File_CreateFromFileName(ref path, 1, out IntPtr file));
            FSCRT_BStr_Clear(ref path);
            // Loads with no password and flag 0. The progress handle is not used afterwards.
            Assert(FSPDF_Doc_StartLoadWithFlag(file, IntPtr.Zero, 0, out IntPtr doc, out IntPtr progress));
            // The file handle is released once the document has loaded.
            FSCRT_File_Release(file);
            // The wrapper keeps the native handle as a long in its pointer field.
            return new global::Evviria.PDF.Document { pointer = (long)doc };
        }

        /// <summary>
        /// Zero means success; any other result code is put in the exception message.
        /// </summary>
        private static void Assert(int ret)
        {
            if (0 != ret)
            {
                throw new InvalidOperationException("engine call failed: " + ret);
            }
        }

        /// <summary>
        /// Lazy writes the sample at most once per process, to a temp file with a new GUID name, so
        /// every OpenSample reads the same file.
        /// </summary>
        private static readonly Lazy<string> SamplePath = new Lazy<string>(() =>
            WriteSample(Path.Combine(Path.GetTempPath(), "evviria-tests-" + Guid.NewGuid().ToString("N") + ".pdf")));

        /// <summary>One page of 200 x 100 points with "Hello Evviria" at (20, 40) and one signed
        /// field whose Reason is "Approved".</summary>
        private static string WriteSample(string path)
        {
            string content = "BT /F1 24 Tf 20 40 Td (Hello Evviria) Tj ET";
            // Objects are numbered by their index plus one. References such as 2 0 R and 5 0 R
            // point at those numbers.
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
                // Each object's offset is recorded before it is written. The text is ASCII only,
                // so the StringBuilder length equals the byte offset.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The cross-reference table starts with the free entry 0, followed by one 20-byte line
            // per object with a zero-padded ten-digit offset.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            // startxref gives the offset of the xref keyword. Size counts entry 0 plus the seven
            // objects, which makes eight.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            System.IO.File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }
    }
}
