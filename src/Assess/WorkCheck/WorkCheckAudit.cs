/*
 * Writes audit log rows for attendance checks. For one audit ID, it also reads back the shift,
 * attendance and attendance-total rows, each joined to the user's OAID and name. The three reads
 * run one after another on separate connections, outside any shared transaction.
 */
using System.Data;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace HumanResourceLib.Assess.WorkCheck
{
    /// <summary>
    /// 考勤审核
    /// </summary>
    public class WorkCheckAudit
    {
        /// <summary>
        /// 记录审核日志
        /// </summary>
        /// <param name="Summary"></param>
        /// <param name="AuditID"></param>
        /// <param name="Code"></param>
        /// <returns></returns>
        public ReturnCode InsertLog(string Summary, string AuditID, int Code)
        {
            string sql = "INSERT INTO HR_WorkCheckAuditLog(AuditID,Summary,Code,CreateUserID,CreateTime) VALUES(@AuditID,@Summary,@Code,@UserID,GETDATE())";
            ParameterList pl = new ParameterList();
            pl.addParameter("@AuditID", SqlDbType.VarChar, 0, AuditID);
            pl.addParameter("@Summary", SqlDbType.VarChar, 0, Summary);
            pl.addParameter("@Code", SqlDbType.Int, 0, Code);
            // The creator is read from SystemUsers at call time and is 0 if the host never set
            // UserID.
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            return DataSource.Execute(sql, pl);
        }

        /// <summary>
        /// 查询审核的排班、考勤、考勤汇总
        /// </summary>
        /// <param name="AuditID"></param>
        /// <returns></returns>
        public DataSet WorkCheckQuery(string AuditID)
        {
            // The tables land in the DataSet in this order (shifts, attendance, totals), and
            // callers reach them by position.
            string[] sqls = {
                "SELECT U.OAID,U.UserName AS Name,A.Term,A.IS_Plan,A.aShift,A.ashiftcode,A.Remark FROM HR_WorkClass A WITH(NOLOCK) INNER JOIN System_Users U WITH(NOLOCK) ON A.UserID=U.UserID WHERE A.AuditID=@AuditID ORDER BY A.ID",
                "SELECT U.OAID,U.UserName AS Name,A.Term,A.aType,A.Amount,A.atypecode,A.Remark FROM HR_WorkCheck A WITH(NOLOCK) INNER JOIN System_Users U WITH(NOLOCK) ON A.UserID=U.UserID WHERE A.AuditID=@AuditID ORDER BY A.ID",
                "SELECT U.OAID,U.UserName AS Name,A.Term,A.Objname,A.objcode,A.xvalue FROM HR_WorkCheckTotal A WITH(NOLOCK) INNER JOIN System_Users U WITH(NOLOCK) ON A.UserID=U.UserID WHERE A.AuditID=@AuditID ORDER BY A.ID"
            };
            DataSet ds = new DataSet();
            foreach (string sql in sqls)
            {
                // A new list is built for each query, since a SqlParameter already added to one
                // command cannot be added to another.
                ParameterList pl = new ParameterList();
                pl.addParameter("@AuditID", SqlDbType.VarChar, 0, AuditID);
                DataTable dt = new DataTable();
                DataSource.Query(sql, pl, dt);
                // A failed query still adds its empty table, so the three positions never shift.
                ds.Tables.Add(dt);
            }
            return ds;
        }
    }
}
