/*
 * Checks the database the start-up code prepared for the shared fixture: the recorded migration
 * result, then a sample of the tables, view, index, seed rows, column and migration record it must
 * contain. It also runs CompanySchema.EnsureAll again to show a repeat run succeeds and leaves a
 * user's branch assignments as they are.
 */
using System;
using WelroRex.Helpers;
using Xunit;

namespace WelroRex.Tests
{
    [Collection("CompanyDatabase")]
    public class CompanySchemaTests
    {
        private readonly CompanyDatabase _db;

        public CompanySchemaTests(CompanyDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void StartUpSchemaIsCompleteAndRunsAgain()
        {
            // The migration's own message is the failure text, so a failed start-up shows why.
            Assert.True(_db.Migration.Success, _db.Migration.Message);
            // A second run on the already prepared database must not throw.
            CompanySchema.EnsureAll(_db.ConnectionString);

            // In a T-SQL LIKE pattern an underscore matches any one character, so [_] makes it a
            // literal underscore after the prefix.
            Assert.True(Convert.ToInt32(_db.Scalar("SELECT COUNT(*) FROM sys.tables WHERE name LIKE N'Bravatix[_]%'")) >= 125);
            Assert.NotNull(_db.Scalar("SELECT OBJECT_ID(N'dbo.vw_CariHesapList', N'V')"));
            // COUNT(*) comes back as an int, so it is compared with the int 1.
            Assert.Equal(1, _db.Scalar(@"SELECT COUNT(*) FROM sys.indexes
                WHERE name = N'UX_Bravatix_DocumentNumberCounters_RuleId_PeriodKey'
                  AND object_id = OBJECT_ID(N'dbo.Bravatix_DocumentNumberCounters')"));
            Assert.Equal("KDV Raporu", _db.Scalar("SELECT [Name] FROM Bravatix_ReportDefinitions WHERE MenuKey = N'KdvRaporu'"));
            Assert.Equal("Merkez Kasa", _db.Scalar("SELECT KasaName FROM Bravatix_CashBoxes WHERE KasaCode = N'MERKEZ'"));
            Assert.Equal(1, _db.Scalar("SELECT COUNT(*) FROM Bravatix_Parameters WHERE Code = N'JIRA_URL'"));
            Assert.Equal("Yurtiçi Satışlar", _db.Scalar(@"SELECT a.Name FROM Bravatix_ChartOfAccounts a
                JOIN Bravatix_Companies c ON c.ID = a.CompanyId WHERE c.Code = N'DEFAULT' AND a.Code = N'600'"));
            Assert.NotNull(_db.Scalar("SELECT COL_LENGTH('dbo.Bravatix_StockVoucherLines', 'TargetWarehouseLocationId')"));
            Assert.Equal(1, _db.Scalar("SELECT COUNT(*) FROM __AppVersion WHERE MigrationFile = N'001_Model_Tables_1.0.0.sql'"));
        }

        [Fact]
        public void StartUpDoesNotGiveBackTheBranchesTakenFromAUser()
        {
            // the administrator took every branch from this user (UserManagementForm leaves no row)
            int userId = Convert.ToInt32(_db.Scalar(@"INSERT INTO [Bravatix_Users]([Username],[FullName],[Password],[IsActive])
                VALUES (N'subesiz', N'Şubesiz Kullanıcı', N'x', 1); SELECT CAST(SCOPE_IDENTITY() AS int)"));
            // Branches must exist for the re-run to have something to hand out, otherwise the
            // final check would pass trivially.
            Assert.NotEqual(0, _db.Scalar("SELECT COUNT(*) FROM [Bravatix_Branches]"));

            CompanySchema.EnsureAll(_db.ConnectionString);

            // @p0 is bound to the new user's id; the re-run must not have given that user any
            // branch.
            Assert.Equal(0, _db.Scalar("SELECT COUNT(*) FROM [Bravatix_UserBranches] WHERE [UserID] = @p0", userId));
        }
    }
}
