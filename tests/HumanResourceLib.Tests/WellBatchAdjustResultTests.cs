/*
 * Drives WellBatchAdjustResult through staging, saving, reading and deleting well adjustment
 * results. Save writes one temp row per user and well under a GUID, and SaveAll moves one GUID's
 * staged rows into the result table under a task ID. The read and delete methods then act on those
 * saved rows. Task states come from a second connection, and reads leave out rejected tasks.
 */
using System.Collections;
using System.Data;
using System.Linq;
using HumanResourceLib.Salary;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class WellBatchAdjustResultTests : DbTest
    {
        readonly WellBatchAdjustResult result = new WellBatchAdjustResult();

        public WellBatchAdjustResultTests()
        {
            // The base well (ID 1) has OrderID 2 and the performance well (ID 2) has OrderID 1, so
            // ordering by OrderID puts performance first.
            Sql("INSERT INTO HR_SalaryWell(WellName,OrderID) VALUES(N'基本工资',2),(N'绩效工资',1)");
            // Task 7 is running, 8 approved and 9 rejected, which lets reads show which task
            // states are kept.
            Sql("INSERT INTO BPMInstTasks(TaskID,State) VALUES(7,'Running'),(8,'Approved'),(9,'Rejected')", "BPM");
        }

        /// <summary>
        /// Stages one temp row and asserts success; user 1 gets one name and every other user
        /// another, so rows can be told apart by name.
        /// </summary>
        void Stage(string guid, int user, int well, int value) =>
            Assert.Equal(1, result.Save(new Hashtable
            {
                ["GUID"] = guid, ["UserID"] = user, ["UserName"] = user == 1 ? "张三" : "李四", ["Departmentname"] = "财务部", ["PostTitle"] = "会计",
                ["Remark"] = "调薪", ["CertificateName"] = "身份证", ["SocialPayDepartName"] = "总部", ["FundPayDepartName"] = "总部", ["WellID"] = well, ["WellValue"] = value
            }).Code);

        /// <summary>Task 7: 张三 with both wells and 李四; task 9 (rejected): 李四; task 8 (approved): 张三.</summary>
        void SaveTasks()
        {
            Stage("g7", 1, 1, 5000); Stage("g7", 1, 2, 800); Stage("g7", 2, 1, 4000);
            Stage("g9", 2, 2, 100); Stage("g8", 1, 2, 900);
            result.SaveAll("7", "g7"); result.SaveAll("9", "g9"); result.SaveAll("8", "g8");
        }

        [Fact]
        public void StagesRowsAndDropsStagedRows()
        {
            Stage("g1", 1, 1, 5000); Stage("g1", 2, 1, 4000); Stage("g2", 1, 2, 800);

            // CreateUserID is 1 on every row, including rows staged for user 2, so Save does not
            // fill it from UserID.
            Assert.Equal(new[] { "g1:1:1", "g1:2:1", "g2:1:1" }, Rows("SELECT GUID+':'+CONVERT(VARCHAR(9),UserID)+':'+CONVERT(VARCHAR(9),CreateUserID) AS V FROM HR_SalaryUserWellFillTemp ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(1, result.DeleteTemp("g1").Code);
            Assert.Equal(new[] { "g2" }, Column(Rows("SELECT GUID FROM HR_SalaryUserWellFillTemp"), "GUID"));
        }

        [Fact]
        public void SavesStagedRowsAsATasksResult()
        {
            Stage("g1", 1, 1, 5000); Stage("g1", 2, 2, 800); Stage("g2", 1, 2, 900);

            // SaveAll returns the moved rows joined to their well names and clears only that GUID
            // from the temp table.
            var saved = result.SaveAll("7", "g1");

            Assert.Equal(new[] { "7:g1:基本工资:5000", "7:g1:绩效工资:800" }, saved.Rows.Cast<DataRow>().Select(r => string.Join(":", r["TaskID"], r["GUID"], r["WellName"], r["WellValue"])));
            Assert.Equal(new[] { "g2" }, Column(Rows("SELECT GUID FROM HR_SalaryUserWellFillTemp"), "GUID"));
            Assert.Equal(2, Rows("SELECT * FROM HR_SalaryUserWellFill").Rows.Count);
        }

        [Fact]
        public void ReadsResultsByTaskGuidAndConditionForRunningOrApprovedTasks()
        {
            SaveTasks();

            Assert.Equal(new[] { "基本工资", "绩效工资", "基本工资" }, Column(result.Query("7", ""), "WellName"));
            Assert.Single(result.Query("", "g8").Rows);
            // Distinct wells come back in OrderID order, performance before base.
            Assert.Equal(new[] { "绩效工资", "基本工资" }, Column(result.QueryWellName("7", "g7"), "WellName"));
            Assert.Equal(new[] { "张三", "李四" }, Column(result.QueryUser("7", ""), "UserName"));
            // Paging arguments 1 and 1 return only the second of g7's two users.
            Assert.Equal(new[] { "李四" }, Column(result.QueryUser("", "g7", 1, 1), "UserName"));

            Assert.Equal(new[] { "7", "7", "8" }, Column(result.Query(" AND A.UserID=1"), "TaskID"));
            // Task 9 is rejected, so its row for user 2 is absent.
            Assert.Equal(new[] { "7:张三", "7:李四", "8:张三" }, result.QueryUser("").Rows.Cast<DataRow>().Select(r => r["TaskID"] + ":" + r["UserName"]));
            // Of user 1's two rows, task 7 then task 8, paging 1 and 1 returns only the task 8
            // row.
            Assert.Equal(new[] { "8:身份证" }, result.QueryUser(" AND A.UserID=1", 1, 1).Rows.Cast<DataRow>().Select(r => r["TaskID"] + ":" + r["CertificateName"]));
        }

        [Fact]
        public void DeletesATasksResults()
        {
            SaveTasks();

            // A task ID other than empty or 0 deletes by task and ignores the GUID: task 7's rows
            // go while g8's row stays.
            Assert.Equal(1, result.Delete("7", "g8").Code);
            Assert.Equal(new[] { "9", "8" }, Column(Rows("SELECT TaskID FROM HR_SalaryUserWellFill ORDER BY ID"), "TaskID"));
            // With no task ID, deletion matches by GUID.
            Assert.Equal(1, result.Delete("", "g9").Code);
            Assert.Equal(new[] { "8" }, Column(Rows("SELECT TaskID FROM HR_SalaryUserWellFill"), "TaskID"));

            Stage("g5", 1, 1, 100); Stage("g6", 2, 1, 200);
            result.SaveAll("0", "g5"); result.SaveAll("0", "g6");
            // Task ID 0 counts as no task, so deletion falls back to the GUID and removes only
            // g5's row, though both rows carry task 0.
            Assert.Equal(1, result.Delete("0", "g5").Code);
            Assert.Equal(new[] { "8:g8", "0:g6" }, Column(Rows("SELECT TaskID+':'+GUID AS V FROM HR_SalaryUserWellFill ORDER BY ID"), "V"));
        }
    }
}
