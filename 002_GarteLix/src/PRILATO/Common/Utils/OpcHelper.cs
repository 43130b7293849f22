using System.IO;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Word hands out a document or range as Flat OPC XML (WordOpenXML); these turn it into a .docx
    /// package stream that the Open XML SDK can open.
    /// </summary>
    public static class OpcHelper
    {
        public static Stream GetPackageStreamFromRange(Range range)
        {
            return GetPackageStreamFromRange(range.WordOpenXML);
        }

        public static Stream GetPackageStreamFromDoc(Document doc)
        {
            return GetPackageStreamFromRange(doc.WordOpenXML);
        }

        /// <summary>The package of a Flat OPC text, as a readable and writable stream at position 0.</summary>
        public static Stream GetPackageStreamFromRange(string flatOpcXml)
        {
            var stream = new MemoryStream();
            using (WordprocessingDocument.FromFlatOpcString(flatOpcXml, stream, true))
            {
            }
            stream.Position = 0;
            return stream;
        }
    }
}
