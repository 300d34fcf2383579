/*
 * Writes one row to System_EHR_OperationLog for the current user, storing the user's ID and host
 * address from SystemUsers with the caller's summary, type and business identifiers.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;

namespace HumanResourceLib.HumanInfo
{
    public class SystemEHRLog : BusinessBase
    {
        public SystemEHRLog() : base("System_EHR_OperationLog") { }

        /// <summary>
        /// 记录操作日志
        /// </summary>
        /// <param name="summary"></param>
        /// <param name="TypeID"></param>
        /// <param name="BusinessID"></param>
        /// <param name="TypeIDName"></param>
        /// <returns></returns>
        public COSystemLib.Base.ReturnCode add(string summary,string TypeID, string BusinessID,string TypeIDName)
        {
            ReturnCode result = new ReturnCode();
            // CreateTime comes from getdate() on the database server, not the application clock;
            // every other value is bound as a parameter.
            string sql = @"Insert Into System_EHR_OperationLog ( UserID ,Summary ,CreateTime ,TypeID ,IP ,BusinessID ,TypeIDName) values (@UserID,@Summary,getdate(),@TypeID,@IP,@BusinessID,@TypeIDName)";
           
            try
            {
                ParameterList pl = new ParameterList();
                pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, SystemUsers.UserID);
                pl.addParameter("@IP", System.Data.SqlDbType.VarChar, 0,SystemUsers.UserHostAddress);
                pl.addParameter("@Summary", System.Data.SqlDbType.VarChar, 0, summary);
                pl.addParameter("@TypeID", System.Data.SqlDbType.VarChar, 0, TypeID);
                pl.addParameter("@BusinessID", System.Data.SqlDbType.VarChar, 0, BusinessID);
                pl.addParameter("@TypeIDName", System.Data.SqlDbType.VarChar, 0, TypeIDName);

                return DataSource.Execute(sql, pl);
            }
            catch (Exception e)
            {
                // Exceptions from binding or executing become Code -999 with the message in
                // Summary, unlike the -100 used by the other classes.
                result.Summary = e.Message;
                result.Code = -999;
                return result;             
            }

        }
       
    }
}
