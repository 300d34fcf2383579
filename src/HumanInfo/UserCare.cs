/*
 * Manages reminder settings in System_RemindSet (lookup, insert, update, delete) and reads
 * per-user reminders through stored procedures. The current user's ID from SystemUsers is stamped
 * as the audit user on writes and bound as @UserID for the settings procedure. SetNoRemind changes
 * System_RemindUser_Number, a different table from the one the class is built on.
 */
using System;
using System.Collections;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;

namespace HumanResourceLib.HumanInfo
{
    public class UserCare : BusinessBase
    {
        public UserCare() : base("System_RemindSet") { }
       
        /// <summary>
        /// 提醒设置查询
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public DataTable Query(Hashtable ht)
        {
            ParameterList pl = new ParameterList();
            // The converted list replaces the empty one created above, and @UserID is added on top
            // of whatever ht supplied.
            pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,SystemUsers.UserID);

            DataTable dt = new DataTable();
            DataSource.RunProc("HR_UserCareRemind_Query", pl, dt);
            return dt;
            
        }
        
        /// <summary>
        /// 提醒设置查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            string Sql = "SELECT A.* FROM System_RemindSet A WITH(NOLOCK) WHERE 1=1";
            if (Condition != "")
            {
                // Condition must start with " AND"; there is no ORDER BY, so row order is not
                // fixed.
                Sql += Condition;
            }
            DataTable dt = new DataTable();
            DataSource.Query(Sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Add(Hashtable ht)
        {
            // Audit values are added as typed objects, not strings, and go through GetInsertSql1;
            // an existing key makes Hashtable.Add throw, and no try block catches it here.
            ht.Add("CreateUserID", SystemUsers.UserID);
            ht.Add("CreateTime", System.DateTime.Now);
            ht.Add("UpdateUserID", SystemUsers.UserID);
            ht.Add("UpdateTime", System.DateTime.Now);

            string Sql = COSystemLib.Base.PublicFunction.GetInsertSql1(ht, "System_RemindSet");
            ReturnCode result = DataSource.Execute(Sql.ToString(),null);
            return result;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Edit(Hashtable ht, long ID)
        {
            ReturnCode result = new ReturnCode();
            
            ht.Add("UpdateUserID", SystemUsers.UserID);
            ht.Add("UpdateTime", System.DateTime.Now);

            string Sql = COSystemLib.Base.PublicFunction.GetUpdateSql(ht, "System_RemindSet", ID);
            DataTable dt = new DataTable();
            // The update runs through DataSource.Query into a throwaway table, and its ReturnCode
            // is returned as is.
            result = DataSource.Query(Sql.ToString(), null, dt);
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="IDS"></param>
        /// <returns></returns>
        public ReturnCode Delete(string IDS)
        {
            // Null is treated as empty. Each comma-separated entry becomes its own trimmed
            // parameter: "3, 8" binds @IDS0="3" and @IDS1="8" for IN(@IDS0,@IDS1); an empty string
            // still yields one parameter holding "".
            string[] idList = (IDS ?? "").Split(',');
            string[] idParams = new string[idList.Length];
            COSystemLib.Base.ParameterList pl = new ParameterList();
            for (int i = 0; i < idList.Length; i++)
            {
                idParams[i] = "@IDS" + i;
                pl.addParameter(idParams[i], System.Data.SqlDbType.VarChar, 0, idList[i].Trim());
            }
            string sql = "Delete FROM System_RemindSet WHERE ID IN(" + string.Join(",", idParams) + ")";

            ReturnCode result = new ReturnCode();        
            result = DataSource.Execute(sql,pl);
            return result;
        }
        /// <summary>
        /// 查询用户关怀提醒
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable UserRemindQuery(string UserID)
        {
            ParameterList pl = new ParameterList();
            // UserID is bound as VarChar here, unlike the BigInt current-user ID in
            // Query(Hashtable).
            pl.addParameter("@UserID", System.Data.SqlDbType.VarChar, 0, UserID);

            DataTable dt = new DataTable();
            DataSource.RunProc("HR_UserRemind_Query", pl, dt);
            return dt;
        }

        /// <summary>
        /// 设置不提醒
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ReturnCode SetNoRemind(string ID)
        {
            // Only the row with the given ID changes; IsRemind is set to 1 to stop that reminder.
            string sql = "Update System_RemindUser_Number Set IsRemind=1 WHERE ID=@ID";
            COSystemLib.Base.ParameterList pl = new ParameterList();
            pl.addParameter("@ID", System.Data.SqlDbType.VarChar, 0, ID);

            ReturnCode result = new ReturnCode();
            result = DataSource.Execute(sql, pl);
            return result;
        }

       
    }
}
