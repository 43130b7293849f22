namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// Schema shipped with the code: the script at index n-1 brings a file to version n.
    /// </summary>
    public class ScriptDBUpdater : IDBUpdater
    {
        private readonly string[] scripts;

        public ScriptDBUpdater(params string[] scripts)
        {
            this.scripts = scripts;
        }

        public int Version
        {
            get { return scripts.Length; }
        }

        public void UpdateDB(int version, DBConnection conn)
        {
            conn.Execute(scripts[version - 1]);
        }
    }
}
