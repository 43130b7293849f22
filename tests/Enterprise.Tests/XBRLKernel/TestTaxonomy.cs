using System;
using System.IO;
using XBRLKernel;

namespace Enterprise.Tests.Kernel
{
    /// <summary>
    /// The taxonomy shipped beside the add-in (002_GarteLix/TigerXBRLTaxonomy), and instance files
    /// made for a test.
    /// </summary>
    internal static class TestTaxonomy
    {
        public const string Ns = "http://xbrl.demo.local/taxonomy/2024-01-01/demo";
        public const string SchemaLocation = "http://xbrl.demo.local/taxonomy/2024-01-01/demo.xsd";

        /// <summary>Where the taxonomy folder mirrors SchemaLocation.</summary>
        private const string LocalSchema = "xbrl.demo.local/taxonomy/2024-01-01/demo.xsd";

        private static readonly Lazy<string> directory = new Lazy<string>(() =>
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null)
            {
                foreach (string candidate in new[] { Path.Combine(dir, "TigerXBRLTaxonomy"), Path.Combine(dir, "002_GarteLix", "TigerXBRLTaxonomy") })
                {
                    if (File.Exists(Path.Combine(candidate, LocalSchema)))
                    {
                        return candidate;
                    }
                }
                dir = Path.GetDirectoryName(dir);
            }
            throw new DirectoryNotFoundException("TigerXBRLTaxonomy");
        });

        public static string Directory
        {
            get { return directory.Value; }
        }

        /// <summary>Sets the taxonomy folder as the add-in does and opens the shipped taxonomy.</summary>
        public static XbrlTaxonomy Load()
        {
            XbrlUtilities.SetTaxonomyDirectory(Directory);
            return XbrlTaxonomy.GetXbrlTaxonomy(new[] { SchemaLocation });
        }

        /// <summary>Writes an instance whose schemaRef is the shipped schema's web address; returns its path.</summary>
        public static string WriteInstance(string body)
        {
            XbrlUtilities.SetTaxonomyDirectory(Directory);
            string schema = SchemaLocation;
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
                + "<xbrli:xbrl xmlns:xbrli=\"http://www.xbrl.org/2003/instance\" xmlns:link=\"http://www.xbrl.org/2003/linkbase\""
                + " xmlns:xlink=\"http://www.w3.org/1999/xlink\" xmlns:iso4217=\"http://www.xbrl.org/2003/iso4217\" xmlns:demo=\"" + Ns + "\">\n"
                + "<link:schemaRef xlink:type=\"simple\" xlink:href=\"" + schema + "\"/>\n" + body + "\n</xbrli:xbrl>";
            string path = Path.Combine(Path.GetTempPath(), "xbrlkernel-" + Guid.NewGuid().ToString("N") + ".xbrl");
            File.WriteAllText(path, xml);
            return path;
        }
    }
}
