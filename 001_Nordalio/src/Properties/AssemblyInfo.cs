using System.Runtime.CompilerServices;

// The add-in's LogHelper writes through the internal file logger; the tests check it directly.
[assembly: InternalsVisibleTo("GarteLix.Addin")]
[assembly: InternalsVisibleTo("Enterprise.Tests")]
[assembly: InternalsVisibleTo("NordalioExample")]
