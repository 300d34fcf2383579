/*
 * Pushes the attendance, shift-schedule and attendance-summary data of one audit flow to an
 * external EHR web API. PushWorkCheckInfo records a "syncing" status with code 2, starts
 * SyncWorkCheckInfo on a background task and returns at once. SyncWorkCheckInfo loads three tables
 * through WorkCheckAudit.WorkCheckQuery and wraps each in a WorkCheckInfo envelope with funcId 15,
 * 14 or 13. It posts them in that order to the PutData endpoint through ResultVal. Each envelope
 * carries a token from the static token property, which AccToken fetches from the StartSession
 * endpoint and caches for five minutes in static fields shared by all instances and threads. The
 * outcome is stored through WorkCheckAudit.InsertLog as 1 for success or -100 for failure, and
 * each step is also logged through JobSeeker.InsertEHRLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using COSystemLib.Base;
using Newtonsoft.Json;
using COSystemLib.Ado;
using HumanResourceLib.Recruitting;
using COSystemLib;
using HumanResourceLib.Assess.WorkCheck;
using System.Data;

namespace HumanResourceLib.WorkClass
{
    /// <summary>
    /// 同步考勤及排班信息到EHR
    /// </summary>
    public class SyncWorkClassInfo
    {
        /// <summary>
        /// These statics are shared by every instance and by the background sync tasks.
        /// </summary>
        static string _token;
        static string _Url;
        /// <summary>
        /// Starts five minutes in the past, so the first read of token always asks for a new one.
        /// </summary>
        static DateTime TokenExpTime = DateTime.Now.AddMinutes(-5);

        /// <summary>
        /// 获取Token
        /// </summary>
        public static string token
        {
            get
            {
                // A refresh happens when no token is cached or the five-minute window has passed.
                // A failed fetch leaves "" here, so the next read tries again.
                if (string.IsNullOrEmpty(_token) || System.DateTime.Now > TokenExpTime)
                {
                    _token = AccToken();
                }
                return _token;
            }
            set
            {
                _token = value;
            }
        }
        /// <summary>
        /// 自建系统URL
        /// </summary>
        public static string Url
        {
            get
            {
                if (string.IsNullOrEmpty(_Url))
                {
                    // Read once from a system parameter and cached for the life of the process.
                    // Setting Url to null or "" makes the next read load it again.
                    _Url = new SystemParamValue().getParamValue("1040051374", "1");
                }
                return _Url;
            }
            set
            {
                _Url = value;
            }
        }

        /// <summary>
        /// 异步推送考勤信息
        /// </summary>
        /// <param name="AuditID"></param>
        /// <returns></returns>
        public ReturnCode PushWorkCheckInfo(string AuditID)
        {

            // The try covers only the logging and the start of the task. Errors raised inside the
            // task never reach this method, and SyncWorkCheckInfo catches and logs its own errors.
            // The returned code 2 only means the sync has started, and the Task's result is
            // discarded.
            try
            {
                ReturnCode returnCode = new ReturnCode();
                returnCode.Summary = "考勤数据同步中...";
                returnCode.Code = 2;
                new JobSeeker().InsertEHRLog(AuditID, returnCode.Summary, "WorkCheckEHRID");
                new WorkCheckAudit().InsertLog(returnCode.Summary, AuditID, returnCode.Code);///记录日志
                Task.Factory.StartNew(() =>
                {
                    /// 新开线程异步提交
                    return SyncWorkCheckInfo(AuditID);
                });
                return returnCode;
            }
            catch (Exception ex)
            {
                ReturnCode returnCode = new ReturnCode();
                returnCode.Code = -100;
                returnCode.Summary = "同步失败！";
                new JobSeeker().InsertEHRLog(AuditID, ex.Message, "WorkCheckEHRID");
                new WorkCheckAudit().InsertLog(returnCode.Summary, AuditID, -100);
                return returnCode;
            }

        }

        /// <summary>
        /// 同步考勤信息(开启新线程执行同步)
        /// </summary>
        /// <param name="AuditID">需要同步的流程ID</param>
        /// <returns></returns>
        public ReturnCode SyncWorkCheckInfo(string AuditID)
        {
            try
            {
                new JobSeeker().InsertEHRLog(AuditID, "同步考勤信息,查询数据", "WorkCheckEHRID");
                DataSet dataSet = new WorkCheckAudit().WorkCheckQuery(AuditID);
                string Summary = "";
                string SummaryLog = "";
                int ResultCode = 0;
                // WorkCheckQuery returns the schedule, attendance and summary tables in that
                // order.
                if (dataSet.Tables.Count > 1)
                {
                    DataTable WorkClass = dataSet.Tables[0];//排班
                    DataTable WorkCheck = dataSet.Tables[1];//考勤
                    DataTable WorkCheckInfo = dataSet.Tables[2];//考勤汇总信息
                    string json = "";
                    // All three payloads go to the same PutData endpoint; the API tells them apart
                    // by the envelope's funcId.
                    string pushWorkCheck = Url + @"/KayangWebApi/Data/PutData";//正式环境    
                    //开始执行同步
                    if (WorkCheck.Rows.Count > 0)
                    {
                        new JobSeeker().InsertEHRLog(AuditID, "同步考勤信息，开始组合数据", "WorkCheckEHRID");
                        json = FormatWorkCheck(WorkCheck);
                        new JobSeeker().InsertEHRLog(AuditID, string.Format("同步考勤信息，组合数据完成，开始向EHR同步,{0}", json), "WorkCheckEHRID");
                        Output op = ResultVal(pushWorkCheck, json, "application/json;charset=utf-8");
                        new JobSeeker().InsertEHRLog(AuditID, op.Result + op.Msg, "WorkCheckEHRID");
                        // Only MsgId "0" counts as success. A reply that did not deserialize
                        // leaves MsgId null, which is treated as a failure.
                        if (op.MsgId != "0")
                        {
                            Summary = "考勤信息同步失败！";
                            ResultCode = -100;
                            return InsertJobLog(Summary, ResultCode, AuditID);
                        }
                    }
                    else
                    {
                        Summary = "考勤信息不存在!";
                        ResultCode = -100;
                        return InsertJobLog(Summary, ResultCode, AuditID);
                    }
                    if (WorkClass.Rows.Count > 0)
                    {
                        // Any exception here goes up to the outer catch, which logs ex.Message and
                        // returns -100.
                        try
                        {
                            new JobSeeker().InsertEHRLog(AuditID, "同步排班信息，开始组合数据", "WorkCheckEHRID");
                            json = FormatWorkClass(WorkClass);
                            new JobSeeker().InsertEHRLog(AuditID, string.Format("同步排班信息，组合数据完成，开始向EHR同步,{0}", json), "WorkCheckEHRID");
                            Output op1 = ResultVal(pushWorkCheck, json, "application/json;charset=utf-8");
                            new JobSeeker().InsertEHRLog(AuditID, op1.Result + op1.Msg, "WorkCheckEHRID");
                            if (op1.MsgId != "0")
                            {
                                Summary = "排班信息同步出错！";
                                ResultCode = -100;
                                return InsertJobLog(Summary, ResultCode, AuditID);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                    // The summary is optional; with no rows it is skipped and the sync can still
                    // succeed.
                    if (WorkCheckInfo.Rows.Count > 0)
                    {
                        new JobSeeker().InsertEHRLog(AuditID, "同步考勤汇总信息，开始组合数据", "WorkCheckEHRID");
                        string json2 = this.WorkCheckInfo(WorkCheckInfo);
                        new JobSeeker().InsertEHRLog(AuditID, string.Format("同步考勤汇总信息，组合数据完成，开始向EHR同步,{0}", json2), "WorkCheckEHRID");
                        Output op2 = ResultVal(pushWorkCheck, json2, "application/json;charset=utf-8");
                        new JobSeeker().InsertEHRLog(AuditID, op2.Result + op2.Msg, "WorkCheckEHRID");
                        if (op2.MsgId != "0")
                        {
                            Summary = "考勤汇总信息同步失败！";
                            ResultCode = -100;
                            return InsertJobLog(Summary, ResultCode, AuditID);
                        }
                    }
                    // This is reached only when every table that had rows was accepted with MsgId
                    // "0".
                    Summary = "同步成功！";
                    SummaryLog = "同步成功！";
                    ResultCode = 1;
                    new JobSeeker().InsertEHRLog(AuditID, SummaryLog, "WorkCheckEHRID");
                    return InsertJobLog(Summary, ResultCode, AuditID);
                }
                else
                {
                    SummaryLog = "查询结果异常，同步失败！";
                    Summary = "查询结果异常，同步失败！";
                    ResultCode = -100;
                    new JobSeeker().InsertEHRLog(AuditID, SummaryLog, "WorkCheckEHRID");
                    return InsertJobLog(Summary, ResultCode, AuditID);
                }

            }
            catch (Exception ex)
            {
                // Any exception, from the query, serialization, HTTP call or logging, ends the
                // sync with -100 and is recorded in both logs.
                ReturnCode returnCode = new ReturnCode();
                returnCode.Code = -100;
                returnCode.Summary = "同步失败！";
                new JobSeeker().InsertEHRLog(AuditID, ex.Message, "WorkCheckEHRID");
                new WorkCheckAudit().InsertLog(returnCode.Summary, AuditID, -100);
                return returnCode;
            }


        }
        /// <summary>
        /// 插入日志
        /// </summary>
        /// <param name="Summary"></param>
        /// <param name="codeval"></param>
        /// <param name="AuditID"></param>
        private ReturnCode InsertJobLog(string Summary, int codeval, string AuditID)
        {
            // Writes the final status to the audit log and returns the same code and summary, so
            // each exit path records exactly what it returns.
            ReturnCode returnCode = new ReturnCode();
            new WorkCheckAudit().InsertLog(Summary, AuditID, codeval);
            returnCode.Code = codeval;
            returnCode.Summary = Summary;
            return returnCode;
        }

        /// <summary>
        /// 向EHR申请Token
        /// </summary>
        /// <returns></returns>
        private static string AccToken()
        {
            try
            {
                // Checks the expiry again, so a direct call within the five-minute window returns
                // the cached token without a request.
                DateTime now = System.DateTime.Now;
                if (now > TokenExpTime)
                {
                    string sessionUrl = Url + @"/KayangWebApi/Data/StartSession";
                    StringBuilder body = new StringBuilder();
                    // The account and password are further values from the same parameter group as
                    // Url, placed into a JSON body {"acc":...,"pwd":...}.
                    string acc = new SystemParamValue().getParamValue("1040051374", "2");
                    string pwd = new SystemParamValue().getParamValue("1040051374", "3");
                    body.Append("{\"acc\":\"" + acc + "\", \"pwd\":\"" + pwd + "\"}");
                    Output op = ResultVal(sessionUrl, body.ToString(), "application/json;charset=utf-8");
                    // The account value is used as the log key for this entry.
                    new JobSeeker().InsertEHRLog(acc, op.Msg + sessionUrl, "WorkCheckEHRID");
                    if (op.MsgId == "0")
                    {
                        _token = op.Result;
                        // The window is measured from just before the request. For a request made
                        // at 10:00:00, the token is reused until 10:05:00.
                        TokenExpTime = now.AddMinutes(5);
                    }
                    else
                    {
                        // A refused session clears the token but leaves TokenExpTime, so the next
                        // read of token calls this again.
                        _token = "";
                    }
                }
                return _token;
            }
            catch (Exception ex)
            {
                // On an exception, the previously cached value is returned, which may be expired
                // or empty.
                string msg = "获取Token失败！";
                new JobSeeker().InsertEHRLog(SystemUsers.UserID.ToString(), msg + ex.Message, "WorkCheckEHRID");
                return _token;
            }
        }

        /// <summary>
        /// 同步请求返回
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        /// <param name="posttype"></param>
        /// <returns></returns>
        public static Output ResultVal(string url, string json, string posttype)
        {
            // The timeout argument works out to 30000 * 10 = 300000. The raw reply is logged
            // before any parsing.
            string returnval = new DoHttpPost().PostHttp(url, json, posttype, 30000 * 10);
            new JobSeeker().InsertEHRLog(SystemUsers.UserID.ToString(), string.Format("同步返回Json,{0}", returnval), "WorkCheckEHRID");
            Output outval = new Output();
            try
            {
                // If the reply is not valid JSON, the failure is logged and an empty Output with
                // all-null fields is returned, which callers treat as a failure.
                outval = JsonConvert.DeserializeObject<Output>(returnval);
            }
            catch (Exception ex)
            {
                new JobSeeker().InsertEHRLog(SystemUsers.UserID.ToString(), string.Format("Json转换失败,{0},{1}", returnval, ex.Message), "WorkCheckEHRID");
            }
            return outval;
        }
        /// <summary>
        /// 考勤异常汇总信息
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string WorkCheckInfo(DataTable dt)
        {
            // Builds the funcId 13 summary envelope. Each row must have OAID, Name, Term, Objname,
            // objcode and xvalue columns, because the DataRow indexer throws on a missing column.
            // Term is passed through CNullToDate with the format yyyy-MM-dd.
            WorkCheckInfo ws = new WorkCheckInfo();
            ws.funcId = "13";//绩效接口
            ws.bizData = new List<object>();
            // Reading token may send a StartSession request if the cached token has expired.
            ws.accessToken = token;
            ws.paras = new Paras();
            // WorkCity is always 1, as the Paras comment requires.
            ws.paras.WorkCity = 1;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                WorkInfo workcheckdate = new WorkInfo();
                workcheckdate.OAID = PublicFuction.CNullToStr(dr["OAID"]);
                workcheckdate.Name = PublicFuction.CNullToStr(dr["Name"]);
                workcheckdate.Term = PublicFuction.CNullToDate(dr["Term"], "yyyy-MM-dd");
                workcheckdate.Objname = PublicFuction.CNullToStr(dr["Objname"]);
                workcheckdate.objcode = PublicFuction.CNullToStr(dr["objcode"]);
                workcheckdate.xvalue = PublicFuction.CNullToStr(dr["xvalue"]);
                ws.bizData.Add(workcheckdate);
            }
            return JsonConvert.SerializeObject(ws);
        }
        /// <summary>
        /// 格式化排班信息
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string FormatWorkClass(DataTable dt)
        {
            // Builds the funcId 14 schedule envelope. IS_Plan goes through CNullToInt because it
            // is an int in WorkClassDate, and every other field is sent as a string.
            WorkCheckInfo ws = new WorkCheckInfo();
            ws.funcId = "14";//排班接口
            ws.bizData = new List<object>();
            ws.accessToken = token;
            ws.paras = new Paras();
            ws.paras.WorkCity = 1;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                WorkClassDate workclassdate = new WorkClassDate();
                workclassdate.OAID = PublicFuction.CNullToStr(dr["OAID"]);
                workclassdate.Name = PublicFuction.CNullToStr(dr["Name"]);
                workclassdate.Term = PublicFuction.CNullToDate(dr["Term"], "yyyy-MM-dd");
                workclassdate.IS_Plan = PublicFuction.CNullToInt(dr["IS_Plan"]);//是否是计划
                workclassdate.aShift = PublicFuction.CNullToStr(dr["aShift"]);
                workclassdate.ashiftcode = PublicFuction.CNullToStr(dr["ashiftcode"]);
                workclassdate.Remark = PublicFuction.CNullToStr(dr["Remark"]);
                ws.bizData.Add(workclassdate);
            }
            return JsonConvert.SerializeObject(ws);
        }
        /// <summary>
        /// 格式化考勤信息
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string FormatWorkCheck(DataTable dt)
        {
            // Builds the funcId 15 attendance envelope from OAID, Name, Term, aType, Amount,
            // atypecode and Remark. The token is read after the loop, so any refresh happens only
            // once all rows have been converted.
            WorkCheckInfo ws = new WorkCheckInfo();
            ws.funcId = "15";//考勤接口
            ws.bizData = new List<object>();
            ws.paras = new Paras();
            ws.paras.WorkCity = 1;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                WorkCheckDate workcheckdate = new WorkCheckDate();
                workcheckdate.OAID = PublicFuction.CNullToStr(dr["OAID"]);
                workcheckdate.Name = PublicFuction.CNullToStr(dr["Name"]);
                workcheckdate.Term = PublicFuction.CNullToDate(dr["Term"], "yyyy-MM-dd");
                workcheckdate.aType = PublicFuction.CNullToStr(dr["aType"]);
                workcheckdate.Amount = PublicFuction.CNullToStr(dr["Amount"]);
                workcheckdate.atypecode = PublicFuction.CNullToStr(dr["atypecode"]);
                workcheckdate.Remark = PublicFuction.CNullToStr(dr["Remark"]);
                ws.bizData.Add(workcheckdate);
            }
            ws.accessToken = token;
            return JsonConvert.SerializeObject(ws);
        }
    }

    /// <summary>
    /// 同步返回结果
    /// </summary>
    public class Output
    {
        /// <summary>
        /// The three fields are filled from the API's JSON reply. Newtonsoft matches property names
        /// without regard to case by default.
        /// </summary>
        private string _msgid;
        private string _msg;
        private string _result;

        /// <summary>
        /// "0" means the API accepted the request; any other value, including null, is treated as a
        /// failure.
        /// </summary>
        public string MsgId
        {
            get { return _msgid; }
            set { _msgid = value; }
        }

        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }

        /// <summary>
        /// For StartSession, this holds the access token; for PutData, it is only logged.
        /// </summary>
        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
    }
    /// <summary>
    /// 考勤数据推送EHR
    /// </summary>
    public class WorkCheckDate
    {
        /// <summary>
        /// One attendance row sent under funcId 15. The JSON property names come from these
        /// property names, so renaming a property changes the payload.
        /// </summary>
        private string _OAID;
        /// <summary>
        /// 员工卡号
        /// </summary>
        public string OAID
        {
            get { return _OAID; }
            set { _OAID = value; }
        }
        private string _Name;
        /// <summary>
        /// 员工姓名
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Term;
        /// <summary>
        /// 日期
        /// </summary>
        public string Term
        {
            get { return _Term; }
            set { _Term = value; }
        }
        private string _aType;
        /// <summary>
        /// 班次具体命名
        /// </summary>
        public string aType
        {
            get { return _aType; }
            set { _aType = value; }
        }
        private string _Amount;
        /// <summary>
        /// 时长
        /// </summary>
        public string Amount
        {
            get { return _Amount; }
            set { _Amount = value; }
        }
        private string _atypecode;
        /// <summary>
        /// 时长类别code
        /// </summary>
        public string atypecode
        {
            get { return _atypecode; }
            set { _atypecode = value; }
        }
        private string _Remark;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return _Remark; }
            set { _Remark = value; }
        }
    }
    /// <summary>
    /// 参数
    /// </summary>
    public class Paras
    {
        /// <summary>
        /// Sent as the envelope's paras object; every envelope here sets it to 1.
        /// </summary>
        private int _WorkCity;
        /// <summary>
        /// 工作地点 固定传1
        /// </summary>
        public int WorkCity
        {
            get { return _WorkCity; }
            set { _WorkCity = value; }
        }


    }
    /// <summary>
    /// 班次数据
    /// </summary>
    public class WorkClassDate
    {
        /// <summary>
        /// One schedule row sent under funcId 14. IS_Plan is serialized as a number, and all other
        /// fields as strings.
        /// </summary>
        private string _OAID;
        /// <summary>
        /// 员工卡号
        /// </summary>
        public string OAID
        {
            get { return _OAID; }
            set { _OAID = value; }
        }
        private string _Name;
        /// <summary>
        /// 员工姓名
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Term;
        /// <summary>
        /// 日期
        /// </summary>
        public string Term
        {
            get { return _Term; }
            set { _Term = value; }
        }
        private int _IS_Plan;
        /// <summary>
        /// 是否是计划班次
        /// </summary>
        public int IS_Plan
        {
            get { return _IS_Plan; }
            set { _IS_Plan = value; }
        }
        private string _aShift;
        /// <summary>
        /// 班次
        /// </summary>
        public string aShift
        {
            get { return _aShift; }
            set { _aShift = value; }
        }
        private string _Remark;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return _Remark; }
            set { _Remark = value; }
        }
        private string _ashiftcode;
        /// <summary>
        /// 班次code
        /// </summary>
        public string ashiftcode
        {
            get { return _ashiftcode; }
            set { _ashiftcode = value; }
        }
    }
    /// <summary>
    /// 考勤异常汇总信息
    /// </summary>
    public class WorkCheckInfo
    {
        /// <summary>
        /// This is the envelope for all three pushes. Its property names become the JSON keys
        /// funcId, bizData, paras and accessToken.
        /// </summary>
        private string _funcId;
        /// <summary>
        /// 绩效接口:13 排班接口:14 考勤接口:15
        /// </summary>
        public string funcId
        {
            get { return _funcId; }
            set { _funcId = value; }
        }
        private List<Object> _bizData;

        /// <summary>
        /// Typed as object so one envelope class can carry WorkCheckDate, WorkClassDate or WorkInfo
        /// rows. Newtonsoft writes each item using its runtime type's properties.
        /// </summary>
        public List<Object> bizData
        {
            get { return _bizData; }
            set { _bizData = value; }
        }
        private Paras _paras;
        public Paras paras
        {
            get { return _paras; }
            set { _paras = value; }
        }
        private string _accessToken;

        /// <summary>
        /// Set from the cached or refreshed static token when the payload is built.
        /// </summary>
        public string accessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }
    }
    /// <summary>
    /// 考勤异常汇总数量信息
    /// </summary>
    public class WorkInfo
    {

        /// <summary>
        /// One summary row sent under funcId 13. All values, including the quantity xvalue, are
        /// strings.
        /// </summary>
        private string _OAID;
        /// <summary>
        /// 员工卡号
        /// </summary>
        public string OAID
        {
            get { return _OAID; }
            set { _OAID = value; }
        }
        private string _Name;
        /// <summary>
        /// 员工姓名
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        private string _Term;
        /// <summary>
        /// 日期
        /// </summary>
        public string Term
        {
            get { return _Term; }
            set { _Term = value; }
        }
        private string _Objname;
        /// <summary>
        /// 考勤名称
        /// </summary>
        public string Objname
        {
            get { return _Objname; }
            set { _Objname = value; }
        }
        private string _objcode;
        /// <summary>
        /// 考勤类型code
        /// </summary>
        public string objcode
        {
            get { return _objcode; }
            set { _objcode = value; }
        }
        private string _xvalue;
        /// <summary>
        /// 数量
        /// </summary>
        public string xvalue
        {
            get { return _xvalue; }
            set { _xvalue = value; }
        }
    }

}
