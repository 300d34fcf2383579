/*
 * Reads and maintains salary voucher headers in BCRM_Salary_Voucher_JD and their lines in
 * BCRM_Salary_VoucherDetail_JD. Creating vouchers and the hashtable-driven queries go through
 * stored procedures that also receive the current user's ID. The string-condition queries append a
 * raw fragment after "WHERE 1=1". Detele first checks that the ID list is all numbers, logs one
 * operation entry per header it finds, and then removes lines before headers in a single batch.
 */
using System.Collections;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;

namespace HumanResourceLib.Salary
{
    /// <summary>
    /// 薪资模板凭证
    /// </summary>
    public class SalaryVoucher : BusinessBase
    {
        public SalaryVoucher()
            : base("BCRM_Salary_Voucher_JD")
        {
        }

        #region 薪资凭证
        /// <summary>
        /// 薪资凭证
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable Query(Hashtable ht)
        {
            // Each hashtable entry becomes a procedure parameter, and @UserID is always added from
            // the current session.
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.RunProc("HR_SalaryVoucher_Query", pl, dt);
            return dt;
        }

        /// <summary>
        /// 工资凭证明细查询
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable SalaryQuery(Hashtable ht)
        {
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataTable dt = new DataTable();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.RunProc("HR_SalaryVoucher_SalaryQuery", pl, dt);
            return dt;
        }

        /// <summary>
        /// 查询金蝶薪资凭证数据
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // A Status of NULL or 0 gets the unread label, and any other value gets the read
            // label; the rows come back in no fixed order.
            string _Sql = @"SELECT A.*,CASE WHEN ISNULL(A.[Status],0)=0 THEN '未读取' ELSE '已读取' END AS StatusName,
	                        B.SalaryMonth,B.PayCounts,C.DepartmentName,C.AncestorName,
	                        D.UserName AS CreateUserName
                        FROM BCRM_Salary_Voucher_JD A WITH(NOLOCK)
                        LEFT JOIN dbo.HR_CompanyAccount B WITH(NOLOCK) ON A.CAID=B.ID
                        LEFT JOIN dbo.System_Department C WITH(NOLOCK) ON A.DepartmentID=C.DepartmentID
                        LEFT JOIN dbo.System_Users D WITH(NOLOCK) ON A.CreateUserID=D.UserID
                        WHERE 1=1 ";
            // A null Condition passes this test, but C# concatenation treats null as empty, so
            // nothing is appended.
            if (Condition != "")
            {
                _Sql = _Sql + Condition;
            }

            DataTable _dt = new DataTable();
            DataSource.Query(_Sql, null, _dt);
            return _dt;
        }

        /// <summary>
        /// 删除凭证数据
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ReturnCode Detele(string ID)
        {
            ReturnCode _ret = new ReturnCode();
            string _IDList;
            // Rejects the whole request if any piece is not a whole number, before anything is
            // logged or deleted.
            if (!TryFormatIdList(ID, out _IDList))
            {
                _ret.Code = -100;
                _ret.Summary = "ID格式不正确";
                return _ret;
            }
            // Log entries are written only for IDs that exist, but the delete below still runs on
            // the full list.
            DataTable _dt = this.Query(" AND A.ID IN(" + _IDList + ")");
            if (_dt.Rows.Count > 0)
            {
                for (int i = 0; i < _dt.Rows.Count; i++)
                {
                    string _Summary = "";
                    _Summary = "删除金蝶工资凭证,ID:" + _dt.Rows[i]["ID"].ToString()
                        + ",CAID:" + _dt.Rows[i]["CAID"].ToString()
                        + ",部门ID:" + _dt.Rows[i]["DepartmentID"].ToString()
                        + ",部门名称:" + _dt.Rows[i]["DepartmentName"].ToString();
                    // A new log object is created for each voucher, so each deleted voucher gets
                    // its own entry.
                    COSystemLib.Ado.SystemOperationLog _SystemLog = new COSystemLib.Ado.SystemOperationLog();
                    _SystemLog.add(_Summary);
                }


            }

            // Detail lines are deleted before their headers in the same batch, so no line is left
            // pointing to a deleted header.
            string _Sql = @" Delete FROM BCRM_Salary_VoucherDetail_JD WHERE SalaryVoucherID IN(" + _IDList + @") Delete FROM BCRM_Salary_Voucher_JD WHERE ID IN(" + _IDList + ")";
            _ret = DataSource.Execute(_Sql);

            return _ret;
        }

