using PRILATO.Common.Sqlite;
using PRILATO.Common.Utils;
using System.IO;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// Each repository keeps its own SQLite file beside the add-in DLL, named after it:
    /// &lt;dll&gt;\&lt;name&gt;.csb.config\&lt;name&gt;.csb (DocumentCloseHandler renames FileInfo.csb
    /// there when a repair fails).
    /// </summary>
    static class LocalDB
    {
        public static string GetPath(string name)
        {
            return Path.Combine(DllPathHelper.GetDllLocation(), name + ".csb.config", name + ".csb");
        }

        public static DBConnection Open(string name, ScriptDBUpdater schema)
        {
            return new DBConnection(DataProviderName.SQLite, GetPath(name), schema.Version, schema);
        }
    }
}
