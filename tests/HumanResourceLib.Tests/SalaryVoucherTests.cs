/*
 * Exercises SalaryVoucher against seeded wells, account sets and company salary accounts.
 * SalaryQuery totals amounts per account across the chosen company accounts, and Add turns each
 * company account into a voucher with per-account detail rows. Query, QueryDetail and Detele read
 * and remove those rows, so each later test calls Add first.
 */
using System.Collections;
using System.Data;
using System.Linq;
using HumanResourceLib.Salary;
using Xunit;

namespace HumanResourceLib.Tests
{
    public class SalaryVoucherTests : DbTest
    {
        public SalaryVoucherTests()
        {
            // CAID 1 has base-well amounts 1000 and 500 plus performance amount 300, CAID 2 has
            // base amount 800, and CAID 3 (department 1, later month) has base amount 700; each
            // account set points at one well.
            Sql(@"INSERT INTO HR_SalaryWell(WellName,OrderID) VALUES(N'基本工资',1),(N'绩效工资',2)
INSERT INTO HR_SalaryAccountSet(AccountName,WellID) VALUES(N'应付工资-基本',1),(N'应付工资-绩效',2)
INSERT INTO HR_CompanyAccount(DepartmentID,SalaryMonth,PayMonth,PayCounts) VALUES(1,'2026-05','2026-06',2),(2,'2026-05','2026-06',1),(1,'2026-06','2026-07',2)
INSERT INTO HR_CompanyAccountWell(CAID,WellID,Amount) VALUES(1,1,1000),(1,1,500),(1,2,300),(2,1,800),(3,1,700)");
        }

        [Fact]
        public void MakesVouchersFromCompanyAccounts()
        {
            var voucher = new SalaryVoucher();
            // The preview sums across all listed CAIDs per account: 1000+500+800 gives 2300 for
            // the base account.
            Assert.Equal(new[] { "应付工资-基本:2300", "应付工资-绩效:300" }, voucher.SalaryQuery(new Hashtable { ["CAIDS"] = "1,2" }).Rows.Cast<DataRow>().Select(r => r["AccountName"] + ":" + r["Amount"]));

            Assert.Equal(1, voucher.Add("1,2").Code);

            Assert.Equal(new[] { "1:1:2026-06", "2:2:2026-06" }, Rows("SELECT CONVERT(VARCHAR(9),CAID)+':'+CONVERT(VARCHAR(9),DepartmentID)+':'+PayMonth AS V FROM BCRM_Salary_Voucher_JD ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0]));
            // Details are summed per voucher, not across vouchers, so for the same account voucher
            // 1 gets 1500 and voucher 2 gets 800.
            Assert.Equal(new[] { "1:1:1500", "1:2:300", "2:1:800" }, Rows("SELECT CONVERT(VARCHAR(9),SalaryVoucherID)+':'+CONVERT(VARCHAR(9),AccountID)+':'+CONVERT(VARCHAR(9),Amount) AS V FROM BCRM_Salary_VoucherDetail_JD ORDER BY SalaryVoucherID,AccountID").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void ListsVouchersAndTheirDetails()
        {
            var voucher = new SalaryVoucher();
            voucher.Add("1,2,3");

            // An empty condition table is expected to return only the vouchers for CAIDs 1 and 3.
            Assert.Equal(new[] { "1", "3" }, Column(voucher.Query(new Hashtable()), "CAID"));
            Assert.Equal(new[] { "3:财务部" }, voucher.Query(new Hashtable { ["PayMonth"] = "2026-07" }).Rows.Cast<DataRow>().Select(r => r["CAID"] + ":" + r["DepartmentName"]));
            // This overload appends a raw SQL fragment, written against alias A, to the filter.
            var list = voucher.Query(" AND A.CAID IN(1,2)");
            Assert.Equal(new[] { "财务部:2026-05:2:未读取:张三", "人事部:2026-05:1:未读取:张三" }, list.Rows.Cast<DataRow>().Select(r => string.Join(":", r["DepartmentName"], r["SalaryMonth"], r["PayCounts"], r["StatusName"], r["CreateUserName"])));

            Assert.Equal(new[] { "应付工资-基本:2026-06", "应付工资-绩效:2026-06" }, voucher.QueryDetail(" AND A.SalaryVoucherID=1").Rows.Cast<DataRow>().Select(r => r["AccountName"] + ":" + r["PayMonth"]));
            // With paging arguments 1 and 2, only the single detail row of amount 800 comes back.
            Assert.Equal(new[] { "800" }, Column(voucher.QueryDetail("", 1, 2), "Amount"));
        }

        [Fact]
        public void DeletesVouchersWithTheirDetailsLoggingEach()
        {
            var voucher = new SalaryVoucher();
            voucher.Add("1,2,3");

            // Spaces after commas are accepted, and each deleted voucher takes its detail rows
            // with it and writes one operation-log entry.
            Assert.Equal(1, voucher.Detele("1, 2").Code);

            Assert.Equal(new[] { "3" }, Column(voucher.Query(""), "ID"));
            Assert.Equal(new[] { "3" }, Column(voucher.QueryDetail(""), "SalaryVoucherID"));
            Assert.Equal(new[] { "删除金蝶工资凭证,ID:1,CAID:1,部门ID:1,部门名称:财务部", "删除金蝶工资凭证,ID:2,CAID:2,部门ID:2,部门名称:人事部" }, Column(Rows("SELECT Summary FROM System_OperationLog ORDER BY ID"), "Summary"));

            // Input that is not a plain comma-separated ID list, including empty and null, is
            // refused with -100 and leaves voucher 3 in place.
            foreach (string bad in new[] { "3) OR (1=1", "", null })
                Assert.Equal("-100:ID格式不正确", voucher.Detele(bad).Code + ":" + voucher.Detele(bad).Summary);
            Assert.Single(voucher.Query("").Rows);
        }
    }
}
