/*
 * Records data migration runs in HR_MigrationDataDetail and starts stored procedures on the
 * history database that move attendance or salary data, or delete migrated data. Add inserts a run
 * record and returns its new ID in Code; Update changes a record by ID; Query pages through
 * records with creator and deleter names. The procedure methods start their work on a background
 * task and return Code 100 at once, before the procedure has run.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Threading.Tasks;

namespace HumanResourceLib.HumanInfo
{
    public class HRMigrationData : BusinessBase
    {
        public HRMigrationData() : base("HR_MigrationDataDetail") { }
        public DataTable Query(string condition, int PageSize, int PageIndex)
        {
            string tablename = @" HR_MigrationDataDetail A WITH(NOLOCK) 
 LEFT JOIN System_Users B WITH(NOLOCK) ON A.CreateUserID=B.UserID 
 LEFT JOIN System_Users C WITH(NOLOCK) ON A.DeleteUserID=C.UserID 
";
            // Sattus 1 maps to failed, 2 to succeeded, and any other value, NULL included, to in
            // progress.
            string colname = @"A.*,CASE WHEN A.[Sattus]=1 THEN '迁移失败' 
 WHEN A.[Sattus]=2 THEN '迁移成功' ELSE '迁移中' END AS SattusName, 
 B.UserName AS CreateUserName,C.UserName AS DeleteUserName 
";
            string orderfield = " A.CreateTime ";
            DataTable dt = new DataTable();
            DataSource.Query_Page(tablename, colname, orderfield, condition, PageSize, PageIndex, 1, out dt);
            return dt;
        }
        /// <summary>
        /// 记录迁移记录
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Add(Hashtable ht)
        {
            ReturnCode result = new ReturnCode();
            StringBuilder Sql = new StringBuilder();
            try
            {
                // These keys are added to the caller's Hashtable, so a table that already holds
                // one makes Add throw, which ends as Code -100.
                ht.Add("CreateUserID", SystemUsers.UserID.ToString());
                ht.Add("UpdateUserID", SystemUsers.UserID.ToString());
                ht.Add("UpdateTime", DateTime.Now.ToString());
                Sql.Append(PublicFunction.GetInsertSql(ht, "HR_MigrationDataDetail"));
                // Reads back @ID, which the generated insert batch must define, so the new
                // record's ID returns as a one-row result.
                Sql.Append(" Select @ID AS ID ");

                DataTable dt = new DataTable();
                if (Sql.Length > 0) result = DataSource.Query(Sql.ToString(),null,dt);
                if (dt.Rows.Count > 0)
                {
                    // On success Code holds the new ID itself, ready to pass as MigrationID.
                    result.Code = PublicFuction.CNullToInt(dt.Rows[0]["ID"]);
                }
            }
            catch (Exception ex)
            {
                result.Code = -100;
                result.Summary = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Update(Hashtable ht)
        {
            ReturnCode result = new ReturnCode();
            StringBuilder Sql = new StringBuilder();
            try
            {
                // Without an ID key Sql stays empty, nothing runs, and the new ReturnCode is
                // returned untouched.
                if (ht["ID"] != null)
                {
                    long ID = PublicFuction.CNullToInt64(ht["ID"]);
                    // Removing ID keeps it out of the generated column list; the record is
                    // addressed by the separate ID argument.
                    ht.Remove("ID");

                    ht.Add("UpdateUserID", SystemUsers.UserID.ToString());
                    ht.Add("UpdateTime", DateTime.Now.ToString());
                    Sql.Append(PublicFunction.GetUpdateSql(ht, "HR_MigrationDataDetail", ID));                    
                }
               
                if (Sql.Length > 0) result = DataSource.Execute(Sql.ToString(),null);
            }
            catch (Exception ex)
            {
                result.Code = -100;
                result.Summary = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 考勤数据迁移
        /// </summary>
        /// <param name="MigrationID">迁移记录ID</param>
        /// <param name="MigrationDate">迁移日期</param>
        /// <param name="SDBName">主库名称</param>
        /// <returns></returns>
        public ReturnCode WorkCheckMigration(string MigrationID, string MigrationDate, string SDBName)
        {
            ReturnCode result = new ReturnCode();
            // The connection uses SysConfig.HistoryConnectionString instead of the class's
            // DataSource and is not opened here.
            SqlConnection cnn = new SqlConnection(SysConfig.HistoryConnectionString);

            ParameterList pl = new ParameterList();
            // MigrationID arrives as a string but is bound as BigInt, so it must hold a numeric ID
            // such as the Code returned by Add.
            pl.addParameter("@MigrationID", SqlDbType.BigInt, 0, MigrationID);
            pl.addParameter("@MigrationDate", SqlDbType.VarChar, 20, MigrationDate);
            pl.addParameter("@SDBName", SqlDbType.VarChar, 200, SDBName);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable dt = new DataTable();

            // Code 100 is returned unconditionally; the procedure's outcome, its result table and
            // any exception it throws are never seen here.
            result.Code = 100;
            // StartNew does not wait: the lambda captures cnn, pl and dt and may run RunProc after
            // this method has returned.
            Task.Factory.StartNew(() => new Database().RunProc(cnn, "HR_WorkCheck_Migration", pl, dt));
           
            return result;
        }

        /// <summary>
        /// 薪资数据迁移
        /// </summary>
        /// <param name="MigrationID">迁移记录ID</param>
        /// <param name="MigrationDate">迁移日期</param>
        /// <param name="SDBName">主库名称</param>
        /// <returns></returns>
        public ReturnCode SalaryMigration(string MigrationID, string MigrationDate, string SDBName)
        {
            ReturnCode result = new ReturnCode();
            SqlConnection cnn = new SqlConnection(SysConfig.HistoryConnectionString);

            ParameterList pl = new ParameterList();
            pl.addParameter("@MigrationID", SqlDbType.BigInt, 0, MigrationID);
            pl.addParameter("@MigrationDate", SqlDbType.VarChar, 20, MigrationDate);
            pl.addParameter("@SDBName", SqlDbType.VarChar, 200, SDBName);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            DataTable dt = new DataTable();

            result.Code = 100;
            Task.Factory.StartNew(() => new Database().RunProc(cnn, "HR_Salary_Migration", pl, dt));
            return result;
        }

        /// <summary>
        /// 迁移数据删除
        /// </summary>
        /// <param name="MigrationID">迁移记录ID</param>
        /// <param name="MigrationDate">迁移日期</param>
        /// <param name="TypeID">考勤或工资</param>
        /// <returns></returns>
        public ReturnCode MigrationDel(string MigrationID, string MigrationDate, string TypeID)
        {
            ReturnCode result = new ReturnCode();
            SqlConnection cnn = new SqlConnection(SysConfig.HistoryConnectionString);

            ParameterList pl = new ParameterList();
            pl.addParameter("@MigrationID", SqlDbType.BigInt, 0, MigrationID);
            pl.addParameter("@MigrationDate", SqlDbType.VarChar, 20, MigrationDate);
            // TypeID takes the place of SDBName; the procedure, not this method, interprets it.
            pl.addParameter("@TypeID", SqlDbType.VarChar, 20, TypeID);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            DataTable dt = new DataTable();

            result.Code = 100;
            Task.Factory.StartNew(() => new Database().RunProc(cnn, "HR_Migration_Del", pl, dt));
            return result;
        }

    }
}
