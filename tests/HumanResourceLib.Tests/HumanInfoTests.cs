/*
 * Covers migration records, the background moves of attendance and salary rows into the history
 * database, the EHR operation log, and care-reminder settings with each user's reminders.
 * Migration calls return 100 at once and finish later, so the tests poll with Until for a status
 * name or the history rows. Moved rows carry the migration record's ID in MigrationID, which is
 * what MigrationDel removes them by.
 */
using System.Collections;
using System.Linq;
using HumanResourceLib.HumanInfo;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class HumanInfoTests : DbTest
    {
        [Fact]
        public void RecordsUpdatesAndListsMigrationRecords()
        {
            var migration = new HRMigrationData();
            // Add returns the new record's ID as its Code: 1 here, then 2.
            int first = migration.Add(new Hashtable { ["TypeID"] = 1, ["MigrationDate"] = "2026-06-01", ["Sattus"] = 0 }).Code;
            int second = migration.Add(new Hashtable { ["TypeID"] = 2, ["MigrationDate"] = "2026-07-01", ["Sattus"] = 0 }).Code;
            // Sets record 2's status to 1 and its deleting user to user 2; TypeID stays 2, as the
            // filtered query below shows.
            var result = migration.Update(new Hashtable { ["ID"] = second, ["Sattus"] = 1, ["DeleteUserID"] = 2 });

            Assert.Equal(new[] { 1, 2, 1 }, new[] { first, second, result.Code });
            var list = migration.Query("", 10, 0);
            // Status 0 reads 迁移中 (in progress) and 1 reads 迁移失败 (failed).
            Assert.Equal(new[] { "迁移中", "迁移失败" }, Column(list, "SattusName"));
            // Both records name user 1 as creator, the user DbTest signs in.
            Assert.Equal(new[] { "张三", "张三" }, Column(list, "CreateUserName"));
            Assert.Equal("李四", list.Rows[1]["DeleteUserName"]);
            Assert.Equal(new[] { "迁移失败" }, Column(migration.Query(" AND A.TypeID=2", 10, 0), "SattusName"));
        }

        [Fact]
        public void MigratesAttendanceIntoTheHistoryDatabase()
        {
            Sql("INSERT INTO HR_WorkCheck(AuditID,UserID,Term,aType,Amount) VALUES(1,1,'2026-01-05',N'事假',4),(1,2,'2026-03-01',N'病假',8),(2,1,'2026-07-01',N'事假',2)");
            var migration = new HRMigrationData();
            int id = migration.Add(new Hashtable { ["TypeID"] = 1, ["MigrationDate"] = "2026-06-01", ["Sattus"] = 0 }).Code;

            // Code 100 comes back before the move ends, so the test then waits for the status to
            // read 迁移成功 (succeeded).
            Assert.Equal(100, migration.WorkCheckMigration(id.ToString(), "2026-06-01", "HumanResource").Code);

            Until(() => Column(migration.Query("", 10, 0), "SattusName")[0] == "迁移成功");
            // Rows dated before the 2026-06-01 cutoff (January and March) now sit in history with
            // MigrationID 1; the July row stays behind.
            Assert.Equal(new[] { "1:事假:2026-01-05", "1:病假:2026-03-01" }, Column(Rows("SELECT CONVERT(VARCHAR(9),MigrationID)+':'+aType+':'+Term AS V FROM HR_WorkCheck ORDER BY ID", "HumanResourceHistory"), "V"));
            Assert.Equal(new[] { "2026-07-01" }, Column(Rows("SELECT Term FROM HR_WorkCheck"), "Term"));
        }

        [Fact]
        public void MigratesSalaryDataIntoTheHistoryDatabase()
        {
            Sql("INSERT INTO HR_SalaryMonthAdditional(UserID,SalaryMonth,PayMonth,AdditionalSetID,AdditionalValue) VALUES(1,'2026-01','2026-02',1,100),(2,'2026-05','2026-06',1,200),(1,'2026-06','2026-07',1,300)");
            var migration = new HRMigrationData();
            int id = migration.Add(new Hashtable { ["TypeID"] = 2, ["MigrationDate"] = "2026-06-01", ["Sattus"] = 0 }).Code;

            Assert.Equal(100, migration.SalaryMigration(id.ToString(), "2026-06-01", "HumanResource").Code);

            Until(() => Column(migration.Query("", 10, 0), "SattusName")[0] == "迁移成功");
            // Months 2026-01 and 2026-05 move, while 2026-06, the cutoff's own month, stays in the
            // HR database.
            Assert.Equal(new[] { "1:100", "1:200" }, Column(Rows("SELECT CONVERT(VARCHAR(9),MigrationID)+':'+CONVERT(VARCHAR(9),AdditionalValue) AS V FROM HR_SalaryMonthAdditional ORDER BY ID", "HumanResourceHistory"), "V"));
            Assert.Equal(new[] { "2026-06" }, Column(Rows("SELECT SalaryMonth FROM HR_SalaryMonthAdditional"), "SalaryMonth"));
        }

        [Fact]
        public void DeletesOnlyThatMigrationsRowsOfItsType()
        {
            // History holds attendance rows for migrations 1 and 2 and one salary row for
            // migration 1.
            Sql(@"INSERT INTO HR_WorkCheck(MigrationID,ID,Term) VALUES(1,1,'2026-01-01'),(1,2,'2026-01-02'),(2,3,'2026-01-03')
INSERT INTO HR_SalaryMonthAdditional(MigrationID,ID,SalaryMonth) VALUES(1,1,'2026-01')", "HumanResourceHistory");

            // The test expects only migration 1's attendance rows to go, while the salary row with
            // the same migration ID stays.
            Assert.Equal(100, new HRMigrationData().MigrationDel("1", "2026-06-01", "1").Code);

            // Deletion also runs in the background, so the test waits until one row remains.
            Until(() => Rows("SELECT ID FROM HR_WorkCheck", "HumanResourceHistory").Rows.Count == 1);
            Assert.Equal(new[] { "3" }, Column(Rows("SELECT ID FROM HR_WorkCheck", "HumanResourceHistory"), "ID"));
            Assert.Single(Rows("SELECT ID FROM HR_SalaryMonthAdditional", "HumanResourceHistory").Rows);
        }

        [Fact]
        public void WritesEHRLogRows()
        {
            var log = new SystemEHRLog();
            Assert.Equal(1, log.add("同步开始", "WorkCheckEHRID", "7", "考勤").Code);
            log.add("同步成功", "WorkCheckEHRID", "7", "考勤");

            var rows = Rows("SELECT * FROM System_EHR_OperationLog ORDER BY ID");
            Assert.Equal(new[] { "同步开始", "同步成功" }, Column(rows, "Summary"));
            // UserID and IP come from the statics DbTest sets.
            Assert.Equal(new[] { "1", "127.0.0.1", "7", "考勤" }, new[] { "UserID", "IP", "BusinessID", "TypeIDName" }.Select(c => rows.Rows[0][c].ToString()));
        }

        [Fact]
        public void AddsEditsListsSearchesAndDeletesCareReminds()
        {
            var care = new UserCare();
            // On an empty table the three settings get IDs 1, 2 and 3.
            foreach (string name in new[] { "生日提醒", "合同到期", "入职周年" })
                Assert.Equal(1, care.Add(new Hashtable { ["RemindName"] = name }).Code);
            Assert.Equal(1, care.Edit(new Hashtable { ["RemindName"] = "员工生日提醒" }, 1).Code);

            Assert.Equal(new[] { "员工生日提醒", "合同到期", "入职周年" }, Column(care.Query(""), "RemindName"));
            Assert.Equal(new[] { "合同到期" }, Column(care.Query(" AND A.ID=2"), "RemindName"));
            // The hashtable form matches part of RemindName: 生日 appears only in renamed setting 1.
            // An empty hashtable applies no filter.
            Assert.Equal(new[] { "员工生日提醒" }, Column(care.Query(new Hashtable { ["RemindName"] = "生日" }), "RemindName"));
            Assert.Equal(3, care.Query(new Hashtable()).Rows.Count);

            Sql("INSERT INTO System_RemindUser_Number(RemindSetID,UserID,IsRemind) VALUES(3,1,0)");
            // The IDs come as one comma list with a space after the comma.
            Assert.Equal(1, care.Delete("1, 3").Code);
            Assert.Equal(new[] { "2" }, Column(care.Query(""), "ID"));

            // a new setting never takes the ID of a deleted one, nor its users' reminders
            Assert.Equal(1, care.Add(new Hashtable { ["RemindName"] = "转正提醒" }).Code);
            Assert.Equal(new[] { "2", "4" }, Column(care.Query(""), "ID"));
            Assert.Empty(care.UserRemindQuery("1").Rows);
        }

        [Fact]
        public void ListsAUsersRemindersAndTurnsOneOff()
        {
            Sql(@"INSERT INTO System_RemindSet(RemindName) VALUES(N'生日提醒'),(N'合同到期')
INSERT INTO System_RemindUser_Number(RemindSetID,UserID,IsRemind) VALUES(1,1,0),(2,1,NULL),(1,2,0)");
            var care = new UserCare();
            // Both of user 1's rows are listed, so a NULL IsRemind counts as still on, like 0.
            Assert.Equal(new[] { "生日提醒", "合同到期" }, Column(care.UserRemindQuery("1"), "RemindName"));

            Assert.Equal(1, care.SetNoRemind("1").Code);

            // Only setting 2 is left for user 1, while user 2's row for setting 1 still shows.
            Assert.Equal(new[] { "合同到期" }, Column(care.UserRemindQuery("1"), "RemindName"));
            Assert.Single(care.UserRemindQuery("2").Rows);
        }
    }
}
