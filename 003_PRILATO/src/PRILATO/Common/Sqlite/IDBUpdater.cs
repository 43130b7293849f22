/*
 * Declares UpdateDB, a single hook that receives a version number and a DBConnection.
 */
namespace PRILATO.Common.Sqlite
{
    public interface IDBUpdater
    {
        void UpdateDB(int version, DBConnection conn);
    }
}