        /// <summary>
        /// Each comma-separated piece is trimmed and parsed as a long, and any empty or non-numeric
        /// piece fails the whole list. Example: " 3, 07 ,12" gives "3,7,12", while "3,,4" fails on
        /// the empty piece. The rebuilt list holds only parsed numbers.
        /// </summary>
        private static bool TryFormatIdList(string ids, out string list)
        {
            list = null;
            if (string.IsNullOrEmpty(ids))
                return false;
            string[] parts = ids.Split(',');
            long[] values = new long[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!long.TryParse(parts[i].Trim(), out values[i]))
                    return false;
            }
            list = string.Join(",", values);
            return true;
        }

        /// <summary>
        /// 新增金蝶薪资凭证
        /// </summary>
        /// <param name="CAIDS"></param>
        /// <returns></returns>
        public ReturnCode Add(string CAIDS)
        {
            ParameterList pl = new ParameterList();
            // The ID string goes to the procedure as one varchar value, unchanged.
            pl.addParameter("@CAIDS", SqlDbType.VarChar, 0, CAIDS);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ReturnCode ret = new ReturnCode();
            ret = DataSource.RunProc("HR_SalaryVoucher_Add", pl);
            return ret;
        }
        #endregion 

        #region 薪资凭证明细

        /// <summary>
        /// 根据条件查询薪资凭证
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryDetail(string Condition)
        {
            string _Sql = @"SELECT A.*,B.PayMonth,C.AccountName
                        FROM BCRM_Salary_VoucherDetail_JD A WITH(NOLOCK)
                        LEFT JOIN dbo.BCRM_Salary_Voucher_JD B WITH(NOLOCK) ON A.SalaryVoucherID=B.ID
                        LEFT JOIN dbo.HR_SalaryAccountSet C WITH(NOLOCK) ON A.AccountID=C.ID
                        WHERE 1=1 ";
            if (Condition != "")
            {
                _Sql = _Sql + Condition;
            }
            // Detail lines are returned in ID order.
            _Sql = _Sql + " ORDER BY A.ID";
            DataTable _dt = new DataTable();
            DataSource.Query(_Sql, null, _dt);
            return _dt;
        }

        /// <summary>
        /// 查询薪资凭证明细
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="PageSize">每页大小</param>
        /// <param name="PageIndex">当前页索引</param>
        /// <returns></returns>
        public DataTable QueryDetail(string Condition, int PageSize, int PageIndex)
        {
            string _Fields = @" A.*,B.PayMonth,C.AccountName ";
            string _TableName = @"  BCRM_Salary_VoucherDetail_JD A WITH(NOLOCK) 
 LEFT JOIN dbo.BCRM_Salary_Voucher_JD B WITH(NOLOCK) ON A.SalaryVoucherID=B.ID 
 LEFT JOIN dbo.HR_SalaryAccountSet C WITH(NOLOCK) ON A.AccountID=C.ID 
";
            string _OrderByString = " A.ID ";
            int _Sql_Option = 0;
            DataTable _dt = new DataTable();
            // Uses the same joins as the unpaged overload; Query_Page returns one page sorted by
            // A.ID.
            DataSource.Query_Page(_TableName, _Fields, _OrderByString, Condition, PageSize, PageIndex, _Sql_Option, out _dt);
            return _dt;
        }
        #endregion




    }
}
