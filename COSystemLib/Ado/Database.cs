/*
 * Runs one SQL command or stored procedure on a connection it opens itself, and turns any
 * exception into a ReturnCode instead of letting it escape. Which of dt and ds the caller passes
 * decides how rows are read: dt wins when both are given, and with neither the command runs only
 * for its effects. DataSource hands in a new connection for each call, so Run is the only place
 * that opens or closes it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 数据库访问
    /// </summary>
    public class Database
    {
        /// <summary>
        /// 在指定连接上执行存储过程,第一个结果集填入dt
        /// </summary>
        public ReturnCode RunProc(SqlConnection cnn, string ProcName, ParameterList pl, DataTable dt)
        {
            return Run(cnn, ProcName, CommandType.StoredProcedure, pl, dt, null);
        }

        /// <summary>
        /// 执行命令:有dt时填入第一个结果集,有ds时填入所有结果集;成功Code为1,数据库错误Code为-1,Summary为错误信息
        /// </summary>
        internal ReturnCode Run(SqlConnection cnn, string CommandText, CommandType type, ParameterList pl, DataTable dt, DataSet ds)
        {
            ReturnCode result = new ReturnCode();
            try
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand(CommandText, cnn);
                cmd.CommandType = type;
                if (pl != null)
                {
                    foreach (SqlParameter p in pl)
                    {
                        cmd.Parameters.Add(p);
                    }
                }
                if (dt != null)
                {
                    new SqlDataAdapter(cmd).Fill(dt);
                }
                else if (ds != null)
                {
                    new SqlDataAdapter(cmd).Fill(ds);
                }
                else
                {
                    cmd.ExecuteNonQuery();
                }
                result.Code = 1;
            }
            catch (Exception ex)
            {
                result.Code = -1;
                result.Summary = ex.Message;
            }
            finally
            {
                // This runs on success and on failure alike, including when Open itself threw, so
                // a connection is never left open.
                cnn.Close();
            }
            return result;
        }
    }
}
