/*
 * Reads and saves assessment target fill-ins: one header row per user and period in
 * HR_AssessTargetValue, one HR_AssessTargetValue_Detail row per target under it, and a change
 * history in HR_AssessTargetValue_Detaillog. The query methods append a caller-built SQL fragment
 * after "WHERE 1=1", so a condition must begin with a connector such as " AND ..." and an empty
 * string returns every row. SaveValue writes the header and then, in the same SQL batch, compares
 * each submitted target value with its stored detail row, logging and updating changes or
 * inserting new rows.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
namespace HumanResourceLib.Assess
{
    /// <summary>
    /// 指标填报
    /// </summary>
    public class TargetValue:BusinessBase
    {
        public TargetValue() : base("HR_AssessTargetValue") { }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // Kind picks the period type: 1 yearly, 2 quarterly (Quarter 1–4 picks the quarter
            // label), 3 monthly, where Year holds year×100+month. Integer division gives the year
            // and %100 the month, so a remainder of 7 prints as "7月" with no leading zero. Any
            // other Kind or Quarter leaves KindName or YearName NULL. The LEFT JOINs keep header
            // rows whose user, department or business entry is missing, with those columns NULL.
            string Sql = @"SELECT A.*,U.UserName,U.Workdate,D.DepartmentName,D.AncestorName,P.ParamValueName AS BusinessName, 
CASE WHEN A.Kind=1 THEN '年度' WHEN A.Kind=2 THEN '季度' WHEN A.Kind=3 THEN '月度' END AS KindName, 
(CASE WHEN A.Kind=1 THEN CONVERT(VARCHAR(20),A.Year)+'年' 
 WHEN A.Kind=2 THEN CONVERT(VARCHAR(20),A.Year)+'年'+(CASE WHEN A.Quarter=1 THEN '第一季度' 
  WHEN A.Quarter=2 THEN '第二季度'  
  WHEN A.Quarter=3 THEN '第三季度'  
  WHEN A.Quarter=4 THEN '第四季度' END) 
 WHEN A.Kind=3 THEN CONVERT(VARCHAR(20),CONVERT(INT,A.Year/100)) + '年' 
 +CONVERT(VARCHAR(10),A.Year%100) + '月' END) AS YearName 
 FROM HR_AssessTargetValue A WITH(NOLOCK) 
 LEFT JOIN System_Users U WITH(NOLOCK) ON A.UserID=U.UserID 
 LEFT JOIN System_Department D WITH(NOLOCK) ON U.DepartmentID=D.DepartmentID 
 LEFT JOIN System_ParamValue P WITH(NOLOCK) ON U.Business=P.ParamValue AND P.ParamTypeID='10400501' 
 WHERE 1=1 ";
            // A null Condition also passes this test, and concatenating null adds nothing, so null
            // acts like an empty filter.
            if (Condition != "")
            {
                Sql += Condition;
            }
            // Newest first; ID breaks ties between rows with the same CreateTime.
            Sql += " Order By A.CreateTime Desc,A.ID";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="PageSize"></param>
        /// <param name="PageIndex"></param>
        /// <returns></returns>
        public DataTable Query(string Condition, int PageSize, int PageIndex)
        {
            // Same columns, joins and ordering as Query(string), split into the pieces Query_Page
            // takes separately; a column change in one query must be mirrored in the other.
            string colname = @" A.*,U.UserName,U.Workdate,D.DepartmentName,D.AncestorName,P.ParamValueName AS BusinessName, 
CASE WHEN A.Kind=1 THEN '年度' WHEN A.Kind=2 THEN '季度' WHEN A.Kind=3 THEN '月度' END AS KindName, 
(CASE WHEN A.Kind=1 THEN CONVERT(VARCHAR(20),A.Year)+'年' 
 WHEN A.Kind=2 THEN CONVERT(VARCHAR(20),A.Year)+'年'+(CASE WHEN A.Quarter=1 THEN '第一季度' 
  WHEN A.Quarter=2 THEN '第二季度'  
  WHEN A.Quarter=3 THEN '第三季度'  
  WHEN A.Quarter=4 THEN '第四季度' END) 
 WHEN A.Kind=3 THEN CONVERT(VARCHAR(20),CONVERT(INT,A.Year/100)) + '年' 
 +CONVERT(VARCHAR(10),A.Year%100) + '月' END) AS YearName 
";

            string tablename = @" HR_AssessTargetValue A WITH(NOLOCK)
                    LEFT JOIN System_Users U WITH(NOLOCK) ON A.UserID=U.UserID
                    LEFT JOIN System_Department D WITH(NOLOCK) ON U.DepartmentID=D.DepartmentID
                    LEFT JOIN System_ParamValue P WITH(NOLOCK) ON U.Business=P.ParamValue AND P.ParamTypeID='10400501'";
            string orderfield = " A.CreateTime Desc,A.ID";
            int resulttype = 0;

            DataTable dt = new DataTable();
           // The out parameter assigns dt, so the table created above is replaced by the one
           // Query_Page returns.
           DataSource.Query_Page(tablename, colname, orderfield, Condition, PageSize, PageIndex, resulttype, out dt);
            return dt;
        }


        /// <summary>
        /// 查询指标填报详情
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryTargetValue(string Condition)
        {
            // Detail rows come back raw, with no joins, so callers filter by ValueID or TargetID
            // in Condition.
            string Sql = @"SELECT A.* 
 FROM HR_AssessTargetValue_Detail A WITH(NOLOCK) 
 WHERE 1=1 ";
            if (Condition != "")
            {
                Sql += Condition;
            }
            Sql += " Order By A.CreateTime Desc,A.ID";
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询指标日志信息
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryTargetValueLog(string Condition, int PageSize, int PageIndex)
        {
            // Period names are built from B, the header, not from A, the log row; U is the
            // header's owner while E, shown as CreateUserName, is the user who made the change.
            string colname = @" A.*,U.UserName,U.Workdate,D.DepartmentName,D.AncestorName,P.ParamValueName AS BusinessName,B.UserID, 
CASE WHEN B.Kind=1 THEN '年度' WHEN B.Kind=2 THEN '季度' WHEN B.Kind=3 THEN '月度' END AS KindName, 
(CASE WHEN B.Kind=1 THEN CONVERT(VARCHAR(20),B.Year)+'年' 
 WHEN B.Kind=2 THEN CONVERT(VARCHAR(20),B.Year)+'年'+(CASE WHEN B.Quarter=1 THEN '第一季度' 
  WHEN B.Quarter=2 THEN '第二季度'  
  WHEN B.Quarter=3 THEN '第三季度'  
  WHEN B.Quarter=4 THEN '第四季度' END) 
 WHEN B.Kind=3 THEN CONVERT(VARCHAR(20),CONVERT(INT,B.Year/100)) + '年' 
 +CONVERT(VARCHAR(10),B.Year%100) + '月' END) AS YearName,C.TargetName,E.UserName As CreateUserName 
";

            string tablename = @" HR_AssessTargetValue_Detaillog A WITH(NOLOCK) 
 LEFT JOIN HR_AssessTargetValue B WITH(NOLOCK) ON A.ValueID=B.ID 
 LEFT JOIN System_Users U WITH(NOLOCK) ON B.UserID=U.UserID 
 LEFT JOIN HR_AssessTarget_Library C WITH(NOLOCK) ON A.TargetID=c.ID 
 LEFT JOIN System_Department D WITH(NOLOCK) ON U.DepartmentID=D.DepartmentID 
 LEFT JOIN System_ParamValue P WITH(NOLOCK) ON U.Business=P.ParamValue AND P.ParamTypeID='10400501' 
 LEFT JOIN System_Users E WITH(NOLOCK) ON A.CreateUserID=E.UserID 
";
            string orderfield = " A.CreateTime Desc,A.ID";
            int resulttype = 0;

            DataTable dt = new DataTable();
            DataSource.Query_Page(tablename, colname, orderfield, Condition, PageSize, PageIndex, resulttype, out dt);
            return dt;
        }
 

        /// <summary>
        /// 保存指标填报信息
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode SaveValue(Hashtable ht)
        {
            // These reads sit outside the try block, so a missing Kind, Year or Quarter key makes
            // ToString throw to the caller instead of producing a -100 result.
            Hashtable ht1 = new Hashtable();
            ht1.Add("Kind", ht["Kind"].ToString());
            ht1.Add("Year", ht["Year"].ToString());
            ht1.Add("Quarter", ht["Quarter"].ToString());

            ReturnCode result = new ReturnCode();
            StringBuilder Sql = new StringBuilder();
            ParameterList pl = new ParameterList();
            try
            {
                long ID = 0;
                // A missing ID or the value "0" inserts a new header; any other value updates the
                // header with that ID.
                if (ht["ID"] != null && PublicFuction.CNullToStr(ht["ID"]) != "0")
                {
                    ID = PublicFuction.CNullToInt64(ht["ID"]);
                    // The detail statements below refer to @ID, so whichever branch runs must
                    // leave it set; here it is declared from the given ID.
                    Sql.Append("Declare @ID bigint ");
                    Sql.Append("SELECT @ID=" + ID);

                    ht1.Add("UpdateTime", DateTime.Now.ToString());
                    ht1.Add("UpdateUserId", SystemUsers.UserID.ToString());
                    Sql.Append(PublicFunction.GetUpdateSql(ht1, "HR_AssessTargetValue", ID));
                }
                else
                {
                    ht1.Add("UpdateTime", DateTime.Now.ToString());
                    ht1.Add("UpdateUserId", SystemUsers.UserID.ToString());
                    ht1.Add("CreateTime", DateTime.Now.ToString());
                    ht1.Add("CreateUserID", SystemUsers.UserID.ToString());

                    // No @ID is declared on this path, so the detail statements depend on the
                    // generated insert SQL supplying @ID for the new header.
                    Sql.Append(PublicFunction.GetInsertSql(ht1, "HR_AssessTargetValue"));
                }

                //保存指标信息
                DataTable dtTarget = new HumanResourceLib.Assess.TargetLibrary().Query("");
                // Each target's TargetName is looked up as a key in ht, so values must be posted
                // under the exact target names; targets absent from ht are left untouched.
                if(dtTarget.Rows.Count>0)
                {
                    for (int i = 0; i < dtTarget.Rows.Count; i++)
                    {
                        string targetname = dtTarget.Rows[i]["TargetName"].ToString();

                        if (ht[targetname] != null)
                        {
                            // The loop index keeps parameter names unique, e.g. the third target
                            // binds @FillInfo2, so every value can share one ParameterList in one
                            // batch.
                            string fillParam = "@FillInfo" + i;
                            pl.addParameter(fillParam, SqlDbType.VarChar, 0, ht[targetname].ToString());

                            // For an existing row the inner IF fires only when the stored value
                            // differs, so resubmitting an unchanged value writes neither log nor
                            // update.
                            Sql.Append(" IF EXISTS(SELECT 1 FROM HR_AssessTargetValue_Detail WITH(NOLOCK) WHERE ValueID=@ID AND TargetID=" + dtTarget.Rows[i]["ID"].ToString() + ") \n");
                            Sql.Append("BEGIN \n");
                            Sql.Append("IF EXISTS(SELECT 1 FROM HR_AssessTargetValue_Detail WITH(NOLOCK) WHERE ValueID=@ID AND TargetID=" + dtTarget.Rows[i]["ID"].ToString() + " AND FillInfo <>" + fillParam + ") \n");
                            Sql.Append("BEGIN \n");
                            // The log insert runs before the UPDATE so it still reads the old
                            // FillInfo; reversed, the old value would already be overwritten.
                            Sql.Append("INSERT INTO HR_AssessTargetValue_Detaillog(ValueID,TargetID,OldFillInfo,NewFillInfo,CreateTime,CreateUserID) \n");
                            Sql.Append(@"SELECT @ID,'" +dtTarget.Rows[i]["ID"].ToString() + @"',FillInfo," + fillParam + ",GETDATE()," + SystemUsers.UserID + " \n");
                            Sql.Append("FROM HR_AssessTargetValue_Detail WITH(NOLOCK)  \n");
                            Sql.Append("WHERE ValueID=@ID AND TargetID='" +dtTarget.Rows[i]["ID"].ToString()+"' AND FillInfo <>" + fillParam + " \n");
                            Sql.Append(@"UPDATE HR_AssessTargetValue_Detail SET FillInfo=" + fillParam + ",UpdateTime=GETDATE(),UpdateUserID="+ SystemUsers.UserID + " \n");
                            Sql.Append("WHERE ValueID=@ID AND TargetID='" + dtTarget.Rows[i]["ID"].ToString() + "' \n");
                            Sql.Append("END \n");
                            Sql.Append("END \n");

                            //存在修改为0的数情况，需要默认过来
                            if (ht[targetname].ToString() != "" && ht[targetname].ToString() != "0")
                            {
                                // This ELSE belongs to the outer IF EXISTS and is emitted only for
                                // a non-empty, non-"0" value: "5" with no detail row logs old 0 →
                                // new 5 and inserts the row, while "" or "0" with no row adds
                                // nothing.
                                Sql.Append("ELSE \n");
                                Sql.Append("BEGIN \n");
                                Sql.Append("INSERT INTO HR_AssessTargetValue_Detaillog(ValueID,TargetID,OldFillInfo,NewFillInfo,CreateTime,CreateUserID) \n");
                                Sql.Append(@"SELECT @ID,'" + dtTarget.Rows[i]["ID"].ToString() + @"',0," + fillParam + @",GETDATE()," + SystemUsers.UserID + " \n");

                                Sql.Append("INSERT INTO HR_AssessTargetValue_Detail(ValueID,TargetID,FillInfo,CreateTime,CreateUserID,UpdateTime,UpdateUserID)");
                                Sql.Append(@"SELECT @ID,'" + dtTarget.Rows[i]["ID"].ToString() + @"'," + fillParam + @",GETDATE()," + SystemUsers.UserID + @",GETDATE()," + SystemUsers.UserID + " \n");
                                Sql.Append("END \n");
                            }
                        }
                    }
                }

                // The header statement is always appended, so the header write and every detail
                // check reach the database in one Execute call.
                if (Sql.Length > 0) result = DataSource.Execute(Sql.ToString(), pl);                
            }
            catch (Exception ex)
            {
                result.Code = -100;
                result.Summary = ex.Message;
            }
            return result;
        }
    }
}
