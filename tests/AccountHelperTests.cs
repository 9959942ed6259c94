using System;
using System.IO;

using Xunit;

using QLogFetch.Models;

namespace QLogFetch.Tests
{
    public class AccountHelperTests
    {
        [Fact]
        public void ValidateAccountPassesWithTheServersKeys()
        {
            Assert.True(AccountHelper.ValidateAccount(new Account { AccessKey = TestServer.AccessKey, SecretKey = TestServer.SecretKey }));
        }

        [Fact]
        public void ValidateAccountFailsForAWrongOrShortKey()
        {
            Assert.False(AccountHelper.ValidateAccount(new Account { AccessKey = TestServer.AccessKey, SecretKey = new string('W', 40) }));
            Assert.False(AccountHelper.ValidateAccount(new Account { AccessKey = TestServer.AccessKey.Substring(1), SecretKey = TestServer.SecretKey }));
        }

        [Fact]
        public void SaveThenLoadGivesBackBothKeys()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            AccountHelper.Save(new Account { AccessKey = "ak-0123456789abcdefghijklmnopqrstuvwxyzAB", SecretKey = "sk-ZYXWVUTSRQPONMLKJIHGFEDCBA9876543210zyxw" }, file);

            Account account = AccountHelper.Load(file);

            Assert.Equal("ak-0123456789abcdefghijklmnopqrstuvwxyzAB", account.AccessKey);
            Assert.Equal("sk-ZYXWVUTSRQPONMLKJIHGFEDCBA9876543210zyxw", account.SecretKey);
        }

        [Fact]
        public void LoadOfAMissingFileGivesNullKeys()
        {
            Account account = AccountHelper.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat"));

            Assert.Null(account.AccessKey);
            Assert.Null(account.SecretKey);
        }
    }
}
