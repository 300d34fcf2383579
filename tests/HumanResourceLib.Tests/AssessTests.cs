/*
 * Checks assessment target-value records: listing with derived period, kind, user and business
 * names, paging, saving a record with one detail row per library target, and logging each changed
 * value. The constructor seeds the target library with two targets, sales (ID 1) and profit (ID
 * 2). So the 销售额 and 利润 hashtable keys given to SaveValue map to TargetID 1 and 2.
 */
using System.Collections;
using System.Linq;
using HumanResourceLib.Assess;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class AssessTests : DbTest
    {
        public AssessTests()
        {
            Sql("INSERT INTO HR_AssessTarget_Library(TargetName) VALUES(N'销售额'),(N'利润')");
        }

        [Fact]
        public void ListsTargetValueRecordsWholeAndByPage()
        {
            // Seeds one record of each kind, each with a different creation time; Kind 3 stores
            // year and month together in Year, as 202605, while Kind 2 uses Quarter.
            Sql("INSERT INTO HR_AssessTargetValue(UserID,Kind,Year,Quarter,CreateTime) VALUES(1,2,2026,2,'2026-04-01'),(2,3,202605,0,'2026-05-01'),(3,1,2025,0,'2026-01-01')");
            var target = new TargetValue();

            // The expected order follows CreateTime, newest first: the May record, then April,
            // then January.
            var all = target.Query("");
            Assert.Equal(new[] { "2026年5月", "2026年第二季度", "2025年" }, Column(all, "YearName"));
            Assert.Equal(new[] { "月度", "季度", "年度" }, Column(all, "KindName"));
            Assert.Equal(new[] { "李四", "张三", "王五" }, Column(all, "UserName"));
            Assert.Equal("财务", all.Rows[1]["BusinessName"]);
            Assert.Single(target.Query(" AND A.Kind=2").Rows);

            // The two numbers are page size, then zero-based page index: size 1 at index 1 gives
            // the second record, and size 2 at index 0 gives the first two.
            Assert.Equal(new[] { "2026年第二季度" }, Column(target.Query("", 1, 1), "YearName"));
            Assert.Equal(new[] { "2026年5月", "2026年第二季度" }, Column(target.Query("", 2, 0), "YearName"));
        }

        [Fact]
        public void SavesANewRecordWithItsValuesAndLog()
        {
            // With no ID key a new record is inserted; in the empty table it gets ID 1, which the
            // queries below rely on.
            var result = new TargetValue().SaveValue(new Hashtable { ["Kind"] = 2, ["Year"] = 2026, ["Quarter"] = 1, ["销售额"] = "100", ["利润"] = "20" });

            Assert.Equal(1, result.Code);
            Assert.Equal("2", Rows("SELECT Kind FROM HR_AssessTargetValue WHERE ID=1").Rows[0][0].ToString());
            Assert.Equal(new[] { "1:100", "2:20" }, Column(Rows("SELECT CONVERT(VARCHAR(9),TargetID)+':'+FillInfo AS V FROM HR_AssessTargetValue_Detail WHERE ValueID=1 ORDER BY TargetID"), "V"));
            Assert.Equal(new[] { "0>100", "0>20" }, Column(Rows("SELECT OldFillInfo+'>'+NewFillInfo AS V FROM HR_AssessTargetValue_Detaillog ORDER BY TargetID"), "V"));
        }

        [Fact]
        public void SaveValueLogsOnlyChangedValues()
        {
            var target = new TargetValue();
            target.SaveValue(new Hashtable { ["Kind"] = 2, ["Year"] = 2026, ["Quarter"] = 1, ["销售额"] = "100", ["利润"] = "0" });
            Assert.Empty(Rows("SELECT * FROM HR_AssessTargetValue_Detail WHERE TargetID=2").Rows); // 0 is not filled in

            // Passing ID 1 updates that record and moves it to quarter 2; only profit changed (0
            // to 30), so only profit gets a log row.
            var result = target.SaveValue(new Hashtable { ["ID"] = 1, ["Kind"] = 2, ["Year"] = 2026, ["Quarter"] = 2, ["销售额"] = "100", ["利润"] = "30" });
            target.SaveValue(new Hashtable { ["ID"] = 1, ["Kind"] = 2, ["Year"] = 2026, ["Quarter"] = 2, ["销售额"] = "120", ["利润"] = "30" });

            Assert.Equal(1, result.Code);
            Assert.Equal("2", Rows("SELECT Quarter FROM HR_AssessTargetValue WHERE ID=1").Rows[0][0].ToString());
            // Log rows in ID order: the first save's sales, the profit change, then the third
            // save's sales change from 100 to 120. The first save's zero profit leaves no log row.
            Assert.Equal(new[] { "1:0>100", "2:0>30", "1:100>120" }, Column(Rows("SELECT CONVERT(VARCHAR(9),TargetID)+':'+OldFillInfo+'>'+NewFillInfo AS V FROM HR_AssessTargetValue_Detaillog ORDER BY ID"), "V"));
            Assert.Equal(new[] { "120", "30" }, Column(Rows("SELECT FillInfo FROM HR_AssessTargetValue_Detail ORDER BY TargetID"), "FillInfo"));
        }

        [Fact]
        public void ReadsFilledValuesAndChangeLog()
        {
            var target = new TargetValue();
            target.SaveValue(new Hashtable { ["Kind"] = 3, ["Year"] = 202603, ["Quarter"] = 0, ["销售额"] = "100", ["利润"] = "20" });
            target.SaveValue(new Hashtable { ["ID"] = 1, ["Kind"] = 3, ["Year"] = 202603, ["Quarter"] = 0, ["销售额"] = "90", ["利润"] = "20" });

            Assert.Equal(new[] { "20", "90" }, Column(target.QueryTargetValue(" AND A.ValueID=1"), "FillInfo").OrderBy(v => v));
            var log = target.QueryTargetValueLog(" AND A.ValueID=1", 10, 0);
            // Three rows: two from the first save and one for the sales change; the unchanged
            // profit in the second save adds none.
            Assert.Equal(3, log.Rows.Count);
            // Newest entry first, so row 0 is the second save's sales change.
            Assert.Equal("销售额:100>90", log.Rows[0]["TargetName"] + ":" + log.Rows[0]["OldFillInfo"] + ">" + log.Rows[0]["NewFillInfo"]);
            Assert.Equal(2, Column(log, "TargetName").Count(n => n == "销售额"));
            Assert.Equal("2026年3月", log.Rows[0]["YearName"]);
            Assert.Equal("张三", log.Rows[0]["CreateUserName"]);
            // Size 2 at index 1 leaves only the third log row.
            Assert.Single(target.QueryTargetValueLog(" AND A.ValueID=1", 2, 1).Rows);
        }
    }
}
