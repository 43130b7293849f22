using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// Packs one file into a zip archive with SharpZipLib.
    /// </summary>
    public static class ZipClass
    {
        /// <summary>
        /// Packs <paramref name="srcFileName"/> of <paramref name="workDir"/> into the archive
        /// <paramref name="zipFileName"/> in the same folder.
        /// </summary>
        /// <param name="level">compression level, 0-9</param>
        /// <param name="blockSize">size of the copy buffer</param>
        public static bool ZipFile(string workDir, string srcFileName, string zipFileName, int level, int blockSize)
        {
            string src = Path.Combine(workDir, srcFileName);
            if (!File.Exists(src))
            {
                return false;
            }
            using (FileStream input = File.OpenRead(src))
            using (ZipOutputStream output = new ZipOutputStream(File.Create(Path.Combine(workDir, zipFileName))))
            {
                output.SetLevel(level);
                output.PutNextEntry(new ZipEntry(Path.GetFileName(srcFileName)) { DateTime = File.GetLastWriteTime(src) });
                byte[] buffer = new byte[blockSize];
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, count);
                }
                output.CloseEntry();
            }
            return true;
        }
    }
}
