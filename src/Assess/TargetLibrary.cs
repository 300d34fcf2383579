/*
 * Reads assessment target rows from HR_AssessTarget_Library in ID order, with an optional filter
 * appended after WHERE 1=1.
 */
using System.Data;
using COSystemLib;

namespace HumanResourceLib.Assess
{
    /// <summary>
    /// 指标库
    /// </summary>
    public class TargetLibrary : BusinessBase
    {
        public TargetLibrary() : base("HR_AssessTarget_Library") { }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            string Sql = "SELECT A.* FROM HR_AssessTarget_Library A WITH(NOLOCK) WHERE 1=1 ";
            // Condition starts with AND, for example " AND A.ID>5". null adds nothing, just like
            // "". A failed query gives an empty table, since the ReturnCode is dropped.
            if (Condition != "")
            {
                Sql += Condition;
            }
            Sql += " Order By A.ID";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }
    }
}
