/*
 * Reads and maintains the monthly additional salary data: the query methods build SQL text over
 * HR_SalaryMonthAdditional joined to users, departments and parameter values, and over the
 * HR_SalaryMonthAdditionalSet item definitions, while the operation methods enable, disable,
 * delete or save item definitions. Callers pass WHERE fragments as raw strings that are appended
 * after "where 1=1", so each fragment must begin with "and". When no stored rows match, the
 * month-listing queries fall back to listing users directly, with the requested month stamped into
 * every row. Each call builds and runs its own SQL through DataSource, and no state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using COSystemLib;
using COSystemLib.Base;
using System.Data;
using System.Collections;
using COSystemLib.Ado;
using HumanResourceLib;
using System.Web;

namespace HumanResourceLib.Salary
{
    /// <summary>
    /// 人员月度绩效系数
    /// </summary>
    public class SalaryMonthAdditional: COSystemLib.BusinessBase
    {
        /// <summary>
        /// Hands the table name HR_SalaryMonthAdditional to the BusinessBase constructor.
        /// </summary>
        public SalaryMonthAdditional()
            : base("HR_SalaryMonthAdditional")
        {

        }

        #region 查询选择
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="Condition">输入的条件</param>
        /// <param name="PageIndex">当前页数</param>
        /// <param name="PageSize">每页条数</param>
        /// <returns>返回一个DataTable</returns>
        public System.Data.DataTable Query(string Condition, int PageSize, int PageIndex)
        {
            // Query_Page is called with Distinct set to 1, so a user who has several item rows in
            // one month is returned as a single row of these columns. The arguments go in as
            // PageSize and then PageIndex, matching this method's signature rather than its
            // parameter docs.
            string _Column = " A.UserID,C.UserName,a.SalaryMonth,a.PayMonth,D.DepartmentName,D.AncestorName,D.DepartmentID,  c.workdate,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName  ";
            string _Table = "  HR_SalaryMonthAdditional A WITH(NOLOCK)  inner JOIN System_Users C  WITH(NOLOCK) ON A.UserID=C.UserID  LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID  LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30'  LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ";
            string _OrderField = " d.orderstr ";
            int Distinct = 1;
            DataTable Result = new DataTable();
            // Result is replaced through the out parameter, so the table created above is only a
            // placeholder.
            COSystemLib.DataSource.Query_Page(_Table, _Column, _OrderField, Condition, PageSize, PageIndex, Distinct, out Result);
            return Result;
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        public System.Data.DataTable Query(string condition, string condition1, string SalaryMonth, int pageSize, int currentPage, string orderby, out int totalCount)
        {
            // The default order is department order, then post parameter order, then business
            // parameter order. Any caller value is inserted unchanged into the ROW_NUMBER OVER
            // clause.
            orderby = string.IsNullOrEmpty(orderby) ? " d.orderstr,p1.orderid,p2.orderid " : orderby;
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("select * from ");
            strSql.AppendLine("(");
            strSql.AppendLine("\t    select row_number()over (order by " + orderby + ") rowIndex,");

            strSql.AppendLine("         A.*,C.UserName,D.DepartmentName,D.AncestorName,D.DepartmentID, ");
            strSql.AppendLine("         c.workdate,c.PostTitle,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName ");
            // This derived table collapses item rows to one row per user, SalaryMonth and
            // PayMonth. Paging therefore counts people-months rather than items, and A.* yields
            // only these three columns.
            strSql.AppendLine("     from( select distinct a.userid,a.SalaryMonth,a.PayMonth from HR_SalaryMonthAdditional A WITH(NOLOCK)) a ");
            strSql.AppendLine("     left JOIN System_Users C  WITH(NOLOCK) ON A.UserID=C.UserID ");
            strSql.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
            strSql.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
            strSql.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
            // The condition sits inside the numbered subquery, so row numbers are assigned after
            // filtering.
            strSql.AppendLine("     where 1=1 " + condition);
            strSql.AppendLine(") mail");

            // currentPage is zero-based. For example, pageSize 20 with currentPage 2 selects rows
            // 41 through 60.
            strSql.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            

            strSql.AppendLine(" ");

            // This second statement runs in the same batch and becomes ds.Tables[1]. It counts
            // distinct users under the same condition.
            strSql.AppendLine("select COUNT(distinct A.userid ) ");
            strSql.AppendLine("     from HR_SalaryMonthAdditional A WITH(NOLOCK) ");
            strSql.AppendLine("     left JOIN System_Users C  WITH(NOLOCK) ON A.UserID=C.UserID ");
            strSql.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
            strSql.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
            strSql.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
            strSql.AppendLine("     where 1=1 " + condition);

            DataSet ds = new DataSet();
            DataSource.Query(strSql.ToString(), ds);
            DataTable dt = ds.Tables[0];
            // The fallback runs whenever the requested page comes back empty. That includes asking
            // for a page beyond the last stored row, not only the case where no stored data
            // exists.
            if (dt.Rows.Count <= 0 || dt == null)
            {
                DataSet ds1 = new DataSet();
                StringBuilder strSql1 = new StringBuilder();
                
                    strSql1.AppendLine("select * from ");
                    strSql1.AppendLine("(");
                    strSql1.AppendLine("\t    select row_number()over (order by " + orderby + ") rowIndex,");
                    // SalaryMonth is formatted as yyyy-MM by CNullToDate and embedded as a literal
                    // column. PayMonth is not part of this fallback result.
                    strSql1.AppendLine("         c.UserID,'" + PublicFuction.CNullToDate(SalaryMonth, "yyyy-MM") + "' as SalaryMonth,C.UserName,D.DepartmentName,D.AncestorName,D.DepartmentID,");
                    strSql1.AppendLine("         c.workdate,c.PostTitle,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName ");
                    strSql1.AppendLine("     from System_Users C  WITH(NOLOCK) ");
                    strSql1.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
                    strSql1.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
                    strSql1.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
                    // condition1 applies to users rather than stored rows, so it must only
                    // reference the C, D, p1 and p2 aliases.
                    strSql1.AppendLine("     where 1=1 " + condition1);
                    strSql1.AppendLine(") mail");

                // Uses the same zero-based window as the stored-data branch.
                strSql1.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
                

                strSql1.AppendLine(" ");

                // Counts every user that matches condition1, with no distinct, because each user
                // appears once in System_Users.
                strSql1.AppendLine("select COUNT(C.userid ) ");
                strSql1.AppendLine("     from System_Users C  WITH(NOLOCK) ");
                strSql1.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
                strSql1.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
                strSql1.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
                strSql1.AppendLine("     where 1=1 " + condition1);
                DataSource.Query(strSql1.ToString(), ds1);

                dt = ds1.Tables[0];
                // The total is read from the fallback's second result set, so it matches the user
                // list rather than stored data.
                totalCount = PublicFuction.CNullToInt(
                    ds1.Tables[1].Rows[0][0]);
            }
            else
            {
                // The total comes from the distinct-user count of the stored-data batch.
                totalCount = PublicFuction.CNullToInt(
                    ds.Tables[1].Rows[0][0]);

            }
            return dt;
        }
        /// <summary>
        /// An unpaged version of the month listing with the same fallback to users. Condition
        /// filters stored rows and Condition1 filters the user fallback.
        /// </summary>
        public System.Data.DataTable QueryAll(string Condition, string Condition1, string SalaryMonth)
        {
            DataTable Result = new DataTable();

            string strsql = "select distinct A.UserID,C.UserName,a.SalaryMonth,a.PayMonth,D.DepartmentName,D.AncestorName,D.DepartmentID,  c.workdate,c.PostTitle,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName   from  HR_SalaryMonthAdditional A WITH(NOLOCK)  LEFT JOIN System_Users C WITH(NOLOCK) ON A.UserID=C.UserID  LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID  LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30'  LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501'  where 1=1 ";

            // The fragment is appended only when it is not the empty string.
            if (Condition != "")
            {
                strsql +=Condition ;
            }
            COSystemLib.DataSource.Query(strsql, null, Result);
            // The fallback runs when the stored-data query returns no rows.
            if (Result == null || Result.Rows.Count <= 0)
            {
                // Lists users with the requested month formatted as yyyy-MM. PayMonth is absent,
                // so callers reading it must allow for its missing column.
                string sel = "select distinct C.UserID,C.UserName,'" + PublicFuction.CNullToDate(SalaryMonth, "yyyy-MM") + "' as SalaryMonth,D.DepartmentName,D.AncestorName,D.DepartmentID,  c.workdate,c.PostTitle,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName   from  System_Users C  WITH(NOLOCK)  LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID  LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30'  LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501'  where 1=1 ";

                if (Condition1 != "")
                {
                    sel += Condition1;
                }
                // The user query is filled into the same DataTable instance that the empty first
                // query used.
                COSystemLib.DataSource.Query(sel, null, Result);


            }
            return Result;
        }
        #endregion

        #region 查询项目
        /// <summary>
        /// Returns the raw item rows with the name of each item definition. System_Users is joined
        /// under alias U so the condition can filter by user fields.
        /// </summary>
        public System.Data.DataTable Query(string Condition)
        {
            DataTable Result = new DataTable();

            string strsql = "Select  A.*,B.AdditionalSetName  \n"
                + " From HR_SalaryMonthAdditional A WITH(NOLOCK) \n "
                + " Left join HR_SalaryMonthAdditionalSet B WITH(NOLOCK) ON A.AdditionalSetID=B.ID \n "
                + " Left join System_Users U WITH(NOLOCK) ON A.UserID=U.UserID \n "
                + " Where 1=1  \n";

            if (Condition != "")
            {
                strsql += Condition;
            }

            // Orders by the row ID first, so B.OrderID only breaks ties on equal IDs.
            strsql += " Order by A.ID,B.OrderID \n";

            COSystemLib.DataSource.Query(strsql, null, Result);

            return Result;
        }
        /// <summary>
        /// 按维护顺序
        /// </summary>
        /// <returns>tbL</returns>
        public System.Data.DataTable QueryOrderBy(string Condition)
        {
            // Returns only active definitions (IsDel=0) in maintenance order, with ID breaking
            // ties between equal OrderID values.
            string strsql = "Select A.* From HR_SalaryMonthAdditionalSet A WITH(NOLOCK) \n" + " Where A.IsDel=0 \n";

            if (!string.IsNullOrEmpty(Condition))
                strsql += Condition;

            strsql += " Order By A.OrderID,A.ID \n";
            DataTable tbL = new DataTable();
            COSystemLib.DataSource.Query(strsql, null, tbL);
            return tbL;
        }
        /// <summary>
        /// 薪酬填报项目
        /// </summary>
        public System.Data.DataTable QueryAdditional(string Condition)
        {
            // Includes disabled definitions and adds a display label. IsDel 1 maps to '停用', and 0
            // or NULL maps to '启用'.
            string strsql = "Select A.*,Case When Isnull(IsDel,0)=1 then '停用' else '启用' end IsDelName \n"
                            + " From HR_SalaryMonthAdditionalSet A WITH(NOLOCK) \n"
                            + " Where 1=1 \n";

            if (!string.IsNullOrEmpty(Condition))
                strsql += Condition;

            strsql += " Order By A.OrderID,A.ID \n";
            DataTable tbL = new DataTable();
            COSystemLib.DataSource.Query(strsql, null, tbL);
            return tbL;
        }
        #endregion

        #region 操作
        /// <summary>
        /// 是否可用
        /// </summary>
        public COSystemLib.Base.ReturnCode Stop(long ID, long IsDel)
        {
            COSystemLib.Base.ReturnCode result = new COSystemLib.Base.ReturnCode();

            // Sets the enabled flag of a single definition through bound parameters. The long
            // IsDel value is bound as an Int parameter.
            string strsql = "Update HR_SalaryMonthAdditionalSet Set IsDel=@IsDel \n"
                            + " Where ID=@ID \n";

            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            pl.addParameter("@IsDel", SqlDbType.Int, 0, IsDel);

            result = COSystemLib.DataSource.Execute(strsql, pl);

            return result;
        }
        /// <summary>
        /// 删除
        /// </summary>
        public COSystemLib.Base.ReturnCode Del(long ID)
        {
            COSystemLib.Base.ReturnCode result = new COSystemLib.Base.ReturnCode();

            // Finds any stored salary row that refers to this definition. Because WHERE filters on
            // B.ID, the LEFT JOIN behaves as an inner join.
            string strsql = "Select 1 From HR_SalaryMonthAdditional A WITH(NOLOCK) \n"
                            + " LEFT JOIN HR_SalaryMonthAdditionalSet B WITH(NOLOCK) ON A.AdditionalSetID=B.ID \n"
                            + " Where B.ID=@ID \n";

            COSystemLib.Base.ParameterList plQuery = new COSystemLib.Base.ParameterList();
            plQuery.addParameter("@ID", SqlDbType.BigInt, 0, ID);

            DataTable tbl = new DataTable();
            COSystemLib.DataSource.Query(strsql, plQuery, tbl);
            if (tbl.Rows.Count > 0)
            {
                // The method returns before the DELETE, so a definition that is in use is never
                // removed.
                result.Code = -100;
                result.Summary = "该薪酬填报项已经被使用，不能删除！";
                return result;
            }

            COSystemLib.Base.ParameterList pl = new COSystemLib.Base.ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);

            // The usage check and the delete run as two separate statements, not as one
            // transaction.
            strsql = " DELETE FROM HR_SalaryMonthAdditionalSet WHERE ID =@ID \n";

            result = COSystemLib.DataSource.Execute(strsql, pl);

            return result;
        }

        /// <summary>
        /// 保存 
        /// </summary>
        public COSystemLib.Base.ReturnCode Save(string SaveString)
        {
            COSystemLib.Base.ReturnCode result = new COSystemLib.Base.ReturnCode();
            System.Text.StringBuilder strsql = new System.Text.StringBuilder();

            try
            {
                // Only the text before the first 'ζ' is used. If the string contains no 'ζ', the
                // whole string is used.
                string _SaveString = SaveString.Split('ζ')[0];

                // Turns the segment into a Hashtable that maps column names to values, which the
                // SQL builders below consume.
                Hashtable ht = COSystemLib.Base.PublicFunction.Str2HashTable(_SaveString);

                // The presence of an ID key decides between update and insert.
                if (ht["ID"] != null)
                {
                    long ID = COSystemLib.Base.PublicFuction.CNullToInt64(ht["ID"]);

                    // ID is removed so it is not written as a column, and it is passed to
                    // GetUpdateSql separately as the row key.
                    ht.Remove("ID");

                    strsql.Append(COSystemLib.Base.PublicFunction.GetUpdateSql(ht, "HR_SalaryMonthAdditionalSet", ID));
                }
                else
                {
                    if (ht["CreateUserID"] == null)
                    {
                        // On insert only, the creator defaults to the current system user when
                        // none is supplied.
                        ht.Add("CreateUserID", COSystemLib.Ado.SystemUsers.UserID.ToString());
                    }

                    if (ht["CreateDate"] == null)
                    {
                        // The date is stored as DateTime.Now.ToString(), which follows the current
                        // culture's format.
                        ht.Add("CreateDate", System.DateTime.Now.ToString());
                    }

                    strsql.Append(COSystemLib.Base.PublicFunction.GetInsertSql(ht, "HR_SalaryMonthAdditionalSet"));
                }

                // The statement runs only when SQL was built.
                if (strsql.Length > 0) result = COSystemLib.DataSource.Execute(strsql.ToString(), null);

            }
            catch (Exception ex)
            {
                // Any exception, including a null SaveString, is returned as code -100 with its
                // message instead of being thrown.
                result.Code = -100;
                result.Summary = ex.Message;
            }
            return result;
        }
        #endregion
    }
}
