using Mono.Data.Sqlite;
using System;
using System.IO;
using Xunit;

namespace Enterprise.Tests.Database
{
    /// <summary>
    /// The local database files live beside the assembly that uses them (here the test output
    /// folder), so the tests that touch them run one after another.
    /// </summary>
    [CollectionDefinition("LocalDatabase", DisableParallelization = true)]
    public class LocalDatabaseCollection
    {
    }

    static class TestDb
    {
        /// <summary>
        /// &lt;folder of the assembly holding type T&gt;\&lt;name&gt;.csb.config\&lt;name&gt;.csb; under
        /// shadow copying (xunit's default) the folder is the app base, as in DllPathHelper.
        /// </summary>
        public static string PathBeside<T>(string name)
        {
            var dir = AppDomain.CurrentDomain.ShadowCopyFiles
                ? AppDomain.CurrentDomain.BaseDirectory
                : Path.GetDirectoryName(typeof(T).Assembly.Location);
            return Path.Combine(dir, name + ".csb.config", name + ".csb");
        }

        /// <summary>
        /// Removes the database file and everything beside it (backups).
        /// </summary>
        public static void Delete(string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// Plain SQL on the file, with args bound to @p0, @p1, …
        /// </summary>
        public static object Scalar(string path, string sql, params object[] args)
        {
            using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString()))
            using (var cmd = new SqliteCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
