/*
 * Writes one operation-log row for the current user. The user ID and address are read from
 * SystemUsers at call time, so the host sets them first; UserID stays 0 until then. The time comes
 * from the database's GETDATE(), and Execute's ReturnCode is passed back unchanged.
 */
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 系统操作日志
    /// </summary>
    public class SystemOperationLog
    {
        /// <summary>
        /// 记录操作日志
        /// </summary>
        public ReturnCode add(string Summary)
        {
            string sql = "INSERT INTO System_OperationLog(UserID,Summary,OperatorDate,IP) VALUES(@UserID,@Summary,GETDATE(),@IP)";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            pl.addParameter("@Summary", SqlDbType.VarChar, 0, Summary);
            pl.addParameter("@IP", SqlDbType.VarChar, 0, SystemUsers.UserHostAddress);
            return DataSource.Execute(sql, pl);
        }
    }
}
