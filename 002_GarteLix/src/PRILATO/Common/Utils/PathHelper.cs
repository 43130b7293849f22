using System;
using System.IO;

namespace PRILATO.Common.Utils
{
    /// <summary>File paths and the web addresses of taxonomy files.</summary>
    public static class PathHelper
    {
        /// <summary>The folder the taxonomy mirror sits in: one sub-folder per web host.</summary>
        private const string TaxonomyFolderName = "TigerXBRLTaxonomy";

        /// <summary>True when both name the same folder or file (full paths, trailing separators ignored; case ignored on Windows).</summary>
        public static bool IsPathEqual(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
                return string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2);
            string a = Normalize(path1);
            string b = Normalize(path2);
            var comparison = Environment.OSVersion.Platform == PlatformID.Win32NT ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return string.Equals(a, b, comparison);
        }

        /// <summary>True for an absolute web address (http, https).</summary>
        public static bool IsNetPath(string path)
        {
            Uri uri;
            return Uri.TryCreate(path, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// The web address of a taxonomy file: a path inside the taxonomy mirror
        /// (…\TigerXBRLTaxonomy\host\dir\file.xsd) becomes http://host/dir/file.xsd; any other path keeps
        /// its text with forward slashes.
        /// </summary>
        public static string GetNetPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string p = path.Replace('\\', '/');
            string marker = "/" + TaxonomyFolderName + "/";
            int i = p.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (i >= 0)
                return "http://" + p.Substring(i + marker.Length);
            return p;
        }

        private static string Normalize(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
