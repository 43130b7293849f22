using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// An open connection to one local database file. Opening creates the folder and the file
    /// when they are missing and brings the schema up to the wanted version, one version step at a
    /// time through the updater; the file keeps its version in SQLite's user_version.
    /// When SQLite reports the file damaged or not a database, a DataException is thrown whose
    /// inner exception's message starts with "文件系统错误，数据库已损坏", the text the callers
    /// check before they repair the file. Other errors are thrown as they come.
    /// </summary>
    public class DBConnection : IDisposable
    {
        /// <summary>
        /// Start of the inner message when the database file is damaged.
        /// </summary>
        private const string CorruptMessage = "文件系统错误，数据库已损坏";

        private readonly SqliteConnection connection;
        private SqliteTransaction transaction;

        private readonly string fileName;

        public DBConnection(string providerName, string fileName, int version, IDBUpdater updater)
        {
            if (providerName != DataProviderName.SQLite)
                throw new NotSupportedException(providerName);
            this.fileName = fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fileName }.ToString());
            try
            {
                Run(() =>
                {
                    connection.Open();
                    int current = Convert.ToInt32(Scalar("PRAGMA user_version"));
                    for (int v = current + 1; v <= version; v++)
                    {
                        using (transaction = connection.BeginTransaction())
                        {
                            updater.UpdateDB(v, this);
                            // PRAGMA takes no parameters; v is a number from this loop.
                            Execute("PRAGMA user_version = " + v);
                            transaction.Commit();
                        }
                        transaction = null;
                    }
                    return 0;
                });
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs a statement; args are bound in order to @p0, @p1, ….
        /// </summary>
        public int Execute(string sql, params object[] args)
        {
            return Run(() =>
            {
                using (var cmd = Command(sql, args))
                    return cmd.ExecuteNonQuery();
            });
        }

        public object Scalar(string sql, params object[] args)
        {
            return Run(() =>
            {
                using (var cmd = Command(sql, args))
                    return cmd.ExecuteScalar();
            });
        }

        public List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] args)
        {
            return Run(() =>
            {
                var list = new List<T>();
                using (var cmd = Command(sql, args))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        list.Add(read(reader));
                }
                return list;
            });
        }

        private SqliteCommand Command(string sql, object[] args)
        {
            var cmd = new SqliteCommand(sql, connection, transaction);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        private T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException ex) when (ex.ErrorCode == SQLiteErrorCode.Corrupt || ex.ErrorCode == SQLiteErrorCode.NotADatabase)
            {
                throw new DataException("数据库访问失败：" + fileName,
                    new IOException(CorruptMessage + "：" + ex.Message, ex));
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
