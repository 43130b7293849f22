using GarteLix.Addin;
using PRILATO.Common.DBRepositories;
using System;
using Xunit;

namespace Enterprise.Tests.Database
{
    /// <summary>
    /// Users are stored by the sign-in, not by the add-in: the tests put them in the file with
    /// plain SQL.
    /// </summary>
    [Collection("LocalDatabase")]
    public class UserVipTypeHelperTests : IDisposable
    {
        private static readonly string UserDb = TestDb.PathBeside<UserInfoRepository>("UserInfo");

        /// <summary>The user a test added goes with it: the add-in's other jobs find no user.</summary>
        public void Dispose()
        {
            TestDb.Delete(UserDb);
        }

        private static void OnlyUser(int vipType, DateTime? expireDate)
        {
            TestDb.Delete(UserDb);
            new UserInfoRepository().GetAllUserInfos(); // creates the file and its table
            TestDb.Scalar(UserDb, "INSERT INTO UserInfo (UserName, VipType, ExpireDate, LastLoginTime) VALUES (@p0, @p1, @p2, @p3)",
                "user1", vipType, (object)expireDate ?? DBNull.Value, DateTime.Now);
        }

        [Fact]
        public void NoUserIsNotVip()
        {
            TestDb.Delete(UserDb);
            Assert.False(UserVipTypeHelper.IsCurrentUserVip());
        }

        [Theory]
        [InlineData(1, 30)]   // Free, not expired
        [InlineData(4, -1)]   // Vip2, expired yesterday
        [InlineData(2, null)] // Vip1 without expiry date
        public void FreeExpiredOrUndatedUserIsNotVip(int vipType, int? daysLeft)
        {
            OnlyUser(vipType, daysLeft.HasValue ? DateTime.Today.AddDays(daysLeft.Value) : (DateTime?)null);
            Assert.False(UserVipTypeHelper.IsCurrentUserVip());
        }

        [Fact]
        public void VipExpiringTodayIsVip()
        {
            OnlyUser(4, DateTime.Today);
            Assert.True(UserVipTypeHelper.IsCurrentUserVip());
        }
    }
}
