using PRILATO.Common.Sqlite;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// The user's settings as key/value text, in &lt;dll&gt;\KeyValue.csb.config\KeyValue.csb.
    /// </summary>
    public class KeyValueRepository
    {
        private static readonly ScriptDBUpdater Schema = new ScriptDBUpdater(
            "CREATE TABLE KeyValue (Key TEXT NOT NULL PRIMARY KEY, Value TEXT)");

        /// <summary>
        /// Returns null when the key was never set.
        /// </summary>
        public string GetValue(string key)
        {
            using (var conn = LocalDB.Open("KeyValue", Schema))
                return conn.Scalar("SELECT Value FROM KeyValue WHERE Key = @p0", key) as string;
        }

        public void SetValue(string key, string value)
        {
            using (var conn = LocalDB.Open("KeyValue", Schema))
                conn.Execute("INSERT OR REPLACE INTO KeyValue (Key, Value) VALUES (@p0, @p1)", key, value);
        }
    }
}
