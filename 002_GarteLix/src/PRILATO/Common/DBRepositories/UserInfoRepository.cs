using GarteLix.MSG;
using PRILATO.Common.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// Users who signed in on this computer, in &lt;dll&gt;\UserInfo.csb.config\UserInfo.csb.
    /// The add-in only reads them; the sign-in stores them.
    /// </summary>
    public class UserInfoRepository
    {
        private static readonly ScriptDBUpdater Schema = new ScriptDBUpdater(
            "CREATE TABLE UserInfo (UserName TEXT NOT NULL, VipType INTEGER NOT NULL, ExpireDate DATETIME, LastLoginTime DATETIME)");

        /// <summary>
        /// All stored users, in the order they were stored.
        /// </summary>
        public List<UserInfo> GetAllUserInfos()
        {
            using (var conn = LocalDB.Open("UserInfo", Schema))
                return conn.Query("SELECT UserName, VipType, ExpireDate, LastLoginTime FROM UserInfo ORDER BY rowid", r => new UserInfo
                {
                    UserName = r.GetString(0),
                    VipType = (VipType)r.GetInt32(1),
                    ExpireDate = ReadDate(r, 2),
                    LastLoginTime = ReadDate(r, 3),
                });
        }

        private static DateTime? ReadDate(IDataRecord r, int i)
        {
            return r.IsDBNull(i) ? (DateTime?)null : r.GetDateTime(i);
        }
    }
}
