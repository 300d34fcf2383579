/*
 * A list of SqlParameter that Database.Run adds, in list order, to the command it builds.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace COSystemLib.Base
{
    /// <summary>
    /// 参数列表
    /// </summary>
    public class ParameterList : List<SqlParameter>
    {
        public void addParameter(string Name, SqlDbType Type, int Size, object Value)
        {
            SqlParameter p = new SqlParameter(Name, Type, Size);
            p.Value = Value;
            Add(p);
        }
    }
}
