/*
 * Covers monthly additional salary items and overall cost items. Item saves take one string of
 * field/value pairs: η joins each name and value, ξ joins the pairs, and an ID pair makes the save
 * an update. Each overall cost item owns a same-named column in HR_SalaryTotalOverallCost after
 * its first eight columns, hence Skip(8). Employee listings page by size, then zero-based index;
 * for a month with no values, they list employees matching the department filter.
 */
using System.Collections;
using System.Data;
using System.Linq;
using HumanResourceLib.Salary;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class SalaryTests : DbTest
    {
        [Fact]
        public void SavesStopsDeletesAndListsAdditionalItems()
        {
            var additional = new SalaryMonthAdditional();
            // A quote inside a name is kept as typed; this item gets ID 1.
            Assert.Equal(1, additional.Save("AdditionalSetNameη绩效'奖ξOrderIDη2ζ").Code);
            additional.Save("AdditionalSetNameη餐补ξOrderIDη1");
            additional.Save("AdditionalSetNameη通讯费ξOrderIDη3");
            Assert.Equal(1, additional.Save("IDη1ξAdditionalSetNameη'绩效'奖金ξOrderIDη2").Code);
            Assert.Equal(1, additional.Stop(3, 1).Code);

            // Lists only live items, by OrderID: 餐补 (1), then renamed item 1 (2); stopped item 3
            // is left out.
            Assert.Equal(new[] { "餐补", "'绩效'奖金" }, Column(additional.QueryOrderBy(""), "AdditionalSetName"));
            // Lists all items with state names, also by OrderID: items 2 and 1, then stopped item
            // 3 as 停用.
            Assert.Equal(new[] { "启用", "启用", "停用" }, Column(additional.QueryAdditional(""), "IsDelName"));

            Sql("INSERT INTO HR_SalaryMonthAdditional(UserID,SalaryMonth,AdditionalSetID,AdditionalValue) VALUES(1,'2026-05',1,100)");
            var refused = additional.Del(1);
            // An item with a monthly value can't be deleted: Code -100 and a message saying it is
            // in use.
            Assert.Equal(new object[] { -100, "该薪酬填报项已经被使用，不能删除！" }, new object[] { refused.Code, refused.Summary });
            Assert.Equal(1, additional.Del(3).Code);
            Assert.Equal(new[] { "2", "1" }, Column(additional.QueryAdditional(""), "ID"));
        }

        [Fact]
        public void ListsPagesAndCountsMonthlyValuesWithFallbackToAllEmployees()
        {
            // User 1 has both items for 2026-05, user 2 only the first, and user 3 one value for
            // 2026-04, which the month filter leaves out.
            Sql(@"INSERT INTO HR_SalaryMonthAdditionalSet(AdditionalSetName,OrderID) VALUES(N'绩效',1),(N'餐补',2)
INSERT INTO HR_SalaryMonthAdditional(UserID,SalaryMonth,PayMonth,AdditionalSetID,AdditionalValue) VALUES(1,'2026-05','2026-06',1,100),(1,'2026-05','2026-06',2,50),(2,'2026-05','2026-06',1,80),(3,'2026-04','2026-05',1,10)");
            var additional = new SalaryMonthAdditional();

            // The unpaged form returns one row per value; the paged form below returns one row per
            // employee.
            Assert.Equal(new[] { "绩效", "餐补", "绩效" }, Column(additional.Query(" AND A.SalaryMonth='2026-05'"), "AdditionalSetName"));
            Assert.Equal(new[] { "张三", "李四" }, Column(additional.Query(" AND A.SalaryMonth='2026-05'", 10, 0), "UserName"));
            Assert.Equal(new[] { "李四" }, Column(additional.Query(" AND A.SalaryMonth='2026-05'", 1, 1), "UserName"));

            // total counts employees, 2, while the page of size 1 holds user 1 only.
            var page = additional.Query(" AND A.SalaryMonth='2026-05'", "", "2026-05", 1, 0, "", out int total);
            Assert.Equal(new[] { "张三:2" }, page.Rows.Cast<DataRow>().Select(r => r["UserName"] + ":" + total));
            // With no values for 2026-06, the fallback lists department 1's employees, users 1 and
            // 3, showing SalaryMonth 2026-06 though 2026-06-01 was passed.
            var fallback = additional.Query(" AND A.SalaryMonth='2026-06'", " AND C.DepartmentID=1", "2026-06-01", 10, 0, "", out total);
            Assert.Equal(new[] { "张三:2026-06", "王五:2026-06" }, fallback.Rows.Cast<DataRow>().Select(r => r["UserName"] + ":" + r["SalaryMonth"]));
            Assert.Equal(2, total);

            Assert.Equal(new[] { "1", "2" }, Column(additional.QueryAll(" AND A.SalaryMonth='2026-05'", "", "2026-05"), "UserID"));
            Assert.Equal(new[] { "李四:2026-06" }, additional.QueryAll(" AND A.SalaryMonth='2026-06'", " AND C.DepartmentID=2", "2026-06").Rows.Cast<DataRow>().Select(r => r["UserName"] + ":" + r["SalaryMonth"]));
        }

        [Fact]
        public void SavesRenamesSwitchesAndDeletesOverallCostItemsWithTheirColumns()
        {
            var cost = new SalaryOverallCost();
            Assert.Equal(1, cost.Save("OverallCostNameη社保ξOrderIDη1ξStatusη1").Code);
            cost.Save("OverallCostNameη公积金ξOrderIDη2ξStatusη1");
            cost.Save("OverallCostNameη福利费ξOrderIDη3ξStatusη0");
            // A column is added even for item 3, saved with status 0.
            Assert.Equal(new[] { "社保", "公积金", "福利费" }, Columns().Skip(8));

            Sql("INSERT INTO HR_SalaryTotalOverallCost(DepartmentID,[社保]) VALUES(1,500)");
            // Renaming item 1 renames its column and keeps the stored 500; the save of item 2
            // changes only its OrderID.
            Assert.Equal(1, cost.Save("IDη1ξOverallCostNameη养老保险ξOrderIDη1ξStatusη1").Code);
            Assert.Equal(1, cost.Save("IDη2ξOverallCostNameη公积金ξOrderIDη5ξStatusη1").Code);
            Assert.Equal(new[] { "养老保险", "公积金", "福利费" }, Columns().Skip(8));
            // The new column reads 0 on the row inserted before it, not NULL, or the concatenation
            // would yield NULL.
            Assert.Equal("500:0", Rows("SELECT CONVERT(VARCHAR(9),[养老保险])+':'+CONVERT(VARCHAR(9),[公积金]) AS V FROM HR_SalaryTotalOverallCost").Rows[0][0]);

            Assert.Equal(1, cost.SetStatus("3", "1").Code);
            Assert.Equal(1, cost.Stop(2, 0).Code);
            // Rows[0] is SetStatus's entry: item ID 3 and its new status 1.
            Assert.Equal("费用项目ID:3,状态改为:1", Rows("SELECT Summary FROM System_OperationLog").Rows[0][0]);
            Assert.Equal(new[] { "养老保险", "福利费" }, Column(cost.QueryOrderByAll(""), "OverallCostName"));
            // In OrderID order: item 1 (1), item 3 (3), then stopped item 2 (5).
            Assert.Equal(new[] { "启用", "启用", "停用" }, Column(cost.QueryAllOverallCost(""), "StatusName"));
            Assert.True(cost.IsExists(" AND A.OverallCostName='福利费'"));
            // A stopped item and an empty condition are both expected to report false.
            Assert.False(cost.IsExists(" AND A.ID=2") || cost.IsExists(""));

            Assert.Equal(1, cost.Del(3).Code);
            Assert.Equal(new[] { "养老保险", "公积金" }, Columns().Skip(8));
            Assert.Equal(2, cost.QueryAllOverallCost("").Rows.Count);

            // Square brackets in a name must survive as a column name through add, rename and
            // drop; this item gets ID 4.
            Assert.Equal(1, cost.Save("OverallCostNameη补贴[一]ξOrderIDη4ξStatusη1").Code);
            Assert.Equal(1, cost.Save("IDη4ξOverallCostNameη补贴[二]ξOrderIDη4ξStatusη1").Code);
            Assert.Equal(new[] { "养老保险", "公积金", "补贴[二]" }, Columns().Skip(8));
            Assert.Equal(1, cost.Del(4).Code);
            Assert.Equal(new[] { "养老保险", "公积金" }, Columns().Skip(8));
        }

        string[] Columns() => Rows("SELECT * FROM HR_SalaryTotalOverallCost").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();

        [Fact]
        public void SavesDeletesListsAndLogsDepartmentsOverallCost()
        {
            var cost = new SalaryOverallCost();
            cost.Save("OverallCostNameη社保ξOrderIDη1ξStatusη1");
            // ID 0 and a missing ID both insert; the three records get IDs 1 to 3.
            Assert.Equal(1, cost.SaveDep(new Hashtable { ["ID"] = 0, ["DepartmentID"] = 1, ["StartDate"] = "2026-01-01", ["社保"] = 100 }).Code);
            cost.SaveDep(new Hashtable { ["DepartmentID"] = 2, ["StartDate"] = "2026-02-01", ["社保"] = 90 });
            cost.SaveDep(new Hashtable { ["DepartmentID"] = 1, ["StartDate"] = "2026-03-01", ["社保"] = 120 });
            // IsMax marks each department's record with the latest start date: record 1 is older
            // than record 3 in department 1.
            Assert.Equal(new[] { "0", "1", "1" }, Column(cost.QueryOverallCost(""), "IsMax"));

            // An update giving only the ID and cost value keeps department and start date, as the
            // next line shows.
            Assert.Equal(1, cost.SaveDep(new Hashtable { ["ID"] = 3, ["社保"] = 130 }).Code);
            Assert.Equal("130:财务部", cost.QueryOverallCost(" AND A.ID=3").Rows.Cast<DataRow>().Select(r => r["社保"] + ":" + r["DepartmentName"]).Single());
            Assert.Equal("3", cost.LastOverall(" AND A.DepartmentID=1").Rows[0]["ID"].ToString());
            var page = cost.Query("", 1, 0, "", out int total);
            // total is 2 with three records saved, the same as the number of departments; the
            // first page starts with the 2026-03-01 record.
            Assert.Equal(new[] { "2026-03-01:2" }, page.Rows.Cast<DataRow>().Select(r => r["StartDate"] + ":" + total));

            Assert.Equal(1, cost.Delete(3).Code);
            // Deleting record 3 makes record 1 department 1's latest again.
            Assert.Equal(new[] { "1", "1" }, Column(cost.QueryOverallCost(""), "IsMax"));

            Assert.Equal(1, cost.addlog(new Hashtable { ["BusinessID"] = 1, ["Summary"] = "社保:120→130" }).Code);
            cost.addlog(new Hashtable { ["BusinessID"] = 2, ["Summary"] = "社保:90" });
            // Expects only the first entry, with user 1's name as writer.
            Assert.Equal(new[] { "社保:120→130:张三" }, cost.QueryLog("", 10, 0).Rows.Cast<DataRow>().Select(r => r["Summary"] + ":" + r["UserName"]));
        }

        [Fact]
        public void ListsEmployeesOfASalaryMonthForTheCostPage()
        {
            // User 2's row is inserted first and user 1 has two rows, so the listing's order and
            // its one row per employee are both tested.
            Sql("INSERT INTO HR_SalaryMonthAdditional(UserID,SalaryMonth,PayMonth,AdditionalSetID) VALUES(2,'2026-05','2026-06',1),(1,'2026-05','2026-06',1),(1,'2026-05','2026-06',2)");
            var cost = new SalaryOverallCost();

            Assert.Equal(new[] { "张三", "李四" }, Column(cost.Query(" AND A.SalaryMonth='2026-05'", "", "2026-05", 10, 0, "", out int total), "UserName"));
            Assert.Equal(2, total);
            // July has no values, so all three employees are listed and total is 3. At size 1,
            // index 2 holds user 2, who is in department 2 while users 1 and 3 are in department
            // 1.
            Assert.Equal(new[] { "李四" }, Column(cost.Query(" AND A.SalaryMonth='2026-07'", "", "2026-07", 1, 2, "", out total), "UserName"));
            Assert.Equal(3, total);
        }
    }
}
