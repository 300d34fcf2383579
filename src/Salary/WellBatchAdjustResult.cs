/*
 * Stages, saves, reads and clears the rows of a batch salary adjustment, keyed by a BPM task
 * number (TaskID) or by a GUID. Rows from the uploaded spreadsheet are inserted one at a time into
 * HR_SalaryUserWellFillTemp through Save. SaveAll then passes TaskID, GUID and the current user to
 * the stored procedure HR_SalaryUserWellAdjustResult_Save and returns whatever rows it yields. The
 * Query methods read HR_SalaryUserWellFill, with one row per person and salary column, and join
 * HR_SalaryWell for the column names. The TaskID/GUID overloads filter on whichever value is
 * non-empty, while the Condition overloads append caller SQL and keep only rows whose BPM task is
 * Running or Approved.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;
using COSystemLib.BPMWorkFlow;

namespace HumanResourceLib.Salary
{
    /// <summary>
    /// 薪资批量调整结果
    /// </summary>
    public class WellBatchAdjustResult : BusinessBase
    {
        /// 中间结果表HR_SalaryUserWellFill
        public WellBatchAdjustResult()
            : base("HR_SalaryUserWellFill")
        {
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlSafe(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example a'b becomes a''b. Null is returned unchanged, and concatenating null into
            // the query adds nothing, so a null filter value compares against ''.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 查询批量调整的结果
        /// </summary>
        /// <param name="TaskID">BPM流程号</param>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        public DataTable Query(string TaskID, string GUID)
        {
            /// 声明返回值
            DataTable dt = new DataTable();
            // The left join keeps fill rows whose WellID has no HR_SalaryWell match; their
            // WellName is null.
            string sSql = @"select A.*,B.WellName from HR_SalaryUserWellFill A WITH(NOLOCK) 
 Left join HR_SalaryWell B WITH(NOLOCK) ON A.WellID=B.ID 
 Where 1=1 
";
            // Only an empty string skips a filter. If both TaskID and GUID are empty, every row in
            // the table is returned.
            if (TaskID != "")
            {
                sSql += " AND A.TaskID='" + SqlSafe(TaskID) + "' ";
            }
            if (GUID != "")
            {
                sSql += " AND A.GUID='" + SqlSafe(GUID) + "' ";
            }
            // A.ID first, so rows come back in insertion order; B.OrderID only breaks ties.
            sSql += " Order by A.ID,B.OrderID ";
            DataSource.Query(sSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询批量调整的结果
        /// </summary>
        /// <param name="Condition">查询条件</param>
        public DataTable Query(string Condition)
        {
            /// 声明返回值
            DataTable dt = new DataTable();
            // Condition is appended directly after "Where 1=1", so it must begin with " AND ..."
            // and may refer to the aliases A, B, D and U. The inner join to BPMInstTasks in the
            // database named by BPMDBSetting.DBName drops every row whose task is missing or is
            // not in the Running or Approved state.
            string sSql = @"Select  A.*,B.WellName  
 From HR_SalaryUserWellFill A WITH(NOLOCK) 
 Left join HR_SalaryWell B WITH(NOLOCK) ON A.WellID=B.ID 
 Inner join " + BPMDBSetting.DBName + @"..BPMInstTasks D WITH(NOLOCK) ON A.TaskID = D.TaskID AND D.State in('Running','Approved') 
 Left join System_Users U WITH(NOLOCK) ON A.UserID=U.UserID 
 Where 1=1  
";
            if (Condition != "")
            {
                sSql += Condition;
            }
            sSql += " Order by A.ID,B.OrderID \n";
            DataSource.Query(sSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询批量调整的工资表列名称
        /// </summary>
        /// <param name="TaskID">BPM流程号</param>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        public DataTable QueryWellName(string TaskID, string GUID)
        {
            /// 声明返回值
            DataTable dt = new DataTable();
            // DISTINCT gives each salary column once, ordered by its configured OrderID, so it can
            // be used as a column header list. Fill rows with an unmatched WellID add one all-null
            // entry.
            string sSql = @"select DISTINCT B.ID,B.WellName,B.OrderID from HR_SalaryUserWellFill A WITH(NOLOCK) 
 Left join HR_SalaryWell B WITH(NOLOCK) ON A.WellID=B.ID 
 Where 1=1 
";
            if (TaskID != "")
            {
                sSql += " AND A.TaskID='" + SqlSafe(TaskID) + "' ";
            }
            if (GUID != "")
            {
                sSql += " AND A.GUID='" + SqlSafe(GUID) + "' ";
            }
            sSql += " Order by B.OrderID,B.ID ";
            DataSource.Query(sSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询批量调整的用户信息集合
        /// </summary>
        /// <param name="TaskID">BPM流程号</param>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        public DataTable QueryUser(string TaskID, string GUID)
        {
            /// 声明返回值
            DataTable dt = new DataTable();
            // Grouping by every per-person column collapses a person's per-column rows into one
            // row. If two rows of the same user differ in any grouped column, such as Remark, that
            // user appears twice.
            string sSql = @"Select TaskID,GUID,UserName,Departmentname,
 PostTitle,Remark,UserID,CertificateName,SocialPayDepartName,FundPayDepartName
 From HR_SalaryUserWellFill A WITH(NOLOCK) 
 Where 1=1 
";
            if (TaskID != "")
            {
                sSql += " AND A.TaskID='" + SqlSafe(TaskID) + "' ";
            }
            if (GUID != "")
            {
                sSql += " AND A.GUID='" + SqlSafe(GUID) + "' ";
            }
            sSql += @"GROUP BY TaskID,GUID,UserName,Departmentname,PostTitle,Remark,UserID,CertificateName, SocialPayDepartName,FundPayDepartName";
            // min(A.ID) orders people by their first inserted row, which keeps the upload order.
            sSql += " Order by min(A.ID) ";
            DataSource.Query(sSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询批量调整的用户信息集合
        /// </summary>
        /// <param name="TaskID">BPM流程号</param>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        /// <param name="PageSize">每页记录数</param>
        /// <param name="PageIndex">页码</param>
        public DataTable QueryUser(string TaskID, string GUID, int PageSize, int PageIndex)
        {
            var sColumns = " T.* ";
            string Condition = "";
            if (TaskID != "")
            {
                // The filters are built separately because they must go inside the derived table,
                // before its GROUP BY.
                Condition += " AND A.TaskID='" + SqlSafe(TaskID) + "' ";
            }
            if (GUID != "")
            {
                Condition += " AND A.GUID='" + SqlSafe(GUID) + "' ";
            }
            // MIN(A.ID) is exposed as ID so the paged query can sort the grouped rows by T.ID in
            // upload order.
            var sTables = @" (SELECT TaskID,GUID,UserName,Departmentname,MIN(A.ID) AS ID,
     PostTitle,Remark,UserID,CertificateName,SocialPayDepartName,FundPayDepartName 
     From HR_SalaryUserWellFill A WITH(NOLOCK) 
     WHERE 1=1 
" + Condition + @"     GROUP BY TaskID,GUID,UserName,Departmentname,PostTitle,Remark,UserID,CertificateName,SocialPayDepartName,FundPayDepartName 
 ) T 
";
            var sOrderBy = " T.ID ";
            int resulttype = 0;
            System.Data.DataTable dt = new System.Data.DataTable();
            // Paging is done by DataSource.Query_Page over derived table T. Its fifth argument is
            // empty, and resulttype is passed as 0.
            DataSource.Query_Page(sTables, sColumns, sOrderBy, "", PageSize, PageIndex, resulttype, out dt);
            return dt;
        }

        /// <summary>
        /// 查询批量调整的用户信息集合
        /// </summary>
        /// <param name="Condition">查询条件</param>
        public DataTable QueryUser(string Condition)
        {
            /// 声明返回值
            DataTable dt = new DataTable();
            // Unlike the TaskID/GUID overloads, CertificateName here comes from System_Users (U)
            // and not from the fill table. The join to BPMInstTasks limits the result to Running
            // or Approved tasks.
            string sSql = @" Select A.TaskID,A.GUID,A.UserName,A.Departmentname,
 A.PostTitle,A.Remark,A.UserID,U.CertificateName,SocialPayDepartName,FundPayDepartName
 From HR_SalaryUserWellFill A WITH(NOLOCK) 
 Inner join " + BPMDBSetting.DBName + @"..BPMInstTasks D WITH(NOLOCK) ON A.TaskID = D.TaskID AND D.State in('Running','Approved') 
 Left join System_Users U WITH(NOLOCK) ON A.UserID=U.UserID 
 Where 1=1 
";
            if (Condition != "")
            {
                sSql += Condition;
            }
            // GROUP BY is appended with no leading space, so a non-empty Condition must end in
            // whitespace.
            sSql += "GROUP BY A.TaskID,A.GUID,A.UserName,A.Departmentname,A.PostTitle,A.Remark,A.UserID,U.CertificateName,SocialPayDepartName,FundPayDepartName \n Order by min(A.ID) \n";
            DataSource.Query(sSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询批量调整的用户信息集合
        /// </summary>
        /// <param name="Condition">查询条件</param>
        /// <param name="PageSize">每页记录数</param>
        /// <param name="PageIndex">页码</param>
        public DataTable QueryUser(string Condition, int PageSize, int PageIndex)
        {
            var sColumns = " T.* ";
            // Same grouping as the TaskID/GUID paged overload, with the BPM state filter and the
            // System_Users join added. Condition goes between "WHERE 1=1" and the GROUP BY and
            // must start with " AND".
            var sTables = @" (SELECT A.TaskID,A.GUID,A.UserName,A.Departmentname,MIN(A.ID) AS ID,
     A.PostTitle,A.Remark,A.UserID,U.CertificateName,SocialPayDepartName,FundPayDepartName 
     From HR_SalaryUserWellFill A WITH(NOLOCK) 
     Inner join " + BPMDBSetting.DBName + @"..BPMInstTasks D WITH(NOLOCK) ON A.TaskID = D.TaskID AND D.State in('Running','Approved') 
     Left join System_Users U WITH(NOLOCK) ON A.UserID=U.UserID 
     WHERE 1=1 
" + Condition + @"     GROUP BY  A.TaskID,A.GUID,A.UserName,A.Departmentname,A.PostTitle,A.Remark,A.UserID,U.CertificateName,SocialPayDepartName,FundPayDepartName 
 ) T 
";
            var sOrderBy = " T.ID ";
            int resulttype = 0;
            System.Data.DataTable dt = new System.Data.DataTable();
            DataSource.Query_Page(sTables, sColumns, sOrderBy, "", PageSize, PageIndex, resulttype, out dt);
            return dt;
        }

        /// <summary>
        /// 保存批量调整将EXCEL的结果保存到中间表
        /// </summary>
        /// <param name="ht">Hashtable</param>
        public ReturnCode Save(Hashtable ht)
        {
            /// 定义返回值
            ReturnCode returnValue = new ReturnCode();

            // 增加一个用户创建的数据
            ht.Add("CreateUserID", SystemUsers.UserID);
            // Adding these keys changes the caller's Hashtable. Hashtable.Add throws if a key is
            // already present, so the same table cannot be passed to Save twice. The date is
            // written in the current culture's format.
            ht.Add("CreateDate", System.DateTime.Now.ToString());

            /// 声明保存的SQL
            System.Text.StringBuilder sSql = new System.Text.StringBuilder();
            // 新增数据到临时表
            sSql.Append(PublicFunction.GetInsertSql(ht, "HR_SalaryUserWellFillTemp"));
            // The insert goes to the Temp staging table, not the HR_SalaryUserWellFill table named
            // in the constructor. SaveAll is the step that moves the data on.
            returnValue = DataSource.Execute(sSql.ToString(), null);
            return returnValue;
        }

        /// <summary>
        /// 保存整个批量调整的结果
        /// </summary>
        /// <param name="TaskID">BPM流程号</param>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        public DataTable SaveAll(string TaskID, string GUID)
        {
            /// 声明保存的参数
            ParameterList parLs = new ParameterList();
            // The current user id is sent as BigInt; size 0 is passed for every parameter.
            parLs.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            parLs.addParameter("@TaskID", SqlDbType.VarChar, 0, TaskID);
            parLs.addParameter("@GUID", SqlDbType.VarChar, 0, GUID);

            /// 声明保存的SQL,存储过程名为：HR_SalaryUserWellAdjustResult_Save
            DataTable dt = new DataTable();
            DataSource.RunProc("HR_SalaryUserWellAdjustResult_Save", parLs, dt);
            return dt;
        }

        /// <summary>
        /// 删除薪资批量调整结果
        /// </summary>
        /// <param name="TaskID">BPM流程号</param>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        public ReturnCode Delete(string TaskID, string GUID)
        {
            // TaskID is applied whenever it is non-empty. GUID is added only when TaskID is empty
            // or "0". For example, TaskID "123" with GUID "x" deletes by TaskID alone, while
            // TaskID "0" with GUID "x" deletes where TaskID='0' AND GUID='x'. If both are empty,
            // the whole table is deleted.
            string sSql = "Delete from HR_SalaryUserWellFill Where 1=1";
            if (TaskID != "")
            {
                sSql += " AND TaskID='" + SqlSafe(TaskID) + "' ";
            }
            if ((TaskID == "" || TaskID == "0") && GUID != "")
            {
                sSql += " AND GUID='" + SqlSafe(GUID) + "' ";
            }
            ReturnCode returnValue = DataSource.Execute(sSql, null);
            return returnValue;
        }

        /// <summary>
        /// 删除薪资批量调整临时结果
        /// </summary>
        /// <param name="GUID">唯一编号,当TaskID为0时,使用此字段</param>
        public ReturnCode DeleteTemp(string GUID)
        {
            // An empty GUID leaves only "Where 1=1" and deletes every staged row.
            string sSql = "Delete from HR_SalaryUserWellFillTemp Where 1=1";
            if (GUID != "")
            {
                sSql += " AND GUID='" + SqlSafe(GUID) + "' ";
            }
            ReturnCode returnValue = DataSource.Execute(sSql, null);
            return returnValue;
        }
    }
}
