/*
 * Static entry points for the main database. Each call builds a new connection from
 * SysConfig.ConnectionString and passes it, with the command text, to a new Database, whose Run
 * opens and closes it, so no connection lives between calls. SysConfig.ConnectionString has to be
 * set before the first call. Every method returns Run's ReturnCode, and the query forms fill the
 * caller's table or set.
 */
using System.Data;
using System.Data.SqlClient;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>
    /// 数据访问,使用主库连接 SysConfig.ConnectionString
    /// </summary>
    public static class DataSource
    {
        #region 查询
        /// <summary>
        /// 查询,第一个结果集填入dt
        /// </summary>
        public static ReturnCode Query(string Sql, ParameterList pl, DataTable dt)
        {
            return new Database().Run(Connection(), Sql, CommandType.Text, pl, dt, null);
        }

        /// <summary>
        /// 查询,每个结果集为ds的一个表
        /// </summary>
        public static ReturnCode Query(string Sql, DataSet ds)
        {
            return new Database().Run(Connection(), Sql, CommandType.Text, null, null, ds);
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="TableName">表及连接</param>
        /// <param name="Columns">列</param>
        /// <param name="OrderBy">排序</param>
        /// <param name="Condition">条件,以AND开头</param>
        /// <param name="PageSize">每页条数</param>
        /// <param name="PageIndex">页码,从0开始</param>
        /// <param name="Option">1:按不重复的行分页 0:按所有行分页</param>
        /// <param name="dt">当前页</param>
        public static ReturnCode Query_Page(string TableName, string Columns, string OrderBy, string Condition, int PageSize, int PageIndex, int Option, out DataTable dt)
        {
            // With Option 1, DISTINCT with DENSE_RANK collapses identical rows and lets rows that
            // tie on OrderBy share a rank. The outer ROW_NUMBER then numbers the remaining rows 1,
            // 2, 3… in rank order. Option 0 ranks every row apart.
            string rank = Option == 1 ? "SELECT DISTINCT DENSE_RANK()" : "SELECT ROW_NUMBER()";
            // PageSize 10 and PageIndex 2 keep RowNumber 21 to 30, and PageIndex 0 keeps 1 to 10.
            // The page also carries the RowNumber and RowRank columns.
            string Sql = "SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY T.RowRank) AS RowNumber,T.* FROM ("
                + rank + " OVER(ORDER BY " + OrderBy + ") AS RowRank," + Columns + " FROM " + TableName + " WHERE 1=1 " + Condition
                + ") T) P WHERE P.RowNumber BETWEEN " + (PageSize * PageIndex + 1) + " AND " + PageSize * (PageIndex + 1) + " ORDER BY P.RowNumber";
            dt = new DataTable();
            return Query(Sql, null, dt);
        }
        #endregion

        #region 执行
        public static ReturnCode Execute(string Sql, ParameterList pl)
        {
            return new Database().Run(Connection(), Sql, CommandType.Text, pl, null, null);
        }

        public static ReturnCode Execute(string Sql)
        {
            return Execute(Sql, null);
        }

        /// <summary>
        /// 执行存储过程,第一个结果集填入dt
        /// </summary>
        public static ReturnCode RunProc(string ProcName, ParameterList pl, DataTable dt)
        {
            return new Database().RunProc(Connection(), ProcName, pl, dt);
        }

        public static ReturnCode RunProc(string ProcName, ParameterList pl)
        {
            // With dt null, Run executes the procedure without reading its rows.
            return RunProc(ProcName, pl, null);
        }
        #endregion

        private static SqlConnection Connection()
        {
            return new SqlConnection(SysConfig.ConnectionString);
        }
    }
}
