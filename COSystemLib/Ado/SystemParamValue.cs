/*
 * Looks up the display name of one parameter value by its type and value. An empty string comes
 * back when no row matches, when ParamValueName is NULL, or when the query fails, because the
 * ReturnCode is ignored and dt stays empty. With the example program's seed rows,
 * getParamValue("30", "2") gives 出纳.
 */
using System.Data;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public class SystemParamValue
    {
        /// <summary>
        /// 取参数值名称,无此参数时为空
        /// </summary>
        public string getParamValue(string ParamTypeID, string ParamValue)
        {
            string sql = "SELECT ParamValueName FROM System_ParamValue WITH(NOLOCK) WHERE ParamTypeID=@ParamTypeID AND ParamValue=@ParamValue";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParamTypeID", SqlDbType.VarChar, 0, ParamTypeID);
            pl.addParameter("@ParamValue", SqlDbType.VarChar, 0, ParamValue);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToStr(dt.Rows[0]["ParamValueName"]) : "";
        }
    }
}
