/*
 * Maintains salary cost items in HR_SalaryOverallCost, and each item's name is also a Money column
 * on the wide table HR_SalaryTotalOverallCost, which holds one cost row per department and start
 * date. Save creates or renames that column when an item is saved, and Del drops the column, with
 * its default constraint, before deleting the item and its per-user values. SaveDep and Delete
 * keep an IsMax flag on department rows: a new row takes the flag from its department's other
 * rows, and deleting a row passes the flag to the latest remaining one. The paged Query overloads
 * and QueryLog show only departments granted to the current user, or list users for a salary
 * month. Most queries append a caller-supplied Condition fragment after "Where 1=1", so the
 * fragment must begin with a connective such as AND.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;

namespace HumanResourceLib.Salary
{
    /// <summary>
    /// 薪资总体成本
    /// </summary>
    public class SalaryOverallCost : BusinessBase
    {
        /// <summary>
        /// Passes HR_SalaryOverallCost to BusinessBase; every method below still names its own
        /// tables in its SQL.
        /// </summary>
        public SalaryOverallCost()
            : base("HR_SalaryOverallCost")
        {
        }

        #region OverAllCost

        /// <summary>
        /// 查询总体成本
        /// </summary>
        /// <param name="Condition">Condition</param>
        /// <returns></returns>
        public DataTable QueryOverallCost(string Condition)
        {

            // Condition is spliced straight after "Where 1=1" with no separator, so it must start
            // with AND or OR, and it may use aliases A and B.
            string _Sql = @"Select A.*,B.DepartmentName,B.AncestorName 
 From HR_SalaryTotalOverallCost A WITH(NOLOCK) 
 left join System_Department B WITH(NOLOCK) on a.DepartmentID=B.DepartmentID 
 Where 1=1 
";
            // A null or empty Condition returns every department cost row, ordered by ID.
            if (!string.IsNullOrEmpty(Condition))
                _Sql = _Sql + Condition;
            _Sql = _Sql + " Order By A.ID \n";
            DataTable _dt = new DataTable();
            // No parameters are passed, so any values in Condition must already be written into
            // the fragment as literal text.
            DataSource.Query(_Sql, null, _dt);
            return _dt;
        }


        /// <summary>
        /// 新增记录，并纪录日志
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode addlog(Hashtable ht)
        {

            ReturnCode _ret = new ReturnCode();
            StringBuilder _sql = new StringBuilder();
            // Hashtable.Add throws ArgumentException if the caller already put UserID or
            // OperatorDate in ht, and the caller's table keeps both added keys afterwards.
            ht.Add("UserID", SystemUsers.UserID);
            ht.Add("OperatorDate", System.DateTime.Now.ToString());
            _sql.Append(PublicFunction.GetInsertSql(ht, "HR_SalaryOverallCostLog"));
            _sql.Append("\n");
            if (_sql.Length > 0)
                _ret = DataSource.Execute(_sql.ToString());
            return _ret;

        }


        /// <summary>
        /// Removes one department cost row and first hands the IsMax flag to that department's
        /// latest remaining row.
        /// </summary>
        public ReturnCode Delete(long ID)
        {
            ReturnCode _ret = new ReturnCode();
            ParameterList _pl = new ParameterList();
            _pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            // The department is read before the DELETE, because the row's DepartmentID can't be
            // found once it is gone. Example: department X has row 5 dated January and row 6 dated
            // March, and row 6 is deleted; the latest date among rows other than 6 is January, so
            // row 5 gets ismax=1, and then row 6 is deleted. Every row sharing that latest date
            // gets the flag. If the deleted row was the department's only row, MAX returns NULL,
            // no row matches, and only the DELETE has an effect.
            string _sql = @" 
                    Declare @DepID varchar(20)
                    select @DepID=DepartmentID FROM HR_SalaryTotalOverallCost where id=@ID
                    update A set ismax=1 from HR_SalaryTotalOverallCost a 
                    where A.DepartmentID=@DepID AND StartDate=( select MAX(StartDate) from HR_SalaryTotalOverallCost where id<>@ID and DepartmentID=@DepID )
                    DELETE FROM HR_SalaryTotalOverallCost WHERE ID =@ID ";
            _ret = DataSource.Execute(_sql, _pl);
            return _ret;

        }

        #endregion 

        /// <summary>
        /// 设置启用和停用状态
        /// </summary>
        /// <param name="ID">ID</param>
        /// <param name="Status">Status</param>
        /// <returns></returns>
        public ReturnCode Stop(long ID, long Status)
        {
            ReturnCode _ret = new ReturnCode();
            // Changes the Status of one cost item; the listing queries show status 1 as enabled
            // and a status of 0 or NULL as disabled.
            string _sql = @"Update HR_SalaryOverallCost Set Status=@Status 
 Where ID=@ID 
";
            ParameterList _pl = new ParameterList();
            _pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            _pl.addParameter("@Status", System.Data.SqlDbType.Int, 0, Status);
            _ret = DataSource.Execute(_sql, _pl);

            return _ret;
        }

        /// <summary>
        /// 获取启用的总体成本项目
        /// </summary>
        /// <param name="Condition">Condition</param>
        /// <returns></returns>
        public DataTable QueryOrderByAll(string Condition)
        {

            // Only enabled items (Status=1) are returned, so StatusName here is always the enabled
            // label.
            string _Sql = @"Select A.*,case when a.Status=1 then '启用' when isnull(a.Status,0)=0 then '停用' end as StatusName 
 From HR_SalaryOverallCost A WITH(NOLOCK) 
 Where a.Status=1 
";
            if (!string.IsNullOrEmpty(Condition))
                _Sql = _Sql + Condition;
            // Items are sorted by their display OrderID, and ID breaks ties so the order is the
            // same on every call.
            _Sql = _Sql + " Order By A.OrderID,A.ID \n";
            DataTable _dt = new DataTable();
            DataSource.Query(_Sql, null, _dt);
            return _dt;
        }

        /// <summary>
        /// 获取条件下的所有费用项目
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryAllOverallCost(string Condition)
        {

            // All items are returned whatever their status; a Status other than 0, 1 or NULL
            // matches neither CASE branch and gives a NULL StatusName.
            string _Sql = @"Select A.*,case when a.Status=1 then '启用' when isnull(a.Status,0)=0 then '停用' end as StatusName 
 From HR_SalaryOverallCost A WITH(NOLOCK) 
 Where 1=1 
";
            if (!string.IsNullOrEmpty(Condition))
                _Sql = _Sql + Condition;
            _Sql = _Sql + " Order By A.OrderID,A.ID \n";
            DataTable _dt = new DataTable();
            DataSource.Query(_Sql, null, _dt);
            return _dt;
        }

        /// <summary>
        /// 状态
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Status"></param>
        /// <returns></returns>
        public ReturnCode SetStatus(string ID, string Status)
        {
            ReturnCode _ret = new ReturnCode();

            // The update and the operation-log insert run in one batch, so each status change is
            // logged with the current user's ID and host address.
            string _Sql = " Update HR_SalaryOverallCost Set Status=@Status where ID=@ID \n";
            _Sql = _Sql + @"INSERT INTO System_OperationLog(UserID,Summary,OperatorDate,IP)
                    SELECT @UserID,'费用项目ID:'+@ID+',状态改为:'+@Status,GETDATE(),@IP " + "\n";
            ParameterList _pl = new ParameterList();
            _pl.addParameter("@ID", System.Data.SqlDbType.VarChar, 0, ID);
            _pl.addParameter("@Status", System.Data.SqlDbType.VarChar, 0, Status);
            _pl.addParameter("@UserID", System.Data.SqlDbType.VarChar, 0, SystemUsers.UserID.ToString());
            _pl.addParameter("@IP", System.Data.SqlDbType.VarChar, 0, SystemUsers.UserHostAddress);
            _ret = DataSource.Execute(_Sql, _pl);
            return _ret;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="OverallCostID"></param>
        /// <returns></returns>
        public ReturnCode Del(Int64 OverallCostID)
        {
            // Finds the item's name, and if HR_SalaryTotalOverallCost has a column of that name,
            // looks up the column's default constraint through sysColumns.cdefault. SQL Server
            // won't drop a column while a default constraint still references it, so the
            // constraint is dropped first. When the column has no default, object_name returns
            // NULL, the test @name!='' isn't true, and only the column is dropped. The per-user
            // values and the item row are then deleted. For an unknown ID, @OverallCostName is
            // NULL, the exists check fails, and both deletes affect no rows.
            string _Sql = @"Declare @OverallCostName varchar(200),@name varchar(300) 
 Select @OverallCostName=OverallCostName From HR_SalaryOverallCost Where ID=@OverallCostID 
if exists( 
	select 1 from sysobjects a left join sysColumns b on a.id=b.id 
	where a.name='HR_SalaryTotalOverallCost' and b.name=@OverallCostName  
) 
 begin 
 select @name=object_name(cdefault) from sysobjects a 
  left join sysColumns b on a.id=b.id 
	    where a.name='HR_SalaryTotalOverallCost' and b.name=@OverallCostName
 if(@name!='')
   begin 
	    exec ('alter table HR_SalaryTotalOverallCost drop CONSTRAINT '+ QUOTENAME(@name)) 
   end  
	exec ('alter table HR_SalaryTotalOverallCost  
	drop column '+QUOTENAME(@OverallCostName)+'  ') 
end 
Delete From HR_SalaryUserOverallCost Where OverallCostID=@OverallCostID 
Delete From HR_SalaryOverallCost Where ID=@OverallCostID 
";
            ParameterList _pl = new ParameterList();
            _pl.addParameter("@OverallCostID", System.Data.SqlDbType.BigInt, 0, OverallCostID);
            return DataSource.Execute(_Sql, _pl);

        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="SaveString"></param>
        /// <returns></returns>
        public ReturnCode Save(string SaveString)
        {
            ReturnCode _ret = new ReturnCode();

            StringBuilder _sql = new StringBuilder();
            // @OldOverallCostName stays NULL for a new item; that NULL is what later sends the
            // batch to the add-column branch.
            _sql.Append("Declare @OverallCostID bigint,@OldOverallCostName varchar(2000) \n");
            try
            {
                String[] _string;
                // Only the first 'ζ'-separated segment is used. Split always returns at least one
                // element, so index 0 exists even when the string has no separator.
                _string = SaveString.Split('ζ');
                Hashtable _ht;
                _ht = PublicFunction.Str2HashTable(_string[0]);
                // If the field table holds an ID key, the item is updated; otherwise it is
                // inserted.
                if (_ht["ID"] != null)
                {
                    // _ID is written into the SQL as a number, and it is removed from the table so
                    // it isn't part of the updated column list.
                    long _ID = PublicFuction.CNullToInt64(_ht["ID"]); _ht.Remove("ID");
                    _sql.Append("Select @OverallCostID=" + _ID + " \n");
                    // The old name must be captured before the UPDATE that follows, because the
                    // UPDATE may overwrite OverallCostName.
                    _sql.Append("Select @OldOverallCostName='HR_SalaryTotalOverallCost.'+QUOTENAME(OverallCostName) From HR_SalaryOverallCost Where ID=@OverallCostID \n");
                    _sql.Append(PublicFunction.GetUpdateSql(_ht, "HR_SalaryOverallCost", _ID));
                }
                else
                {
                    _sql.Append(PublicFunction.GetInsertSql(_ht, "HR_SalaryOverallCost"));
                    // SCOPE_IDENTITY returns the identity value from the INSERT just added to this
                    // same batch, which links the new item to its column.
                    _sql.Append("Select @OverallCostID=SCOPE_IDENTITY() \n");
                }
                // Example: an item renamed from Bonus to Subsidy gives @Old
                // 'HR_SalaryTotalOverallCost.[Bonus]'. Column Bonus exists and differs from
                // Subsidy, so sp_rename renames it and its values are kept. A new item has a NULL
                // old name, so the Else branch adds [Subsidy] as Money default 0 if it is missing.
                // If the name is unchanged, the rename test fails, the column already exists, and
                // nothing changes. If the old column is missing, a new column is added.
                _sql.Append(@"Declare @OverallCostName varchar(200)
Select @OverallCostName=OverallCostName From HR_SalaryOverallCost Where ID=@OverallCostID 
if(@OldOverallCostName Is Not Null) AND exists( 
	select 1 from sysobjects a left join sysColumns b on a.id=b.id 
	where a.name='HR_SalaryTotalOverallCost' and 'HR_SalaryTotalOverallCost.'+QUOTENAME(b.name)=@OldOverallCostName and b.name<>@OverallCostName  
) 
Begin 
  EXEC  sp_rename   @OldOverallCostName,   @OverallCostName,   'COLUMN '  End 
Else 
Begin 
if Not exists( 
	select 1 from sysobjects a left join sysColumns b on a.id=b.id 
	where a.name='HR_SalaryTotalOverallCost' and b.name=@OverallCostName  
) 
 begin 
	exec ('alter table HR_SalaryTotalOverallCost  
	add '+QUOTENAME(@OverallCostName)+' Money default(0)  ') 
end 
end 
");             //新增列名
                _sql.Append("\n");
                if (_sql.Length > 0)
                    _ret = DataSource.Execute(_sql.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions raised while building or running the batch do not propagate; they
                // come back as Code -100 with the exception message.
                _ret.Code = -100;
                _ret.Summary = ex.Message;
            }

            return _ret;
        }

        /// <summary>
        /// 薪资计算-总体成本(根据汇总表查询)
        /// </summary>
        /// <param name="condition">where连接条件</param>
        /// <param name="condition1">职位连接语句</param>
        /// <param name="SalaryMonth">薪资月份</param>
        /// <param name="pageSize"></param>
        /// <param name="currentPage"></param>
        /// <param name="orderby"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable Query(string condition, string condition1, string SalaryMonth, int pageSize, int currentPage, string orderby, out int totalCount)
        {
            // The default ordering uses the inner-query aliases d, p1 and p2, so any
            // caller-supplied orderby must also use the inner aliases.
            orderby = string.IsNullOrEmpty(orderby) ? " d.orderstr,p1.orderid,p2.orderid " : orderby;


            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select * from ");
            _sb.AppendLine("(");
            // currentPage counts from zero. Example: pageSize 20 and currentPage 2 give rowIndex
            // 41 to 60.
            _sb.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
            _sb.AppendLine("         A.*,C.UserName,D.DepartmentName,D.AncestorName,D.DepartmentID, ");
            _sb.AppendLine("         c.workdate,c.PostTitle,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName ");
            // The derived table gives one row per distinct user, SalaryMonth and PayMonth, and
            // condition filters those rows through alias A.
            _sb.AppendLine("     from( select distinct a.userid,a.SalaryMonth,a.PayMonth from HR_SalaryMonthAdditional A WITH(NOLOCK)) a ");
            _sb.AppendLine("     left JOIN System_Users C  WITH(NOLOCK) ON A.UserID=C.UserID ");
            _sb.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
            _sb.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
            _sb.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
            _sb.AppendLine("     where 1=1 " + condition);
            _sb.AppendLine(") mail");
            _sb.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));


            _sb.AppendLine(" ");
            // Counts distinct users, not distinct (user, SalaryMonth, PayMonth) rows, so it agrees
            // with the paged rows when condition leaves one month per user.
            _sb.AppendLine("select COUNT(distinct A.userid ) ");


            _sb.AppendLine("     from HR_SalaryMonthAdditional A WITH(NOLOCK) ");
            _sb.AppendLine("     left JOIN System_Users C  WITH(NOLOCK) ON A.UserID=C.UserID ");
            _sb.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
            _sb.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
            _sb.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
            _sb.AppendLine("     where 1=1 " + condition);

            DataSet ds = new DataSet();
            // The batch returns two result sets: the page in Tables[0] and the count in Tables[1].
            DataSource.Query(_sb.ToString(), ds);
            DataTable _dt = ds.Tables[0];

            // An empty page makes the method list users from System_Users instead. A page past the
            // end of the salary data also gives zero rows, so it triggers this fallback as well.
            if (_dt.Rows.Count <= 0 || _dt == null)
            {
                DataSet _ds = new DataSet();
                StringBuilder _sb1 = new StringBuilder();
                _sb1.AppendLine("select * from ");
                _sb1.AppendLine("(");
                _sb1.AppendLine("	    select row_number()over (order by " + orderby + ") rowIndex,");
                // SalaryMonth is formatted as yyyy-MM by CNullToDate and written as a constant
                // column, so every listed user shows the requested month.
                _sb1.AppendLine("         c.UserID,'" + PublicFuction.CNullToDate(SalaryMonth, "yyyy-MM") + "' as SalaryMonth,C.UserName,D.DepartmentName,D.AncestorName,D.DepartmentID,");
                _sb1.AppendLine("         c.workdate,c.PostTitle,p1.ParamValueName as PostName,p2.ParamValueName as BusinessName ");
                _sb1.AppendLine("     from System_Users C  WITH(NOLOCK) ");

                _sb1.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
                _sb1.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
                _sb1.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
                // condition1 can use only aliases C, D, p1 and p2, because this query has no alias
                // A.
                _sb1.AppendLine("     where 1=1 " + condition1);
                _sb1.AppendLine(") mail");
                _sb1.AppendLine("where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));

                _sb1.AppendLine(" ");
                _sb1.AppendLine("select COUNT(C.userid ) ");

                _sb1.AppendLine("     from System_Users C  WITH(NOLOCK) ");
                _sb1.AppendLine("     LEFT JOIN System_Department D WITH(NOLOCK) ON C.DepartmentID=D.DepartmentID ");
                _sb1.AppendLine("     LEFT JOIN System_ParamValue p1 WITH(NOLOCK) ON c.post=p1.paramvalue and p1.ParamTypeID='30' ");
                _sb1.AppendLine("     LEFT JOIN System_ParamValue p2 WITH(NOLOCK) ON c.Business=p2.paramvalue and p2.ParamTypeID='10400501' ");
                _sb1.AppendLine("     where 1=1 " + condition1);

                DataSource.Query(_sb1.ToString(), _ds);
                _dt = _ds.Tables[0];
                totalCount = PublicFuction.CNullToInt(_ds.Tables[1].Rows[0][0]);
            }
            else
            {
                totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            }


            return _dt;
        }


        /// <summary>
        /// 薪资计算-总体成本(根据成本参数查询)
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="pageSize"></param>
        /// <param name="currentPage"></param>
        /// <param name="orderby"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable Query(string condition, int pageSize, int currentPage, string orderby, out int totalCount)
        {
            // This overload pages department cost rows, not users; by default it sorts by
            // department OrderID, newest StartDate first.
            orderby = string.IsNullOrEmpty(orderby) ? " B.OrderID,A.StartDate desc" : orderby;

            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select * from ");
            _sb.AppendLine("(");
            _sb.AppendLine("	 select row_number()over (order by " + orderby + ") rowIndex,");
            _sb.AppendLine("  a.*,B.DepartmentName,B.AncestorName,B.OrderID ");
            _sb.AppendLine("  From HR_SalaryTotalOverallCost A WITH(NOLOCK)  ");
            _sb.AppendLine("  LEFT JOIN System_Department B WITH(NOLOCK) on a.DepartmentID=B.DepartmentID ");
            // The inner join keeps only departments granted to the current user in
            // System_UserDepartmentRight; a user with no grants gets an empty page and a count of
            // 0.
            _sb.AppendLine("  Inner Join System_UserDepartmentRight DR ON DR.UserID=" + SystemUsers.UserID + " And DR.DepartmentID = A.DepartmentID  ");
            _sb.AppendLine("  where 1=1 " + (!string.IsNullOrEmpty(condition) ? condition : ""));
            _sb.AppendLine(" ) mail");
            _sb.AppendLine(" where mail.rowIndex between " + (pageSize * currentPage + 1) + " and  " + (pageSize * (currentPage + 1)));
            _sb.AppendLine(" ");
            // The count uses the same joins and condition as the page, so totalCount matches the
            // rows available for paging.
            _sb.AppendLine("  select COUNT(a.DepartmentID) as totalCount ");
            _sb.AppendLine("  From HR_SalaryTotalOverallCost A WITH(NOLOCK)  ");
            _sb.AppendLine("  LEFT JOIN System_Department B WITH(NOLOCK) on a.DepartmentID=B.DepartmentID ");
            _sb.AppendLine("  Inner Join System_UserDepartmentRight DR ON DR.UserID=" + SystemUsers.UserID + " And DR.DepartmentID = A.DepartmentID  ");
            _sb.AppendLine("  where 1=1 " + (!string.IsNullOrEmpty(condition) ? condition : ""));

            DataSet ds = new DataSet();
            DataSource.Query(_sb.ToString(), ds);
            DataTable _dt = ds.Tables[0];
            totalCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);

            return _dt;
        }



        /// <summary>
        /// 薪资计算-保存部门总体成本
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode SaveDep(Hashtable ht)
        {
            ReturnCode _ret = new ReturnCode();
            StringBuilder _sql = new StringBuilder();
            try
            {
                // An ID of "0" is treated like a missing ID, so new rows can send 0 instead of
                // leaving the key out.
                if (ht["ID"] != null && PublicFuction.CNullToStr(ht["ID"]) != "0")
                {
                    //修改
                    long _ID = PublicFuction.CNullToInt64(ht["ID"]);
                    // The ID is removed so it isn't written as a column; GetUpdateSql receives it
                    // separately as _ID.
                    ht.Remove("ID");
                    // Hashtable.Add throws if the caller already supplied these audit keys, and
                    // the caller's table keeps the added keys afterwards.
                    ht.Add("UpdateTime", System.DateTime.Now.ToString());
                    ht.Add("UpdateUserId", SystemUsers.UserID.ToString());
                    _sql.Append(PublicFunction.GetUpdateSql(ht, "HR_SalaryTotalOverallCost", _ID));
                }
                else
                {
                    // Hashtable.Remove does nothing when the key is absent, so this is harmless
                    // when ID was never sent.
                    ht.Remove("ID");

                    ht.Add("UpdateTime", System.DateTime.Now.ToString());
                    ht.Add("UpdateUserId", SystemUsers.UserID.ToString());
                    ht.Add("CreateTime", System.DateTime.Now.ToString());
                    ht.Add("CreateUserID", SystemUsers.UserID.ToString());
                    // A new row starts as its department's IsMax row, and the statement below
                    // clears the flag on the department's other rows.
                    ht.Add("IsMax", 1);
                    _sql.Append(PublicFunction.GetInsertSql(ht, "HR_SalaryTotalOverallCost"));
                    // DepartmentID is placed inside IN(...), so a comma-separated list of IDs
                    // would clear the flag in every listed department, for rows other than @ID.
                    _sql.Append(" update HR_SalaryTotalOverallCost set ismax=0 where id<>@ID AND departmentid IN (" + PublicFuction.CNullToStr(ht["DepartmentID"]) + ")");
                    //增加
                }

                if (_sql.Length > 0)
                    _ret = DataSource.Execute(_sql.ToString());
            }
            catch (Exception ex)
            {
                _ret.Code = -100;
                _ret.Summary = ex.Message;
            }


            return _ret;
        }

        public DataTable LastOverall(string Condition)
        {
            // Returns at most the one row with the latest StartDate that matches Condition; rows
            // with the same date are returned in no fixed order, and no match gives an empty
            // table.
            string _Sql = @" Select top 1 A.* 
 From HR_SalaryTotalOverallCost A WITH(NOLOCK) 
 Where 1=1 
";
            if (!string.IsNullOrEmpty(Condition))
                _Sql = _Sql + Condition;
            _Sql = _Sql + " Order By A.StartDate desc \n";
            DataTable _dt = new DataTable();
            DataSource.Query(_Sql, null, _dt);
            return _dt;
        }

        /// <summary>
        /// 总体成本是否存在
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public bool IsExists(string Condition)
        {

            // Reuses QueryOrderByAll, so only enabled items (Status=1) count; an empty Condition
            // returns false without querying.
            DataTable _dt = new DataTable();
            if (!string.IsNullOrEmpty(Condition))
            {
                _dt = this.QueryOrderByAll(Condition);
                if (_dt.Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// 查询总体成本数据的修改日志
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="PageSize">每页大小</param>
        /// <param name="PageIndex">当前页索引</param>
        /// <returns></returns>
        public DataTable QueryLog(string Condition, int PageSize, int PageIndex)
        {
            string _Fields = @" A.*,B.DepartmentName,B.AncestorName,su.UserName
";
            // Log rows link to departments through BusinessID, and only departments granted to the
            // current user are shown.
            string _TableName = @" HR_SalaryOverallCostLog A WITH(NOLOCK) 
 left join System_Department B WITH(NOLOCK) on a.BusinessID=B.DepartmentID 
 left join System_Users SU WITH(NOLOCK) on a.UserID=su.UserID 
 Inner Join System_UserDepartmentRight DR ON DR.UserID=" + SystemUsers.UserID + @" And DR.DepartmentID = A.BusinessID  
";
            // The log is sorted by OperatorDate in ascending order, oldest entry first.
            string _OrderByString = " A.OperatorDate ";
            int _Sql_Option = 1;
            DataTable _dt = new DataTable();
            DataSource.Query_Page(_TableName, _Fields, _OrderByString, Condition, PageSize, PageIndex, _Sql_Option, out _dt);
            return _dt;
        }

    }
}
